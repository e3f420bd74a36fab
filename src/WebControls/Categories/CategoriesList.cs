/*
 * Shows published categories that have content as a list of links with per-category counts.
 * InitializeControls binds a repeater from the layout template to a list cached per provider,
 * filter expression and UI language. GetCategories loads published content sorted by category and
 * walks it in runs of equal category. It emits one CategoryItem for each distinct category, then
 * sorts the items by name. Each repeater item becomes a hyperlink to CategoryContentUrl, carrying
 * either the category ID or the URL-encoded name in the query string, plus a text control showing
 * the count.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Cms;
using Telerik.Web;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using System.Web.Caching;
using Telerik.Web.UI;
using Telerik.Cms.Engine.Caching;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Categories
{
    [Obsolete("This control is obsolete. Please use CategoriesTree control instead.")]
    public class CategoriesList : SimpleControl, IFilterableContentControl
    {
        #region Nested Types

        /// <summary>
        /// Plain mutable ICategory that holds a snapshot of a category together with the
        /// ContentCount computed here. GetCategories leaves ParentCategoryID at Guid.Empty.
        /// </summary>
        protected class CategoryItem : ICategory
        {
            #region ICategory Members

            private Guid id;
            public Guid ID
            {
                get { return this.id; }
                set { this.id = value; }
            }

            private string application;
            public string Application
            {
                get { return this.application; }
                set { this.application = value; }
            }

            private string categoryName;
            public string CategoryName
            {
                get { return this.categoryName; }
                set { this.categoryName = value; }
            }

            private DateTime dateCreated;
            public DateTime DateCreated
            {
                get { return this.dateCreated; }
                set { this.dateCreated = value; }
            }

            private int contentCount;
            public int ContentCount
            {
                get { return this.contentCount; }
                set { this.contentCount = value; }
            }

            private Guid parentCategoryId;
            public Guid ParentCategoryID
            {
                get { return this.parentCategoryId; }
                set { this.parentCategoryId = value; }
            }

            #endregion
        }

        protected class CategoryComparer : IComparer<ICategory>
        {
            #region IComparer<ICategory> Members

            /// <summary>
            /// Null entries sort before non-null ones; otherwise the order comes from comparing
            /// category names with string.CompareTo.
            /// </summary>
            public int Compare(ICategory x, ICategory y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                int result = x.CategoryName.CompareTo(y.CategoryName);
                if (result != 0)
                {
                    return result;
                }
                else
                {
                    return x.CategoryName.CompareTo(y.CategoryName);
                }
            }

            #endregion
        }

        [Obsolete("This class is obsolete. Please use control properties to access child controls.")]
        protected class CategoriesListContainer : GenericContainer<CategoriesList>
        {
            private bool optionalControlsLoaded;

            private Repeater categoriesRepeater;
            private ITextControl controlTitle;

            public CategoriesListContainer(CategoriesList owner)
                : base(owner)
            { }

            /// <summary>
            /// The repeater is required, so its lookup is done once and cached.
            /// </summary>
            public Repeater CategoriesRepeater
            {
                get
                {
                    if (categoriesRepeater == null)
                    {
                        categoriesRepeater = FindRequiredControl<Repeater>("categoriesRepeater");
                    }
                    return categoriesRepeater;
                }
            }

            public ITextControl ControlTitle
            {
                get
                {
                    LoadOptionalControls();
                    return controlTitle;
                }
            }

            /// <summary>
            /// The title is optional. The flag ensures the lookup runs only once, even when it
            /// finds nothing and controlTitle stays null.
            /// </summary>
            private void LoadOptionalControls()
            {
                if (optionalControlsLoaded) return;

                controlTitle = (ITextControl)FindOptionalControl<Control>("controlTitle");

                optionalControlsLoaded = true;
            }
        };

        #endregion

        #region DefaultTemplate

        [Obsolete("This class is obsolete. Please do not use it anymore.")]
        public class DefaultTemplate : ITemplate
        {
            /// <summary>
            /// Adds no controls.
            /// </summary>
            public void InstantiateIn(Control container)
            {
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Returned as LayoutTemplateName; the same resource name appears in the WebSysTemplate
        /// attribute on LayoutTemplatePath.
        /// </summary>
        private const string CategoriesListTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.CategoriesList.ascx";

        #endregion

        #region Fields

        private string providerName;
        private ITemplate template;
        private ContentManager manager;
        [Obsolete("This field is obsolete. Please us base.Container property instead.")]
        private CategoriesListContainer container;

        #endregion

        #region Properties

        [Category("Data")]
        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }

        public string ControlTitle
        {
            get
            {
                object value = this.ViewState["ControlTitle"];
                if (value != null)
                {
                    return (string)value;
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                this.ViewState["ControlTitle"] = value;
            }
        }

        [Obsolete("This property is obsolete. Please use LayoutTemplatePath instead.")]
        [Themeable(false)]
        [DefaultValue("")]
        [Category("Appearance")]
        public virtual string TemplateUrl
        {
            // Without a ViewState value this reads the provider's CategoriesListPublicTemplate,
            // which creates the manager if it does not exist yet.
            get { return (this.ViewState["TemplateUrl"] ?? Manager.Provider.CategoriesListPublicTemplate).ToString(); }
            set { this.ViewState["TemplateUrl"] = value; }
        }

        [Obsolete("This property is obsolete. Please use LayoutTemplate property instead.")]
        public ITemplate Template
        {
            get
            {
                // Loaded on first access from TemplateUrl and then reused.
                this.template = this.template ?? ControlUtils.GetTemplate<DefaultTemplate>(this.TemplateUrl);
                return this.template;
            }
            set { this.template = value; }
        }

        [WebSysTemplate("Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.CategoriesList.ascx", "CategoriesList_Template_Desc", "/Generic_Content/", true, "2008-01-19")]
        [DefaultValue("")]
        [Category("Appearance")]
        [Themeable(false)]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        public override string LayoutTemplateName
        {
            get { return CategoriesListTemplateName; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Created on first access with the current ProviderName and kept for the life of the
        /// control, so later ProviderName changes do not replace it.
        /// </summary>
        protected ContentManager Manager
        {
            get
            {
                if (manager == null)
                {
                    manager = new ContentManager(this.ProviderName);
                }
                return manager;
            }
        }

        [WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
        [Category("Behavior")]
        public virtual string CategoryContentUrl
        {
            get
            {
                object value = this.ViewState["CategoryContentUrl"];
                if (value != null)
                {
                    return (string)value;
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                this.ViewState["CategoryContentUrl"] = value;
            }
        }

        [DefaultValue((string)null)]
        [Category("Behavior")]
        [WebSysDescription("ContentView_CategoryKey_Desc")]
        public virtual string CategoryKey
        {
            get
            {
                object value = this.ViewState["CategoryKey"];
                // Query-string parameter name used in the category links; "CntCatID" when unset.
                return value == null ? "CntCatID" : (string)value;
            }
            set
            {
                this.ViewState["CategoryKey"] = value;
            }
        }

        [Category("Behavior")]
        [DefaultValue(CategoryKeyTypes.ID)]
        public virtual CategoryKeyTypes CategoryKeyType
        {
            get
            {
                object value = this.ViewState["CategoryKeyType"];
                // ID puts the category GUID in the link, and any other value puts the URL-encoded
                // name; ID is used when unset.
                return value == null ? CategoryKeyTypes.ID : (CategoryKeyTypes)value;
            }
            set
            {
                this.ViewState["CategoryKeyType"] = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        [Category("Filtering")]
        [DefaultValue("")]
        public string FilterExpression
        {
            get
            {
                object value = this.ViewState["FilterExpression"];
                if (value != null)
                {
                    return (string)value;
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                this.ViewState["FilterExpression"] = value;
            }
        }

        /// <summary>
        /// Supplies the provider name to the base class as an extra template key.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get { return ProviderName; }
        }


        protected virtual Repeater CategoriesRepeater
        {
            // The true argument marks the repeater as required in the layout template.
            get { return base.Container.GetControl<Repeater>("categoriesRepeater", true); }
        }

        protected virtual ITextControl ControlTitleControl
        {
            // Passing false makes the title optional, so this may be null.
            get { return (ITextControl)base.Container.GetControl<Control>("controlTitle", false); }
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// The class attribute is written only when CssClass is set.
        /// </summary>
        protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.CssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
            }
        }

        /// <summary>
        /// The wrapper div is written only when there are child controls; RenderEndTag uses the
        /// same check.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            if (Controls.Count > 0)
            {
                base.RenderBeginTag(writer);
            }
        }



        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (Controls.Count > 0)
            {
                base.RenderEndTag(writer);
            }
        }

        /// <summary>
        /// Registration makes the page call SaveControlState and LoadControlState, which keep
        /// ProviderName across postbacks.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] states = (object[])savedState;
                this.providerName = (string)states[0];
            }
        }

        protected override object SaveControlState()
        {
            return new object[] { this.providerName };
        }

        protected override void InitializeControls(Control controlContainer)
        {
            // The base class must run first because it builds the container that
            // CategoriesRepeater and ControlTitleControl read from.
            base.InitializeControls(controlContainer);

            // The data source can be null when there is no HTTP context or the filter is invalid.
            this.CategoriesRepeater.DataSource = this.GetCachedCategories();
            // The handler is attached before DataBind so that it runs for every row created by the
            // bind.
            this.CategoriesRepeater.ItemDataBound += this.CategoriesRepeater_ItemDataBound;
            this.CategoriesRepeater.DataBind();

            // The title control is optional in the template.
            if (this.ControlTitleControl != null)
            {
                ControlTitleControl.Text = this.ControlTitle;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The run detection below relies on ordering by "Category", so content of the same
        /// category is adjacent. Returns null and shows the filter errors when the filter
        /// expression is invalid.
        /// </summary>
        private List<ICategory> GetCategories()
        {
            string orderBy = "Category";

            ContentFilterBuilder filterBuilder = new ContentFilterBuilder(this);

            IList contentList;
            // ContentFilterBuilder parses this control's FilterExpression into tag, parent and
            // meta-field filters applied to published content.
            if (filterBuilder.IsFilterValid)
            {
                contentList = this.Manager.GetContent(0, 0, orderBy, filterBuilder.ParseTagFilter(), ContentStatus.Published, null, filterBuilder.ParseParentsFilter(), filterBuilder.ParseMetaFieldsFilter());
            }
            else
            {
                // The error text is inserted at index 0 so it renders before the other child
                // controls, and the null return keeps the result out of the cache.
                Literal literal = new Literal();
                literal.Text = string.Join("", filterBuilder.FilterErrors.ToArray());
                Controls.AddAt(0, literal);
                return null;
            }

            List<ICategory> list = new List<ICategory>();

            // Holds the category of the current run of content; it is added to the list only when
            // a different category starts or the loop ends.
            CategoryItem currentCategoryItem = null;
            int i = 0;
            foreach (IContent content in contentList)
            {
                i += 1;

                // Content without "Category" metadata, or whose value names no known category, is
                // skipped and does not break the current run.
                object categoryValue = content.GetMetaData("Category");
                if (categoryValue != null)
                {
                    // Looked up by the metadata value converted to a string.
                    ICategory category = this.Manager.GetCategory(categoryValue.ToString());
                    if (category != null)
                    {
                        // The first category seen opens the first run.
                        if (currentCategoryItem == null)
                        {
                            currentCategoryItem = new CategoryItem();
                            currentCategoryItem.ID = category.ID;
                            currentCategoryItem.Application = category.Application;
                            currentCategoryItem.CategoryName = category.CategoryName;
                            currentCategoryItem.DateCreated = category.DateCreated;
                            // The count includes the content of the whole subtree.
                            currentCategoryItem.ContentCount = GetCategoryCount(category);
                        }
                        else if (currentCategoryItem.CategoryName == category.CategoryName)
                        {
                            // The further items of the run are already in the count.
                        }
                        else
                        {
                            // A different name closes the previous run. For example, content
                            // ordered A, A, B gives one item for A, added here when B appears, and
                            // B is added after the loop.
                            list.Add(currentCategoryItem);

                            currentCategoryItem = new CategoryItem();
                            currentCategoryItem.ID = category.ID;
                            currentCategoryItem.Application = category.Application;
                            currentCategoryItem.CategoryName = category.CategoryName;
                            currentCategoryItem.DateCreated = category.DateCreated;
                            currentCategoryItem.ContentCount = GetCategoryCount(category);
                        }
                    }
                }
            }

            // Adds the last open run, which the loop itself never adds.
            if (currentCategoryItem != null)
            {
                list.Add(currentCategoryItem);
            }

            CategoryComparer comparer = new CategoryComparer();
            // The result is re-sorted by name rather than left in the order the content query
            // returned.
            list.Sort(comparer);

            return list;
        }

        /// <summary>
        /// Results are cached for one day, or until the provider's content changes. Without a
        /// Context nothing is loaded and null is returned.
        /// </summary>
        private List<ICategory> GetCachedCategories()
        {
            // Stays null, and is returned as null, when there is no HTTP context.
            List<ICategory> list = null;

            string key = this.GetKey();
            if (this.Context != null)
            {
                list = (List<ICategory>)this.Context.Cache[key];
                if (list == null)
                {
                    list = GetCategories();
                    // A null result from an invalid filter is not cached, so the lookup runs again
                    // on the next request.
                    if (list != null)
                    {
                        // GCCacheDependency is keyed by the provider name, which ties the entry to
                        // that provider.
                        this.Context.Cache.Add(key, list, new GCCacheDependency(this.Manager.Provider.Name), DateTime.Now.AddDays(1), System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The key combines provider name, filter expression and UI language, so each combination
        /// has its own cached list. For example, provider "A", an empty filter and culture "en"
        /// give the hash of "Aen".
        /// </summary>
        private string GetKey()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.ProviderName);
            sb.Append(this.FilterExpression);
            sb.Append(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            return sb.ToString().GetHashCode().ToString();
        }

        /// <summary>
        /// GetCategoriesTree supplies the category together with its subtree, each of which
        /// contributes one condition.
        /// </summary>
        private int GetCategoryCount(ICategory category)
        {
            // Builds one equality condition on Category for each category in the subtree and
            // counts the published content that matches them, all joined with And.
            IList categories = this.Manager.GetCategoriesTree(category);
            List<IMetaSearchInfo> searchInfos = new List<IMetaSearchInfo>();

            foreach (ICategory c in categories)
            {
                searchInfos.Add(new MetaSearchInfo(MetaValueTypes.ShortText, "Category", c.CategoryName, SearchCondition.Equal, JoinType.And));
            }

            // Only the Count of the returned list is used.
            return this.Manager.GetContent(0, 0, string.Empty, ContentStatus.Published, searchInfos.ToArray()).Count;
        }

        #endregion

        #region Event Handling

        private void CategoriesRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows have no category data item and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ICategory category = (ICategory)e.Item.DataItem;
                // The item template must contain a HyperLink with ID "categoryLink" and a text
                // control with ID "categoryContentCount", because both are cast without null
                // checks.
                HyperLink linkControl = (HyperLink)e.Item.FindControl("categoryLink");

                linkControl.Text = category.CategoryName;
                // For example, with CategoryContentUrl "~/news.aspx" and the default key, the ID
                // form becomes "~/news.aspx?CntCatID=" followed by the GUID, and ResolveUrl then
                // turns it into a client URL.
                linkControl.NavigateUrl = this.CategoryKeyType == CategoryKeyTypes.ID
                    ? this.ResolveUrl(this.CategoryContentUrl + "?" + this.CategoryKey + "=" + category.ID.ToString())
                    : this.ResolveUrl(this.CategoryContentUrl + "?" + this.CategoryKey + "=" + HttpUtility.UrlEncode(category.CategoryName));


                // When a language URL service is available, it rewrites the resolved URL for the
                // current language.
                IUrlService urlService = UrlServices.GetLanguageService();
                if (urlService != null)
                {
                    linkControl.NavigateUrl = urlService.ResolveLanguageUrl(linkControl.NavigateUrl);
                }

                ITextControl countControl = (ITextControl)e.Item.FindControl("categoryContentCount");
                // The count comes from GetCategoryCount when the cached list was built, so it can
                // be up to a day old.
                countControl.Text = category.ContentCount.ToString();
            }
        }
        #endregion
    }
}
