/*
 * Provides a server control that lists the tags attached to one content item and lets the user add
 * or remove tags in the browser, then hands the resulting list to a ContentManager for saving.
 * CreateChildControls builds a container from a provider-supplied template file or the built-in
 * default, wires five buttons to client-side functions, and fills three lists plus two
 * semicolon-delimited hidden fields. On postback, the selectedTags hidden field's ValueChanged
 * handler parses that field into the tags list. Provider name, tags and content id travel in
 * control state, so SaveTags can run on a later postback with the list the user built.
 */
#region using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Telerik.Framework;
using Telerik.Cms;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Resources;
using Telerik.Security;


#endregion

namespace Telerik.Cms.Engine.WebControls.Tags
{
    ///<summary>
    /// Used to edit the tags for Content items.
    /// </summary>    
    [Obsolete("This class is obsolete. Please use ContentTagEditor class instead.")]
    public class TagEditor : CompositeControl, ITagEditor
    {
        /// <summary>
        /// Contains all the children controls in the TagEditor.
        /// </summary>
        public class TagEditorContainer : GenericContainer<TagEditor>
        {
            /// <summary>
            /// Each field here caches the control that its property found by ID. It stays null
            /// until that property is first read. CreateChildControls builds a new container each
            /// time, so the cache lasts only as long as that container.
            /// </summary>
            ITextControl tagName;

            IButtonControl addTag;

            Control noTags;

            Panel newTagPanel;
            
            IButtonControl showNewTagPanel;

            IButtonControl closeNewTagPanel;

            Panel yourTagsPanel;

            Panel allTagsPanel;

            HtmlGenericControl yourTagsList;

            HtmlGenericControl allTagsList;

            IButtonControl showYourTags;

            IButtonControl showAllTags;

            HtmlGenericControl tagsList;

            HiddenField selectedTags;

            HiddenField allTagsAutoComplete;

            ///<summary>
            /// TagEditorContainer constructor.
            /// </summary>
            /// <param name="owner">The parent TagEditor.</param>
            public TagEditorContainer(TagEditor owner)
                : base(owner)
            { }


            ///<summary>
            /// Control used to specify a name for the tag.
            ///</summary>
            /// <remarks>
            /// Sets the {TagEditor}.TagName property.
            /// </remarks>
            public ITextControl TagName
            {
                get 
                {
                    // Looks the control up by the ID "tagName" on first read and reuses it
                    // afterwards. The direct cast throws InvalidCastException if the template
                    // supplies a control that is not an ITextControl, such as a Panel.
                    if (this.tagName == null)
                    {
                        this.tagName = (ITextControl)base.FindRequiredControl<Control> ("tagName");
                    }
                    return this.tagName;
                }
            }

            ///<summary>
            /// Button used to add a new tag.
            /// </summary>
            ///<remarks>
            /// Sets the {TagEditor}.AddTag property.
            /// </remarks>
            public IButtonControl AddTag
            {
                get 
                {
                    if (this.addTag == null)
                    {
                        // CreateChildControls gives this button an onclick that calls AddTag() on
                        // the client and cancels the postback.
                        this.addTag = (IButtonControl)base.FindRequiredControl<Control> ("addTag");
                    }
                    return this.addTag;
                }
            }

            ///<summary>
            /// Message for that no tags are associated with the content (e.g. the tag list is empty).
            /// </summary>
            /// <remarks>
            /// Sets the {TagEditor}.NoTagsLabel property.
            /// </remarks>
            public Control NoTags
            {
                get
                {
                    if (this.noTags == null)
                    {
                        // Unlike the other members, this one uses the optional lookup and applies
                        // no cast. The default template adds no control with the ID noTags.
                        this.noTags = base.FindOptionalControl<Control> ("noTags");
                    }
                    return this.noTags;
                }
            }

