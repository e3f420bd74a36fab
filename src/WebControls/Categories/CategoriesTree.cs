using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;

namespace Telerik.Cms.Engine.WebControls.Categories
{
    /// <summary>
    /// The control that shows content categories in tree structure.
    /// </summary>
    public class CategoriesTree : Telerik.Cms.Web.UI.SimpleControl, Telerik.Framework.IAjaxControl
    {
        #region Consts

        private const string CategoriesTreeTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.CategoriesTree.ascx";

        #endregion

        #region Declarations

        private string providerName;
        private ITemplate template;
        private ContentManager manager;
        private string errorMessage;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the provider which will be used when accessing the data.
        /// </summary>
        /// <value>The name of the provider.</value>
        [Category("Data")]
        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }

        /// <summary>
        /// The title of the control, which will be displayed by the 'controlTitle' textbox, if one is present in the template.
        /// </summary>
        public string Title
        {
            get
            {
                object obj = this.ViewState["Title"];
                if (null != obj)
                    return (string)obj;
                else
                    return string.Empty;
            }
            set
            {
                this.ViewState["Title"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the control layout template path. If not specified, current page's Master Page will be used.
        /// </summary>
        /// <value>The control layout.</value>
        [Category("Appearance")]
        [Obsolete("This property is obsolete. Please use LayoutTemplatePath instead.")]
        public string TemplatePath
        {
            get
            {
                // Falls back to the provider's public categories template when no path was set.
                object templatePath = this.ViewState["TemplatePath"] ?? this.Manager.Provider.CategoriesTreePublicTemplate;
                return templatePath.ToString();
            }
            set
            {
                this.ViewState["TemplatePath"] = value;
            }
        }

		[Obsolete("This property is obsolete. Please use base.LayoutTemplate instead.")]
		[Browsable(false)]
		protected ITemplate Template
		{
			get
			{
				this.template = this.template ?? ControlUtils.GetTemplate<DefaultTemplate>(this.TemplatePath);
				return this.template;
			}
			set
			{
				this.template = value;
			}
		}

		[WebSysTemplate(CategoriesTreeTemplateName,
			"CategoriesTree_Template_Desc",
			"/Generic_Content/",
			true,
			"2008-01-19")]
		[Category("Appearance")]
		[Themeable(false)]
		[DefaultValue("")]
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

		public override string LayoutTemplateName
		{
			get
			{
				return CategoriesTreeTemplateName;
			}
		}

		/// <summary>
		/// Gets the content manager instance.
		/// </summary>
		/// <value>The manager.</value>
		[Browsable(false)]
		protected ContentManager Manager
		{
			get
			{
				if (this.manager == null)
				{
					// An unknown or empty provider name falls back to the default provider.
					if (!string.IsNullOrEmpty(this.ProviderName) && ContentManager.Providers.ContainsKey(this.ProviderName))
						this.manager = new ContentManager(this.ProviderName);
					else
						this.manager = new ContentManager();
				}
				return this.manager;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the lines (vertical and
		/// horizontal) connecting the tree nodes will be visible.
		/// </summary>
		[Category("RadTreeView")]
		public bool ShowLineImages
		{
			get
			{
				object result = this.ViewState["ShowLineImages"] ?? false;
				return (bool)result;
			}
			set
			{
				this.ViewState["ShowLineImages"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether all control's nodes will be expanded on load. 
		/// This parameter will work only on first RadTreeView control load. Next calls 
		/// after post backs will not expand the nodes by default.
		/// </summary>
		[Category("RadTreeView")]
		public bool ExpandAllNodesByDefault
		{
			get
			{
				object result = this.ViewState["ExpandAllNodesByDefault"] ?? true;
				return (bool)result;
			}
			set
			{
				this.ViewState["ExpandAllNodesByDefault"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of nodes to be data bound. 
		/// A negative value is interpreted as infinite. The default value is -1.
		/// </summary>
		/// <example>
		/// Defining a value of 3 the auto generated RadTreeView will have 3 levels of nodes.
		/// </example>
		[Category("RadTreeView")]
		public int MaxDataBindDepth
		{
			get
			{
				object result = this.ViewState["MaxDataBindDepth"] ?? -1;
				return (int)result;
			}
			set
			{
				this.ViewState["MaxDataBindDepth"] = value;
			}
		}

		/// <summary>
		/// Url to page with Content View generic control (required in order to complete link to category's content)
		/// </summary>
		[WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
		[Category("Behavior")]
		public virtual string CategoryContentUrl
		{
			get
			{
				object result = this.ViewState["CategoryContentUrl"];
				if (null != result)
					return (string)result;
				return string.Empty;
			}
			set { this.ViewState["CategoryContentUrl"] = value; }
		}

		[WebSysDescription("ContentView_CategoryKey_Desc")]
		[Category("Behavior")]
		[DefaultValue(null)]
		public virtual string CategoryKey
		{
			get
			{
				object result = this.ViewState["CategoryKey"];
				if (result == null)
					return "CntCatID"; // this is the default parameter that Content View uses
				
				return (string)result;
			}
			set { this.ViewState["CategoryKey"] = value; }
		}
		
		[Category("Behavior")]
		[DefaultValue(CategoryKeyTypes.ID)]
		public virtual CategoryKeyTypes CategoryKeyType
		{
			get
			{
				object result = this.ViewState["CategoryKeyType"];
				if (result == null)
					return CategoryKeyTypes.ID; // this is the default parameter that Content View uses
				
				return (CategoryKeyTypes)result;
			}
			set { this.ViewState["CategoryKeyType"] = value; }
		}
		
		[Category("Filters")]
		public string RootCategory
		{
			get
			{
				object result = this.ViewState["RootCategory"] ?? "";
				return (string)result;
			}
			set { this.ViewState["RootCategory"] = value; }
		}

		[Category("Behavior")]
		public bool ShowRootCategory
		{
			get
			{
				object result = this.ViewState["ShowRootCategory"] ?? false;
				return (bool)result;
			}
			set { this.ViewState["ShowRootCategory"] = value; }
		}

		[Category("Behavior")]
		public bool ShowClearFilterLink
		{
			get
			{
				object result = this.ViewState["ShowClearFilterLink"] ?? false;
				return (bool)result;
			}
			set { this.ViewState["ShowClearFilterLink"] = value; }
		}

		[Category("Behavior")]
		public string ClearFilterText
		{
			get
			{
				object result = this.ViewState["ClearFilterText"] ?? "";
				return (string)result;
			}
			set { this.ViewState["ClearFilterText"] = value; }
		}

		[Category("Behavior")]
		public bool ShowContentCount
		{
			get
			{
				object result = this.ViewState["ShowContentCount"] ?? true;
				return (bool)result;
			}
			set { this.ViewState["ShowContentCount"] = value; }
		}

		protected override string AdditionalTemplateKey
		{
			get
			{
				return this.ProviderName;
			}
		}

		protected virtual ITextControl ControlTitle
		{
			get
			{
				return (ITextControl)this.Container.GetControl<Control>("controlTitle", false);
			}
		}

		[Category("RadTreeView")]
		public virtual Telerik.Web.UI.RadTreeView CategoriesTreeView
		{
			get
			{
				return Container.GetControl<Telerik.Web.UI.RadTreeView>("categoriesTreeView", true);
			}
		}

		#endregion

		#region Methods

		public override void RenderBeginTag(HtmlTextWriter writer)
		{
		}

		public override void RenderEndTag(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Initializes internal controls contained in the template.
		/// </summary>
		/// <param name="controlContainer">The control container.</param>
		protected override void InitializeControls(Control controlContainer)
		{
			base.InitializeControls(controlContainer);
			// An unknown provider sets an error message, which is shown instead of the tree.
			this.CheckForErrors();

			if (!string.IsNullOrEmpty(this.errorMessage))
			{
				Literal messageLiteral = new Literal();
				messageLiteral.Text = this.errorMessage;
				this.Controls.Add(messageLiteral);
				return;
			}

			if (this.ControlTitle != null)
				this.ControlTitle.Text = this.Title;
			this.CategoriesTreeView.ShowLineImages = this.ShowLineImages;
			this.CategoriesTreeView.MaxDataBindDepth = this.MaxDataBindDepth;

			this.CategoriesTreeView.NodeDataBound += new Telerik.Web.UI.RadTreeViewEventHandler(this.CategoriesTree_NodeDataBound);
			// Appending keeps the nodes added by hand in BindCategories when data binding also
			// runs.
			this.CategoriesTreeView.AppendDataBoundItems = true;

			this.BindCategories();

			// This runs on every initialization, so the setting applies after postbacks too.
			if (this.ExpandAllNodesByDefault)
				this.CategoriesTreeView.ExpandAllNodes();
			else
				this.CategoriesTreeView.CollapseAllNodes();
		}

		protected virtual void BindCategories()
		{
			IList manCategories;

			if (string.IsNullOrEmpty(this.RootCategory))
			{
				manCategories = this.Manager.GetCategories(0, 0, "CategoryName ASC");
			}
			else
			{
				ICategory rootCategory = this.Manager.GetCategory(this.RootCategory);
				manCategories = this.Manager.GetCategoriesTree(rootCategory);
				// Only the first node whose name equals RootCategory is removed.
				if (!this.ShowRootCategory)
				{
					for (int i = 0; i < manCategories.Count; i++)
					{
						ICategory category = manCategories[i] as ICategory;
						if (category != null && category.CategoryName == this.RootCategory)
						{
							manCategories.RemoveAt(i);
							break;
						}
					}
				}
			}

			// A root is any category whose parent is not in the list, so a subtree's top item
			// counts as a root.
			IList rootManCategories = this.FindRootNodes(manCategories);

			foreach (ICategory manCategory in rootManCategories)
			{
				Telerik.Web.UI.RadTreeNode rootTreeNode = new Telerik.Web.UI.RadTreeNode();
				rootTreeNode.Text = this.GetNodeText(manCategory);
				rootTreeNode.Value = manCategory.ID.ToString();
				rootTreeNode.NavigateUrl = GetNodeUrl(manCategory.CategoryName, manCategory.ID.ToString());
				// Root categories with no content are added but hidden.
				rootTreeNode.Visible = this.GetCachedCategoryCount(manCategory) > 0;

				this.CategoriesTreeView.Nodes.Add(rootTreeNode);
			}

			//Normalized loop
			int normalizedCount = manCategories.Count;
			HashSet<Guid> skippedCategoryIds = new HashSet<Guid>();
			bool isCompleted = this.CategoriesTreeView.GetAllNodes().Count == manCategories.Count;
			
			// Each pass rescans all nodes; the loop only ends once the node count reaches
			// normalizedCount, from which the categories that are never added are taken.
			while (!isCompleted)
			{
				foreach (Telerik.Web.UI.RadTreeNode treeNode in this.CategoriesTreeView.GetAllNodes())
				{
					bool canNodeHaveChildren = this.CanNodeHaveChildren(treeNode);
					foreach (ICategory manCategory in manCategories)
					{
						if (treeNode.Value == manCategory.ParentCategoryID.ToString())
						{
							if (treeNode.Nodes.FindNodeByValue(manCategory.ID.ToString()) == null)
							{
								if (canNodeHaveChildren && this.GetCachedCategoryCount(manCategory) > 0)
								{
									Telerik.Web.UI.RadTreeNode childNode = new Telerik.Web.UI.RadTreeNode();
									childNode.Text = this.GetNodeText(manCategory);
									childNode.Value = manCategory.ID.ToString();
									childNode.NavigateUrl = GetNodeUrl(manCategory.CategoryName, manCategory.ID.ToString());

									treeNode.Nodes.Add(childNode);
								}
								else
								{
									// A skipped child lowers the target count once, by its whole
									// subtree, so the loop can still finish.
									if (skippedCategoryIds.Add(manCategory.ID))
										normalizedCount -= this.Manager.GetCategoriesTree(manCategory).Count;
								}
								
								int allNodesCount = this.CategoriesTreeView.GetAllNodes().Count;
								if (allNodesCount >= normalizedCount)
								{
									isCompleted = true;
									break;
								}
							}
						}
					}
					if (isCompleted)
					{
						break;
					}
				}
			}

			// The node whose URL matches the current request is marked as selected.
			Telerik.Web.UI.RadTreeNode node = this.CategoriesTreeView.FindNodeByUrl(this.Context.Request.Url.PathAndQuery);
			if (node != null)
				node.Selected = true;

			if (this.ShowClearFilterLink)
			{
				Telerik.Web.UI.RadTreeNode clearFilterNode = new Telerik.Web.UI.RadTreeNode();
				clearFilterNode.Text = this.ClearFilterText;
				clearFilterNode.Value = string.Empty;
				clearFilterNode.NavigateUrl = this.ResolveUrl(this.CategoryContentUrl);
				// The clear-filter entry goes first and links to the content page with no category
				// key.
				this.CategoriesTreeView.Nodes.Insert(0, clearFilterNode);
			}
		}

		protected virtual string GetNodeUrl(string categoryName, string categoryId)
		{
			// The key holds either the category ID or the category name, depending on
			// CategoryKeyType.
			string url = this.CategoryKeyType == CategoryKeyTypes.ID ?
				this.ResolveUrl(this.CategoryContentUrl + "?" + this.CategoryKey + "=" + categoryId) :
				this.ResolveUrl(this.CategoryContentUrl + "?" + this.CategoryKey + "=" + System.Web.HttpUtility.UrlEncode(categoryName));

			var service = Telerik.Web.UrlServices.GetLanguageService();
			if (service != null)
			{
				url = service.ResolveLanguageUrl(url);
			}

			return url;
		}

		protected virtual string GetNodeText(ICategory category)
		{
			string result = category.CategoryName;
			if (this.ShowContentCount)
				result = string.Format("{0} ({1})", result, this.GetCachedCategoryCount(category));
			return result;
		}

		private void CheckForErrors()
		{
			if (!string.IsNullOrEmpty(this.ProviderName) && !ContentManager.Providers.ContainsKey(this.ProviderName))
			{
				this.errorMessage = string.Format("Provider with the name '{0}' does not exist.", this.ProviderName);
				// Clearing the name makes Manager fall back to the default provider.
				this.ProviderName = string.Empty;
			}
		}

		private IList FindRootNodes(IList categories)
		{
			List<ICategory> result = new List<ICategory>();
			foreach (ICategory itemCategory in categories)
			{
				bool isRoot = true;
				foreach (ICategory category in categories)
				{
					if (itemCategory.ParentCategoryID == category.ID)
					{
						isRoot = false;
						break;
					}
				}
				if (isRoot)
				{
					result.Add(itemCategory);
				}
			}
			return result;
		}

		private int GetCategoryCount(ICategory category)
		{
			// The count covers the published items of the category and its whole subtree.
			IList categoryList = this.Manager.GetCategoriesTree(category);
			List<IMetaSearchInfo> categoryMetaSeachInfos = new List<IMetaSearchInfo>();

			foreach (ICategory categoryItem in categoryList)
			{
				// Each category name is added as a separate condition joined with And.
				categoryMetaSeachInfos.Add(new MetaSearchInfo(MetaValueTypes.ShortText, "Category", categoryItem.CategoryName, SearchCondition.Equal, JoinType.And));
			}

			return this.Manager.GetContent(0, 0, string.Empty, ContentStatus.Published, categoryMetaSeachInfos.ToArray()).Count;
		}

		/// <summary>
		/// Gets cached category count value and caches it if it is not cached before.
		/// If the control is not located on a page then it returns the value that GetCategoryCount returns.
		/// </summary>
		/// <param name="category">Already initialized category instance.</param>
		/// <returns>Number of items that are associated with the category.</returns>
		private int GetCachedCategoryCount(ICategory category)
		{
			// Without an HTTP context the method returns this zero and does not compute a count.
			object cachedCategoryCount = 0;

			string cacheKey = this.Manager.GenerateCategoryCountCacheKey(category.CategoryName);

			if (this.Context != null)
			{
				cachedCategoryCount = this.Context.Cache[cacheKey];

				if (cachedCategoryCount == null)
				{
					cachedCategoryCount = this.GetCategoryCount(category);
					this.Context.Cache.Add(
						cacheKey,
						cachedCategoryCount,
						null,
						DateTime.Now.AddDays(1),
						System.Web.Caching.Cache.NoSlidingExpiration,
						System.Web.Caching.CacheItemPriority.Normal,
						null);
				}
			}

			return (int)cachedCategoryCount;
		}

		private void CategoriesTree_NodeDataBound(object sender, Telerik.Web.UI.RadTreeNodeEventArgs e)
		{
			e.Node.NavigateUrl = GetNodeUrl(e.Node.Text, e.Node.Value);
		}

		private bool CanNodeHaveChildren(Telerik.Web.UI.RadTreeNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			// A negative value means unlimited depth; zero allows no children.
			if (this.MaxDataBindDepth < 0)
				return true;

			if (this.MaxDataBindDepth == 0)
				return false;

			Telerik.Web.UI.RadTreeNode currentNode = node;
			// A root node has depth 1, so with MaxDataBindDepth 3 nodes at depth 1 to 3 can take
			// children.
			int depth = 1; // The first node counts as one level of depth

			while (currentNode.ParentNode != null)
			{
				depth++;
				currentNode = currentNode.ParentNode;
			}

			if (depth <= this.MaxDataBindDepth)
				return true;

			return false;
		}

		#endregion

		/// <summary>
		/// A class that represents the template container. Preserved for backwards compatibility.
		/// </summary>
		[Obsolete("This class is obsolete. Please use control's properties to access child controls.")]
		protected class CategoriesTreeContainer : GenericContainer<CategoriesTree>
		{
			private ITextControl controlTitle;
			private Telerik.Web.UI.RadTreeView categoriesTree;

			public CategoriesTreeContainer(CategoriesTree owner)
				: base(owner)
			{
			}

			public ITextControl ControlTitle
			{
				get
				{
					this.controlTitle = this.controlTitle ?? (ITextControl)FindOptionalControl<Control>("controlTitle");
					return this.controlTitle;
				}
			}

			public Telerik.Web.UI.RadTreeView CategoriesTree
			{
				get
				{
					this.categoriesTree = this.categoriesTree ?? FindRequiredControl<Telerik.Web.UI.RadTreeView>("categoriesTreeView");
					return this.categoriesTree;
				}
			}
		}
	}

	internal class CategoriesTreeToolboxItem : Telerik.Web.ToolboxItem
	{
		public CategoriesTreeToolboxItem()
			: base(typeof(CategoriesTree))
		{
			base.DisplayName = Telerik.Cms.Engine.Resources.Messages.CategoriesTree_DisplayName;
			base.Description = Telerik.Cms.Engine.Resources.Messages.CategoriesTree_Description;
			base.Section = "Tags & Categories";
		}
	}
}
