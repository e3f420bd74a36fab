/*
 * Back-end editor for a single generic content item, working through the host's ContentManager.
 * InitializeControls loads the item, preferring its workflow current state, and passes it to
 * SetContentForm. SetContentForm checks rights, fills the template's name, editor, meta field, tag
 * and category controls, and sets up the tab strip and the locked warning. It also wires both
 * save/cancel pairs to Button_Command, which runs SaveContent or CancelEditing, and each of those
 * ends with a redirect. A DataItemId of Guid.Empty marks a new item everywhere in the class.
 */
namespace Telerik.Cms.Engine.WebControls.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Telerik.Framework.Web;
    using Telerik.Security;
    using Telerik.Security.Permissions;
    using Telerik.Cms;
    using Telerik.Cms.Web;
    using Telerik.Cms.Web.UI;
    using Telerik.Cms.Engine.Resources;
    using Telerik.Workflow;
    using Telerik.Framework;
    using Telerik.Web;
    using Telerik.Web.UI;
    using Telerik.Localization;
    using Telerik.Versioning;
    using Telerik.Personalization;

    public class ContentItemEdit<THost> : ViewModeControl<THost>
        where THost : Control, IGenericContentHost
    {
        private IContent contentItem;
        private const string ContentItemEditTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.ContentEditView.ascx";

        /// <summary>
        /// Kept in view state so the tags chosen in the tag editor survive until the save postback;
        /// stays null until TagsControl_Changed has stored a list.
        /// </summary>
        public List<string> SelectedTags
        {
            get
            {
                var list = this.ViewState["SelectedTags"];
                if (list != null)
                {
                    return (List<string>)list;
                }
                return null;
            }
            set
            {
                this.ViewState["SelectedTags"] = value;
            }
        }

        /// <summary>
        /// The override only forwards to the base and carries the attribute that registers the
        /// embedded edit template.
        /// </summary>
        [WebSysTemplate(ContentItemEditTemplateName, "ContentItemsView_EditTemplate_Desc", "/Generic_Content/", false, "2008-11-16")]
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
            get { return ContentItemEditTemplateName; }
        }

        public virtual ContentManager Manager
        {
            get
            {
                return this.Host.Manager;
            }
        }

        public virtual string ProviderName
        {
            get
            {
                return this.Manager.Provider.Name;
            }
        }

        /// <summary>
        /// For an existing item the title is the value of the provider's default meta field on the
        /// stored content, or an empty string when that value is null; new items use the base
        /// title.
        /// </summary>
        public override string Title
        {
            get
            {
                if (!this.IsNewItem())
                {
                    object metaValue = this.ContentItem.GetMetaData(this.Manager.Provider.DefaultMetaField);

                    if (metaValue == null)
                        return string.Empty;

                    return metaValue.ToString();
                }
                return base.Title;
            }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// Loaded on first use and cached in contentItem; for new items it stays null and no lookup
        /// is made.
        /// </summary>
        private IContent ContentItem
        {
            get
            {
                if (this.contentItem == null && !this.IsNewItem())
                {
                    this.contentItem = this.Manager.GetContent(this.DataItemId);
                }
                return this.contentItem;
            }
        }

        protected virtual Control GetField(string key, bool required)
        {
            return Container.GetControl<Control>(key, required);
        }

        protected virtual IEditableTextControl Editor
        {
            get { return Container.GetControl<IEditableTextControl>("Editor", true); }
        }

        protected virtual ContentMetaFields MetaFields
        {
            get { return Container.GetControl<ContentMetaFields>("MetaFields", true); }
        }

        protected virtual IButtonControl SaveButton1
        {
            get { return Container.GetControl<IButtonControl>("SaveButton1", true); }
        }

        protected virtual LinkButton CancelButton1
        {
            get { return Container.GetControl<LinkButton>("CancelButton1", true); }
        }

        protected virtual IButtonControl SaveButton2
        {
            get { return Container.GetControl<IButtonControl>("SaveButton2", false); }
        }

        protected virtual LinkButton CancelButton2
        {
            get { return Container.GetControl<LinkButton>("CancelButton2", false); }
        }

        protected virtual IContentTagEditor TagsControl
        {
            get
            {
                // Breadth-first search finds the tag editor even when the template nests it inside
                // other containers.
                return Container.GetControl<IContentTagEditor>("tagsControl", true, TraverseMethod.BreadthFirst);
            }
        }

        protected virtual IContentCategoriesField CategoriesControl
        {
            get
            {
                // A control found under this ID is cast to the interface, so a control that does
                // not implement IContentCategoriesField throws InvalidCastException; a missing one
                // yields null.
                return (IContentCategoriesField)Container.GetControl<Control>("Category", false, TraverseMethod.BreadthFirst);
            }
        }

        protected virtual HyperLink BackButton1
        {
            get { return Container.GetControl<HyperLink>("BackButton1", false); }
        }

        protected virtual HtmlGenericControl FaqSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divFaq", false); }
        }

        protected virtual HtmlGenericControl WorkAreaSection
        {
            get { return Container.GetControl<HtmlGenericControl>("divWorkArea", true); }
        }

        protected virtual ITextControl ContentName
        {
            get
            {
                // The template's name box must use the provider's default meta field name as its
                // ID, so the ID depends on the provider.
                return (ITextControl)Container.GetControl<Control>(this.Manager.Provider.DefaultMetaField, true);
            }
        }

        protected virtual RadTabStrip TabStrip
        {
            get
            {
                return Container.GetControl<RadTabStrip>("tabStrip", false);
            }
        }

        protected virtual ITextControl LockedWarning
        {
            get { return (ITextControl)Container.GetControl<Control>("lockedWarning", false); }
        }

        /// <summary>
        /// The provider name is handed to the base class as the extra template key.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get
            {
                return this.Host.Manager.Provider.Name;
            }
        }

        protected override void InitializeControls(Control viewContainer)
        {
            // The base builds the template first, so the control lookups in SetContentForm and
            // SetUpFaqSection find their controls.
            base.InitializeControls(viewContainer);
            IContent itemToEdit = this.GetCurrentContentItem();
            this.SetContentForm(itemToEdit);
            this.SetUpFaqSection();
        }

        /// <summary>
        /// Returns null for a new item. With workflow enabled it prefers the item's current
        /// workflow state and falls back to the stored content when no state exists.
        /// </summary>
        private IContent GetCurrentContentItem()
        {
            if (this.DataItemId != Guid.Empty)
            {
                IContent itemToEdit = null;
                if (this.Manager.Provider.AllowWorkflow)
                {
                    itemToEdit = this.Manager.GetCurrentState(this.DataItemId);
                }
                if (itemToEdit == null)
                {
                    itemToEdit = this.Manager.GetContent(this.DataItemId);
                }
                return itemToEdit;
            }
            return null;
        }

        /// <summary>
        /// Try to find usage of the content item
        /// </summary>
        /// <param name="provider">The provider that manages the content item in which the text belongs</param>
        /// <param name="id">The id of the content item in which the text belongs</param>
        /// <param name="resolveAsAbsoluteUrl">Indicates whether the function should return the item url with ResolveUrl</param>
        /// <remarks>
        /// This url should be used only for display/reference to users and should not be stored in a content item for later resolution.
        /// </remarks>
        /// <returns>The usage path for the content item</returns>
        private string ResolveItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
        {

            // A name registered in ContentManager.Providers means the id is a content item; any
            // other name makes the id a site map page key.
            if (ContentManager.Providers.ContainsKey(provider))
            {
                IContent returnValue = ContentManager.Providers[provider].GetContent(id);

                if (returnValue != null)
                {
                    return this.ResolveUrl(returnValue.UrlWithExtension);
                }
            }
            else
            {
                SiteMapNode returnValue = null;

                // With a language URL service the page comes from its CMS URL context; without one
                // the site map provider looks the id up by its string form.
                var urlService = UrlServices.GetLanguageService();
                if (urlService != null)
                {
                    var cmsContext = urlService.GetUrlContext(id) as ICmsUrlContext;
                    if (cmsContext != null)
                    {
                        returnValue = cmsContext.GetSiteMapNode();
                    }
                }
                else
                {
                    returnValue = System.Web.SiteMap.Provider.FindSiteMapNodeFromKey(id.ToString());
                }

                if (returnValue != null)
                {
                    return this.ResolveUrl(returnValue.Url);
                }
            }

            // Reached when no item or node is found; provider "News" and an unknown id give "Item
            // not found: [News]" followed by the id.
            return "Item not found: [" + provider + "]" + id;
        }

        /// <summary>
        /// Returns the staged copy for an existing item and null for a new one; InitializeControls
        /// ignores the result.
        /// </summary>
        protected virtual IContent SetContentForm(IContent cnt)
        {
            IContent contentItemToEdit = cnt;
            bool isStaged = false;
            // Set first: the meta fields read their provider's keys when their controls are made,
            // which the look-ups of the template's controls below already do.
            this.MetaFields.ProviderName = this.ProviderName;
            if (cnt != null)
            {
                // When the given item is not already staged, its current workflow state, if any,
                // becomes the object that Modify is demanded on.
                var stagedCnt = cnt as StagedContent;
                if (stagedCnt == null)
                {
                    stagedCnt = this.Manager.GetCurrentState(cnt.ID);
                    if (stagedCnt != null)
                    {
                        contentItemToEdit = stagedCnt;
                    }
                }
                this.DemandPermission(CrudRights.Modify, contentItemToEdit);
                // Any existing item counts as staged here, so the Edit tab is hidden further down
                // only for new items.
                isStaged = true;


                // Replaces the item chosen above with the staged copy; that copy decides the
                // locked warning and is the return value.
                contentItemToEdit = this.Manager.GetStagedContent(cnt.ID);

                // The name and body shown come from the item passed in, not from the staged copy.
                var metaValue = cnt.GetMetaData(this.Manager.Provider.DefaultMetaField);
                if (metaValue != null)
                {
                    this.ContentName.Text = metaValue.ToString();
                }

                // Stored links are resolved through ContentManager.ResolveItemUrl for display;
                // SaveContent turns them back with UnresolveLinks.
                this.Editor.Text = LinkParser.ResolveLinks(cnt.Content as String, ContentManager.ResolveItemUrl, null, true, false);

                this.MetaFields.Content = cnt;
            }
            else
            {
                // A new item needs only the general Create right, since no item exists yet to
                // check against.
                this.DemandPermission(CrudRights.Create);

                if (this.Editor != null)
                {
                    this.Editor.Text = Messages.TypeYourContentHere;
                }

                if (this.LockedWarning != null)
                {
                    ((Control)this.LockedWarning).Visible = false;
                }
            }

            // show or hide versioning controls
            if (this.TabStrip != null)
            {
                RadTabStrip radTabs = this.TabStrip;
                if (!isStaged)
                {
                    // The tab indexes come from ContentItemTabs, so the template's tab order must
                    // match that enumeration.
                    radTabs.Tabs[(int)ContentItemTabs.Edit].Visible = false;
                }
                // The item passed in is checked, so the tab is disabled only when that object
                // itself is a locked StagedContent.
                if (this.IsDisabled(cnt))
                {
                    radTabs.Tabs[(int)ContentItemTabs.Edit].Enabled = false;
                }

                radTabs.SelectedIndex = (int)ContentItemTabs.Edit;
                // With postback off, clicking a tab follows its NavigateUrl to the matching view.
                radTabs.AutoPostBack = false;

                radTabs.Tabs[(int)ContentItemTabs.Preview].NavigateUrl = this.GetPreviewCommand(this.DataItemId);
                radTabs.Tabs[(int)ContentItemTabs.Edit].NavigateUrl = this.GetEditCommand(this.DataItemId);
                radTabs.Tabs[(int)ContentItemTabs.History].NavigateUrl = this.GetHistoryCommand(this.DataItemId);

            }

            if (this.LockedWarning != null)
            {
                Control lockedWarningControl = this.LockedWarning as Control;

                var stagedContent = contentItemToEdit as StagedContent;
                if (stagedContent != null)
                {
                    // Shown only when the staged copy is locked and the current user is not its
                    // modifier; user names are compared ignoring case.
                    lockedWarningControl.Visible = stagedContent.Locked && !SecurityManager.GetCurrentUserName().Equals(stagedContent.Modifier, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    lockedWarningControl.Visible = false;
                }
                if (lockedWarningControl.Visible)
                {
                    // The template's warning text is a format string: "Locked by {0}" with
                    // modifier "editor1" becomes "Locked by editor1".
                    string stringToFormat = this.LockedWarning.Text;
                    this.LockedWarning.Text = string.Format(stringToFormat, stagedContent.Modifier);
                }
            }

            // setup edit buttons - first pair
            this.CancelButton1.Command += new CommandEventHandler(this.Button_Command);
            // The command names are what Button_Command switches on.
            this.CancelButton1.CommandName = "Cancel";

            // setup edit buttons - second pair
            if (this.CancelButton2 != null)
            {
                this.CancelButton2.Command += new CommandEventHandler(Button_Command);
                this.CancelButton2.CommandName = "Cancel";
            }

            // setup save buttons - first pair
            this.SaveButton1.Command += new CommandEventHandler(this.Button_Command);
            this.SaveButton1.CommandName = "Save";

            // setup save buttons - second pair
            if (this.SaveButton2 != null)
            {
                this.SaveButton2.Command += new CommandEventHandler(Button_Command);
                this.SaveButton2.CommandName = "Save";
            }

            // setup back button for breadcrumbs
            if (this.BackButton1 != null)
            {
                this.BackButton1.NavigateUrl = this.GetListCommand();
            }

            if(this.TagsControl != null)
            {
                // Every change in the tag editor overwrites SelectedTags, which SaveContent later
                // passes to SaveTags.
                this.TagsControl.Changed += new ContentTagEditor.ChangedEventHandler(this.TagsControl_Changed);
                this.TagsControl.ProviderName = this.ProviderName;
                if(cnt != null)
                {
                    // A new item has no ID yet, so the tag and category controls get a content ID
                    // only for existing items.
                    this.TagsControl.ContentId = cnt.ID;
                }
            }

            // categories feature
            if (this.CategoriesControl != null)
            {
                this.CategoriesControl.ProviderName = this.ProviderName;

                if (cnt != null)
                {
                    this.CategoriesControl.ContentId = cnt.ID;
                }
            }

            return contentItemToEdit;
        }

        protected virtual void SetUpFaqSection()
        {
            if (this.FaqSection != null)
            {
                // The global "showFaq" setting defaults to true when it is not stored.
                bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.FaqSection.Visible = showFaq;

                // With no FAQ and no localization, the work area gets "noInfoColumn" once:
                // "workArea" becomes "workArea noInfoColumn", and an empty class becomes "
                // noInfoColumn".
                if (!showFaq && !this.Manager.Provider.AllowLocalization && this.WorkAreaSection != null)
                {
                    string workAreaCssClass = this.WorkAreaSection.Attributes["class"];
                    if (String.IsNullOrEmpty(workAreaCssClass))
                    {
                        workAreaCssClass = String.Empty;
                    }
                    if (!workAreaCssClass.Contains("noInfoColumn"))
                    {
                        workAreaCssClass += " noInfoColumn";
                    }
                    this.WorkAreaSection.Attributes["class"] = workAreaCssClass;
                }
            }
        }

        protected virtual void CancelEditing()
        {

            var itemToEdit = this.Host.Manager.GetCurrentState(this.DataItemId);
            // Pending changes are cancelled only when the current state is locked and the user has
            // Modify rights; this calls the public (Guid, int) CheckPermission overload.
            if (itemToEdit != null && itemToEdit.Locked)
            {
                if (CheckPermission(this.DataItemId, CrudRights.Modify))
                {
                    this.Host.Manager.CancelChanges(this.DataItemId);
                }
            }
            // Without an HTTP context no redirect is made; new items go back to the list and
            // existing ones to their preview.
            if (HttpContext.Current != null)
            {
                if (IsNewItem())
                {
                    HttpContext.Current.Response.Redirect(this.GetListCommand());
                }
                else
                {
                    HttpContext.Current.Response.Redirect(this.GetPreviewCommand(this.DataItemId));
                }
            }
        }

        protected virtual void SaveContent()
        {
            IContent itemToEdit;
            Guid itemId = Guid.Empty;

            if (!IsNewItem())
            {
                itemId = this.DataItemId;
            }
            // A new item is created as "text/html" after a Create check. An existing one is edited
            // through its staged copy after a Modify check on that copy.
            if (itemId == Guid.Empty)
            {
                //save new item
                DemandPermission(CrudRights.Create);
                itemToEdit = this.Manager.CreateContent("text/html");
                itemId = itemToEdit.ID;
            }
            else
            {
                //edit existing item
                itemToEdit = this.Manager.GetStagedContent(itemId);
                DemandPermission(CrudRights.Modify, itemToEdit);
            }

            // Editor links go back to their stored form, reversing the resolving done in
            // SetContentForm.
            itemToEdit.Content = LinkParser.UnresolveLinks(this.Editor.Text);

            // sitemap
            if (this.ParentId != Guid.Empty && IsNewItem())
            {
                itemToEdit.ParentID = this.ParentId;
            }

            // Runs before the meta fields are written, so the cache entry of the category the item
            // had before this save is cleared; a new item has no category yet and skips this.
            if (this.Manager.MetaKeys.ContainsKey("Category") && itemToEdit.GetMetaData("Category") != null)
                this.Manager.InvalidateCategoryCountCache(itemToEdit.GetMetaData("Category").ToString());

            // Only the first "Name" or "Title" key met is copied from the control with that key as
            // its ID, and then the loop stops; all other meta values are left to MetaFields.
            foreach (IMetaInfo mf in this.Manager.MetaKeys.Values)
            {
                bool cancelLoop = false;
                if (mf.Key == "Name" || mf.Key == "Title")
                {
                    Control ctrl = GetField(mf.Key, mf.Mandatory);
                    ITextControl txt = ctrl as ITextControl;
                    if (txt != null)
                    {
                        itemToEdit.SetMetaData(mf.Key, txt.Text);
                    }
                    cancelLoop = true;
                }
                if (cancelLoop)
                {
                    break;
                }
            }


            // MetaFields needs both the manager and the target item set before its SaveContent
            // writes the values.
            this.MetaFields.ContentManager = this.Manager;
            this.MetaFields.Content = itemToEdit;
            this.MetaFields.SaveContent();

            // Tags are saved by item ID before the item itself; SelectedTags is null when the tag
            // editor raised no Changed event.
            this.Host.Manager.SaveTags(itemToEdit.ID, SelectedTags);
            this.Manager.SaveContent(itemToEdit);

            /* Redirect the page to the first view */
            HttpContext.Current.Response.Redirect(this.GetPreviewCommand(itemId));
        }

        /// <summary>
        /// Each command builds the host's URL for the named view type; item views pass the item ID
        /// as text.
        /// </summary>
        protected virtual string GetEditCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemEdit<THost>>(itemId.ToString());
        }

        protected virtual string GetHistoryCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemHistory<THost>>(itemId.ToString());
        }

        protected virtual string GetPreviewCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemPreview<THost>>(itemId.ToString());
        }

        protected virtual string GetListCommand()
        {
            return this.CreateHostViewCommand<ContentItemsList<THost>>();
        }

        /// <summary>
        /// Unlike the locked warning, this also requires that the user is not unrestricted, so
        /// unrestricted users still get an enabled Edit tab on another user's locked item.
        /// </summary>
        protected virtual bool IsDisabled(IContent currState)
        {
            bool isDisabled = false;
            if (currState != null && currState is StagedContent)
            {
                isDisabled = ((StagedContent)currState).Locked && !SecurityManager.GetCurrentUserName().Equals(((StagedContent)currState).Modifier, StringComparison.OrdinalIgnoreCase) && !SecurityManager.IsCurrentUserUnrestricted();
            }
            return isDisabled;
        }

        protected virtual bool IsNewItem()
        {
            return this.DataItemId == Guid.Empty;
        }

        protected virtual void DemandPermission(int right)
        {
            // Checks the general right of the host's manager, used when no item exists yet.
            this.Host.Manager.GetPermission(right).Demand();
        }

        protected virtual void DemandPermission(int right, IContent currState)
        {
            this.Host.Manager.GetPermission(currState, right).Demand();
        }

        protected virtual bool CheckPermission(int right, IContent currState)
        {
            // Returns a yes/no answer for the given right on the given item.
            return this.Host.Manager.GetPermission(currState).CheckDemand(right);
        }

        public virtual bool CheckPermission(Guid contentOwnerId, int requestRights)
        {
            // Asks for the right by the item's ID; CancelEditing uses this overload.
            return this.Host.Manager.GetPermission(contentOwnerId, requestRights).CheckDemand();
        }

        protected void Button_Command(object sender, CommandEventArgs e)
        {
            // Command names other than "Save" and "Cancel" are ignored.
            switch (e.CommandName)
            {
                case "Save":
                    {
                        this.SaveContent();
                    }
                    break;
                case "Cancel":
                    {
                        this.CancelEditing();
                    }
                    break;
            }
        }

        private void TagsControl_Changed(object sender, ContentTagEditor.TagEditorChangedEventArgs e)
        {
            // Copies the editor's selection into view state for the save postback.
            this.SelectedTags = e.selectedTags;
        }
    }
}