            ///<summary>
            /// Panel containing controls for adding a new tag.
            /// </summary>
            public Panel NewTagPanel
            {
                get
                {
                    if (this.newTagPanel == null)
                    {
                        // The result is cast to Panel, so a template must supply a Panel, or a
                        // subclass of it, with this ID. OnPreRender sets its inline display to
                        // none.
                        this.newTagPanel = (Panel)base.FindRequiredControl<Control> ("newTagPanel");
                    }
                    return this.newTagPanel;
                }
            }

            ///<summary>
            /// Button for displaying the NewTagPanel.
            /// </summary>
            public IButtonControl ShowNewTagPanel
            {
                get 
                {
                    if (this.showNewTagPanel == null)
                    {
                        // This is typed as IButtonControl here, but CreateChildControls accepts
                        // only a LinkButton, Button or ImageButton for this ID and throws
                        // otherwise.
                        this.showNewTagPanel = (IButtonControl)base.FindRequiredControl<Control>("showNewTagPanel");
                    }
                    return this.showNewTagPanel;
                }
            }

            ///<summary>
            /// Button for closing the NewTagPanel.
            /// </summary>
            public IButtonControl CloseNewTagPanel
            {
                get
                {
                    if (this.closeNewTagPanel == null)
                    {
                        this.closeNewTagPanel = (IButtonControl)base.FindRequiredControl<Control>("closeNewTagPanel");
                    }
                    return this.closeNewTagPanel;
                }
            }

            
            ///<summary>
            /// Panel containing tags that belong to the currently authenticated user.
            /// </summary>
            public Panel YourTagsPanel
            {
                get
                {
                    if (this.yourTagsPanel == null)
                    {
                        // OnPreRender hides this panel and AllTagsPanel on the server and passes
                        // their ClientIDs to TagEditor.Create.
                        this.yourTagsPanel = (Panel)base.FindRequiredControl<Control> ("yourTagsPanel");
                    }
                    return this.yourTagsPanel;
                }
            }

            ///<summary>
            /// Panel containing all tags.
            /// </summary>
            public Panel AllTagsPanel
            {
                get
                {
                    if (this.allTagsPanel == null)
                    {
                        this.allTagsPanel = (Panel)base.FindRequiredControl<Control> ("allTagsPanel");
                    }
                    return this.allTagsPanel;
                }
            }

            ///<summary>
            /// List of tags belonging to the currently authenticated user.
            /// </summary>
            /// <remarks>
            /// Sets the {TagEditor}.YourTagsList property.
            /// </remarks>
            public HtmlGenericControl YourTagsList
            {
                get
                {
                    if (this.yourTagsList == null)
                    {
                        // BindMyTags appends one li per tag of the current user into this element.
                        this.yourTagsList = (HtmlGenericControl)base.FindRequiredControl<Control> ("yourTagsList");
                    }
                    return this.yourTagsList;
                }
            }

            ///<summary>
            /// The list of all tags in the database.
            /// </summary>
            /// <remarks>
            /// Sets the {TagEditor}.AllTagsList property.
            /// </remarks>
            public HtmlGenericControl AllTagsList
            {
                get
                {
                    if (this.allTagsList == null)
                    {
                        // BindAllTags fills this list with every tag that its manager query
                        // returns; the same names are written into AllTagsAutoComplete.
                        this.allTagsList = (HtmlGenericControl)base.FindRequiredControl<Control>("allTagsList");
                    }
                    return this.allTagsList;
                }
            }

            ///<summary>
            /// Button for displaying the YourTagsList.
            /// </summary>
            /// <remarks>
            /// Sets the {TagEditor}.ShowYourTags property.
            /// </remarks>
            public IButtonControl ShowYourTags
            {
                get
                {
                    if (this.showYourTags == null)
                    {
                        // CreateChildControls wires this button to OnShowYourTags() and
                        // ShowAllTags to OnShowAllTags(), each cancelling the postback.
                        this.showYourTags = (IButtonControl)base.FindRequiredControl<Control>("showYourTags");
                    }
                    return this.showYourTags;
                }
            }

