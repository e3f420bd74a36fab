/*
 * Edits how a content item behaves: auto mode, or master mode with a single-item URL. The choice
 * is made through two radio buttons, a URL text box and a picker link, all loaded from an .ascx
 * template. The template is resolved from TemplatePath or an embedded default and instantiated
 * lazily into Container the first time any child-control property is read. CreateChildControls
 * wires the change handlers and a PropertyEditorDialog for the picker. Every change path builds a
 * BehaviorSettingEventArgs through GetArgs and hands it to OnChanged, which raises Changed and
 * bubbles the same args to parent controls.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;

namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
    /// <summary>
    /// Displays differetn options for programming controls for cms item behavior
    /// </summary>
    public class BehaviorSetting : CompositeControl
    {
        #region Constants

        /// <summary>
        /// Embedded-resource name of the default template; it is also passed to the WebSysTemplate
        /// attribute on TemplatePath.
        /// </summary>
        const string BehaviorSettingTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.BehaviorSettingTemplate.ascx";

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets a path to .ascx template that will be rendered as a container for the behavior controls.
        /// </summary>
        [WebSysTemplate(BehaviorSettingTemplateName, "BehaviorSetting_Desc", "/Generic_Content", false, "2009-01-31")]
        public virtual string TemplatePath
        {
            get
            {
                return this.layoutTemplatePath;
            }
            set
            {
                this.layoutTemplatePath = value;
            }
        }

        /// <summary>
        /// Gets the name of the default programming template that will be used for rendering the behavior controls 
        /// in case <see cref="TemplatePath"/> is not set.
        /// </summary>
        /// <value>The name of the layout template.</value>
        protected virtual string LayoutTemplateName
        {
            get
            {
                return BehaviorSettingTemplateName;
            }
        }

        /// <summary>
        /// Gets or sets a .ascx template that will be used to render the behavior controls
        /// </summary>
        /// <remarks> If the <see cref="TemplatePath"/> is set, setting the template has no effect.</remarks>
        public ITemplate Template
        {
            get
            {
                // Resolved once and cached, so changing TemplatePath after the first read does not
                // replace an already resolved template.
                if (this.template == null)
                {
                    this.template = ControlUtils.GetTemplate(this.TemplatePath, this.LayoutTemplateName, this.GetType(), this.GetType(), this.GetType(), string.Empty);
                }

                return this.template;
            }
            set
            {
                this.template = value;
            }
        }

        /// <summary>
        /// A missing ViewState entry means true, so a new instance starts in auto mode with the URL
        /// box disabled.
        /// </summary>
        public bool AutoModeIsDefault
        {
            get
            {
                object obj = ViewState["AutoModeIsDefault"];

                if (obj == null)
                    return true;

                return (bool)ViewState["AutoModeIsDefault"];
            }
            set
            {
                ViewState["AutoModeIsDefault"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value for the user mode setting.
        /// </summary>
        /// <value>The user mode.</value>
        public UserModes UserMode
        {
            // Reads only the auto radio: when it is unchecked, including when neither radio is
            // checked, the result is Master.
            get
            {
                EnsureChildControls();

                if (this.AutoModeRadio.Checked)
                    return UserModes.Auto;
                else
                    return UserModes.Master;
            }
            set
            {
                EnsureChildControls();

                // Auto checks the auto radio, clears the list radio and disables the URL box;
                // Master does the opposite. CustomUserModeLogic runs last, so subclasses see the
                // radios already updated.
                bool isAutoMode = value == UserModes.Auto;

                this.AutoModeRadio.Checked = isAutoMode;
                this.SingleItemUrlText.Enabled = !isAutoMode;
                this.ListModeRadio.Checked = !isAutoMode;

                this.CustomUserModeLogic(value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the single item url.
        /// </summary>
        /// <value>The single item url.</value>
        public virtual string SingleItemUrl
        {
            get
            {
                EnsureChildControls();

                // Non-empty text box text wins and the stored field is the fallback. Field "a"
                // with box "" gives "a"; field "a" with box "b" gives "b".
                if (String.IsNullOrEmpty(this.SingleItemUrlText.Text))
                    return this.singleItemUrl;
                else
                    return this.SingleItemUrlText.Text;

            }
            set
            {
                EnsureChildControls();

                // Updates both the field, which is saved in control state, and the visible box, so
                // the getter returns the same value either way.
                this.singleItemUrl = value;
                this.SingleItemUrlText.Text = this.singleItemUrl;
            }
        }
        #endregion

        #region Public events
        /// <summary>
        /// Manages <see cref="BehaviorSetting"/>'s "Changed" event
        /// </summary>
        public event ChangedEventHandler Changed;

        /// <summary>
        /// Occurs when the setting is changed.
        /// </summary>
        public delegate void ChangedEventHandler(object sender, BehaviorSettingEventArgs args);

        #endregion

        #region Protected properties

        /// <summary>
        /// Empty hook called at the end of the UserMode setter.
        /// </summary>
        protected virtual void CustomUserModeLogic(UserModes mode)
        {
        }

        protected Telerik.Cms.Web.UI.GenericContainer Container
        {
            get
            {
                // The template is instantiated only once; every child-control getter goes through
                // here, so the first read of any of them builds the whole template.
                if (this.container == null)
                {
                    // Load template controls
                    this.container = new Telerik.Cms.Web.UI.GenericContainer();
                    this.Template.InstantiateIn(this.container);
                }

                return this.container;
            }
        }
        
        protected virtual RadioButton AutoModeRadio
        {
            get 
            {
                // Looks up the control by ID in the instantiated template, so a replacement
                // template must use the IDs autoModeRadio, listModeRadio, singleItemUrl and
                // picker.
                return this.Container.GetControl<RadioButton>("autoModeRadio", true); 
            }
        }
       
        protected virtual RadioButton ListModeRadio
        {
            get 
            {
                return this.Container.GetControl<RadioButton>("listModeRadio", true); 
            }
        }

        protected virtual TextBox SingleItemUrlText
        {
            get
            {
                return this.Container.GetControl<TextBox>("singleItemUrl", true);
            }
        }

        protected virtual LinkButton Picker
        {
            get
            {
                return this.Container.GetControl<LinkButton>("picker", true);
            }
        }
#endregion

        #region Protected methods

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // Slot 0 holds singleItemUrl, matching SaveControlState; a null state leaves the
                // field at its initial empty string.
                object[] ctState = (object[])savedState;

                this.singleItemUrl = (string)ctState[0];

            }
        }

        protected override object SaveControlState()
        {
            object[] ctState = new object[1];

            ctState[0] = this.singleItemUrl;

            return ctState;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Skips the wiring when the template was never instantiated, so prerender does not
            // build it just to set attributes.
            if (this.container != null && this.Page != null)
            {
                // The group name includes ClientID so that two BehaviorSetting instances on one
                // page keep separate radio groups.
                this.AutoModeRadio.GroupName = String.Format("behaviorMode{0}", this.ClientID);
                this.ListModeRadio.GroupName = String.Format("behaviorMode{0}", this.ClientID);

                // Each radio gets two ToggleControlBasedOnCheckbox calls, one for the URL box and
                // one for the picker, and the second is appended with +=. Both radios pass
                // ListModeRadio's client ID, not their own.
                this.ListModeRadio.InputAttributes["onclick"] =
                    String.Format("ToggleControlBasedOnCheckbox('{0}','{1}');", this.SingleItemUrlText.ClientID, this.ListModeRadio.ClientID);
                this.ListModeRadio.InputAttributes["onclick"] +=
                    String.Format("ToggleControlBasedOnCheckbox('{0}','{1}');", this.Picker.ClientID, this.ListModeRadio.ClientID);
                this.AutoModeRadio.InputAttributes["onclick"] =
                    String.Format("ToggleControlBasedOnCheckbox('{0}','{1}');", this.SingleItemUrlText.ClientID, this.ListModeRadio.ClientID);
                this.AutoModeRadio.InputAttributes["onclick"] +=
                    String.Format("ToggleControlBasedOnCheckbox('{0}','{1}');", this.Picker.ClientID, this.ListModeRadio.ClientID);
            }

        }
        #endregion

        #region Private members
        protected override void CreateChildControls()
        {
            // Reading AutoModeRadio instantiates the template, which is why the container field
            // used further down is non-null. Only the auto radio is set from AutoModeIsDefault;
            // the list radio keeps whatever the template declares.
            this.AutoModeRadio.Checked = this.AutoModeIsDefault;
            this.SingleItemUrlText.Enabled = !this.AutoModeIsDefault;

            this.Picker.Command += new CommandEventHandler(Picker_Command);
            this.AutoModeRadio.CheckedChanged += new EventHandler(this.AutoModeRadio_CheckedChanged);
            this.ListModeRadio.CheckedChanged += new EventHandler(this.ListModeRadio_CheckedChanged);
            this.SingleItemUrlText.TextChanged += new EventHandler(this.SingleItemUrl_TextChanged);

            // The dialog reports picked values through PropertyChanged. It is added inside the
            // template container before that container is added to this control.
            this.editorDialog = new PropertyEditorDialog();
            this.editorDialog.TypeContainer = this;
            this.editorDialog.PropertyChanged += new PropertyValueChangedEventHandler(this.EditorDialog_PropertyChanged);
            container.Controls.Add(this.editorDialog);

            this.Controls.Add(container);
        }

        /// <summary>
        /// UserMode becomes its int value (Auto 0, Master 1). The URL is read straight from the
        /// text box, so an empty box yields an empty string even when the stored field holds a
        /// value.
        /// </summary>
        protected virtual BehaviorSettingEventArgs GetArgs()
        {
            return new BehaviorSettingEventArgs()
            {
                UserMode = (int) this.UserMode,
                SingleItemUrl = this.SingleItemUrlText.Text
            };
        }

        private void Picker_Command(object sender, CommandEventArgs e)
        {
            // Opens the dialog for the SingleItemUrl property with the CMS URL editor type, seeded
            // with the value the SingleItemUrl getter resolves.
            this.editorDialog.Show("SingleItemUrl", "Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms", this.SingleItemUrl, this);
        }

        private void EditorDialog_PropertyChanged(object source, PropertyValueChangedEventArgs e)
        {
            // Goes through the setter so that both the field and the text box hold the picked URL
            // before GetArgs reads the box.
            this.SingleItemUrl = e.PropertyValue.ToString();
            OnChanged(this.GetArgs());
        }

        protected virtual void AutoModeRadio_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChanged(this.GetArgs());
        }

        protected virtual void ListModeRadio_CheckedChanged(object sender, System.EventArgs e)
        {
            OnChanged(this.GetArgs());
        }

        protected virtual void SingleItemUrl_TextChanged(object sender, System.EventArgs e)
        {
            OnChanged(GetArgs());
        }

        /// <summary>
        /// Invokes every delegate invocation list enlisted to this event.  
        /// Call this method overriding it to inherit basic behavior.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If overriden method doesn't call base.OnChanged()
        /// on it's beginning the "Changed" event will not be raised
        /// </para>
        /// </remarks>
        protected virtual void OnChanged(BehaviorSettingEventArgs args)
        {
            if (this.Changed != null)
                this.Changed(this, args);

            // Bubbles the same args so a parent can react in OnBubbleEvent without subscribing to
            // Changed; this runs even when Changed has no subscribers.
            this.RaiseBubbleEvent(this, args);
        } // End of OnChanged

        #endregion

        #region Private members

        private string singleItemUrl = string.Empty;

        private System.Web.UI.ITemplate template;
        private string layoutTemplatePath;
        private Telerik.Cms.Web.UI.GenericContainer container;
        private PropertyEditorDialog editorDialog;

        public enum UserModes
        {
            Auto = 0,
            Master = 1,
        }
        #endregion
    }

    /// <summary>
    /// Carries the values built by GetArgs; UserMode holds the int of a UserModes value.
    /// </summary>
    public class BehaviorSettingEventArgs : EventArgs
    {
        public int UserMode
        {
            get
            {
                return this.userMode;
            }
            set
            {
                this.userMode = value;
            }
        }

        public string SingleItemUrl
        {
            get
            {
                return this.singleItemUrl;
            }
            set
            {
                this.singleItemUrl = value;
            }
        }

        public BehaviorSettingEventArgs()
        {
        }

        public BehaviorSettingEventArgs(int userMode, string singleItemUrl)
        {
            this.userMode = userMode;
            this.singleItemUrl = singleItemUrl;
        }

        private int userMode;
        private string singleItemUrl;
    }
}
