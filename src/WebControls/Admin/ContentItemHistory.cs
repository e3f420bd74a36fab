/*
 * Back-end history view for one content item, built from the same host and manager as the edit
 * view. InitializeControls loads the item's current workflow state and sets up the tab strip,
 * locked warning and back link with History selected. It then configures the VersionList when the
 * provider allows versioning. A rollback first demands the Delete right; afterwards the item is
 * published when workflow is off, child controls are flagged for rebuilding and a success message
 * is built.
 */
namespace Telerik.Cms.Engine.WebControls.Admin
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Cms;
    using Telerik.Cms.Engine;
    using Telerik.Cms.Engine.Resources;
    using Telerik.Cms.Web;
    using Telerik.Cms.Web.UI;
    using Telerik.Localization;
    using Telerik.Security;
    using Telerik.Security.Permissions;
    using Telerik.Web.UI;
    using Telerik.Workflow;
    using Telerik.Versioning;
    using Telerik.Versioning.WebControls;
    using System.Globalization;

    public class ContentItemHistory<THost> : ViewModeControl<THost>
        where THost : Control, IGenericContentHost
    {
        private string message;
        private IContent contentItem;
        private const string ContentItemHistoryTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.ContentItemHistory.ascx";

        [WebSysTemplate(ContentItemHistoryTemplateName, "ContentItemHistory_Template_Desc", "/Generic_Content/", false, "2009-01-15")]
        public override string LayoutTemplatePath
        {
            get
            {
                return base.LayoutTemplatePath;
            }
            set
            {
                base.LayoutTemplatePath = value;
            }
        }

        protected override string LayoutTemplateName
        {
            get { return ContentItemHistoryTemplateName; }
        }

        public virtual ContentManager Manager
        {
            get
            {
                return this.Host.Manager;
            }
        }

        /// <summary>
        /// Always reads the stored item's default meta field and returns an empty string when its
        /// value is null.
        /// </summary>
        public override string Title
        {
            get
            {
                object metaValue = this.ContentItem.GetMetaData(this.Manager.Provider.DefaultMetaField);

                if (metaValue == null)
                    return string.Empty;

                return metaValue.ToString();
            }
            set
            {
                base.Title = value;
            }
        }

        private IContent ContentItem
        {
            get
            {
                if (this.contentItem == null && this.DataItemId != Guid.Empty)
                {
                    this.contentItem = this.Manager.GetContent(this.DataItemId);
                }
                return this.contentItem;
            }
        }

        protected virtual RadTabStrip TabStrip
        {
            get
            {
                return this.Container.GetControl<RadTabStrip>("tabStrip", true);
            }
        }

        protected virtual ITextControl LockedWarning
        {
            get { return (ITextControl)Container.GetControl<Control>("lockedWarning", false); }
        }

        protected virtual VersionList VersionListControl
        {
            get
            {
                return Container.GetControl<VersionList>("versionListControl", true);
            }
        }

        protected virtual HyperLink BackButton
        {
            get
            {
                return Container.GetControl<HyperLink>("backButton", false);
            }
        }

        protected override string AdditionalTemplateKey
        {
            get
            {
                return this.Host.Manager.Provider.Name;
            }
        }

        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            StagedContent itemToEdit = null;
            if (this.DataItemId != Guid.Empty)
            {
                // The staged state loaded here decides the Modify check, the disabled Edit tab and
                // the locked warning.
                itemToEdit = this.Host.Manager.GetCurrentState(this.DataItemId, true);
            }
            this.SetEditContainer((int)ContentItemTabs.History, itemToEdit);
            this.CreateHistoryForm();
        }

        protected virtual void SetEditContainer(int idx, StagedContent stg)
        {
            // The Modify check runs on the staged state, so the Edit tab is hidden for users who
            // may not change this item.
            bool canModify = this.Host.Manager.GetPermission(stg).CheckDemand(CrudRights.Modify);

            // show or hide versioning controls
            if (this.TabStrip != null)
            {
                RadTabStrip radTabs = this.TabStrip;
                if (!canModify)
                {
                    radTabs.Tabs[(int)ContentItemTabs.Edit].Visible = false;
                }
                // Also disables the tab when another user holds the lock, unless the current user
                // is unrestricted.
                if (this.IsDisabled(stg))
                {
                    radTabs.Tabs[(int)ContentItemTabs.Edit].Enabled = false;
                }

                radTabs.SelectedIndex = (int)ContentItemTabs.History;
                // History is marked as the current tab; the other tabs carry URLs to the preview
                // and edit views.
                radTabs.AutoPostBack = true;

                radTabs.Tabs[(int)ContentItemTabs.Preview].NavigateUrl = this.GetPreviewCommand(this.DataItemId);
                radTabs.Tabs[(int)ContentItemTabs.Edit].NavigateUrl = this.GetEditCommand(this.DataItemId);
                radTabs.Tabs[(int)ContentItemTabs.History].NavigateUrl = this.GetHistoryCommand(this.DataItemId);
            }

            if (this.LockedWarning != null)
            {
                Control lockedWarningControl = this.LockedWarning as Control;
                if (stg != null)
                {
                    // Same rule as the edit view: a warning appears only when the item is locked
                    // by someone other than the current user, compared ignoring case.
                    lockedWarningControl.Visible = stg.Locked && !SecurityManager.GetCurrentUserName().Equals(stg.Modifier, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    lockedWarningControl.Visible = false;
                }
                if (lockedWarningControl.Visible)
                {
                    string stringToFormat = this.LockedWarning.Text;
                    // The warning text is a format string whose {0} receives the modifier's name.
                    this.LockedWarning.Text = String.Format(stringToFormat, stg.Modifier);
                }
            }

            // setup back button for breadcrumbs
            if (this.BackButton != null)
            {
                this.BackButton.NavigateUrl = this.GetListCommand();
            }
        }

        protected virtual void CreateHistoryForm()
        {
            // show versioning controls if enabled
            bool showHistory = this.Host.Manager.Provider.AllowVersioning;
            if (showHistory && this.VersionListControl != null)
            {
                VersionList version = this.VersionListControl;

                // Rollback is offered only to users with the Delete right on this item.
                version.AllowRollback = this.Host.Manager.GetPermission(this.DataItemId, CrudRights.Delete).CheckDemand();
                version.ItemId = this.DataItemId;

                // The version list gets the UI culture only for localized providers outside the
                // default culture.
                if (this.Host.Manager.Provider.AllowLocalization && !LocalizationManager.IsDefaultCulture)
                {
                    version.Culture = CultureInfo.CurrentUICulture;
                }

                version.ProviderName = this.Host.Manager.Provider.VersioningProviderName;
                version.PreviewUrl = this.Host.Manager.Provider.ContentVersionViewUrl;
                version.BeforeRollback += new EventHandler<RollbackEventArgs>(this.VersionList_BeforeRollback);
                version.AfterRollback += new EventHandler<RollbackEventArgs>(this.VersionList_AfterRollback);
            }
            if (this.TabStrip != null)
            {
                // Without versioning the History tab is hidden, even though it is the selected
                // tab.
                this.TabStrip.Tabs[(int)ContentItemTabs.History].Visible = showHistory;
            }
        }

        protected virtual bool IsDisabled(IContent currState)
        {
            bool isDisabled = false;
            if (currState != null && currState is StagedContent)
            {
                isDisabled = ((StagedContent)currState).Locked && !SecurityManager.GetCurrentUserName().Equals(((StagedContent)currState).Modifier, StringComparison.OrdinalIgnoreCase) && !SecurityManager.IsCurrentUserUnrestricted();
            }
            return isDisabled;
        }

        private void VersionList_AfterRollback(object sender, RollbackEventArgs e)
        {
            // With workflow on, the rolled-back content is left for the workflow; without it the
            // item is published at once.
            if (!this.Host.Manager.Provider.AllowWorkflow)
            {
                this.Host.Manager.PublishContent(e.ItemID);
            }

            // Clearing ChildControlsCreated makes ASP.NET rebuild the child controls, so the view
            // is built again after the rollback.
            this.ChildControlsCreated = false;
            this.message = String.Format(Messages.SuccessfullRollback_Message, e.Version);
        }

        private void VersionList_BeforeRollback(object sender, RollbackEventArgs e)
        {
            // The Delete right is demanded again when the rollback happens, not only when the list
            // is set up.
            this.Host.Manager.GetPermission(e.ItemID, CrudRights.Delete).Demand();
        }

        protected virtual string GetPreviewCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemPreview<THost>>(itemId.ToString());
        }

        protected virtual string GetEditCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemEdit<THost>>(itemId.ToString());
        }

        protected virtual string GetHistoryCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemHistory<THost>>(itemId.ToString());
        }

        protected virtual string GetListCommand()
        {
            return this.CreateHostViewCommand<ContentItemsList<THost>>();
        }
    }
}