            ///<summary>
            /// Button for displaying the AllTagsList.
            /// </summary>
            /// <remarks>
            /// Sets the {TagEditor}.ShowAllTags property.
            /// </remarks>
            public IButtonControl ShowAllTags
            {
                get
                {
                    if (this.showAllTags == null)
                    {
                        this.showAllTags = (IButtonControl)base.FindRequiredControl<Control>("showAllTags");
                    }
                    return this.showAllTags;
                }
            }

            ///<summary>
            /// List for displaying assigned tags.
            /// </summary>
            /// <remarks>
            /// Sets the {TagEditor}.TagsList property.
            /// </remarks>
            public HtmlGenericControl TagsList
            {
                get
                {
                    if (this.tagsList == null)
                    {
                        // CreateChildControls adds one li per tag already attached to the content
                        // item. Each li has a remove link whose onclick passes that li to
                        // RemoveTag.
                        this.tagsList = (HtmlGenericControl)base.FindRequiredControl<Control>("tagsList");
                    }
                    return this.tagsList;
                }
            }
            
            ///<summary>
            /// Hidden field containing the current value for each tag in the TagsList container.
            /// </summary>
            public HiddenField SelectedTags
            {
                get 
                {
                    if (this.selectedTags == null)
                    {
                        // Holds the attached tag names as "name;" segments, for example
                        // "news;sport;". SelectedTags_ValueChanged parses this value back into the
                        // tags list on postback.
                        this.selectedTags = (HiddenField)base.FindRequiredControl<Control>("selectedTags");
                    }
                    return selectedTags;
                }
            }

            ///<summary>
            /// Hidden field containing the list of all tags. Used for autocompletion of tags.
            /// </summary>
            public HiddenField AllTagsAutoComplete
            {
                get 
                {
                    if (this.allTagsAutoComplete == null)
                    {
                        // BindAllTags fills this field with every listed tag name, each followed
                        // by a semicolon. Its ClientID is the last argument of TagEditor.Create.
                        this.allTagsAutoComplete = (HiddenField)base.FindRequiredControl<Control>("allTagsAutoComplete");
                    }
                    return this.allTagsAutoComplete;
                }
            }
        }



        ///<summary>
        /// The default TagEditor template.
        /// </summary>
        private class DefaultTemplate : System.Web.UI.ITemplate
        {
            #region ITemplate Members

            /// <summary>
            /// Builds the default layout. Every ID assigned here matches a lookup in
            /// TagEditorContainer, so a replacement template must use the same IDs with compatible
            /// control types. The order is: an intro label, then tagsList, then newTagPanel. That
            /// panel holds the name box, the add link, the two list toggles, the two list panels
            /// and the close link. After it come showNewTagPanel and the two hidden fields, outside
            /// the panel.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                Label label = new Label();
                label.Text = Telerik.Cms.Engine.Resources.Messages.ThisContentIsTaggedWith;
                container.Controls.Add(label);

                HtmlGenericControl tagsList = new HtmlGenericControl("ul");
                // The ID is what TagEditorContainer.TagsList searches for once the control is
                // inside the container.
                tagsList.ID = "tagsList";

                container.Controls.Add(tagsList);

                HtmlGenericControl br = new HtmlGenericControl("br");
                container.Controls.Add(br);
                br = new HtmlGenericControl("br");
                container.Controls.Add(br);


                Panel panel = new Panel();
                panel.ID = "newTagPanel";
                
                Label addTagLabel = new Label();
                addTagLabel.Text = Telerik.Cms.Engine.Resources.Messages.AddANewTag;
                panel.Controls.Add(addTagLabel);

                TextBox tagName = new TextBox();
                tagName.ID = "tagName";
                panel.Controls.Add(tagName);

                LinkButton addTag = new LinkButton();
                addTag.ID = "addTag";
                addTag.Text = Telerik.Cms.Engine.Resources.Messages.Add;
                panel.Controls.Add(addTag);

                br = new HtmlGenericControl("br");

                panel.Controls.Add(br);
                br = new HtmlGenericControl("br");
                panel.Controls.Add(br);


