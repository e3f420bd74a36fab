/*
 * Shows an editing dialog for a copy of a RadEditor's settings: the editor's toolbar tools and
 * modules become checkboxes, and its other properties are edited through a PropertyView. Show
 * snapshots the given editor into an object array, builds a new RadEditor from that array and
 * works on the copy. The same array is saved as control state on each request and read back on
 * postback to rebuild the copy. The array holds the browsable, string-convertible properties
 * first, then one Enabled flag per tool and per module, so SaveControl and LoadControl must walk
 * properties, tools and modules in the same order. Submitting copies the checkbox values onto the
 * copy and hides the dialog, while cancelling only hides it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Utilities.Reflection;
using Telerik.Web.UI;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls
{
    public class EditorOptionsDialog : CompositeControl
    {
        /// <summary>
        /// The working copy being edited; it is null while the dialog is hidden, and then
        /// CreateChildControls builds nothing.
        /// </summary>
        private RadEditor editor;
        /// <summary>
        /// Checkboxes in creation order: for each tool group its own box, then one per named tool,
        /// followed by one per module; submit_Command reads them back by position.
        /// </summary>
        private List<CheckBox> boxes;
        private PropertyView propertyView;
        /// <summary>
        /// Holds the toolbar and module choices as one block so OnPreRender can hide them together.
        /// </summary>
        private PlaceHolder barsCnt;
        /// <summary>
        /// Flat snapshot of the copy, laid out by SaveControl; it is also this control's control
        /// state, and null means there is nothing to restore.
        /// </summary>
        private object[] controlState;

        #region Control logic

        /// <summary>
        /// With no begin or end tag the wrapper element is left out, so only the child controls
        /// reach the page.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        { }

        public override void RenderEndTag(HtmlTextWriter writer)
        { }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Without this registration ASP.NET would not call SaveControlState and
                // LoadControlState, and the edited copy would not survive a postback.
                this.Page.RegisterRequiresControlState(this);

                //Add the css
                HtmlLink link = new HtmlLink();
                link.Attributes.Add("rel", "Stylesheet");
                link.Attributes.Add("type", "text/css");
                link.Href = "~/Sitefinity/Admin/Common/EditorConfig.css";
                // Page.Header is used directly, so the hosting page needs a head element marked
                // runat=server.
                this.Page.Header.Controls.Add(link);                
            }
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                controlState = (object[])savedState;
                if (controlState != null)
                {
                    // Rebuilds the working copy from the restored array, so CreateChildControls
                    // finds an editor again on postback.
                    LoadControl();
                }
            }
        }

        protected override object SaveControlState()
        {
            // Re-reads the current copy, including changes made through the property view, just
            // before state is saved; after Hide the editor is null, controlState stays null and no
            // state is kept.
            SaveControl();
            return controlState;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (propertyView != null && !String.IsNullOrEmpty(propertyView.PropertyPath))
            {
                // While the property view has a non-empty PropertyPath, only the property view
                // stays visible and the toolbar and module choices are hidden.
                barsCnt.Visible = false;
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();

            // A hidden dialog has no editor and renders no children.
            if (editor == null)
            {
                return;
            }

            //The full dialog
            HtmlGenericControl cont = new HtmlGenericControl("div");
            cont.Attributes.Add("class", "configEditor");
            Controls.Add(cont);
                        
            //close link
            LinkButton close = new LinkButton();
            close.Text = "Close";
            close.Attributes.Add("class", "close");
            // The close link and the cancel button share cancel_Click, which only hides the
            // dialog.
            close.Click += new EventHandler(cancel_Click);            
            cont.Controls.Add(close);

            //the title
            HtmlGenericControl title = new HtmlGenericControl("h3");
            title.Attributes.Add("class", "title");
            title.InnerText = Messages.EditorTools;
            cont.Controls.Add(title);

            //The whole content
            HtmlGenericControl cnt = new HtmlGenericControl("div");
            cnt.Attributes.Add("class", "configTools");
            cont.Controls.Add(cnt);

            //the editor bar settings
            barsCnt = new PlaceHolder();
            cnt.Controls.Add(barsCnt);

            //the editor settings
            if (editor.Tools.Count > 0)
            {
                HtmlGenericControl toolbar = new HtmlGenericControl("h4");
                toolbar.InnerText = Messages.SelectEditorToobars;
                barsCnt.Controls.Add(toolbar);

                boxes = new List<CheckBox>();
                foreach (EditorToolGroup group in editor.Tools)
                {
                    HtmlGenericControl fieldset = new HtmlGenericControl("fieldset");
                    barsCnt.Controls.Add(fieldset);

                    HtmlGenericControl legend = new HtmlGenericControl("legend");
                    fieldset.Controls.Add(legend);

                    CheckBox check = new CheckBox();
                    legend.Controls.Add(check);
                    // The group box goes into boxes too, so each group takes one extra slot that
                    // submit_Command skips.
                    boxes.Add(check);

                    HtmlGenericControl toolCont = new HtmlGenericControl("ul");
                    fieldset.Controls.Add(toolCont);
                    foreach (EditorTool tool in group.Tools)
                    {
                        // Tools without a name get no checkbox and no slot in boxes;
                        // submit_Command skips them the same way so the indexes stay aligned.
                        if (!String.IsNullOrEmpty(tool.Name))
                        {
                            HtmlGenericControl li = new HtmlGenericControl("li");
                            toolCont.Controls.Add(li);

                            CheckBox chTool = new CheckBox();
                            // Labels come from the resource string edtr_ plus the tool name; when
                            // none is found, the raw name is shown.
                            chTool.Text = Messages.ResourceManager.GetString("edtr_" + tool.Name);

                            if (String.IsNullOrEmpty(chTool.Text))
                            {
                                chTool.Text = tool.Name;
                            }
                            chTool.Checked = tool.Enabled;
                            li.Controls.Add(chTool);
                            boxes.Add(chTool);
                        }
                    }
                }
            }

            //the advanced editor settings
            {
                HtmlGenericControl advancedOptions = new HtmlGenericControl("h4");
                advancedOptions.InnerText = Messages.SelectEditorAdvancedOptions;
                barsCnt.Controls.Add(advancedOptions);

                HtmlGenericControl fieldsetAdvanced = new HtmlGenericControl("fieldset");
                barsCnt.Controls.Add(fieldsetAdvanced);

                HtmlGenericControl legendAdvanced = new HtmlGenericControl("legend");
                legendAdvanced.InnerText = Messages.edtr_Modules;
                fieldsetAdvanced.Controls.Add(legendAdvanced);

                HtmlGenericControl moduleCont = new HtmlGenericControl("ul");
                fieldsetAdvanced.Controls.Add(moduleCont);

                // When the editor has no tool groups, boxes was never created, so the module
                // checkboxes start a new list.
                if (boxes == null)
                {
                    boxes = new List<CheckBox>();
                }

                foreach (EditorModule module in editor.Modules)
                {
                    {
                        HtmlGenericControl li = new HtmlGenericControl("li");
                        moduleCont.Controls.Add(li);

                        CheckBox chTool = new CheckBox();
                        chTool.Text = Messages.ResourceManager.GetString("edtr_" + module.Name);

                        if (String.IsNullOrEmpty(chTool.Text))
                        {
                            chTool.Text = module.Name;
                        }
                        chTool.Checked = module.Enabled;
                        li.Controls.Add(chTool);
                        boxes.Add(chTool);
                    }
                }

                //the properties view
                propertyView = new PropertyView();
                propertyView.CssClass = "sf_EditorProps";
                // The property view edits the working copy directly; submit_Command later takes
                // the editor back from DesignedControl.
                propertyView.DesignedControl = editor;
                cnt.Controls.Add(propertyView);

                {
                    //Submit button
                    LinkButton okBut = new LinkButton();
                    okBut.CssClass = "CmsButLeft ok";
                    okBut.CommandName = "Submit";
                    okBut.Command += new CommandEventHandler(submit_Command);
                    cont.Controls.Add(okBut);

                    HtmlGenericControl okButS = new HtmlGenericControl("strong");
                    okButS.Attributes.Add("class", "CmsButRight light");
                    okButS.InnerText = Messages.DoneMessage;
                    okBut.Controls.Add(okButS);

                    cont.Controls.Add(new LiteralControl(String.Format("<span class=\"cmsorlbl\"> {0} </span>", Messages.Or)));

                    LinkButton cancelBut = new LinkButton();
                    cancelBut.Text = Messages.Cancel;
                    cancelBut.Attributes.Add("class", "cmscclcmd");
                    cancelBut.Click += new EventHandler(cancel_Click);
                    cont.Controls.Add(cancelBut);
                }
            }
        }

        public void Hide()
        {
            // Dropping both the editor and controlState makes SaveControlState keep nothing and
            // CreateChildControls render nothing on the next build.
            editor = null;
            controlState = null;
            this.ChildControlsCreated = false;
        }

        public void Show(RadEditor editor)
        {
            this.editor = editor;
            // Snapshot the caller's editor, then clear the field so LoadControl builds a new
            // RadEditor from the snapshot; the dialog edits that copy, not the editor passed in.
            this.SaveControl();
            this.editor = null;
            LoadControl();
            //clear the RadEditor content after load the control
            this.editor.Content = null;

            // Forces CreateChildControls to run again for the new copy.
            this.ChildControlsCreated = false;
        }

        private void SaveControl()
        {
            if (editor != null)
            {
                // Example: browsable properties A (plain) and B (with sub-properties), two tools
                // and one module give [A's string, B's nested array, tool1 flag, tool2 flag,
                // module flag].
                List<object> list = new List<object>();
                SaveControl(editor, ref list);
                    
                // Every tool adds a flag here, named or not, matching the loop in LoadControl.
                foreach (EditorToolGroup group in editor.Tools)
                {
                    foreach (EditorTool tool in group.Tools)
                    {
                        list.Add(tool.Enabled);
                    }
                }

                foreach (EditorModule module in editor.Modules)
                {
                    list.Add(module.Enabled);
                }

                controlState = list.ToArray();
            }
        }

        private void SaveControl(object component, ref List<object> list)
        {
            if (component != null)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(component);
                foreach (PropertyDescriptor property in properties)
                {
                    // Only browsable properties whose converter can produce a string are kept;
                    // LoadControl applies the same test to decide which slots it reads.
                    if (property.IsBrowsable && property.Converter.CanConvertTo(typeof(string)))
                    {
                        // A property with sub-properties takes one slot holding its own nested
                        // array, built by recursing into the property value.
                        if (property.Converter.GetPropertiesSupported())
                        {
                            //has subpropetries
                            List<object> l = new List<object>();
                            SaveControl(property.GetValue(component), ref l);
                            list.Add(l.ToArray());
                        }
                        else
                        {
                            // Invariant-culture strings keep the saved values independent of the
                            // request culture.
                            list.Add(property.Converter.ConvertToInvariantString(property.GetValue(component)));
                        }
                    }
                }
            }
        }

        private void LoadControl()
        {
            // On postback and during Show there is no editor yet, so a new one receives the saved
            // settings.
            if (editor == null)
            {
                editor = new RadEditor();
            }
            
            // The returned count of top-level property slots is where the tool flags begin.
            int index = LoadControl(editor, controlState);
            
            foreach (EditorToolGroup group in editor.Tools)
            {
                foreach (EditorTool tool in group.Tools)
                {
                    // Flags are read in the same tool-then-module order SaveControl wrote them; a
                    // different number of tools or modules would shift every later flag.
                    tool.Enabled = (bool)this.controlState[index++];
                }
            }

            foreach (EditorModule module in editor.Modules)
            {
                module.Enabled = (bool)this.controlState[index++];
            }
        }

        private int LoadControl(object component, object[] state)
        {
            // Each nested array counts as one slot here; the index returned by the recursive call
            // is ignored because it counts positions inside that nested array.
            int index = 0;

            if (component != null && state != null)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(component);
                foreach (PropertyDescriptor property in properties)
                {
                    if (property.IsBrowsable && property.Converter.CanConvertTo(typeof(string)))
                    {
                        if (property.Converter.GetPropertiesSupported())
                        {
                            LoadControl(property.GetValue(component), (object[])state[index++]);
                        }
                        else
                        {
                            // ReflectionHelper turns the saved string back into a value of the
                            // property's type before it is set.
                            property.SetValue(component, ReflectionHelper.GetPropertyValueFromString(property, (string)state[index++]));
                        }
                    }
                }
            }

            return index;
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        private void submit_Command(object sender, CommandEventArgs e)
        {
            // Works on the copy being edited, as held by the property view.
            RadEditor ed = (RadEditor)propertyView.DesignedControl;
            int index = 0;
            foreach (EditorToolGroup group in ed.Tools)
            {
                // Each group's own checkbox comes before its tools in boxes.
                index++;
                foreach (EditorTool tool in group.Tools)
                {
                    if (!String.IsNullOrEmpty(tool.Name))
                    {
                        // Example: groups [A, unnamed B, C] and [D] give boxes [g1, A, C, g2, D,
                        // modules...]; index reads 1 for A and 2 for C, steps to 4 for D, and
                        // modules start at 5.
                        tool.Enabled = boxes[index++].Checked;
                    }
                }
            }

            foreach (EditorModule module in ed.Modules)
            {
                // Module boxes follow directly after the last tool box.
                module.Enabled = boxes[index++].Checked;
            }

            // Hiding clears the working copy and its saved state, so the next build shows no
            // dialog.
            this.Hide();
        }
    }
}
