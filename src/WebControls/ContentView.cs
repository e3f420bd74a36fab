using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.Design;
using Telerik.Cms.Engine.WebControls.Categories;
using Telerik.Cms.Engine.WebControls.Design;
using Telerik.Cms.Engine.WebControls.Design.Settings;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Web;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Shows content items on a page: a list of items (master) or a single item (detail).
    /// </summary>
    /// <remarks>
    /// The templates bind items by control IDs: a control whose ID is a meta key gets the item's
    /// value (a HyperLink also gets the item's URL), a text control with the ID "Content" gets
    /// the item's content. The list template must hold a Repeater "contentList"; the optional
    /// "pager" gets the page links. The settings of the designer are then applied to each item by
    /// the services configured in &lt;contentViewSettings&gt;.
    /// </remarks>
    [Telerik.Framework.Web.Design.ControlDesigner("Telerik.Cms.Engine.WebControls.Design.ContentViewDesignerBase, Telerik.Cms.Engine")]
    public class ContentView : ContentBasic, ICategorizedControl
    {
        /// <summary>
        /// How the control chooses between the list and the single item.
        /// </summary>
        public enum BehaviorModes
        {
            /// <summary>The item named in the query string is shown on this page, else the list.</summary>
            Auto,
            /// <summary>Only the list is shown; its items link to the page at SingleItemUrl.</summary>
            Master
        }

        private const string ItemListTemplateDefaultName = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.ContentViewItemList.ascx";
        private const string SingleItemTemplateDefaultName = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.ContentViewSingleItem.ascx";
        private static IContentViewSettingService[] settingServices;

        private PresentationMode selectedPresentationMode;
        private List<BaseSettingValue> masterSettings;
        private List<BaseSettingValue> detailSettings;

        [TypeConverter(typeof(SelectedCategoriesConverter))]
        [WebEditor("Telerik.Cms.Engine.WebControls.Categories.CategoriesSelector, Telerik.Cms.Engine")]
        public virtual string[] SelectedCategories
        {
            get { return (string[])this.ViewState["SelectedCategories"]; }
            set { this.ViewState["SelectedCategories"] = value; }
        }

        [Category("Behavior"), WebSysDescription("ContentView_BehaviorMode_Description")]
        public virtual BehaviorModes BehaviorMode
        {
            get
            {
                object value = this.ViewState["BehaviorMode"];
                return value == null ? BehaviorModes.Auto : (BehaviorModes)value;
            }
            set { this.ViewState["BehaviorMode"] = value; }
        }

        /// <summary>
        /// The page that shows a single item when the behavior mode is Master.
        /// </summary>
        [Category("Behavior"), WebSysDescription("ContentView_SingleItemViewUrl_Description")]
        public virtual string SingleItemUrl
        {
            get { return (string)this.ViewState["SingleItemUrl"] ?? string.Empty; }
            set { this.ViewState["SingleItemUrl"] = value; }
        }

        /// <summary>
        /// The presentation mode chosen in the designer: its master and detail templates. A
        /// control that has none gets an empty mode (no ID), which the designer treats as new.
        /// </summary>
        [Browsable(false)]
        public virtual PresentationMode SelectedPresentationMode
        {
            get
            {
                if (this.selectedPresentationMode == null)
                    this.selectedPresentationMode = new PresentationMode();
                return this.selectedPresentationMode;
            }
            set { this.selectedPresentationMode = value; }
        }

        /// <summary>
        /// The settings applied to the controls of the list template.
        /// </summary>
        [TypeConverter(typeof(SettingsListConverter)), WebSysDescription("ContentView_MasterSettings_Description")]
        public virtual List<BaseSettingValue> MasterSettings
        {
            get
            {
                if (this.masterSettings == null)
                    this.masterSettings = new List<BaseSettingValue>();
                return this.masterSettings;
            }
            set { this.masterSettings = value; }
        }

        /// <summary>
        /// The settings applied to the controls of the single item template.
        /// </summary>
        [TypeConverter(typeof(SettingsListConverter)), WebSysDescription("ContentView_DetailSettings_Description")]
        public virtual List<BaseSettingValue> DetailSettings
        {
            get
            {
                if (this.detailSettings == null)
                    this.detailSettings = new List<BaseSettingValue>();
                return this.detailSettings;
            }
            set { this.detailSettings = value; }
        }

        /// <summary>
        /// The path of the list template; when empty, the provider's ContentItemListTemplate if
        /// that file exists, else the embedded template.
        /// </summary>
        [WebSysTemplate(ItemListTemplateDefaultName, "ContentView_ItemList_Desc", "/Generic_Content/", true, "2009-01-31")]
        [Category("Appearance"), DefaultValue("")]
        public virtual string ItemListTemplatePath
        {
            get { return (string)this.ViewState["MasterTemplatePath"]; }
            set { this.ViewState["MasterTemplatePath"] = value; }
        }

        /// <summary>
        /// The path of the single item template; when empty, the provider's
        /// ContentSingleItemTemplate if that file exists, else the embedded template.
        /// </summary>
        [WebSysTemplate(SingleItemTemplateDefaultName, "ContentView_SingleItem_Desc", "/Generic_Content/", true, "2009-01-31")]
        [Category("Appearance"), DefaultValue("")]
        public virtual string SingleItemTemplatePath
        {
            get { return (string)this.ViewState["DetailTemplatePath"]; }
            set { this.ViewState["DetailTemplatePath"] = value; }
        }

        /// <summary>The query string key of the tag (its ID or name) that narrows the list.</summary>
        [DefaultValue(ContentManager.TagKey), Category("QueryString Keys"), WebSysDescription("ContentView_TagItemKey_Desc")]
        public virtual string TagItemKey
        {
            get { return (string)this.ViewState["TagItemKey"] ?? ContentManager.TagKey; }
            set { this.ViewState["TagItemKey"] = value; }
        }

        /// <summary>The query string key of the category (its ID or name) that narrows the list.</summary>
        [DefaultValue(ContentManager.CategoryKey), Category("QueryString Keys"), WebSysDescription("ContentView_CategoryKey_Desc")]
        public virtual string CategoryKey
        {
            get { return (string)this.ViewState["CategoryKey"] ?? ContentManager.CategoryKey; }
            set { this.ViewState["CategoryKey"] = value; }
        }

        /// <summary>The query string key of the page number of the list.</summary>
        [DefaultValue(ContentManager.PageKey), Category("QueryString Keys"), WebSysDescription("ContentView_PageKey_Desc")]
        public virtual string PageKey
        {
            get { return (string)this.ViewState["PageKey"] ?? ContentManager.PageKey; }
            set { this.ViewState["PageKey"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Takes the templates of the selected presentation mode.
        /// </summary>
        public virtual void LoadPresentationMode()
        {
            PresentationMode mode = this.SelectedPresentationMode;
            if (mode == null)
                return;
            this.ViewState["MasterTemplatePath"] = mode.MasterTemplatePath;
            this.ViewState["MasterTemplateName"] = mode.MasterTemplateName;
            this.ViewState["DetailTemplatePath"] = mode.DetailTemplatePath;
            this.ViewState["DetailTemplateName"] = mode.DetailTemplateName;
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// Shows the item that the URL names (in Auto mode), else the list.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            IContent item = this.BehaviorMode == BehaviorModes.Auto ? this.GetSelectedItem() : null;
            if (item != null)
                this.CreateSingleItem(item);
            else
                this.CreateItemList();
        }

        /// <summary>
        /// The published item of this control's provider that the request names: by the rewrite
        /// data that the host's URL module put in Context.Items under ContentItemKey, else by the
        /// ContentItemKey request value. Null when there is none.
        /// </summary>
        protected virtual IContent GetSelectedItem()
        {
            Guid id;
            IUrlRewriteData data = this.Context.Items[this.ContentItemKey] as IUrlRewriteData;
            if (data != null && data.Data is Guid)
                id = (Guid)data.Data;
            else if (!Guid.TryParse(this.Context.Request[this.ContentItemKey], out id))
                return null;
            IContent item = this.Manager.GetContent(id);
            return item != null && item.Status == ContentStatus.Published ? item : null;
        }

        protected virtual void CreateSingleItem(IContent item)
        {
            GenericContainer container = new GenericContainer();
            container.ID = "item";
            this.GetTemplate(this.SingleItemTemplatePath, this.Manager.Provider.ContentSingleItemTemplate,
                (string)this.ViewState["DetailTemplateName"], SingleItemTemplateDefaultName).InstantiateIn(container);
            this.Controls.Add(container);
            this.BindItem(container, item);
            this.ApplySettings(this.DetailSettings, container);
        }

        /// <summary>
        /// Lists the current page of the published items that meet the filter expression and the
        /// filters of the request (tag, category, date), and adds the page links.
        /// </summary>
        protected virtual void CreateItemList()
        {
            GenericContainer container = new GenericContainer();
            container.ID = "list";
            this.GetTemplate(this.ItemListTemplatePath, this.Manager.Provider.ContentItemListTemplate,
                (string)this.ViewState["MasterTemplateName"], ItemListTemplateDefaultName).InstantiateIn(container);
            this.Controls.Add(container);
            Repeater list = container.GetControl<Repeater>("contentList", true);

            int page;
            if (!this.RenderPagerAsLink && int.TryParse(this.Context.Request.QueryString[this.PageKey], out page) && page > 0)
                this.CurrentPage = page;

            IList items;
            int count = 0;
            if (this.isCustomDataSource)
            {
                items = this.CustomDataSource;
            }
            else
            {
                // The filters of the request narrow this request only: the expression is put
                // back once the items are read.
                string filterExpression = this.FilterExpression;
                try
                {
                    this.AddRequestFilters();
                    items = this.CreateDataSource();
                    if (items != null)
                        count = this.SelectContentCount();
                }
                finally
                {
                    this.FilterExpression = filterExpression;
                }
            }

            list.ItemDataBound += new RepeaterItemEventHandler(this.ContentList_ItemDataBound);
            list.DataSource = items;
            list.DataBind();

            Control pager = container.GetControl<Control>("pager", false);
            if (pager != null && this.AllowPaging && this.ItemsPerPage > 0)
                this.CreatePager(pager, count);
        }

        /// <summary>
        /// Adds to the filter expression the selected categories, and the tag (TagItemKey), the
        /// category (CategoryKey) and the publication date (Year, Month, Day) that the request
        /// names. A tag or category is given by its ID or its name.
        /// </summary>
        protected virtual void AddRequestFilters()
        {
            ContentFilterBuilder builder = new ContentFilterBuilder(this);
            HttpRequest request = this.Context.Request;
            Guid id;

            string tag = request.QueryString[this.TagItemKey];
            if (!string.IsNullOrEmpty(tag))
            {
                if (Guid.TryParse(tag, out id))
                {
                    ITag found = this.Manager.GetTag(id);
                    tag = found == null ? tag : found.TagName;
                }
                builder.AddFilter(new ContentFilterStatement("Tag.Name", tag, ContentFilter.Condition.Equal, ContentFilter.JoinType.And));
            }

            string[] selected = this.SelectedCategories;
            if (selected != null && selected.Length > 0 && this.Manager.MetaKeys.ContainsKey("Category"))
                builder.AddFilter(new ContentFilterStatement("Category", builder.GenerateCommaDelimitedString<string>(selected),
                    ContentFilter.Condition.In, ContentFilter.JoinType.And), false);

            string category = request.QueryString[this.CategoryKey];
            if (!string.IsNullOrEmpty(category) && this.Manager.MetaKeys.ContainsKey("Category"))
            {
                if (Guid.TryParse(category, out id))
                {
                    ICategory found = this.Manager.GetCategory(id);
                    category = found == null ? category : found.CategoryName;
                }
                builder.AddFilter(new ContentFilterStatement("Category", category, ContentFilter.Condition.Equal, ContentFilter.JoinType.And));
            }

            int year, month, day;
            if (GetNumber(request, "Year", out year) && year > 0 && year < 9999 && this.Manager.MetaKeys.ContainsKey("Publication_Date"))
            {
                DateTime from = new DateTime(year, 1, 1);
                DateTime to = from.AddYears(1);
                if (GetNumber(request, "Month", out month) && month >= 1 && month <= 12)
                {
                    from = new DateTime(year, month, 1);
                    to = from.AddMonths(1);
                    if (GetNumber(request, "Day", out day) && day >= 1 && day <= DateTime.DaysInMonth(year, month))
                    {
                        from = new DateTime(year, month, day);
                        to = from.AddDays(1);
                    }
                }
                builder.AddFilter(new ContentFilterStatement("Publication_Date", from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    ContentFilter.Condition.GreaterOrEqual, ContentFilter.JoinType.And));
                builder.AddFilter(new ContentFilterStatement("Publication_Date", to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    ContentFilter.Condition.LessThan, ContentFilter.JoinType.And));
            }
        }

        /// <summary>The number in the query value (its first part when the key is repeated).</summary>
        private static bool GetNumber(HttpRequest request, string key, out int number)
        {
            string value = request.QueryString[key] ?? string.Empty;
            int comma = value.IndexOf(',');
            return int.TryParse(comma < 0 ? value : value.Substring(0, comma), out number);
        }

        private void ContentList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            IContent item = e.Item.DataItem as IContent;
            if (item == null)
                return;
            this.BindItem(e.Item, item);
            this.ApplySettings(this.MasterSettings, e.Item);
        }

        /// <summary>
        /// Puts the item into the controls of the container named after its meta keys, and its
        /// content into the text control "Content".
        /// </summary>
        protected virtual void BindItem(Control container, IContent item)
        {
            string url = this.GetItemUrl(item);
            foreach (string key in this.Manager.MetaKeys.Keys)
            {
                Control control = FindControl(container, key);
                if (control == null)
                    continue;
                object value = item.GetMetaData(key);
                string text = value == null ? string.Empty : HttpUtility.HtmlEncode(Convert.ToString(value, CultureInfo.CurrentCulture));
                HyperLink link = control as HyperLink;
                if (link != null)
                {
                    link.Text = text;
                    link.NavigateUrl = url;
                }
                else if (control is ITextControl)
                {
                    ((ITextControl)control).Text = text;
                }
            }
            ITextControl content = FindControl(container, "Content") as ITextControl;
            if (content != null)
                content.Text = LinkParser.ResolveLinks(item.Content as string, ContentManager.ResolveItemUrl);
        }

        /// <summary>
        /// The control with the ID in the container: in a template's container at any depth (as the
        /// settings find theirs), in a list item by FindControl.
        /// </summary>
        private static Control FindControl(Control container, string id)
        {
            GenericContainer generic = container as GenericContainer;
            return generic != null ? generic.GetControl<Control>(id, false) : container.FindControl(id);
        }

        /// <summary>
        /// The URL of the item: the single item page (Master mode) or, for an item without a URL
        /// of its own, this page, with the provider and item keys in the query; else its own URL
        /// ("~/..." as it is, any other joined to the page's path).
        /// </summary>
        protected virtual string GetItemUrl(IContent item)
        {
            bool master = this.BehaviorMode == BehaviorModes.Master && this.SingleItemUrl.Length > 0;
            string page = master ? this.ResolveUrl(this.SingleItemUrl) : this.Context.Request.Path;
            int query = page.IndexOf('?');
            if (query >= 0)
                page = page.Substring(0, query);
            if (master || string.IsNullOrEmpty(item.Url))
                return page + "?" + this.ContentProviderKey + "=" + HttpUtility.UrlEncode(item.ProviderName) + "&" + this.ContentItemKey + "=" + item.ID;
            string url = item.UrlWithExtension;
            if (url.StartsWith("~"))
                return this.ResolveUrl(url);
            int extension = page.LastIndexOf('.');
            return VirtualPathUtility.RemoveTrailingSlash(extension > page.LastIndexOf('/') ? page.Substring(0, extension) : page) + url;
        }

        /// <summary>Adds a link for each page of the list; the current page is plain text.</summary>
        private void CreatePager(Control pager, int count)
        {
            int pages = (count + this.ItemsPerPage - 1) / this.ItemsPerPage;
            if (pages < 2)
                return;
            for (int i = 1; i <= pages; i++)
            {
                string number = i.ToString(CultureInfo.InvariantCulture);
                if (i == this.CurrentPage)
                {
                    pager.Controls.Add(new LiteralControl("<span class=\"sf_currentPage\">" + number + "</span> "));
                    continue;
                }
                if (this.RenderPagerAsLink)
                {
                    LinkButton button = new LinkButton();
                    button.ID = "page" + number;
                    button.Text = number;
                    button.CommandArgument = number;
                    button.Command += new CommandEventHandler(this.PageButton_Command);
                    pager.Controls.Add(button);
                }
                else
                {
                    NameValueCollection query = HttpUtility.ParseQueryString(this.Context.Request.Url.Query);
                    query[this.PageKey] = number;
                    HyperLink link = new HyperLink();
                    link.Text = number;
                    link.NavigateUrl = this.Context.Request.Path + "?" + query.ToString();
                    pager.Controls.Add(link);
                }
                pager.Controls.Add(new LiteralControl(" "));
            }
        }

        private void PageButton_Command(object sender, CommandEventArgs e)
        {
            this.CurrentPage = int.Parse((string)e.CommandArgument, CultureInfo.InvariantCulture);
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// Applies each setting through the first configured service that takes it.
        /// </summary>
        protected virtual void ApplySettings(List<BaseSettingValue> settings, Control container)
        {
            foreach (BaseSettingValue setting in settings)
            {
                foreach (IContentViewSettingService service in SettingServices)
                {
                    if (service.ApplySettings(this, setting, container))
                        break;
                }
            }
        }

        /// <summary>The services named in the &lt;contentViewSettings&gt; configuration.</summary>
        private static IContentViewSettingService[] SettingServices
        {
            get
            {
                if (settingServices == null)
                {
                    List<IContentViewSettingService> services = new List<IContentViewSettingService>();
                    foreach (ContentViewSettingElement element in ConfigHelper.Handler.ContentViewSettings)
                        services.Add((IContentViewSettingService)Activator.CreateInstance(Telerik.Utilities.TypeResolutionService.ResolveType(element.Type, true)));
                    settingServices = services.ToArray();
                }
                return settingServices;
            }
        }

        /// <summary>
        /// The template at the path when one is given, else at the provider's path when that file
        /// exists, else the embedded template of the name (or of the default name).
        /// </summary>
        private ITemplate GetTemplate(string path, string providerPath, string name, string defaultName)
        {
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(providerPath)
                && HostingEnvironment.VirtualPathProvider.FileExists(VirtualPathUtility.ToAbsolute(providerPath)))
                path = providerPath;
            return ControlUtils.GetTemplate(path, string.IsNullOrEmpty(name) ? defaultName : name,
                typeof(ContentView), this.GetType(), this.GetType(), this.ProviderName);
        }
    }
}