                // The toggles are LinkButtons, one of the three types CreateChildControls accepts.
                // Their postbacks are cancelled there by onclick handlers that return false.
                LinkButton showYourTags = new LinkButton();
                showYourTags.ID = "showYourTags";
                showYourTags.Text = Telerik.Cms.Engine.Resources.Messages.YourTags;
                panel.Controls.Add(showYourTags);

                Literal separator = new Literal();
                separator.Text = " | ";
                panel.Controls.Add(separator);

                LinkButton showAllTags = new LinkButton();
                showAllTags.ID = "showAllTags";
                showAllTags.Text = Telerik.Cms.Engine.Resources.Messages.AllTags;
                panel.Controls.Add(showAllTags);

                br = new HtmlGenericControl("br");
                panel.Controls.Add(br);

                Panel yourTagsPanel = new Panel();
                yourTagsPanel.ID = "yourTagsPanel";

                HtmlGenericControl label1 = new HtmlGenericControl("strong");
                label1.InnerHtml = Telerik.Cms.Engine.Resources.Messages.YourTags;
                yourTagsPanel.Controls.Add(label1);

                HtmlGenericControl yourTagsList = new HtmlGenericControl("ul");
                yourTagsList.ID = "yourTagsList";
                yourTagsPanel.Controls.Add(yourTagsList);

                panel.Controls.Add(yourTagsPanel);


                Panel allTagspanel = new Panel();
                allTagspanel.ID = "allTagsPanel";
                label1 = new HtmlGenericControl("strong");
                label1.InnerHtml = Telerik.Cms.Engine.Resources.Messages.AllTags;
                allTagspanel.Controls.Add(label1);

                HtmlGenericControl allTagsList = new HtmlGenericControl("ul");
                allTagsList.ID = "allTagsList";
                allTagspanel.Controls.Add(allTagsList);

                panel.Controls.Add(allTagspanel);


                br = new HtmlGenericControl("br");
                panel.Controls.Add(br);


                LinkButton closeNewTagPanel = new LinkButton();
                closeNewTagPanel.ID = "closeNewTagPanel";
                closeNewTagPanel.Text = Telerik.Cms.Engine.Resources.Messages.Close;
                panel.Controls.Add(closeNewTagPanel);

                container.Controls.Add(panel);

                // This button sits outside newTagPanel, so it stays visible while OnPreRender
                // keeps that panel hidden.
                LinkButton showNewTagPanel = new LinkButton();
                showNewTagPanel.ID = "showNewTagPanel";
                showNewTagPanel.Text = Telerik.Cms.Engine.Resources.Messages.AddANewTag;
                container.Controls.Add(showNewTagPanel);


                // The template leaves both hidden fields empty. CreateChildControls and
                // BindAllTags fill them after instantiation.
                HiddenField selectedTags = new HiddenField();
                selectedTags.ID = "selectedTags";
                container.Controls.Add(selectedTags);


                HiddenField allTagsAutoComplete = new HiddenField();
                allTagsAutoComplete.ID = "allTagsAutoComplete";
                container.Controls.Add(allTagsAutoComplete);
            }

            #endregion
        } 


        /// <summary>
        /// Created in CreateChildControls for the current providerName and reused while the
        /// provider names match. BindMyTags, BindAllTags and SaveTags all call it, so it must have
        /// been created first.
        /// </summary>
        private ContentManager manager;

        /// <summary>
        /// Must be set before child controls are created, because CreateChildControls passes it to
        /// the ContentManager constructor. It is restored from control state on postback.
        /// </summary>
        private string providerName;

        private TagEditorContainer container;

        /// <summary>
        /// Set on the first CreateChildControls call and kept for later calls on the same instance,
        /// so the provider's template file is checked only while this is still null.
        /// </summary>
        private System.Web.UI.ITemplate template;

        /// <summary>
        /// Tag names chosen by the user. They are built from SelectedTags by
        /// SelectedTags_ValueChanged and carried between postbacks in control state. The field is
        /// null until that handler runs or control state restores it.
        /// </summary>
        private List<string> tags;

