using System;
using System.Web.UI;
using System.Collections;

using Telerik.Cms;
using Telerik.Cms.Engine;

using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.Resources;
using Telerik.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// A generic items list control.
    /// </summary>
	/// <preliminary/>
    public class ContentItemsList<THost> : ViewModeControl<THost>, IFilterableContentControl
        where THost : Control, IGenericContentHost
    {
        #region Consts and private vars

        /// <summary>
        /// Layout template used by this list view; it is also the default declared on
        /// LayoutTemplatePath.
        /// </summary>
        private const string ListTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.ContentItemsList.ascx";

        /// <summary>
        /// Starts empty, so the list is unfiltered until the query string or a search supplies an
        /// expression.
        /// </summary>
        private string filterExpression = string.Empty;

        private string itmeViewUrl;
        private string itemEditUrl;

        private ContentFilterBuilder filterBuilder;

        #endregion

        #region IItemsList Members

        /// <summary>
        /// Contains the relative path to the view template.
        /// </summary>
        [WebSysTemplate(ListTemplateName,
            "ContentItemsView_Template_Desc",
            "/Generic_Content/",
            false, "2008-11-16")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        /// <summary>
        /// When overriden in a derived class, resturns the name of the layout
        /// template that contains the view mode markup.
        /// </summary>
        protected override string LayoutTemplateName
        {
            get
            {
                return ListTemplateName;
            }
        }

        /// <summary>
        /// A content manager instance. It is used by all paging controls in design mode.
        /// </summary>
        public virtual ContentManager Manager
        {
            get
            {
                return this.Host.Manager;
            }
        }

        /// <summary>
        /// A name of the ContentManager provider instance.
        /// </summary>
        public virtual string ProviderName
        {
            get
            {
                return this.Manager.Provider.Name;
            }
        }

        /// <summary>
        /// The url to the details page of the given item.
        /// Used by the select button that navigates to the Details view.
        /// </summary>
        public virtual string ItemViewUrl
        {
            get
            {
                // The preview URL is built once and cached. The "{#ID#}" placeholder is kept so
                // each grid row can substitute its own item id.
                if (this.itmeViewUrl == null)
                {
                    this.itmeViewUrl = this.CreateHostViewCommand<ContentItemPreview<THost>>("{#ID#}");
                }

                return this.itmeViewUrl;
            }
        }

        /// <summary>
        /// The url to the edit page of the given item.
        /// Used by the edit button that navigates to the Details view.
        /// </summary>
        public virtual string ItemEditUrl
        {
            get
            {
                // Unlike ItemViewUrl, this URL is not cached and is rebuilt on each read.
                return this.CreateHostViewCommand<ContentItemEdit<THost>>("{#ID#}");
            }
        }

        /// <summary>
        /// A filter expression.
        /// </summary>
        public virtual string FilterExpression
        {
            get
            {
                return this.filterExpression;
            }

            set
            {
                this.filterExpression = value;
            }
        }

        /// <summary>
        /// A filter expression builder.
        /// </summary>
        protected virtual ContentFilterBuilder FilterBuilder
        {
            get
            {
                // Created lazily, so the builder is only made when the list is filtered or
                // searched.
                if (this.filterBuilder == null)
                    this.filterBuilder = new ContentFilterBuilder(this);

                return this.filterBuilder;
            }
        }

        /// <summary>
        /// Returns true if the user has delete rights, else false.
        /// </summary>
        public virtual bool AllowDelete
        {
            get
            {
                return this.CheckPermission(Telerik.Security.Permissions.CrudRights.Delete);
            }
        }

        /// <summary>
        /// Returns true if the user has modify rights, else false.
        /// </summary>
        public virtual bool AllowModify
        {
            get
            {
                return this.CheckPermission(Telerik.Security.Permissions.CrudRights.Modify);
            }
        }

        #endregion

        #region Control accessors

        /// <summary>
        /// Gets a text control for the new button.
        /// </summary>
        protected virtual ITextControl CreateNewButtonText
        {
            get
            {
                return this.Container.GetControl<ITextControl>("createNewButtonText", false);
            }
        }

        /// <summary>
        /// Gets a new button control.
        /// </summary>	
        protected virtual HyperLink CreateNewButton
        {
            get
            {
                return this.Container.GetControl<HyperLink>("createNewButton", true);
            }
        }

        /// <summary>
        /// Gets a text control for the search fields label.
        /// </summary>
        protected virtual ITextControl SearchFieldLabel
        {
            get
            {
                return this.Container.GetControl<ITextControl>("searchFieldLabel", false);
            }
        }

        /// <summary>
        /// Gets a list control with the searchable fields.
        /// </summary>
        protected virtual ListControl SearchFields
        {
            get
            {
                return this.Container.GetControl<ListControl>("searchField", true);
            }
        }

        /// <summary>
        /// Gets a text control with the label for the search words control.
        /// </summary>
        protected virtual ITextControl SearchWordsLabel
        {
            get
            {
                return this.Container.GetControl<ITextControl>("searchWordsLabel", false);
            }
        }

        /// <summary>
        /// Gets a text box for the search words.
        /// </summary>
        protected virtual ITextControl SearchWords
        {
            get
            {
                return this.Container.GetControl<ITextControl>("searchWords", true);
            }
        }

        /// <summary>
        /// Gets a button for search fields.
        /// </summary>
        protected virtual IButtonControl SearchButton
        {
            get
            {
                return this.Container.GetControl<IButtonControl>("searchButton", true);
            }
        }

        /// <summary>
        /// Gets a reference to the grid control.
        /// </summary>
        protected virtual RadGrid ItemsGrid
        {
            get
            {
                return this.Container.GetControl<RadGrid>("ItemsGrid", true);
            }
        }

        /// <summary>
        /// Gets the empty window control.
        /// </summary>	
        protected virtual Control EmptyWindow
        {
            get
            {
                return this.Container.GetControl<Control>("emptyWindow", true);
            }
        }

        /// <summary>
        /// Gets a reference to the create new button for the empty window.
        /// </summary>
        protected virtual HyperLink CreateNewEmpty
        {
            get
            {
                return this.Container.GetControl<HyperLink>("createNewEmpty", true);
            }
        }

        /// <summary>
        /// A reference to the FilterExpression field. It gets the FilterExpressionField from the predefined layout.
        /// </summary>
        protected virtual ITextControl FilterExpressionField
        {
            get
            {
                // The field is fetched as a plain Control and then cast, so the template control
                // must implement ITextControl or this cast throws.
                return (ITextControl)this.Container.GetControl<Control>("FilterExpressionField", true);
            }
        }

        /// <summary>
        /// Gets a CultureInfo hidden field.
        /// </summary>
        protected virtual HiddenField CultureInfoField
        {
            get
            {
                return this.Container.GetControl<HiddenField>("cultureInfoField", false);
            }
        }

        /// <summary>
        /// Gets a message control.
        /// </summary>
        protected virtual MessageControl MessageCtrl
        {
            get
            {
                return this.Container.GetControl<MessageControl>("message", false);
            }
        }

        /// <summary>
        /// Returns the ProviderName.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            // The provider name is used as the template key, which lets each content provider have
            // its own list layout.
            get
            {
                return this.Host.Manager.Provider.Name;
            }
        }

        /// <summary>
        /// Buttons for group operations.
        /// </summary>
        protected virtual IButtonControl GroupOperationsLink
        {
            get { return this.Container.GetControl<IButtonControl>("groupOperationsLink", true); }
        }

        /// <summary>
        /// Gets a reference to the delete group button.
        /// </summary>
        /// <value>The delete group button.</value>
        protected virtual IButtonControl DeleteGroupButton
        {
            get { return this.Container.GetControl<IButtonControl>("btnDeleteGroupGrid", false); }
        }
        #endregion
        #region Control methods

        /// <summary>
        /// Initializes all the controls.
        /// </summary>
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // Without delete rights the group-operations link is hidden and the group delete
            // button is disabled. The link cast assumes a WebControl instance, and DeleteGroupButton
            // is fetched as optional, so it is skipped when the template lacks it.
            if (!this.Manager.GetPermission(Telerik.Security.Permissions.CrudRights.Delete).CheckDemand())
            {
                (this.GroupOperationsLink as WebControl).Visible = false;
                WebControl deleteGroupButton = this.DeleteGroupButton as WebControl;
                if (deleteGroupButton != null)
                    deleteGroupButton.Enabled = false;
            }

            if (this.CultureInfoField != null)
            {
                // The LCID of the current UI culture is passed to the page, for example 1033 for
                // en-US.
                this.CultureInfoField.Value = System.Globalization.CultureInfo.CurrentUICulture.LCID.ToString();
            }

            // "Param=insert" jumps straight to the new-item view. Response.Redirect ends the
            // request, so the steps below do not run.
            if (this.Page.Request.QueryString["Param"] != null && this.Page.Request.QueryString["Param"] == "insert")
            {
                this.NavigateNewItemCommand();
            }

            // When an item id is present, the list redirects to that item's preview instead of
            // showing the list.
            if (this.DataItemId != Guid.Empty)
            {
                this.NavigateViewItemCommand(this.DataItemId);
            }

            // The caption goes into a separate text control when the template has one; otherwise
            // it is set on the hyperlink itself.
            if (this.CreateNewButtonText != null)
            {
                this.CreateNewButtonText.Text = Messages.CreateNewItem;
            }
            else
            {
                this.CreateNewButton.Text = Messages.CreateNewItem;
            }

            // The toolbar button and the empty-state link lead to the same new-item URL.
            this.CreateNewButton.NavigateUrl = this.GetNewItemCommand();
            this.CreateNewEmpty.NavigateUrl = this.GetNewItemCommand();

            this.InitializeSearch();

            // This runs last so that permission-based hiding overrides the visibility set up
            // above.
            this.EnsureUIPermissions();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // register the WebService references that we are using
            if (this.Page != null)
            {
                // ScriptManager.GetCurrent returns null when the page has no ScriptManager, and
                // the Add call would then throw. The page must host one.
                ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);
                ServiceReference serviceReference = new ServiceReference("~/Sitefinity/Admin/Services/ContentService.asmx");
                // InlineScript puts the service proxy into the page markup rather than loading it
                // as a separate script request.
                serviceReference.InlineScript = true;
                scriptManager.Services.Add(serviceReference);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Returns an url for adding a new item.
        /// </summary>
        /// <returns>The formatted url.</returns>
        protected virtual string GetNewItemCommand()
        {
            return this.CreateHostViewCommand<ContentItemNew<THost>>();
        }

        /// <summary>
        /// Returns an url to the view item mode.
        /// </summary>
        /// <param name="itemId">The current item's id.</param>
        protected virtual string GetPreviewItemCommand(Guid itemId)
        {
            return this.CreateHostViewCommand<ContentItemPreview<THost>>(itemId.ToString());
        }

        /// <summary>
        /// Returns an url for the filtered items.
        /// </summary>
        protected virtual string GetFilterListCommand(string filter)
        {
            // The filter expression is passed as the view parameter, and InitializeSearch reads it
            // back from the query string.
            return this.CreateHostViewCommand<ContentItemsList<THost>>(filter);
        }

        /// <summary>
        /// Navigates to the create new item view.
        /// </summary>
        protected virtual void NavigateNewItemCommand()
        {
            // These redirects only run when there is an HTTP context, which keeps design-time
            // rendering from failing.
            if (System.Web.HttpContext.Current != null)
                System.Web.HttpContext.Current.Response.Redirect(this.GetNewItemCommand());
        }

        /// <summary>
        /// Navigates to the view item command.
        /// </summary>
        private void NavigateViewItemCommand(Guid itemId)
        {
            if (System.Web.HttpContext.Current != null)
                System.Web.HttpContext.Current.Response.Redirect(this.GetPreviewItemCommand(itemId));
        }

        /// <summary>
        /// Show the current filter command.
        /// </summary>
        private void NavigateFilterListCommand()
        {
            if (System.Web.HttpContext.Current != null)
                System.Web.HttpContext.Current.Response.Redirect(this.GetFilterListCommand(this.FilterExpression));
        }

        #endregion

        #region Search

        /// <summary>
        /// Checks for UI permissions and make the necessary controls visible or not.
        /// </summary>
        protected virtual void EnsureUIPermissions()
        {
            // hide the create new button
            if (!this.CheckPermission(Telerik.Security.Permissions.CrudRights.Create))
            {
                if (this.CreateNewButton != null)
                    this.CreateNewButton.Visible = false;

                if (this.CreateNewEmpty != null)
                    this.CreateNewEmpty.Visible = false;
            }
        }

        /// <summary>
        /// Initializes the search controls.
        /// </summary>
        protected virtual void InitializeSearch()
        {
            if (this.SearchFieldLabel != null)
            {
                this.SearchFieldLabel.Text = Messages.SearchItemsBy; 
            }

            ListControl searchFields = this.SearchFields;
            // The dropdown is only filled when it is empty, so items restored from view state on
            // postback are not added twice. Only searchable meta fields are listed.
            if (searchFields.Items.Count == 0)
            {
                foreach (IMetaInfo mInfo in this.Manager.MetaKeys.Values)
                {
                    if (mInfo.Searchable)
                        searchFields.Items.Add(new ListItem(mInfo.Caption, mInfo.Key));
                }
            }

            this.SearchButton.Text = Messages.Search;
            // The handler is attached on every initialization, because event wiring does not
            // persist across postbacks.
            this.SearchButton.Command += new CommandEventHandler(this.SearchButton_Command);

            if (!String.IsNullOrEmpty(this.Page.Request.QueryString[ParameterKey]))
            {
                // The query-string filter is decoded and stored in the hidden field, so the client
                // side sees the same expression as the server.
                this.filterExpression = System.Web.HttpUtility.UrlDecode(this.Page.Request.QueryString[ParameterKey]);
                this.FilterExpressionField.Text = this.filterExpression;
                IList filters = this.FilterBuilder.ParseMetaFieldsFilter();
                // Only the first parsed filter is shown back in the search box and dropdown. Any
                // ParentID or second date bound is not shown.
                if (filters.Count > 0)
                {
                    IMetaSearchInfo searchInfo = filters[0] as IMetaSearchInfo;
                    // This assumes the first filter is an IMetaSearchInfo; otherwise the cast
                    // result is null and this line throws.
                    this.SearchWords.Text = searchInfo.Value.ToString();
                    // Any previous selection is cleared first, so a ListControl that allows only
                    // one selection does not end up with two.
                    this.SearchFields.SelectedIndex = -1;
                    foreach (ListItem item in this.SearchFields.Items)
                    {
                        if (item.Value == searchInfo.Key)
                        {
                            item.Selected = true;
                            break;
                        }
                    }
                }
            }  
        }

        /// <summary>
        /// Check if the user has any rights to perform the specified action.
        /// </summary>
        /// <param name="right">The right to be checked for.</param>
        /// <returns>returns true if the user has any rights, otherwise returns false</returns>
        protected virtual bool CheckPermission(int right)
        {
            return this.Host.Manager.GetPermission(right).CheckDemand();
        }

        /// <summary>
        /// The search handler.
        /// </summary>
        protected virtual void SearchButton_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            bool valid = true;
            // Each search starts from an empty expression. If no field or no search words are
            // given, the handler returns without navigating.
            this.filterExpression = string.Empty;
            if (string.IsNullOrEmpty(this.SearchFields.SelectedValue))
                return;

            if (string.IsNullOrEmpty(this.SearchWords.Text))
                return;
            // filter items by parentId
            if (this.ParentId != Guid.Empty)
            {
                this.FilterBuilder.AddFilter(new ContentFilterStatement("ParentID", this.ParentId.ToString(), ContentFilter.Condition.Equal, ContentFilter.JoinType.And));
            }


            // A field that is not among the provider's meta keys adds no filter, but still
            // navigates with valid left as true.
            if (this.Host.Manager.Provider.MetaKeys.ContainsKey(this.SearchFields.SelectedValue))
            {
                IMetaInfo metaInfo = this.Host.Manager.Provider.MetaKeys[this.SearchFields.SelectedValue];

                switch (metaInfo.ValueType)
                {
                    case MetaValueTypes.ShortText:
                    case MetaValueTypes.LongText:
                        // Text values are quoted and matched with Like. Other types use Equal
                        // after validation where they have one.
                        this.FilterBuilder.AddFilter(new ContentFilterStatement(this.SearchFields.SelectedValue,
                                "\"" + this.SearchWords.Text + "\"",
                                ContentFilter.Condition.Like,
                                ContentFilter.JoinType.And));
                        break;
                    case MetaValueTypes.Integer:
                            // The parsed integer is written back out, so an input such as "007"
                            // becomes "7" in the filter.
                            int result;
                        if (int.TryParse(this.SearchWords.Text, out result))
                        {
                            this.FilterBuilder.AddFilter(new ContentFilterStatement(this.SearchFields.SelectedValue,
                                "\"" + result.ToString() + "\"",
                                ContentFilter.Condition.Equal,
                                ContentFilter.JoinType.And));
                        }
                        else
                        {
                            valid = false;
                        }
                        break;
                    case MetaValueTypes.Guid:
                        if (IsValidGuid(this.SearchWords.Text))
                        {
                            this.FilterBuilder.AddFilter(new ContentFilterStatement(this.SearchFields.SelectedValue,
                                    "\"" + this.SearchWords.Text + "\"",
                                    ContentFilter.Condition.Equal,
                                    ContentFilter.JoinType.And));
                        }
                        else
                        {
                            valid = false;
                        }
                        break;
                    case MetaValueTypes.FloatingPoint:
                    case MetaValueTypes.Boolean:
                        // Floating-point and boolean values are not checked here and are passed
                        // through as typed.
                        this.FilterBuilder.AddFilter(new ContentFilterStatement(this.SearchFields.SelectedValue,
                                "\"" + this.SearchWords.Text + "\"",
                                ContentFilter.Condition.Equal,
                                ContentFilter.JoinType.And));
                        break;
                    case MetaValueTypes.DateTime:
                        DateTime date;
                        if (DateTime.TryParse(this.SearchWords.Text, out date))
                        {
                            // The date is widened to a whole day, from 00:00:00 to 23:59:59. For
                            // example, input "2010-03-05 14:30" matches 2010-03-05 00:00:00
                            // through 23:59:59. The false argument is passed to AddFilter so that
                            // both bounds are added for the same key.
                            DateTime startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            DateTime endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

                            this.FilterBuilder.AddFilter(new ContentFilterStatement(this.SearchFields.SelectedValue,
                                "\"" + startDate.ToString() + "\"",
                                ContentFilter.Condition.GreaterOrEqual,
                                ContentFilter.JoinType.And), false);

                            this.FilterBuilder.AddFilter(new ContentFilterStatement(this.SearchFields.SelectedValue,
                                "\"" + endDate.ToString() + "\"",
                                ContentFilter.Condition.LessOrEqual,
                                ContentFilter.JoinType.And), false);
                        }
                        else
                        {
                            valid = false;
                        }
                        break;
                }
            }

            if (!valid)
            {
                // With no message control, an invalid value is silently ignored and there is no
                // navigation.
                if (this.MessageCtrl != null)
                {
                    this.MessageCtrl.Message = string.Format(Messages.NoValidType, this.SearchFields.SelectedValue);
                    this.MessageCtrl.Mode = MessageMode.Information;
                    return;
                }
            }
            else
            {
                this.NavigateFilterListCommand();
            }
        }

        /// <summary>
        /// Checks if the string value is valid guid.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns></returns>
        private bool IsValidGuid(string value)
        {
            bool result = true;
            try
            {
                // A Guid is constructed only for validation; any parse exception counts as an
                // invalid format.
                new Guid(value);
            }
            catch
            {
                //non-valid GUID format string
                result = false;
            }
            return result;
        }

        #endregion
    }
}
