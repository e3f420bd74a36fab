using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Resources;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;

using Telerik.Cms.Engine.Configuration;
using Telerik.Cms;
using Telerik.Cms.Web.UI;
using Telerik.Web;
using System.Linq;
using Telerik.Cms.Engine.ContentViewFiltering;

namespace Telerik.Cms.Engine.WebControls
{
	/// <summary>
	/// Basic class for creating view controls of Content.
	/// </summary>
	public abstract class ContentBasic : System.Web.UI.WebControls.CompositeControl, IFilterableContentControl
	{
        #region Protected Properties
        protected int CurrentPage
        {
            get
            {
                // Defaults to page 1 when the value is missing or its ViewState text does not
                // parse.
                int currentPage = 1;
                object viewState = ViewState["CurrentPage"];
                if (viewState != null)
                {
                    Int32.TryParse(viewState.ToString(), out currentPage);
                }
                return currentPage;
            }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", String.Format(Resources.Messages.MustBePositive, "CurrentPage"));
                }
                ViewState["CurrentPage"] = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the expression, used for sorting the data source.
        /// </summary>
        [WebSysDescriptionAttribute("ContentView_SortExpression_Description"), Category("Filters")]
		public virtual string SortExpression
		{
            // Unless set explicitly, lists sort newest first when the provider defines a
            // Publication_Date meta key, and otherwise sort by nothing.
            get
            {
                object viewState = this.ViewState["SortExpression"];
                if (viewState != null)
                {
                    return (string)viewState;
                }
                else if (Manager.MetaKeys.ContainsKey("Publication_Date"))
                {
                    return "Publication_Date DESC";
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                this.ViewState["SortExpression"] = value;
            }
		}

        /// <summary>
        /// Gets or sets the expression used for filtering the data source.
        /// Use this property only when the legacy filtering methods are used.
        /// If the ContentFilterBuilder is used, this property is ignored.
        /// <seealso cref="ContentFilterBuilder"/>
        /// </summary>
        [ Category("Filters"), WebSysDescriptionAttribute("ContentView_FilterExpression_Description")]
        public virtual string FilterExpression
        {
            get
            {
                object viewState = this.ViewState["FilterExpression"];
                if (viewState != null)
                {
                    return (string)viewState;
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
		/// Gets or sets a value indicating whether paging is enabled.
		/// </summary>
        [WebSysDescriptionAttribute("ContentView_AllowPaging_Description"), Category("Paging")]
        public virtual bool AllowPaging
		{
			get
			{
				object viewState = this.ViewState["AllowPaging"];
				return ((viewState == null) ? true : (bool)viewState);
			}
			set
			{
                this.ViewState["AllowPaging"] = value;
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether pager should be rendered as a link.
        /// </summary>
        [Category("Paging")]
        public bool RenderPagerAsLink
        {
            get
            {
                // The ViewState key is spelled "RnderPagerAsLink"; renaming it would drop values
                // that are already persisted.
                object viewState = this.ViewState["RnderPagerAsLink"];
                return ((viewState != null) && (bool)viewState);
            }
            set
            {
                this.ViewState["RnderPagerAsLink"] = value;
            }
        }

		/// <summary>
		/// Gets or sets the paging size.
		/// </summary>
        [Category("Paging"), WebSysDescriptionAttribute("ContentView_ItemsPerPage_Description")]
        public virtual int ItemsPerPage
		{
			get
			{
				object viewState = this.ViewState["ItemsPerPage"];
				if (viewState == null)
				{
					return 10;
				}
				return (int)viewState;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value", String.Format(Resources.Messages.NegativeValueNotAllowed, "ItemsPerPage"));
				}
                this.ViewState["ItemsPerPage"] = value;
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether to limit the total number of control items.
        /// </summary>
        public virtual bool LimitListCount
        {
            get
            {
                object viewState = this.ViewState["LimitListCount"];
                if (viewState != null)
                {
                    return (bool)viewState;
                }
                return false;
            }
            set
            {
                this.ViewState["LimitListCount"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of items in the list, when the LimitListCount is set to true.
        /// </summary>
        public virtual int MaximumListCount
        {
            get
            {
                object viewState = this.ViewState["MaximumListCount"];
                if (viewState != null)
                {
                    return (int)viewState;
                }
                // With LimitListCount set and no maximum given, the cap is 0.
                return 0;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", String.Format(Resources.Messages.NegativeValueNotAllowed, "MaximumListCount"));
                }
                this.ViewState["MaximumListCount"] = value;
            }
        }

		/// <summary>
		/// Gets or sets the content provider, used for the control.
		/// </summary>
        [Category("Data"), WebSysDescriptionAttribute("ContentView_ProviderName_Description")]
        public virtual string ProviderName
		{
			get
			{
				object viewState = this.ViewState["ProviderName"];
				if (viewState != null)
				{
					return (string)viewState;
				}
                return GetDefaultContentProvider();
			}
			set
			{
                this.ViewState["ProviderName"] = value;
                // Clearing the cached name and the sort makes the next read resolve again against
                // the new provider.
                providerNameImpl = null;
                // Storing null in ViewState makes SortExpression fall back to its default again,
                // which depends on the meta keys of the new provider.
                SortExpression = null;
			}
        }

        /// <summary>
        /// Gets or sets the filter expression, used by the contents view control.
        /// <b>Use this method only when the legacy filtering is used.</b>
        /// When using content filter builder, this method is ignored.
        /// </summary>
        /// <returns></returns>
        public virtual IList<IContentFilterStatement> GetDefaultFilterExpression()
        {
            return new List<IContentFilterStatement>();
        }
		/// <summary>
		/// Gets or sets the list of objects representing contents.
		/// By default, CustomDataSource is null which means that Control loads Contents from ContentProvider at run-time.
		/// </summary>
		/// <returns>A list of objects representing contents.</returns>
        [Browsable(false)]
        public virtual IList CustomDataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
                isCustomDataSource = (value != null);
                // Resetting ChildControlsCreated makes the child controls be built again from the
                // new source.
                this.ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// Gets or sets the query string name used for storing current Content item .
        /// </summary>
        /// <remarks>
        /// The default name used is "CntItem".
        /// </remarks>
        [DefaultValue(null), Category("QueryString Keys"), WebSysDescriptionAttribute("ContentView_ContentItemKey_Desc")]
        public virtual string ContentItemKey
        {
            get
            {
                object viewState = this.ViewState["ContentItemKey"];
                if (viewState == null)
                {
                    return "CntItem";
                }
                return (string)viewState;
            }
            set
            {
                this.ViewState["ContentItemKey"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Content Item persistance in Query string or cookies.
        /// </summary>
        [Category("QueryString Keys"), DefaultValue(ItemKeyPersistanceMode.None)]
        public virtual ItemKeyPersistanceMode ContentItemKeyPersistance
        {
            get
            {
                object viewState = this.ViewState["ContentItemKeyPersistance"];
                if (viewState != null)
                {
                    return (ItemKeyPersistanceMode)viewState;
                }
                return ItemKeyPersistanceMode.None;
            }
            set
            {
                this.ViewState["ContentItemKeyPersistance"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the query string name used for storing ContentProvider name.
        /// <remarks>
        /// The default name used is "CntProv".
        /// </remarks>
        /// </summary>
        [DefaultValue(null), Category("QueryString Keys"), WebSysDescriptionAttribute("ContentView_ContentProviderKey_Desc")]
        public virtual string ContentProviderKey
        {
            get
            {
                object viewState = this.ViewState["ContentProviderKey"];
                if (viewState == null)
                {
                    return "CntProv";
                }
                return (string)viewState;
            }
            set
            {
                this.ViewState["ContentProviderKey"] = value;
            }
        }

		/// <summary>
		/// Resolves the provider in this order: the ProviderName property, then the URL rewrite
		/// data stored in Context.Items under ContentItemKey, then the ContentProviderKey request
		/// value, then the configured default. The result is cached until ProviderName is set
		/// again.
		/// </summary>
		protected virtual string ProviderNameImpl
		{
			get
			{
				if (String.IsNullOrEmpty(providerNameImpl))
				{
					if (!String.IsNullOrEmpty((string)this.ViewState["ProviderName"]))
					{
						providerNameImpl = ProviderName;
					}
					else if (this.Context.Items.Contains(ContentItemKey))
					{
                        // Whatever is stored in Context.Items under ContentItemKey is cast to
                        // IUrlRewriteData, so any other type stored there throws here.
                        providerNameImpl = ((IUrlRewriteData)this.Context.Items[ContentItemKey]).ProviderName;
					}
					else if (!String.IsNullOrEmpty(this.Context.Request[ContentProviderKey]))
					{
						providerNameImpl = this.Context.Request[ContentProviderKey];
					}
					else
					{
						providerNameImpl = GetDefaultContentProvider();
					}
				}
				return providerNameImpl;
			}
		}
        /// <summary>
        /// The manager is rebuilt whenever the resolved provider name differs from the one it was
        /// made for. This lets one control instance serve several providers.
        /// </summary>
        protected virtual ContentManager Manager
        {
            get
            {
                // manager might be null or the same control is used by many content providers
                // in most cases this is because the control is used by another control
                // see the FileExplorer control for example
                if ((manager == null) || (manager.Provider.Name != ProviderNameImpl))
                {
                    manager = CreateManger(ProviderNameImpl);
                }
                return manager;
            }
        }

        private IList dataSource;
        protected ContentManager manager;
        protected bool isCustomDataSource;
        private string providerNameImpl;
        private IMetaSearchInfo[] filter;
        protected Guid itemId;

        /// <summary>
        /// Gets the default content provider name.
        /// </summary>
        /// <returns>Default content provider name.</returns>
        protected virtual string GetDefaultContentProvider()
        {
            return ConfigHelper.Handler.DefaultProvider;
        }

        protected virtual ContentManager CreateManger(string providerName)
        {
            return new ContentManager(providerName);
        }

        /// <summary>
        /// Counts the published items that match the tag, parent and meta filters. The count is
        /// clipped to MaximumListCount when LimitListCount is set, so pager totals agree with the
        /// clipped page sizes.
        /// </summary>
        protected virtual int SelectContentCount()
        {
            var filterBuilder = new ContentFilterBuilder(this);
            AddHierarchicalCategoriesFilter(filterBuilder);

            IMetaSearchInfo[] metaFilters = filterBuilder.ParseMetaFieldsFilter();

            // A custom data source is counted as given; GetContent is not consulted for it.
            int recordsCount = isCustomDataSource ? CustomDataSource.Count 
                : Manager.GetContent(0, 0, SortExpression, filterBuilder.ParseTagFilter()
                    , ContentStatus.Published, null, filterBuilder.ParseParentsFilter(), metaFilters).Count;

            if(LimitListCount &&  recordsCount > MaximumListCount)
            {
                recordsCount = MaximumListCount;
            }

            return recordsCount;
        }

        /// <summary>
        /// Loads the current page of published content. It returns null and puts the filter errors
        /// at the front of the control tree when the filter builder reports the filter as invalid.
        /// </summary>
        protected virtual IList CreateDataSource()
        {
            var filterBuilder = new ContentFilterBuilder(this);
            
            // The category subtree filter must be added before IsFilterValid and the parse calls,
            // or the parsed filters would leave out the subcategories.
            AddHierarchicalCategoriesFilter(filterBuilder);

            if (filterBuilder.IsFilterValid)
            {
                IMetaSearchInfo[] metaFilters = filterBuilder.ParseMetaFieldsFilter();
                return Manager.GetContent(GetContentStartIndex(), GetPageSize(), SortExpression
                      , filterBuilder.ParseTagFilter()
                      , ContentStatus.Published, null, filterBuilder.ParseParentsFilter(), metaFilters);
            }
            else
            {
                Literal errorLiteral = new Literal();
                errorLiteral.Text = String.Concat(filterBuilder.FilterErrors.ToArray());
                // AddAt(0) puts the error text ahead of any child controls already created.
                this.Controls.AddAt(0, errorLiteral);
                return null;
            }
        }

        protected int GetContentStartIndex()
        {
             // Pages are 1-based, so page 3 with 10 items per page starts at index 20; with paging
             // off, listing always starts at the first item.
             return AllowPaging ? CurrentPage * ItemsPerPage - ItemsPerPage : 0;
        }

        /// <summary>
        /// Returns how many items to fetch for the current page. With paging on and a cap, the page
        /// is clipped so start plus size never passes MaximumListCount: cap 25, 10 per page, page 3
        /// starts at 20 and fetches 5.
        /// </summary>
        protected int GetPageSize()
        {
            if (AllowPaging)
            {
                if (LimitListCount && ItemsPerPage + GetContentStartIndex() > MaximumListCount)
                {
                    // When a single page is larger than the cap, the whole cap is returned. That
                    // only matches the clipping above on page 1, since any later page already
                    // starts past the cap.
                    if (ItemsPerPage > MaximumListCount)
                        return MaximumListCount;
                    else return MaximumListCount - GetContentStartIndex();
                }
                else return ItemsPerPage;
            }
            else
            {
                // Without paging, the page size is the cap when LimitListCount is set, otherwise
                // 0, which is handed to GetContent unchanged.
                if (LimitListCount)
                    return MaximumListCount;
                else return 0;
            }
        }

        /// <summary>
        /// Same query as the paged overload, but the caller supplies start and size, and no filter
        /// validity check is made.
        /// </summary>
        protected virtual IList CreateDataSource(int startIndex, int itemsPerPage)
        {
            ContentFilterBuilder filterBuilder = new ContentFilterBuilder(this);

            AddHierarchicalCategoriesFilter(filterBuilder);

            return Manager.GetContent(startIndex, itemsPerPage
                , SortExpression, filterBuilder.ParseTagFilter()
                , ContentStatus.Published, null, filterBuilder.ParseParentsFilter(), filterBuilder.ParseMetaFieldsFilter());
        }

        /// <summary>
        /// Expands every "Category" meta filter into that category and its subtree. It then adds
        /// one "Category In" statement that holds each name once, joined with And.
        /// </summary>
        private void AddHierarchicalCategoriesFilter(ContentFilterBuilder filterBuilder)
        {
            #region Subcategories
            // show items from subCategories of ParentCategory
            var categories = new List<string>(); 
            var usedCategoryNames = new List<string>(); 

            foreach (var meta in filterBuilder.ParseMetaFieldsFilter())
            {
                if (meta.Key == "Category")
                {
                    categories.Add(meta.Value.ToString());
                }
            }

            // With no category meta filter the builder is left unchanged.
            if (categories.Count == 0)
            {
                return;
            }
            
            foreach (var category in categories)
            {
                var parentCategory = Manager.GetCategory(category);
                IList categoryTree = Manager.GetCategoriesTree(parentCategory);

                foreach (ICategory cat in categoryTree)
                {
                    // Categories in overlapping subtrees would otherwise be listed twice in the In
                    // list.
                    if (!usedCategoryNames.Contains(cat.CategoryName))
                    {
                        usedCategoryNames.Add(cat.CategoryName);
                    }
                }
            }

            if (usedCategoryNames.Count > 0)
            {
                filterBuilder.AddFilter(new ContentFilterStatement("Category", this.ConvertListToCommaDelimitedString(usedCategoryNames)
                , ContentFilter.Condition.In, ContentFilter.JoinType.And));
            }
            #endregion
        }

        /// <summary>
        /// Joins names as "a ,b ,c". Each entry gets " ," appended, and everything from the last
        /// comma on is cut off, so the final entry keeps a trailing space. An empty list gives an
        /// empty string.
        /// </summary>
        private string ConvertListToCommaDelimitedString(List<string> values)
        {
            string retval = string.Empty;
            foreach (string s in values)
            {
                retval += s + " ,";
            }

            if (retval.Length > 0)
                return retval.Remove(retval.LastIndexOf(','));
            else
                return string.Empty;
        }

        /// <summary>
        /// Gets or sets a list of GUIDs that are used to filter data source items. Only items that are children of the GUIDs will be selected
        /// for data source.
        /// </summary>
        [DefaultValue(null), Category("Behavior"), WebSysDescriptionAttribute("ContentView_ParentIDs_Description"), TypeConverter("Telerik.Framework.Utilities.GuidArrayConverter, Telerik.Framework")]
        [Obsolete("This memeber is obsolete. Use ContentFilter.AddFilter methods to set parent ids filter.")]
        public virtual Guid[] ParentIDs
        {
            get
            {
                object viewState = this.ViewState["ParentIDs"];
                if (viewState != null)
                {
                    return (Guid[])viewState;
                }
                // An empty array is returned rather than null when nothing has been stored.
                return (new Guid[0]);
            }
            set
            {
                this.ViewState["ParentIDs"] = value;
            }
        }

        [Obsolete("This member is obsolete. User ContententFilterBuilder.ParseMetaFieldsFilter instead.")]
        protected virtual IMetaSearchInfo[] Filter
        {
            get
            {
                if (filter == null)
                {
                    filter = CreateFilter();
                }
                return filter;
            }
        }

        [Obsolete("This member is obsolete. Use ContentFilterBuilder.ParseMetaFieldsFilter instead.")]
        protected virtual IMetaSearchInfo[] CreateFilter()
        {
            return (new IMetaSearchInfo[0]);
        }

        [Obsolete("This memeber is obsolete. User ContentFilterBuilder.ParseParentsFilter instead.")]
        protected virtual Guid[] GetParentIDs()
        {
            return ParentIDs;
        }

        public enum ItemKeyPersistanceMode
        {
            None,
            QueryString,
            Cookie
        }
    }
}
