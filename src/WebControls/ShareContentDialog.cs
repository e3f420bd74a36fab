using System;
using System.Configuration.Provider;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Represents a composite control that contains the Template used in the two-step short 
    /// content insertion dialog in the backend.
    /// </summary>
    public class ShareContentDialog:CompositeControl
    {
        /// <summary>
        /// Represents the name of the embedded widget dialog layout. Needed for retrieving the template instances.
        /// </summary>
        private const string ShareContentDialogTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.NewContentDialog.ascx";

        /// <summary>
        /// Event handler to be fired when the dialog has been saved.
        /// </summary>
        private EventHandler<EventArgs> changed;

        /// <summary>
        /// Either display or hide the content of the dialog, based upon whether a provider name has been supplied.
        /// </summary>
        private bool shown;

        /// <summary>
        /// The name of the current content provider used by this container. Used to obtain the manager for it
        /// so as to create the corresponding contents to be bound. 
        /// </summary>
        private string providerName;

        /// <summary>
        /// A helper manager to access the selected content provider.
        /// </summary>
        private ContentManager manager;

        /// <summary>
        /// Represents the widget dialog layout template.
        /// </summary>
        private ITemplate dialogTemplate;

        /// <summary>
        /// Indicates whether the layout template was assigned through the DialogTemplate setter.
        /// </summary>
        private bool dialogTemplateAssigned;

        /// <summary>
        /// Holds the path to the file with the widget dialog layout template.
        /// </summary>
        private string dialogTemplatePath;

        /// <summary>
        /// Holds an instance of a container in which the dialog layout template has been instantiated.
        /// </summary>
        private GenericContainer container;

        /// <summary>
        /// The path to the template used to display the dialog.
        /// </summary>
        [WebSysTemplate(ShareContentDialogTemplateName, "ShareContentDialog_Desc", "/Generic_Content", false, "2009-01-31")]
        public virtual string DialogTemplatePath
        {
            get
            {
                return this.dialogTemplatePath;
            }

            set
            {
                this.dialogTemplatePath = value;
            }
        }

        /// <summary>
        /// Gets the path to the default template that will be used in displaying the dialog
        /// </summary>
        /// <value>The name of the template.</value>
        protected virtual string DialogTemplateName
        {
            get
            {
                return ShareContentDialogTemplateName;
            }
        }

        /// <summary>
        /// Gets the template that is bound to the ShareContentDialog along with the fields that will hold the values.
        /// </summary>
        public ITemplate DialogTemplate
        {
            get
            {
                // The provider's own layout template takes precedence. The path and embedded-name
                // lookup is used only when the provider supplies none. The result is cached until
                // CreateChildControls clears it.
                if (this.dialogTemplate == null)
                {
                    this.dialogTemplate = this.Manager.Provider.ShareContentDialogLayoutTemplate;
                }

                if (this.dialogTemplate == null)
                {
                    this.dialogTemplate = ControlUtils.GetTemplate(DialogTemplatePath, DialogTemplateName, GetType(), GetType(), GetType(), this.providerName);
                }

                return
                    this.dialogTemplate;
            }

            set
            {
                this.dialogTemplate = value;
                this.dialogTemplateAssigned = value != null;
            }
        }

        /// <summary>
        /// Container instance to be used to get the appropriate controls from within the layout template.
        /// </summary>
        /// <value>The container.</value>
        protected virtual GenericContainer Container
        {
            get
            {
                if (this.container == null)
                {
                    this.container = new GenericContainer();
                    // The template is instantiated once per container. Because CreateChildControls
                    // resets the container, a changed provider gets freshly built fields.
                    this.DialogTemplate.InstantiateIn(this.container);
                }

                return
                    this.container;
            }
        }

        /// <summary>
        /// Gets the manager for the specified content provider. Used to obtain the actual contents that will be inserted in the document.
        /// </summary>
        /// <value>The manager.</value>
        protected virtual ContentManager Manager
        {
            get
            {
                if (this.manager == null)
                {
                    // The manager is bound to the provider name current at first access.
                    // CreateChildControls replaces it when that name later differs.
                    this.manager = new ContentManager(this.providerName);
                }

                return
                    this.manager;
            }
        }

        /// <summary>
        /// Gets the meta fields control that shows the appropriate fields for the selected provider name.
        /// </summary>
        /// <value>The meta fields.</value>
        protected virtual ContentMetaFields MetaFields
        {
            get
            {
                return
                    this.Container.GetControl<ContentMetaFields>("contentMetaFields", true);
            }
        }

        /// <summary>
        /// Gets the Save button.
        /// </summary>
        /// <value>The save button.</value>
        protected virtual IButtonControl SaveButton
        {
            get
            {
                return
                    this.Container.GetControl<IButtonControl>("saveButton", true);
            }
        }

        protected virtual Control Separator1
        {
            get
            {
                return this.Container.GetControl<Control>("separator1", false);
            }
        }

        /// <summary>
        /// Gets the Cancel button.
        /// </summary>
        /// <value>The cancel button.</value>
        protected virtual IButtonControl CancelButton
        {
            get
            {
                return
                    this.Container.GetControl<IButtonControl>("cancelButton", true);
            }
        }
          
        /// <summary>
        /// Gets the Back button.
        /// </summary>
        /// <value>The back button.</value>
        protected virtual IButtonControl BackButton
        {
            get
            {
                return
                    this.Container.GetControl<IButtonControl>("backButton", false);
            }
        }

        protected virtual ListControl ProvidersList
        {
            get
            {
                return this.Container.GetControl<ListControl>("providersList", true);
            }
        }

        /// <summary>
        /// Overridden not to render an opening tag.
        /// </summary>
        /// <param name="writer">The respective <see cref="T:System.Web.UI.HtmlTextWriter"></see> that renders the markup content to the browser.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Overridden not to render a closing tag.
        /// </summary>
        /// <param name="writer">The respective <see cref="T:System.Web.UI.HtmlTextWriter"></see> that renders the markup content to the browser.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Registering for control state makes the provider name and the visibility flag
                // survive postbacks. Without it, LoadControlState is never called and the dialog
                // would close after every round trip.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Restores the control-state information from a previous page request that was saved by the <see cref="M:System.Web.UI.Control.SaveControlState"></see> method.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Object"></see> that represents the control state to be restored.</param>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // The slot order must match SaveControlState: index 0 holds the provider name and
                // index 1 holds the shown flag.
                var state = (object[])savedState;
                this.providerName = (string)state[0];
                this.shown = (bool)state[1];
            }
        }

        /// <summary>
        /// Saves the control state of the dialog.
        /// </summary>
        /// <returns>
        /// Returns the server control's current state.
        /// </returns>
        protected override object SaveControlState()
        {
            return new object[] { this.providerName, this.shown };
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The old children and the cached container are discarded, as is the cached template
            // unless one was assigned explicitly, so the next access rebuilds them rather than
            // reusing the previous ones.
            this.Controls.Clear();
            this.container = null;
            if (!this.dialogTemplateAssigned)
            {
                this.dialogTemplate = null;
            }

            // While hidden, the dialog has no child controls and renders nothing.
            if (!shown)
            {
                return;
            }

            // The provider can change through Show or the list selection between requests, so a
            // manager for a different provider is replaced.
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
            {
                this.manager = new ContentManager(this.providerName);
            }

            // The provider is already fixed by this point, so the selection list is not shown.
            this.ProvidersList.Visible = false;
            this.MetaFields.ProviderName = this.providerName;
            this.SaveButton.CommandName = "Save";
            // Handlers are attached each time the children are built. Each build uses a new
            // container, so a given button is subscribed only once.
            this.SaveButton.Command += this.Button_Command;
            this.CancelButton.CommandName = "Cancel";
            this.CancelButton.Command += this.Button_Command;

            // The back button is optional in the template and may be absent.
            if (this.BackButton != null)
            {
                // Back is treated exactly like Cancel and closes the dialog without saving.
                this.BackButton.CommandName = "Cancel";
                this.BackButton.Command += this.Button_Command;
            }

            this.Controls.Add(this.Container);
        }


        /// <summary>
        /// Displays the dialog using the specified provider.
        /// </summary>
        /// <param name="provider">Name of the provider.</param>
        public void Show(string provider)
        {
            this.shown = true;
            this.providerName = provider;
            // Clearing this flag forces CreateChildControls to run again, so the dialog is rebuilt
            // for the new provider.
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// Hides the dialog.
        /// </summary>
        public void Hide()
        {
            this.shown = false;
            this.providerName = null;
            // Clearing the flag drops the current children. The empty rebuild then renders
            // nothing.
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// Handles the Command event of the button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs" /> instance containing the event data.</param>
        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Save":
                    if (this.changed != null)
                    {
                        // The meta fields control is passed as the sender so that subscribers can
                        // read the values the editor entered.
                        changed(this.MetaFields, EventArgs.Empty);
                    }

                    // The dialog closes only after every subscriber has run.
                    this.Hide();
                    break;
                case "Cancel":
                    this.Hide();
                    break;
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the list control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void list_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the provider changes here. Visibility stays as it was, and the children are
            // rebuilt for the newly selected provider.
            this.providerName = ((ListControl)sender).SelectedValue;
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// Event fired when the dialog has been saved.
        /// </summary>
        public event EventHandler<EventArgs> Changed
        {
            add
            {
                this.changed += value;
            }

            remove
            {
                this.changed -= value;
            }
        }
    }
}
