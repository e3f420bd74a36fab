using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;
using Telerik.Localization;
using Telerik.Localization.WebControls;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Cms.Engine.Security;
using Telerik.Web.UI;
using Telerik.Workflow;
using Telerik.Workflow.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.WebControls.Admin;
using Telerik.Cms.Web;
using Telerik.Personalization;


namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// Back-office view that previews one content item by DataItemId: metadata, languages, lock
    /// warning, edit/history links and the workflow menu for its current state.
    /// </summary>
    public class ContentItemPreview<THost> : ViewModeControl<THost> where THost : Control, IGenericContentHost
    {
        #region Constructor

        #endregion

        #region Properties

        /// <summary>
        /// Template name of the control
        /// </summary>
        private const string ContentItemPreviewTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.ContentPreview.ascx";

        private IContent contentItem;

        /// <summary>
        /// Gets or sets the path to a .ascx file that will be used as a template. Set to null if you want to use the embedded resource template provided.
        /// </summary>
        /// <value>The layout template.</value>
        /// <remarks>The implementer control should work properly with any given markup, taht's why this property was introduced.</remarks>
        [WebSysTemplate(ContentItemPreviewTemplateName, "ContentItemsView_ContentItemPreview_Desc", "/Generic_Content/", false, "2009-01-12")]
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

        /// <summary>
        /// Gets the name of the layout template. This template name is set as a top priority when the Load method is called. 
        /// The name is in format [FullClassName, AssemblyName].
        /// </summary>
        /// <value>The name of the layout template.</value>
        protected override string LayoutTemplateName
        {
            get
            {
                return ContentItemPreviewTemplateName;
            }
        }

        /// <summary>
        /// Gets the parameter key.
        /// </summary>
        /// <value>The parameter key.</value>
        public override string ParameterKey
        {
            get { return this.Host.ParameterKey; }
        }

        /// <summary>
        /// Gets the Manager instance from the Host control. This instance duplicates the base.Manager property.
        /// </summary>
        /// <value>The manager.</value>
        public virtual ContentManager Manager
        {
            get
            {
                return this.Host.Manager;
            }
        }

        /// <summary>
        /// Gets the name of the provider used to by the current Manager instance
        /// </summary>
        /// <value>The name of the provider.</value>
        public virtual string ProviderName
        {
            get
            {
                return this.Manager.Provider.Name;
            }
        }

        /// <summary>
        /// Gets the title of the view.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get
            {
                // Reads the default meta field twice; a missing item or a null field value both
                // give an empty title rather than throwing.
                return this.ContentItem != null ? this.ContentItem.GetMetaData(this.Manager.Provider.DefaultMetaField) != null ? this.ContentItem.GetMetaData(this.Manager.Provider.DefaultMetaField).ToString() : string.Empty : string.Empty;
            }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// Gets the content item of the DataItemId.
        /// </summary>
        /// <value>The content item.</value>
        private IContent ContentItem
        {
            get
            {
                // Loads lazily and caches; with an empty DataItemId it stays null and every call
                // returns null without touching the manager.
                if (this.contentItem == null && this.DataItemId != Guid.Empty)
                {
                    this.contentItem = this.Manager.GetContent(this.DataItemId);
                }

                return contentItem;
            }
        }

        #region Template Controls
        /// <summary>
        /// Gets the back button control1.
        /// </summary>
        /// <value>The back button control1.</value>
        protected virtual HyperLink BackButton1
        {
            get { return this.Container.GetControl<HyperLink>("BackButton1", false); }
        }

        /// <summary>
        /// Gets the edit command1 control.
        /// </summary>
        /// <value>The edit command1 control.</value>
        protected virtual HyperLink EditCommand1
        {
            get { return this.Container.GetControl<HyperLink>("EditCommand1", false); }
        }

        /// <summary>
        /// Gets the edit command2 control.
        /// </summary>
        /// <value>The edit command2 control.</value>
        protected virtual HyperLink EditCommand2
        {
            get { return this.Container.GetControl<HyperLink>("EditCommand2", false); }
        }

        /// <summary>
        /// Gets the content preview.
        /// </summary>
        /// <value>The content preview.</value>
        protected virtual GenericContent ContentPreview
        {
            get { return (GenericContent)this.Container.GetControl<Control>("contentPreview", true); }
        }

        /// <summary>
        /// Finds the control which is responsible for displaying "View FAQ" link
        /// </summary>
        protected virtual HtmlGenericControl ViewFaqSection
        {
            get { return this.Container.GetControl<HtmlGenericControl>("divViewFaq", true); }
        }

        /// <summary>
        /// The control that displays faqs and actions for our work area [ control that has the Content control and the info Panel control].
        /// </summary>
        protected virtual HtmlGenericControl WorkAreaSection
        {
            get { return this.Container.GetControl<HtmlGenericControl>("divWorkArea", true); }
        }

        /// <summary>
        /// Finds the control which is responsible for displaying "Languages:"
        /// </summary>
        protected virtual Control LanguagePanel
        {
            get { return this.Container.GetControl<Control>("languagePanel", true); }
        }

        /// <summary>
        /// Gets the language bar control.
        /// </summary>
        /// <value>The language bar control.</value>
        protected virtual LanguageBar LanguageBarControl
        {
            get { return this.Container.GetControl<LanguageBar>("languageBar", true); }
        }

        /// <summary>
        /// Gets the workflow menu control.
        /// </summary>
        /// <value>The workflow menu control.</value>
        protected virtual WorkflowMenu WorkflowMenuControl
        {
            get { return this.Container.GetControl<WorkflowMenu>("workflowMenu", true); }
        }

        /// <summary>
        /// Gets the item name of the content.
        /// </summary>
        /// <value>The item name.</value>
        protected virtual ITextControl ItemName
        {
            get { return this.Container.GetControl<Literal>("itemName", true); }
        }

        /// <summary>
        /// Gets the item meta data.
        /// </summary>
        /// <value>The item meta data.</value>
        protected virtual Repeater ItemMetaData
        {
            get { return this.Container.GetControl<Repeater>("repeaterItemMetaData", true); }
        }

        /// <summary>
        /// Gets the tab strip.
        /// </summary>
        /// <value>The tab strip.</value>
        protected virtual RadTabStrip TabStrip
        {
            get { return this.Container.GetControl<RadTabStrip>("tabStrip", false); }
        }

        /// <summary>
        /// Gets the locked content warning.
        /// </summary>
        /// <value>The locked warning.</value>
        protected virtual ITextControl LockedWarning
        {
            get
            {
                return (ITextControl)this.Container.GetControl<Control>("lockedWarning", false);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// When overridden in a derived class, gets additional key, added to the default template key ([ClassFullName].[Template Name]) for the purposes of localizing templates. You should override this property rather then AppendTemplateKey.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get { return this.Host.Manager.Provider.Name; }
        }

        #region Event Handlers

        /// <summary>
        /// Handles the OnLoad event of the Control control.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //Remove the mode parameter from the querystring, if exists.
            CmsHttpRequest.Current.QueryStirng.Remove(this.Host.ViewModeKey);
        }

        /// <summary>
        /// Initializes the content of the control. The method is called if the TemplateInstantiation is set to "Instance" or if the control instance is added to the controls collection.
        /// </summary>
        /// <param name="viewContainer">The control container.</param>
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            if (this.BackButton1 != null)
                this.BackButton1.NavigateUrl = this.GetListCommand();

            // Prefers the workflow current state over the stored content, so the preview reflects
            // pending edits where workflow is enabled.
            IContent item = this.GetCurrentContentItem();
            if (item != null)
            {
                this.SetContentForm(item);
            }
        }

        /// <summary>
        /// Gets the current Content item.
        /// </summary>
        /// <returns>An IContent instance.</returns>
        private IContent GetCurrentContentItem()
        {
            // An empty DataItemId yields null, and InitializeControls then skips setting up the
            // form entirely.
            if(this.DataItemId != Guid.Empty)
            {
                IContent result = null;
                if (this.Manager.Provider.AllowWorkflow)
                {
                    result = this.Manager.GetCurrentState(this.DataItemId);
                }

                // Falls back to the plain content when workflow is off or the item has no current
                // state.
                if (result == null)
                {
                    result = this.Manager.GetContent(this.DataItemId);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the command URL for the list of content items.
        /// </summary>
        /// <returns>URL command</returns>
        protected virtual string GetListCommand()
        {
            return this.CreateHostViewCommand<ContentItemsList<THost>>();
        }

        /// <summary>
        /// Gets the command URL for the edit view of the Content
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns>URL command</returns>
        protected virtual string GetEditCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemEdit<THost>>(itemId.ToString());
        }

        /// <summary>
        /// Gets the command URL for the history view of the Content
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns>URL command</returns>
        protected virtual string GetHistoryCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemHistory<THost>>(itemId.ToString());
        }

        protected virtual string GetPreviewCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemPreview<THost>>(itemId.ToString());
        }

        /// <summary>
        /// Sets up the form's controls with values from specified IContent instance.
        /// </summary>
        /// <param name="cnt">An IContent instance whose properties will be edited in the controls.</param>
        private void SetContentForm(IContent cnt)
        {
            // When the item passed in is not staged, its current state is looked up so permission,
            // lock and workflow checks run against the staged copy if one exists.
            IContent currentItem = cnt;
            StagedContent stagedItem = cnt as StagedContent;
            if (stagedItem == null)
            {
                stagedItem = this.Manager.GetCurrentState(cnt.ID);
                if (stagedItem != null)
                {
                    currentItem = stagedItem;
                }
            }

            // Permission is checked on the staged copy where present, because that is what an edit
            // would change.
            bool hasModifyRights = this.Manager.GetPermission(currentItem).CheckDemand(CrudRights.Modify);

            if (this.TabStrip != null)
            {
                RadTabStrip tabStrip = this.TabStrip;


                // The tab strip template must have at least three tabs: 0 is preview, 1 is edit, 2
                // is history; fewer throws on the index.
                if (!hasModifyRights)
                {
                    tabStrip.Tabs[(int)ContentItemTabs.Edit].Visible = false;
                }

                // The edit tab stays visible but disabled when another user holds the lock and the
                // current user is not unrestricted.
                if (this.IsDisabled(cnt))
                {
                    tabStrip.Tabs[(int)ContentItemTabs.Edit].Enabled = false;
                }

                tabStrip.SelectedIndex = (int)ContentItemTabs.Preview;
                tabStrip.AutoPostBack = true;
                tabStrip.Tabs[(int)ContentItemTabs.Preview].NavigateUrl = GetPreviewCommand(this.DataItemId);
                tabStrip.Tabs[(int)ContentItemTabs.Edit].NavigateUrl = GetEditCommand(this.DataItemId);
                tabStrip.Tabs[(int)ContentItemTabs.History].NavigateUrl = GetHistoryCommand(this.DataItemId);
            }

            Control lockWarning = (Control)this.LockedWarning;
            if (lockWarning != null)
            {
                if (stagedItem != null)
                {
                    // A lock held by the current user (compared case-insensitively) sends them
                    // straight to the edit view; Redirect with true ends the response, so the
                    // lines after it do not run in a request.
                    if (stagedItem.Locked)
                    {
                        if (SecurityManager.GetCurrentUserName().Equals(stagedItem.Modifier, StringComparison.OrdinalIgnoreCase))
                        {
                            if (HttpContext.Current != null)
                            {
                                HttpContext.Current.Response.Redirect(GetEditCommand(cnt.ID), true);
                            }
                            // Reached only without an HttpContext, where no redirect is possible.
                            lockWarning.Visible = false;
                        }
                        else
                        {
                            lockWarning.Visible = true;
                        }
                    }
                }
                else
                {
                    lockWarning.Visible = false;
                }

                // The warning text is a format string whose {0} receives the lock holder's name;
                // it is visible only when a staged copy exists, so stagedItem is not null
                // here.
                if (lockWarning.Visible)
                {
                    string text = this.LockedWarning.Text;
                    this.LockedWarning.Text = string.Format(text, stagedItem.Modifier);
                }
            }

            GenericContent contentPreview = this.ContentPreview;

            contentPreview.ProviderName = this.Host.Manager.Provider.Name;
            // The staged version is shown only when the item passed in was already staged, not
            // when one was found here by lookup.
            contentPreview.UseStagedVersion = cnt is StagedContent;
            contentPreview.ContentID = cnt.ID;

            #region Metadata setup

            // Builds the visible metadata first; this also fills the item name from Name or Title
            // before the repeater binds.
            Dictionary<object, object> metadataDictionary = this.GetMetaKeysHashTable(cnt);
            this.ShowMetaData(cnt, metadataDictionary);

            #endregion

            // Edit links are hidden without modify rights and disabled while someone else holds
            // the lock.
            bool isEnabled = !this.IsDisabled(cnt);

            #region Setup Edit buttons

            if (this.EditCommand1 != null)
            {
                this.EditCommand1.Visible = hasModifyRights;
                this.EditCommand1.Enabled = isEnabled;
                this.EditCommand1.NavigateUrl = this.GetEditCommand(cnt.ID);
            }

            if (this.EditCommand2 != null)
            {
                this.EditCommand2.Visible = hasModifyRights;
                this.EditCommand2.Enabled = isEnabled;
                this.EditCommand2.NavigateUrl = this.GetEditCommand(cnt.ID);
            }

            #endregion

            #region Show/Hide FAQ

            if (this.ViewFaqSection != null)
            {
                bool showFaqPersonalization = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);

                this.ViewFaqSection.Visible = showFaqPersonalization;

                // With the FAQ column hidden and no language column, the work area gets the
                // noInfoColumn class so it can use the freed width; Contains prevents adding the
                // class twice.
                if (!showFaqPersonalization)
                {
                    if (!this.Host.Manager.Provider.AllowLocalization && this.WorkAreaSection != null)
                    {
                        string workAreaCssClass = this.WorkAreaSection.Attributes["class"];
                        if (string.IsNullOrEmpty(workAreaCssClass))
                        {
                            workAreaCssClass = string.Empty;
                        }

                        if (!workAreaCssClass.Contains("noInfoColumn"))
                        {
                            workAreaCssClass += " noInfoColumn";
                        }

                        this.WorkAreaSection.Attributes["class"] = workAreaCssClass;
                    }
                }
            }

            #endregion

            #region Setup the localization

            if (this.LanguagePanel != null)
            {
                this.LanguagePanel.Visible = this.Host.Manager.Provider.AllowLocalization;
            }

            if (this.LanguageBarControl is LanguageBar)
            {
                this.LanguageBarControl.Visible = this.Host.Manager.Provider.AllowLocalization;
                if (this.Host.Manager.Provider.AllowLocalization)
                {
                    IList<CultureInfo> cultures = this.Host.Manager.Version.GetCultures(cnt.ID);
                    // Content stored under the invariant culture is shown as also available in the
                    // default culture, so the bar marks that language.
                    if (cultures.Contains(CultureInfo.InvariantCulture) && !cultures.Contains(LocalizationManager.DefaultCulture))
                    {
                        cultures.Add(LocalizationManager.DefaultCulture);
                    }
                    string[] cultureNames = new string[cultures.Count];
                    for (int i = 0; i < cultures.Count; i++)
                    {
                        cultureNames[i] = cultures[i].Name;
                    }

                    this.LanguageBarControl.SelectedLanguages = cultureNames;
                }
            }
            #endregion

            #region Setup Workflow Menu

            // NOTE: operating with 'currentItem' variable

            this.SetWorkflow(currentItem);

            #endregion
        }

        /// <summary>
        /// Gets the dictionary with the metadata keys ('cause we don't want hidden or other meta keys to be presented to the user.
        /// </summary>
        /// <param name="stg">The STG.</param>
        /// <returns></returns>
        protected virtual Dictionary<object, object> GetMetaKeysHashTable(IContent stg)
        {
            Dictionary<object, object> metadataList = new Dictionary<object, object>();
            // Keys are copied into an array and sorted with ValueTypeComparer so the repeater
            // order is stable.
            IMetaInfo[] metaInfoList = new IMetaInfo[this.Host.Manager.GetMetaKeys(stg).Values.Count];
            this.Host.Manager.GetMetaKeys(stg).Values.CopyTo(metaInfoList, 0);
            Array.Sort(metaInfoList, new ValueTypeComparer());

            foreach (IMetaInfo metaInfo in metaInfoList)
            {
                // Name and Title feed the heading instead of the metadata list; if both exist, the
                // later one in sort order wins.
                if (metaInfo.Key == "Name" || metaInfo.Key == "Title")
                {
                    object itemName = stg.GetMetaData(metaInfo.Key);
                    if (itemName != null)
                    {
                        this.ItemName.Text = itemName.ToString();
                    }
                }
                else if (metaInfo.Key != "BlogID" && metaInfo.Visible)
                {
                    // Underscores become spaces for display; two keys that differ only by
                    // underscore versus space would collide and Add would throw.
                    object key = metaInfo.Key.Replace("_", " ");
                    object metaValue = string.Empty;

                    if (stg.GetMetaData(metaInfo.Key) != null)
                    {
                        if (metaInfo.ValueType == MetaValueTypes.DateTime)
                            metaValue = Convert.ToDateTime(stg.GetMetaData(metaInfo.Key)).ToString("dd MMM yyyy, hh:mm:tt");
                        else
                            metaValue = stg.GetMetaData(metaInfo.Key);
                    }

                    metadataList.Add(key, metaValue);
                }
            }

            return metadataList;
        }

        /// <summary>
        /// Binds the metadata repeater.
        /// </summary>
        /// <param name="stg">The content item.</param>
        /// <param name="dataSource">The data source.</param>
        protected virtual void ShowMetaData(IContent stg, object dataSource)
        {
            this.ItemMetaData.DataSource = dataSource;
            // The handler is attached before DataBind so it runs for every row; a second call in
            // the same request would attach it twice.
            this.ItemMetaData.ItemDataBound += new RepeaterItemEventHandler(this.ItemMetaData_ItemDataBound);
            this.ItemMetaData.DataBind();
        }

        /// <summary>
        /// Determines whether the action is disabled for the current item.
        /// </summary>
        /// <param name="currState">The content item to check.</param>
        /// <returns>
        ///     <c>true</c> if the action is disabled; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsDisabled(IContent currState)
        {
            bool isLocked = false;
            if (currState != null && currState is StagedContent)
            {
                // Locked only counts when a different user holds the lock and the current user is
                // not unrestricted; non-staged items are never treated as locked.
                isLocked = ((StagedContent)currState).Locked && !SecurityManager.GetCurrentUserName().Equals(((StagedContent)currState).Modifier, StringComparison.OrdinalIgnoreCase) && !SecurityManager.IsCurrentUserUnrestricted();
            }
            return isLocked;
        }

        /// <summary>
        /// Setup the targeted WorkflowMenu control and workflow menu behstate.
        /// </summary>
        /// <returns>An ApprovalStatus to indicate the result.</returns>
        public ApprovalStatus SetWorkflow(IContent cnt)
        {
            if (cnt != null)
            {
                if (this.Host.Manager.Provider.AllowWorkflow)
                {
                    WorkflowMenu workflowMenu = this.WorkflowMenuControl;

                    IContent curItem = cnt;
                    StagedContent stagedCnt = cnt as StagedContent;
                    if (stagedCnt == null)
                    {
                        stagedCnt = this.Manager.GetCurrentState(cnt.ID);
                        if (stagedCnt != null)
                        {
                            curItem = stagedCnt;
                        }

                    }

                    if (stagedCnt != null)
                    {
                        // A locked staged item hides the menu so no workflow transition can start
                        // during an edit.
                        if (stagedCnt.Locked)
                        {
                            workflowMenu.Visible = false;
                            return ApprovalStatus.Unknown;
                        }

                        // Without a staged copy no data source is set, so the menu binds whatever
                        // data source it already has.
                        workflowMenu.DataSource = new Guid[] { stagedCnt.WorkflowInstanceId };
                    }
                    workflowMenu.Visible = true;
                    // The command handler is attached on every call, so repeated calls in one
                    // request attach it more than once.
                    workflowMenu.Command += new CommandEventHandler(this.workflowMenu_Command);
                    workflowMenu.DataBind();

                    WorkflowInstance currentWorkflow = workflowMenu.GetWorkflow();
                    if (currentWorkflow != null)
                    {
                        ContentWorkflow currentwfState = (ContentWorkflow)currentWorkflow.Activity;
                        switch (currentwfState.ApprovalStatus)
                        {
                            case ApprovalStatus.Draft:
                                {
                                    // Draft items need modify rights on the item itself; pending
                                    // and approved items need the provider-wide rights of their
                                    // next step, approve and publish.
                                    GlobalPermission permissions = this.Host.Manager.GetPermission(curItem);

                                    workflowMenu.Enabled =
                                        permissions.CheckDemand(CrudRights.Modify);

                                    break;
                                }
                            case ApprovalStatus.Pending:
                                {
                                    GlobalPermission permissions = this.Host.Manager.GetPermission();

                                    workflowMenu.Enabled =
                                        permissions.CheckDemand(WorkflowRights.Approve);

                                    break;
                                }
                            case ApprovalStatus.Approved:
                                {
                                    GlobalPermission permissions = this.Host.Manager.GetPermission();

                                    workflowMenu.Enabled =
                                        permissions.CheckDemand(WorkflowRights.Publish);
                                    break;
                                }
                        }

                        return currentwfState.ApprovalStatus;
                    }

                    return ApprovalStatus.Unknown;
                }
            }
            // Reached when the item is null or the provider has no workflow; the menu is hidden in
            // both cases.
            this.WorkflowMenuControl.Visible = false;
            return ApprovalStatus.Unknown;
        }

        /// <summary>
        /// Handles the ItemDataBound event of the ItemMetaData control. - Binds the metadata repeater.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterItemEventArgs"/> instance containing the event data.</param>
        protected virtual void ItemMetaData_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows carry a KeyValuePair; header, footer and separator rows have no data
            // item.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ITextControl key = (ITextControl)e.Item.FindControl("lblKey");

                if (key != null)
                    key.Text = ((KeyValuePair<object, object>)e.Item.DataItem).Key.ToString();

                ITextControl value = (ITextControl)e.Item.FindControl("lblValue");

                if (value != null)
                    value.Text = ((KeyValuePair<object, object>)e.Item.DataItem).Value.ToString();

            }
        }

        #endregion


        private void workflowMenu_Command(object sender, CommandEventArgs e)
        {
            // Reloads the current state after a workflow command so the menu reflects the new
            // status.
            this.SetWorkflow(this.Host.Manager.GetCurrentState(this.DataItemId, true));

        }
    }
}
