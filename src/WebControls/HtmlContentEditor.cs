using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine.Security;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Security;
using Telerik.Security.Permissions;
using Messages = Telerik.Cms.Engine.Resources.Messages;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Provides user interface (UI) for visual editing of string values using the specified UI type editor.
    /// </summary>
    [Obsolete("Use GenericContentDesigner instead.")]
    public class HtmlContentEditor : WebUITypeEditor<string>
    {
        /// <summary>
        /// Resource name of the embedded template; EditorTemplateName returns it and the
        /// WebSysTemplate attribute on EditorTemplatePath names it too, so both stay in step.
        /// </summary>
        private const string HtmlContentEditorTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.EditorTemplate.ascx";

        /// <summary>
        /// Guid.Empty means the editor holds inline HTML; any other value is the ID of a shared
        /// content item whose staged copy is being edited.
        /// </summary>
        private Guid contId;
        private string providerName;
        private ShareContentDialog shareDialog;
        private SelectContentDialog selectDialog;
        private ContentManager manager;
        private GenericContainer container;
        private ITemplate editorTemplate;
        private string editorTemplatePath;
        private IContent content;
        /// <summary>
        /// Set only after a text change on a shared item; Host_Saving persists the staged content
        /// only when this is true, and the share and select commands clear it.
        /// </summary>
        private bool commit = false;
        private bool canModify;
        /// <summary>
        /// True once a staged copy was opened for a user with modify rights; that staged copy must
        /// be released by CancelChanges if the edit is not saved.
        /// </summary>
        private bool performCnacel;

        /// <summary>
        /// Gets or sets the current value of the editor's target property.
        /// </summary>
        public override string Value
        {
            get
            {
                this.EnsureChildControls();
                return this.Editor.Content;
            }
            set
            {
                this.EditValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the editor template.
        /// </summary>
        /// <value>The editor template.</value>
        public ITemplate EditorTemplate
        {
            get
            {
                if (this.editorTemplate == null)
                {
                    // Loaded lazily on first use so a template assigned through the setter
                    // beforehand takes priority over the resource lookup.
                    this.editorTemplate = ControlUtils.GetTemplate(this.EditorTemplatePath, this.EditorTemplateName, this.GetType(), this.GetType(), this.GetType(), this.ProviderName);
                }
                return this.editorTemplate;
            }
            set
            {
                this.editorTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the editor template path.
        /// </summary>
        /// <value>The editor template path.</value>
        [WebSysTemplate(HtmlContentEditorTemplateName, "HtmlContentEditor_Desc", "/Generic_Content", false, "2009-01-31")]
        protected virtual string EditorTemplatePath
        {
            get { return this.editorTemplatePath; }
            set { this.editorTemplatePath = value; }
        }

        /// <summary>
        /// Gets the name of the editor template.
        /// </summary>
        /// <value>The name of the editor template.</value>
        protected virtual string EditorTemplateName
        {
            get { return HtmlContentEditorTemplateName; }
        }

        /// <summary>
        /// Represents a control within a host container.
        /// Each inheritor should provide specific implementation of this member
        /// using specific individually casted controls from within the host.
        /// </summary>
        public override Control HostControl
        {
            get
            {
                return base.HostControl;
            }
            set
            {
                // Subscribes only when the host actually changes, so assigning the same host twice
                // does not attach Canceled and Saving handlers twice.
                if (value is IWebUITypeEditorHost && this.HostControl != value)
                {
                    IWebUITypeEditorHost ctrl = (IWebUITypeEditorHost)value;
                    ctrl.Canceled += new EventHandler<EventArgs>(this.Host_Canceled);
                    ctrl.Saving += new EventHandler<CancelEventArgs>(this.Host_Saving);
                }

                base.HostControl = value;
            }
        }

        private string ProviderName
        {
            get { return this.providerName; }
            set
            {
                // A cached manager is bound to one provider, so switching providers drops it and
                // the Manager getter builds a new one on next access.
                if (this.providerName != value)
                {
                    this.manager = null;
                }

                this.providerName = value;
            }
        }

        private ContentManager Manager
        {
            get
            {
                if (this.manager == null)
                {
                    this.manager = new ContentManager(this.ProviderName);
                }

                return this.manager;
            }
            set { this.manager = value; }
        }

        /// <summary>
        /// Gets the generic html container.
        /// </summary>
        /// <value>The generic html container.</value>
        protected virtual GenericContainer Container
        {
            get
            {
                // The template is instantiated once per container; the child-control accessors
                // below all search this same container.
                if (this.container == null)
                {
                    this.container = new GenericContainer();
                    this.EditorTemplate.InstantiateIn(this.container);
                }
                return this.container;
            }
        }

        /// <summary>
        /// Gets the RadEditor1 control.
        /// </summary>
        /// <value>The control to be used as an editor.</value>
        protected virtual Telerik.Web.UI.RadEditor Editor
        {
            // RadEditor1 is looked up as required, while the other controls are optional and may
            // be null when the template omits them.
            get { return this.Container.GetControl<Telerik.Web.UI.RadEditor>("RadEditor1", true); }
        }

        /// <summary>
        /// Gets the SharedContentInfo control.
        /// </summary>
        /// <value>The control to serve as shred content warning display.</value>
        protected virtual Control Warning
        {
            get { return this.Container.GetControl<Control>("SharedContentInfo", false); }
        }

        /// <summary>
        /// Gets the SelectContent control.
        /// </summary>
        /// <value>The button that invokes the select dialog.</value>
        protected virtual IButtonControl SelectContentButton
        {
            get { return this.Container.GetControl<IButtonControl>("SelectContent", false); }
        }

        /// <summary>
        /// Gets the ShareContent control.
        /// </summary>
        /// <value>The control to invoke the share dialog.</value>
        protected virtual IButtonControl ShareBranchButton
        {
            get { return this.Container.GetControl<IButtonControl>("ShareContent", false); }
        }

        /// <summary>
        /// Gets the lockedWarning control.
        /// </summary>
        /// <value>The control to serve as content locked warning display.</value>
        protected virtual ITextControl LockedWarning
        {
            get { return this.Container.GetControl<ITextControl>("lockedWarning", false); }
        }

        /// <summary>
        /// Gets the editing style of the editor.
        /// </summary>
        /// <returns>A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"></see> enumeration value that indicates the provided editing style.</returns>
        public override UITypeEditorEditStyle GetEditStyle()
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the specified object's value using the editor style indicated by the <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"></see> method.
        /// </summary>
        /// <param name="value">The object to edit.</param>
        public override void EditValue(string value)
        {
            // Runs only while no shared item is bound, so once contId is set (e.g. restored from
            // control state) later calls leave the editor untouched; selectDialog_Changed clears it
            // to load the selected item.
            if (this.contId == Guid.Empty)
            {
                this.EnsureChildControls();

                // A 36-character value is taken as a possible shared-content GUID in hyphenated
                // form; shorter or longer values are always treated as HTML.
                if (value != null && value.Length == 36)
                {
                    // A 36-character string that does not parse leaves contId empty and the value
                    // falls through as HTML.
                    try
                    {
                        this.contId = new Guid(value);
                    }
                    catch
                    {
                    }

                    if (this.contId != Guid.Empty)
                    {
                        if (this.TypeContainer == null)
                        {
                            throw new InvalidOperationException(Resources.Messages.TypeContainerNotSpecified);
                        }

                        // An item without versions is read as stored; a missing item (null) means
                        // the shared block no longer exists, so the editor branches to an empty
                        // inline copy instead.
                        IContent content = this.Manager.GetCurrentState(this.contId, true) ?? this.Manager.GetContent(this.contId);
                        if (content != null)
                        {
                            this.canModify = this.Manager.GetPermission(content, CrudRights.Modify).CheckDemand();
                            // Only users with modify rights get a staged copy; others see the
                            // current state read-only, and performCnacel stays false so nothing is
                            // cancelled for them.
                            if (this.canModify)
                            {
                                content = this.Manager.GetStagedContent(this.contId);
                                this.performCnacel = true;
                            }
                            if (content.Content is string)
                            {
                                value = (string)content.Content;
                            }
                            else
                            {
                                // Non-string content is shown as a link to the item rather than
                                // its raw data.
                                value = this.GetContentValue(content);
                            }
                        }
                        else
                        {
                            value = string.Empty;
                            this.BranchContent();
                        }
                    }
                    else
                    {
                        // Reached when a 36-character value is not a GUID: inline HTML is always
                        // editable.
                        this.canModify = true;
                    }
                }
                // Links stored in unresolved form are turned into real URLs for display;
                // radEditor_TextChanged unresolves them again before storing.
                this.Editor.Content = LinkParser.ResolveLinks(value, new GetItemUrl(ContentManager.ResolveItemUrl), null, true, false);
            }
        }

        /// <summary>
        /// This type editor has its own API.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"></see> that represents the output stream to render HTML content on the client.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // do nothing
        }

        /// <summary>
        /// This type editor has its own API.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"></see> that represents the output stream to render HTML content on the client.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // do nothing
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event and preform 
        /// some operations right after the control is created.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // Runs before base.OnInit so the provider is known before control state is loaded and
            // the manager is first used.
            this.ProviderName = ((IContentContainer)this.TypeContainer).ProviderName;

            base.OnInit(e);
            if (this.Page != null)
            {
                // Control state keeps the bound item and permission flags even when view state is
                // disabled.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Restore view-state information from a previous page request that was saved with the <see cref="M:System.Web.UI.Control.SaveControlState"></see> method.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Object"></see> that represents the control state to be restored.</param>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // Order must match SaveControlState: ID, provider, canModify, performCnacel.
                object[] states = (object[])savedState;
                this.contId = (Guid)states[0];
                this.ProviderName = (string)states[1];
                this.canModify = (bool)states[2];
                this.performCnacel = (bool)states[3];
            }
        }

        /// <summary>
        /// Save any view-state changes to the <see cref="T:System.Web.UI.LosFormatter"></see> object that has been created as part of the control state.
        /// </summary>
        /// <returns>Returns an <see cref="T:System.Object"></see> that represents the control state to be saved.</returns>
        protected override object SaveControlState()
        {
            return new object[] { this.contId, this.ProviderName, this.canModify, this.performCnacel };
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            GlobalPermission permission = this.Manager.GetPermission();

            // Users without view rights cannot browse shared content, so the select button is
            // hidden.
            if (this.SelectContentButton != null && !permission.CheckDemand(CrudRights.View))
            {
                ((Control)this.SelectContentButton).Visible = false;
            }

            // Inline mode: no shared warning, lock notice hidden, and the button offers Share only
            // to users allowed to create content.
            if (this.contId == Guid.Empty)
            {
                if (this.Warning != null)
                {
                    this.Warning.Visible = false;
                }
                if (this.ShareBranchButton != null)
                {
                    if (permission.CheckDemand(CrudRights.Create))
                    {
                        this.ShareBranchButton.Text = Resources.Messages.ShareContent;
                    }
                    else
                    {
                        ((Control)this.ShareBranchButton).Visible = false;
                    }
                }
                if (this.LockedWarning != null)
                {
                    ((Control)this.LockedWarning).Visible = false;
                }
            }
            else
            {
                if (this.Warning != null)
                {
                    this.Warning.Visible = true;
                }
                if (this.ShareBranchButton != null)
                {
                    this.ShareBranchButton.Text = Resources.Messages.BranchContent;
                }
                if (this.LockedWarning != null)
                {
                    StagedContent stagedContent = this.Manager.GetCurrentState(this.contId);
                    Control locker = (Control)this.LockedWarning;
                    // Shown only when another user holds the lock (an item without versions has none);
                    // the current user's own lock is ignored, with names compared case-insensitively.
                    locker.Visible = stagedContent != null && stagedContent.Locked && !SecurityManager.GetCurrentUserName().Equals(stagedContent.Modifier, StringComparison.OrdinalIgnoreCase);
                    if (locker.Visible)
                    {
                        string warning = this.LockedWarning.Text;
                        // The template text is a format string whose {0} receives the modifier's
                        // name.
                        this.LockedWarning.Text = string.Format(warning, stagedContent.Modifier);
                        if (!this.canModify)
                        {
                            this.LockedWarning.Text += (" " + Resources.Messages.ChangesWillNotBeSaved);
                        }
                    }
                    else if (!this.canModify)
                    {
                        // Not locked by someone else but without modify rights: the same control
                        // reports insufficient permissions instead.
                        locker.Visible = true;
                        this.LockedWarning.Text = Resources.Messages.InsufficientPermissions + " " + Resources.Messages.ChangesWillNotBeSaved;
                    }
                }
            }
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            // set events
            this.Editor.TextChanged += new EventHandler(this.radEditor_TextChanged);
            if (this.Warning != null && this.Warning is ITextControl)
            {
                ITextControl txtCtrl = (ITextControl)this.Warning;
                // Keeps any text set in the template and falls back to the default shared-content
                // warning only when it is empty.
                txtCtrl.Text = String.IsNullOrEmpty(txtCtrl.Text) ? Resources.Messages.SharedContentWarning : txtCtrl.Text;
            }

            if (this.SelectContentButton != null)
            {
                this.SelectContentButton.CommandName = "SelectContent";
                this.SelectContentButton.Command += new CommandEventHandler(this.Button_Command);
            }

            if (this.ShareBranchButton != null)
            {
                this.ShareBranchButton.CommandName = "ShareContent";
                this.ShareBranchButton.Command += new CommandEventHandler(this.Button_Command);
            }

            // The container is added before the dialogs, so the editor's controls precede them in
            // the control tree.
            this.Controls.Add(this.Container);

            // initiate dialogs
            this.shareDialog = new ShareContentDialog();
            this.shareDialog.Changed += new EventHandler<EventArgs>(this.shareDialog_Changed);
            this.Controls.Add(this.shareDialog);

            this.selectDialog = new SelectContentDialog();
            this.selectDialog.Changed += new EventHandler<EventArgs>(this.selectDialog_Changed);
            this.Controls.Add(this.selectDialog);
        }

        #region Private methods
        private void BranchContent()
        {
            IContent content = this.Manager.GetContent(this.contId);
            // Branching copies the shared item's current content into the property value; a
            // missing item yields an empty string.
            object data = (content == null) ? string.Empty : content.Content;
            this.OnValueChanged(new ValueChangedEventArgs(data));

            StagedContent stagedContent = this.manager.GetCurrentState(this.contId);
            // Releases the staged copy only if it is locked and the user may modify it, so another
            // user's lock is not cancelled.
            if (stagedContent != null && stagedContent.Locked && this.manager.GetPermission(this.contId, CrudRights.Modify).CheckDemand())
            {
                this.manager.CancelChanges(contId);
            }

            this.contId = Guid.Empty;
            // Forces child controls to be rebuilt so PreRender shows inline-mode buttons and
            // warnings.
            this.ChildControlsCreated = false;
        }

        private string GetContentValue(IContent contentItem)
        {
            string output;

            if (contentItem.Content is string)
            {
                // String content is referenced by its ID, which EditValue later recognizes by its
                // 36-character length.
                output = contentItem.ID.ToString();
            }
            else
            {
                string title;
                // Name is preferred over Title; without either the link text falls back to the
                // item's resolved URL.
                object titleAttribute = contentItem.GetMetaData("Name") ?? contentItem.GetMetaData("Title");
                if (titleAttribute != null)
                {
                    title = (string)titleAttribute;
                }
                else
                {
                    title = this.Page.ResolveUrl(contentItem.Url + this.Manager.Provider.ContentExtension);
                }

                // The produced markup is <a href="URL">title</a>, with the URL built from the item
                // path plus the provider's content extension.
                output = string.Format("<a href=\"{0}\">{1}</a>", this.Page.ResolveUrl(contentItem.Url + this.Manager.Provider.ContentExtension), title);
            }

            return output;
        }
        #endregion

        #region Event Handlers
        private void shareDialog_Changed(object sender, EventArgs e)
        {
            // Rechecked here because the dialog's postback may arrive without the button check
            // having run in this request.
            this.Manager.GetPermission(CrudRights.Create).Demand();

            //select content type. here we have only html content

            IContent item = this.Manager.CreateContent("text/html");
            item.Content = LinkParser.UnresolveLinks(this.Editor.Content);

            ContentMetaFields metaFields = (ContentMetaFields)sender;
            // The dialog's meta fields are written onto the new item before the item itself is
            // saved.
            metaFields.Content = item;
            metaFields.SaveContent();
            this.Manager.SaveContent(item);

            // After sharing, the property value becomes the new item's ID and the editor switches
            // to shared mode.
            this.contId = item.ID;
            this.canModify = this.Manager.GetPermission(item, CrudRights.Modify).CheckDemand();
            this.OnValueChanged(new ValueChangedEventArgs(this.contId.ToString(), this.ProviderName));
            this.ChildControlsCreated = false;
        }

        private void selectDialog_Changed(object sender, EventArgs e)
        {
            // The staged copy of the previously bound item is released before switching to the
            // selected one.
            if (this.performCnacel)
            {
                this.Manager.CancelChanges(this.contId);
            }

            // The selected item's text, rights and staged copy are loaded as when the editor opens.
            this.contId = Guid.Empty;
            this.ProviderName = this.selectDialog.ProviderName;
            this.EditValue(this.selectDialog.SelectedItemID.ToString());
            this.OnValueChanged(new ValueChangedEventArgs(this.GetContentValue(this.Manager.GetContent(this.contId)), this.ProviderName));
            this.ChildControlsCreated = false;
        }

        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case ("ShareContent"):
                    this.commit = false;
                    if (this.contId == Guid.Empty)
                    {
                        this.Manager.GetPermission(CrudRights.Create).Demand();
                        this.shareDialog.Show(this.ProviderName);
                    }
                    else
                    {
                        // An already shared item cannot be shared again; the same button branches
                        // it into an inline copy.
                        this.BranchContent();
                    }
                    break;
                case ("SelectContent"):
                    this.commit = false;
                    this.selectDialog.Show(this.ProviderName);
                    break;
            }
        }

        private void radEditor_TextChanged(object sender, EventArgs e)
        {
            string newVal;
            if (this.contId != Guid.Empty && !this.canModify)
            {
                // Without modify rights the change is not saved, so no staged copy is opened; the
                // property keeps the item ID.
                newVal = this.contId.ToString();
            }
            else if (this.contId != Guid.Empty)
            {
                // The staged copy is refetched on each change and edited in memory; it is
                // persisted only in Host_Saving.
                this.content = this.Manager.GetStagedContent(this.contId);
                if (this.content == null)
                {
                    throw new ArgumentException(Resources.Messages.InvalidContentId);
                }

                // Resolved display URLs are turned back into stored link form before saving.
                this.content.Content = LinkParser.UnresolveLinks(this.Editor.Content);
                // In shared mode the property keeps the item ID while the HTML goes to the item
                // itself.
                newVal = this.content.ID.ToString();

                this.commit = true;
            }
            else
            {
                newVal = LinkParser.UnresolveLinks(this.Editor.Content);
            }

            this.OnValueChanged(new ValueChangedEventArgs(newVal, this.ProviderName));
        }

        private void Host_Saving(object sender, CancelEventArgs e)
        {
            // Saves only edited content from users with modify rights; any other case with an open
            // staged copy releases it.
            if (this.commit && this.content != null && this.canModify)
            {
                this.Manager.SaveContent(this.content);
            }
            else if (performCnacel)
            {
                this.Manager.CancelChanges(this.contId);
            }
        }

        private void Host_Canceled(object sender, EventArgs e)
        {
            if (this.performCnacel)
            {
                this.Manager.CancelChanges(this.contId);
            }
        }
        #endregion
    }
}