        /// <summary>
        /// While this is Guid.Empty, CreateChildControls lists no attached tags and seeds
        /// SelectedTags with nothing.
        /// </summary>
        private Guid contentId;

        /// <summary>
        /// Don't allow the setting of the tag.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            // The outer element is fixed to a div.
            get { return HtmlTextWriterTag.Div; }
        }
        /// <summary>
        /// Overrides the base implementation.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Writes only the id attribute and skips the base call, so CssClass, Style and
            // Attributes set on this control are not written to the div.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
        }

        /// <summary>
        /// Override the base implementation.
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // The wrapper div is written only when there are child controls. CreateChildControls
            // adds the container as the single child.
            if (this.Controls.Count > 0)
            {
                base.RenderBeginTag(writer);
            }
        }

        /// <summary>
        /// Override the base implementation.
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // Uses the same test as RenderBeginTag, so an end tag is written exactly when a begin
            // tag was.
            if (this.Controls.Count > 0)
            {
                base.RenderEndTag(writer);
            }
        }

        /// <summary>
        /// Override the base implementation.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                // Registering makes ASP.NET call SaveControlState and LoadControlState for this
                // control. That keeps the provider, tags and content id even when view state is
                // disabled.
                this.Page.RegisterRequiresControlState(this);
            }
        }
        
        /// <summary>
        /// Override the base implementation and return the custom control state.
        /// </summary>
        /// <returns></returns>
        protected override object SaveControlState()
        {
            // The element order is the contract with LoadControlState: index 0 is the provider
            // name, 1 the tag list and 2 the content id.
            return new object[3] { this.providerName, this.tags, this.contentId };
        }

        /// <summary>
        /// Override the base implementation.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // The casts assume the three-element array built by SaveControlState. Any other
                // shape throws InvalidCastException or IndexOutOfRangeException.
                object[] state = (object[]) savedState;
                this.providerName = (string) state[0];
                this.tags = (List<string>) state[1];
                this.contentId = (Guid) state[2];
            }
        }

        /// <summary>
        /// Register the CSS and JS scripts.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Nothing is registered or hidden until the container exists, because every argument
            // below comes from its controls.
            if (this.Page != null && this.container != null)
            {
                // Loads the embedded TagEditor.js resource under this type's assembly.
                this.Page.ClientScript.RegisterClientScriptResource(typeof(TagEditor), "Telerik.Cms.Engine.Resources.TagEditor.js");

                // Each include is keyed. If another control on the page already registered the
                // same key, the script is not added a second time.
                if (!this.Page.ClientScript.IsClientScriptIncludeRegistered("Sitefinity"))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(
                        "Sitefinity",
                        this.Page.ResolveUrl("~/Sitefinity/Admin/Scripts/Library/sitefinity.js"));
                }
                if (!this.Page.ClientScript.IsClientScriptIncludeRegistered("ColorLibrary"))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(
                        "ColorLibrary",
                        this.Page.ResolveUrl("~/Sitefinity/Admin/Scripts/Library/colorLibrary.js"));
                }

                if (!this.Page.ClientScript.IsClientScriptIncludeRegistered("FadeFromYellow"))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(
                        "FadeFromYellow",
                        this.Page.ResolveUrl("~/Sitefinity/Admin/Scripts/fadeFromYellow.js"));
                }

                // Passes eleven client IDs in a fixed order: the editor, new tag panel, show
                // button, your tags panel, all tags panel, name box, tags list, selected tags
                // field, your tags list, all tags list and autocomplete field. Reordering them
                // changes which element each position refers to. The final true makes ASP.NET wrap
                // the call in script tags.
                this.Page.ClientScript.RegisterStartupScript(typeof(TagEditor), "create",
                    String.Format("TagEditor.Create('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}');",
                                  this.ClientID,
                                  this.container.NewTagPanel.ClientID,
                                  ((Control)this.container.ShowNewTagPanel).ClientID,
                                  this.container.YourTagsPanel.ClientID,
                                  this.container.AllTagsPanel.ClientID,
                                  ((Control)this.container.TagName).ClientID,
                                  this.container.TagsList.ClientID,
                                  this.container.SelectedTags.ClientID,
                                  this.container.YourTagsList.ClientID,
                                  this.container.AllTagsList.ClientID,
                                  this.container.AllTagsAutoComplete.ClientID), true);
                // hide panels
                this.container.NewTagPanel.Style["display"] = "none";
                // Set on every render, so after any postback the editor comes back with all three
                // panels closed, whatever was open on the client.
                this.container.YourTagsPanel.Style["display"] = "none";
                this.container.AllTagsPanel.Style["display"] = "none";
            }
        }

        /// <summary>
        /// Override the UserControl implementation.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first keeps a repeated call from stacking a second container. The new
            // container also starts with empty lookup caches and empty hidden fields.
            this.Controls.Clear();
            this.container = new TagEditorContainer(this);

            // The manager is rebuilt when the provider name differs from the one it was made with,
            // for example after control state restored another name.
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
            {
                this.manager = new ContentManager(this.providerName);
            }

            // check to see if this this provider's template is not overridden and the control has it's default value
            if (this.template == null)
            {
                if (this.Page != null)
                {
                    // The provider supplies a virtual path. MapPath turns it into a physical path
                    // for the existence check, and only a file that exists is loaded as the
                    // template.
                    string tagEditorTemplate = this.manager.Provider.TagEditorTemplate;

                    // try loading the Tag Editor ascx 
                    if (File.Exists(this.Page.MapPath(tagEditorTemplate)))
                    {
                        this.template = this.Page.LoadTemplate(tagEditorTemplate);
                    }
                }

                // Reached when the page is null or the provider's template file does not exist.
                if (this.template == null)
                {
                    this.template = new TagEditor.DefaultTemplate();
                }
            }

            // Instantiating fills the container, so the lookups that follow find the template's
            // controls. Each of the five buttons then gets an onclick that calls a client function
            // and returns false, which cancels its postback. LinkButton, Button and ImageButton
            // are tested separately because none of them derives from another. Any other type ends
            // the request with an exception.
            this.template.InstantiateIn(this.container);

            // set client side behaviour and verify the correctness of all client side events!
            
            if (this.container.ShowNewTagPanel is LinkButton)
            {
                (this.container.ShowNewTagPanel as LinkButton).Attributes.Add ("onclick", "OnShowNewTagPanel(); return false;");
            }
            else if (this.container.ShowNewTagPanel is Button)
            {
                (this.container.ShowNewTagPanel as Button).Attributes.Add("onclick", "OnShowNewTagPanel(); return false;");
            }
            else if (this.container.ShowNewTagPanel is ImageButton)
            {
                (this.container.ShowNewTagPanel as ImageButton).Attributes.Add("onclick", "OnShowNewTagPanel(); return false;");
            }
            else
            {
                // A control that passes the IButtonControl cast but is not one of the three tested
                // types reaches this throw during child creation.
                throw new Exception("showNewTagPanel must be of type 'LinkButton', 'Button' or 'ImageButton'");
            }


            if (this.container.CloseNewTagPanel is LinkButton)
            {
                (this.container.CloseNewTagPanel as LinkButton).Attributes.Add("onclick", "OnCloseNewTagPanel(); return false;");
            }
            else if (this.container.CloseNewTagPanel is Button)
            {
                (this.container.CloseNewTagPanel as Button).Attributes.Add("onclick", "OnCloseNewTagPanel(); return false;");
            }
            else if (this.container.CloseNewTagPanel is ImageButton)
            {
                (this.container.CloseNewTagPanel as ImageButton).Attributes.Add("onclick", "OnCloseNewTagPanel(); return false;");
            }
            else
            {
                throw new Exception("closeNewTagPanel must be of type 'LinkButton', 'Button' or 'ImageButton'");
            }


            if (this.container.ShowYourTags is LinkButton)
            {
                (this.container.ShowYourTags as LinkButton).Attributes.Add("onclick", "OnShowYourTags(); return false;");
            }
            else if (this.container.ShowYourTags is Button)
            {
                (this.container.ShowYourTags as Button).Attributes.Add("onclick", "OnShowYourTags(); return false;");
            }
            else if (this.container.ShowYourTags is ImageButton)
            {
                (this.container.ShowYourTags as ImageButton).Attributes.Add("onclick", "OnShowYourTags(); return false;");
            }
            else
            {
                throw new Exception("showYourTags must be of type 'LinkButton', 'Button' or 'ImageButton'");
            }

            if (this.container.ShowAllTags is LinkButton)
            {
                (this.container.ShowAllTags as LinkButton).Attributes.Add("onclick", "OnShowAllTags(); return false;");
            }
            else if (this.container.ShowAllTags is Button)
            {
                (this.container.ShowAllTags as Button).Attributes.Add("onclick", "OnShowAllTags(); return false;");
            }
            else if (this.container.ShowAllTags is ImageButton)
            {
                (this.container.ShowAllTags as ImageButton).Attributes.Add("onclick", "OnShowAllTags(); return false;");
            }
            else
            {
                throw new Exception("showAllTags must be of type 'LinkButton', 'Button' or 'ImageButton'");
            }
            
            // On the server, tags is built only from the selectedTags field, so a tag added on the
            // client is saved only if that field carries it.
            if (this.container.AddTag is LinkButton)
            {
                (this.container.AddTag as LinkButton).Attributes.Add("onclick", "AddTag(); return false;");
            }
            else if (this.container.AddTag is Button)
            {
                (this.container.AddTag as Button).Attributes.Add("onclick", "AddTag(); return false;");
            }
            else if (this.container.AddTag is ImageButton)
            {
                (this.container.AddTag as ImageButton).Attributes.Add("onclick", "AddTag(); return false;");
            }
            else
            {
                throw new Exception("addTag must be of type 'LinkButton', 'Button' or 'ImageButton'");
            }

            #region Add Tags for this content

            // add the tags for this content item
            if (this.contentId != Guid.Empty)
            {
                // Lists the tags already stored for this item. Each one becomes an li in TagsList
                // and a "name;" segment in SelectedTags, so tags news and sport give the field
                // "news;sport;".
                IList tags = manager.GetTags(this.contentId);

                foreach (ITag tag in tags)
                {
                    HtmlGenericControl li = new HtmlGenericControl("li");
                    li.ID = "tag" + tag.TagName;

                    Label label = new Label();
                    // The name is HTML-encoded for display. The onclick below uses EscapeJs
                    // instead, because there the name sits inside a single-quoted JavaScript
                    // string.
                    label.Text = HttpUtility.HtmlEncode(tag.TagName) + " ";
                    li.Controls.Add(label);

                    HyperLink link = new HyperLink();
                    link.Text = "remove";
                    link.NavigateUrl = "#";
                    // RemoveTag receives the li element, which is the link's parent node, together
                    // with the escaped name.
                    link.Attributes.Add("onclick", "RemoveTag(this.parentNode,'" + EscapeJs(tag.TagName) + "'); return false;");
                    li.Controls.Add(link);

                    this.container.TagsList.Controls.Add(li);

                    this.container.SelectedTags.Value += tag.TagName + ";";

                }
            }

            #endregion

            // HiddenField raises ValueChanged on postback only when the posted value differs from
            // the value seeded above. So tags is replaced only when the client changed the field;
            // otherwise it keeps the value from control state.
            this.container.SelectedTags.ValueChanged += new EventHandler(this.SelectedTags_ValueChanged);

            // The container is added after the handler is attached and the attached tags are
            // listed.
            this.Controls.Add(this.container);

            // BindAllTags also fills the autocomplete field as it lists each tag.
            this.BindMyTags();
            this.BindAllTags();

            this.container.AllTagsAutoComplete.Value.TrimEnd(new char[] { ';' });
        }

        /// <summary>
        /// Makes a tag name usable inside a single-quoted JavaScript literal. Backslashes are
        /// doubled before quotes are escaped, so the backslash added in front of a quote is not
        /// doubled again: it's becomes it\'s, and a\b becomes a\\b. A null value is returned
        /// unchanged.
        /// </summary>
        private static string EscapeJs(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void BindMyTags()
        {
            // Asks the manager for the current user's tags with sort field TagName. It adds one li
            // per tag to YourTagsList, each holding an empty span and a link. The link's onclick
            // calls AddTagFromList with the escaped name and returns false, so the "#" URL is not
            // followed. A null result leaves the list empty.
            IList tags = manager.GetTags(SecurityManager.GetCurrentUserName(), "TagName", true);

            if (tags != null)
            {
                foreach (ITag tag in tags)
                {
                    HtmlGenericControl li = new HtmlGenericControl("li");

                    HtmlGenericControl span = new HtmlGenericControl("span");
                    li.Controls.Add(span);

                    HyperLink link = new HyperLink();
                    link.Text = HttpUtility.HtmlEncode(tag.TagName);
                    link.NavigateUrl = "#";
                    link.Attributes.Add("onclick", "AddTagFromList('" + EscapeJs(tag.TagName) + "'); return false;");
                    li.Controls.Add(link);

                    this.container.YourTagsList.Controls.Add(li);
                }
            }
        }

        private void BindAllTags()
        {
            // Builds the same markup as BindMyTags into AllTagsList. It also appends each name
            // plus a semicolon to AllTagsAutoComplete, so tags a and b give "a;b;".
            IList tags = manager.GetTags(string.Empty, "TagName", true);

            foreach (ITag tag in tags)
            {
                HtmlGenericControl li = new HtmlGenericControl("li");

                HtmlGenericControl span = new HtmlGenericControl("span");
                li.Controls.Add(span);

                HyperLink link = new HyperLink();
                link.Text = HttpUtility.HtmlEncode(tag.TagName);
                link.NavigateUrl = "#";
                link.Attributes.Add("onclick", "AddTagFromList('" + EscapeJs(tag.TagName) + "'); return false;");
                li.Controls.Add(link);

                this.container.AllTagsList.Controls.Add(li);
                this.container.AllTagsAutoComplete.Value += tag.TagName + ";";
            }
        }

        private void SelectedTags_ValueChanged(object sender, EventArgs e)
        {
            // Rebuilds tags from scratch by splitting on semicolons and skipping empty pieces. For
            // example, "news;sport;" splits into news, sport and an empty string, which gives a
            // two-item list. Names are neither trimmed nor deduplicated.
            this.tags = new List<string>();
            string[] tagsArray = this.container.SelectedTags.Value.Split(';');
            for (int i = 0; i < tagsArray.Length; i++)
            {
                if (!string.IsNullOrEmpty(tagsArray[i]))
                {
                    this.tags.Add(tagsArray[i]);
                }
            }
        } 

        #region ITagEditor Members

        ///<summary>
        /// The name, used to specify the provider used by the Engine Control.
        /// It is used to create an instance of a ContentManager.
        ///</summary>
        public string ProviderName
        {
            get { return this.providerName; }
            // Read by CreateChildControls, so changing it after child controls exist takes effect
            // only on the next CreateChildControls call.
            set { this.providerName = value; }
        }

        ///<summary>
        /// Gets or sets the id of the Content item.
        ///</summary>
        public Guid ContentId
        {
            get { return this.contentId; }
            // The value is kept in control state, so it survives postbacks once set.
            set { this.contentId = value; }
        }


        /// <summary>
        /// Hands the manager the tag list, taken from this postback's ValueChanged or from control
        /// state. It uses the contentId argument, not the ContentId property. The manager must
        /// already have been created by CreateChildControls.
        /// </summary>
        public void SaveTags(Guid contentId)
        {
            this.manager.SaveTags(contentId, this.tags);
        }
 
        #endregion
    }
}
