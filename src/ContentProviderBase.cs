using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.Caching;
using Telerik;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Versioning;
using Telerik.Workflow;
using Telerik.Caching;
using Telerik.Personalization;
using Telerik.Web;
using Telerik.Cms.Web;
using System.Globalization;
using System.Text.RegularExpressions;
using Telerik.Cms.Engine.Caching;
using Telerik.Cms.Engine.Streaming;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Provides an abstract base class, which all content data providers should inherit from.
	/// </summary>
	public abstract class ContentProviderBase : ProviderBase
	{
		#region Protected members

		#region Templates
		private string contentItemListTemplate;
		/// <summary>
		/// Gets the template path of the control which display content items in list.
		/// </summary>
		public virtual string ContentItemListTemplate
		{
			get
			{
				return contentItemListTemplate;
			}
		}

		private string contentSingleItemTemplate;
		/// <summary>
		/// Gets the template path of the control which display single item.
		/// </summary>
		public virtual string ContentSingleItemTemplate
		{
			get
			{
				return contentSingleItemTemplate;
			}
		}

		private string ratingTemplate;
		/// <summary>
		/// Gets the template path of the control for rating
		/// </summary>
		public virtual string RatingTemplate
		{
			get { return ratingTemplate; }
		}

		private string listTemplate;
		/// <summary>
		/// Gets the template path of the widget ControlPanelList user control.
		/// </summary>
		/// <value>The template path.</value>
		public virtual string ListTemplate
		{
			get
			{
				return listTemplate;
			}
		}

		private string insertTemplate;
		/// <summary>
		/// Gets the template path of the widget ControlPanelInsert user control.
		/// </summary>
		/// <value>The template path.</value>
		public virtual string InsertTemplate
		{
			get
			{
				return insertTemplate;
			}
		}

		private string editTemplate;
		/// <summary>
		/// Gets the template path of the widget ControlPanelEdit user control.
		/// </summary>
		/// <value>The template path.</value>
		public virtual string EditTemplate
		{
			get
			{
				return editTemplate;
			}
		}

		private string permissionsTemplate;
		/// <summary>
		/// Gets the template path of the widget ControlPanelPermissions user control.
		/// </summary>
		/// <value>The permissions template.</value>
		public virtual string PermissionsTemplate
		{
			get
			{
				return permissionsTemplate;
			}
		}

		private string editorTemplate;
		/// <summary>
		/// Gets the template path of the EditorTemplate user control.
		/// </summary>
		/// <value>The template path.</value>
		public virtual string EditorTemplate
		{
			get
			{
				return editorTemplate;
			}
		}

		private string shareContentDialogTemplate;
		/// <summary>
		/// Gets the template path of the NewContentDialog user control.
		/// </summary>
		/// <value>The template path.</value>
		public virtual string ShareContentDialogTemplate
		{
			get
			{
				return shareContentDialogTemplate;
			}
		}

		/// <summary>
		/// Gets the layout template of the NewContentDialog user control.
		/// </summary>
		/// <value>The layout template.</value>
		public virtual ITemplate ShareContentDialogLayoutTemplate
		{
			get { return null; }
		}

		private string selectContentDialogTemplate;
		/// <summary>
		/// Gets the template path of the SelectContentDialog user control.
		/// </summary>
		/// <value>The template path.</value>
		public virtual string SelectContentDialogTemplate
		{
			get
			{
				return selectContentDialogTemplate;
			}
		}

		private string contentSelectorTemplate;
		/// <summary>
		/// Gets the template path of the ContentSelector user control.
		/// </summary>
		/// <value>The template path.</value>
		public virtual string ContentSelectorTemplate
		{
			get
			{
				return contentSelectorTemplate;
			}
		}

		/// <summary>
		/// Gets the layout template of the SelectContentDialog user control.
		/// </summary>
		/// <value>The layout template.</value>
		public virtual ITemplate SelectContentDialogLayoutTemplate
		{
			get { return null; }
		}

		private string commandPanelTemplate;
		/// <summary>
		/// Gets the template path of the widget CommandPanel user control.
		/// </summary>
		public virtual string CommandPanelTemplate
		{
			get
			{
				return commandPanelTemplate;
			}
		}

		private string commentsListTemplate;
		/// <summary>
		/// Gets the template path of the widget CommentsList user control.
		/// </summary>
		public virtual string CommentsListTemplate
		{
			get
			{
				return commentsListTemplate;
			}
		}

		private string commentsListPublicTemplate;
		/// <summary>
		/// Gets the template path of the public CommentsList user control.
		/// </summary>
		public virtual string CommentsListPublicTemplate
		{
			get
			{
				return commentsListPublicTemplate;
			}
		}

		private string commentsEditTemplate;
		/// <summary>
		/// Gets the template path of the widget CommentsEdit user control.
		/// </summary>
		public virtual string CommentsEditTemplate
		{
			get
			{
				return commentsEditTemplate;
			}
		}

		private string tagEditorTemplate;
		/// <summary>
		/// Gets the template path of the widget TagEditor user control.
		/// </summary>
		public virtual string TagEditorTemplate
		{
			get
			{
				return tagEditorTemplate;
			}
		}

		private string tagsManagementTemplate;
		/// <summary>
		/// Gets the template path of the widget tagsManagement user control.
		/// </summary>
		public virtual string TagsManagementTemplate
		{
			get
			{
				return tagsManagementTemplate;
			}
		}

		private string tagsListPublicTemplate;
		/// <summary>
		/// Gets the template path of the public tagsList user control.
		/// </summary>
		public virtual string TagsListPublicTemplate
		{
			get
			{
				return tagsListPublicTemplate;
			}
		}

		private string tagSelectorTemplate;
		/// <summary>
		/// Gets the template path of the widget tagSelector user control.
		/// </summary>
		public virtual string TagSelectorTemplate
		{
			get
			{
				return tagSelectorTemplate;
			}
		}

		private string categoriesListPublicTemplate;
		/// <summary>
		/// Gets the template path of the public categoriesList user control.
		/// </summary>
		public virtual string CategoriesListPublicTemplate
		{
			get
			{
				return categoriesListPublicTemplate;
			}
		}

		private string categoriesTreePublicTemplate;
		/// <summary>
		/// Gets the template path of the public categoriesTree user control.
		/// </summary>
		public virtual string CategoriesTreePublicTemplate
		{
			get
			{
				return categoriesTreePublicTemplate;
			}
		}

		private string categoriesManagementTemplate;
		/// <summary>
		/// Gets the template path of the widget categoriesManagement user control.
		/// </summary>
		public virtual string CategoriesManagementTemplate
		{
			get
			{
				return categoriesManagementTemplate;
			}
		}

		private string categoriesFieldTemplate;
		/// <summary>
		/// Gets the template path of the widget categoriesField user control.
		/// </summary>
		public virtual string CategoriesFieldTemplate
		{
			get
			{
				return categoriesFieldTemplate;
			}
		}

		private string categoriesSelectorTemplate;
		/// <summary>
		/// Gets the template path of the widget categoriesSelector user control.
		/// </summary>
		public virtual string CategoriesSelectorTemplate
		{
			get
			{
				return categoriesSelectorTemplate;
			}
		}

		private string archiveTemplate;
		/// <summary>
		/// Gets the template path of the archiveTemplate user control.
		/// </summary>
		public virtual string ArchiveTemplate
		{
			get
			{
				return archiveTemplate;
			}
		}

		private string bloggersListTemplate;
		/// <summary>
		/// Gets the template path of the bloggersList user control.
		/// </summary>
		public virtual string BloggersListTemplate
		{
			get
			{
				return bloggersListTemplate;
			}
		}

		private string rssTemplate;
		/// <summary>
		/// Gets the template path of the rss control.
		/// </summary>
		public virtual string RssTemplate
		{
			get
			{
				return rssTemplate;
			}
		}

		private string rssContentSelectorTemplate;
		/// <summary>
		/// Gets the template path of the Rss content selector user control.
		/// </summary>
		public virtual string RssContentSelectorTemplate
		{
			get
			{
				return rssContentSelectorTemplate;
			}
		}

		private string socialBookmarkTemplate;
		/// <summary>
		/// Gets the template path of the socialBookmarkTemplate file containing images and URLs template
		/// </summary>
		public virtual string SocialBookmarkTemplate
		{
			get { return socialBookmarkTemplate; }
		}

		private string socialBookmarkImageFolder;
		/// <summary>
		/// Gets the path of the image folder containing social book mark images
		/// </summary>
		public virtual string SocialBookmarkImageFolder
		{
			get { return socialBookmarkImageFolder; }
		}
		#endregion

		private string urlRewriteFormat;
		/// <summary>
		/// Gets the URL string rewrite template used to format the URL to the content item.
		/// </summary>
		public virtual string UrlRewriteFormat
		{
			get
			{
				return urlRewriteFormat;
			}
		}

		private string urlDateTimeFormat;
		/// <summary>
		/// Gets a format string for values of Date/Time type used in Url format. 
		/// </summary>
		public virtual string UrlDateTimeFormat
		{
			get { return urlDateTimeFormat; }
		}

		private string urlWhitespaceChar;
		/// <summary>
		/// Gets a string, which will replace all found whitespaces in URL format resulting string.
		/// </summary>
		public virtual string UrlWhitespaceChar
		{
			get { return urlWhitespaceChar; }
		}

		private string urlReplaceSymbolsRegEx;
		/// <summary>
		/// Gets the string containing reserved symbols used for replacement in url generation.
		/// </summary>
		public virtual string UrlReplaceSymbolsRegEx
		{
			get { return urlReplaceSymbolsRegEx; }
		}
				
		private UrlCacheMode urlCacheMode;
		/// <summary>
		/// Gets the URL cache mode used when storing the generated URLs.
		/// </summary>
		public virtual UrlCacheMode UrlCacheMode
		{
			get
			{
				return urlCacheMode;
			}            
		}

		/// <summary>
		/// The value -2 means "not yet computed". It is kept apart from -1, which means the format
		/// has no query string, so the lookup in the getter runs only once.
		/// </summary>
		private int urlFormatQueryStringIndex = -2;
		/// <summary>
		/// Gets the position of the question mark in the url format or -1 if the url 
		/// does not contain a query string.
		/// </summary>
		public virtual int UrlFormatQueryStringIndex
		{
			get
			{
				// The index is computed on the first read and then cached. A derived class that
				// later returns a different UrlRewriteFormat will still get the old index. For
				// example, the format "~/{Provider}/{Title}.aspx?id={ID}" caches the position of
				// its '?', while an empty or null format caches -1.
				if (urlFormatQueryStringIndex == -2)
				{
					// A null or empty format would make IndexOf throw, so it is mapped straight to
					// -1.
					if (string.IsNullOrEmpty(UrlRewriteFormat))
						urlFormatQueryStringIndex = -1;
					else
						urlFormatQueryStringIndex = UrlRewriteFormat.IndexOf("?");
				}

				return urlFormatQueryStringIndex;
			}
		}
		
		private bool lowercaseUrls;
		/// <summary>
		/// Gets the boolean value indicates if urls should be lowercased.
		/// </summary>
		public virtual bool LowercaseUrls
		{
			get
			{
				return lowercaseUrls;
			}
		}

		private string contentExtension;
		/// <summary>
		/// Gets the extension used in the various downloaded content documents (e.g. resources).
		/// </summary>
		public virtual string ContentExtension
		{
		  get
		  {
		     return contentExtension;
		  }
		}

		private string thumbnailExtension;
		/// <summary>
		/// Gets the extension used in the various thumbnails (e.g. pictures).
		/// </summary>
		public virtual string ThumbnailExtension
		{
		  get
		  {
		     return thumbnailExtension;
		  }
		}

		/// <summary>
		/// Gets the key used for the content item.
		/// </summary>
		public virtual string ContentItemKey
		{
			get { return "CntItem"; }
		}

		/// <summary>
		/// Gets the key used for the content provider.
		/// </summary>
		public virtual string ContentProviderKey
		{
			get { return "CntProv"; }
		}

		/// <summary>
		/// Gets the key used for the content tag.
		/// </summary>
		public virtual string ContentTagKey
		{
			get { return "CntTag"; }
		}

		/// <summary>
		/// Gets the key used for the content category.
		/// </summary>
		public virtual string ContentCategoryKey
		{
			get { return "CntCatID"; }
		}

		/// <summary>
		/// Gets the key used for the content page.
		/// </summary>
		public virtual string ContentPageKey
		{
			get { return "CntPageID"; }
		}

		private IDictionary<string, IMetaInfo> metaKeys = new Dictionary<string, IMetaInfo>();
		/// <summary>
		/// Gets the all registered meta keys which are used by this provider. The provider will 
		/// create and initialize all neccessary meta fields in the database. The dictionary 
		///  has as a key the meta keys name and as value the IMetaInfo object sotred in the database.
		/// </summary>
		public virtual IDictionary<string, IMetaInfo> MetaKeys
		{
			get
			{
				return metaKeys;
			}
		}
		
		private string cachingProviderName;
		private Telerik.Caching.CachingManager cache;
		/// <summary>
		/// Gets the cache used by this provider.
		/// </summary>
		public virtual Telerik.Caching.CachingManager Cache
		{
			get
			{
				if (cache == null)
				{
					// When the configured name equals the no-cache name, this returns null and
					// leaves the field unset, so the comparison runs again on every read. Callers
					// must handle a null Cache. Initialize turns a missing name into an empty
					// string so that this comparison has a non-null string to work on.
					if (cachingProviderName.Equals(Telerik.Caching.CachingManager.NoCache))
						return null;
					// The manager is created once per provider instance, on the first read that
					// asks for a real caching provider.
					cache = new Telerik.Caching.CachingManager(cachingProviderName);
				}
				return cache;
			}
		}

		/// <summary>
		/// Used as meta key for store of the number of views of the current content
		/// </summary>
		protected string viewCountMetaKey;

		private string securityProviderName;
		private string versioningProviderName;
		private string localizationProviderName;
		private string contentVersionViewUrl;
		private string defaultMetaField;
		private bool commentsModeration;
		private bool allowComments;
		private bool visible;
		private bool allowVersioning;
		private bool allowWorkflow;
		private bool allowLocalization;
		private Telerik.Cms.Engine.Security.GlobalPermissions secRoot;
		private VersionManager versionManager;
		private Regex replaceReservedSymbols;
        private IStreamingContentProvider streamingProvider;
        private bool streamingIsEnabled;
        
        public virtual string SecurityProviderName
		{
			get
			{
				return securityProviderName;
			}
		}

        public virtual string CachingProviderName
		{
			get
			{
				return cachingProviderName;
			}
		}
		
		public virtual string VersioningProviderName
		{
			get
			{
				return versioningProviderName;
			}
		}
		
		public virtual string LocalizationProviderName
		{
			get
			{
				return localizationProviderName;
			}
		}

		/// <summary>
		/// Gets the value of the ContentVersionViewUrl attribute.
		/// </summary>
		public virtual string ContentVersionViewUrl
		{
			get
			{
				return contentVersionViewUrl;
			}
		}

		/// <summary>
        /// Gets the value of the DefaultMetaField attribute.
        /// Is used to get the meta field which is taken for preview first.
        /// </summary>
        public virtual string DefaultMetaField
		{
			get
			{
				return defaultMetaField;
			}
		}

        public virtual bool AllowVersioning
		{
			get
			{
				return allowVersioning;
			}
		}

        public virtual bool AllowWorkflow
		{
			get
			{
				return allowWorkflow;
			}
		}

        public virtual bool AllowLocalization
		{
			get
			{
				return allowLocalization;
			}
		}

        public virtual bool Visible
		{
			get
			{
				return visible;
			}
		}
		
        public virtual bool CommentsModeration
		{
			get
			{
				return commentsModeration;
			}
		}

        public virtual bool AllowComments
		{
			get
			{
				return allowComments;
			}
		}

		/// <summary>
		/// Gets the object incapsulates all the permission logic
		/// </summary>
		public Telerik.Cms.Engine.Security.GlobalPermissions Permissions
		{
			get
			{
				return secRoot;
			}
		}
		
		/// <summary>
		/// Gets the localization manager instance of the current provider.
		/// </summary>
		public Telerik.Localization.LocalizationManager Localization
		{
			get
			{
				if (localManager == null)
					localManager = new Telerik.Localization.LocalizationManager(LocalizationProviderName);
				return localManager;
			}
		}
		Telerik.Localization.LocalizationManager localManager;

		/// <summary>
		/// Gets the version manger instance of the current 
		/// </summary>
		public Telerik.Versioning.VersionManager Version
		{
			get
			{
				if (versionManager == null)
					versionManager = new Telerik.Versioning.VersionManager(VersioningProviderName);
				return versionManager;
			}
		}
		#endregion

		#region New abstract methods

        #region Context methods
        /// <summary>
        /// Gets the name of the application implementing the content.
        /// </summary>
        public abstract string Application { get; }

        /// <summary>
        /// Gets a value indiacting if the provider supports localization.
        /// </summary>
        public abstract bool SupportsLocalization { get; }

        /// <summary>
        /// Gets the variable value by name from the database. This method does not check for global hierachy and returns null if the variable is not set in the database.
        /// </summary>
        /// <param name="name">The variable name as in the database.</param>
        public abstract string GetVariable(string name);

        /// <summary>
        /// Gets the variable value by name from the database. Depending in the value of the global parameter global hierachy is checked.
        /// </summary>
        /// <param name="name">The variable name as in the database.</param>
        /// <param name="global">If set to true the value of the variable is retrieved independently from site context.</param>
        public abstract string GetVariable(string name, bool global);

        /// <summary>
        /// Sets the value for the supplied variable.
        /// </summary>
        /// <param name="name">The variable name as stored in the database.</param>
        /// <param name="value">The variable value to be stored.</param>
        public abstract void SetVariable(string name, string value);

        /// <summary>
        /// Sets the value for the supplied variable and also specifies if the variable is local to a site.
        /// </summary>
        /// <param name="name">The variable name as stored in the database.</param>
        /// <param name="value">The variable value to be stored.</param>
        /// <param name="globa">Specifies if the variable is local to a site.</param>
        public abstract void SetVariable(string name, string value, bool globa);
        #endregion

        #region Content methods

        /// <summary>
        /// Creates a new IContent object.
        /// </summary>
        /// <param name="mimeType">Type of the content Mime.</param>
        public abstract IContent CreateContent(string mimeType);

        /// <summary>
        /// Creates a new IContent object.
        /// </summary>
        /// <param name="mimeType">Type of the content Mime.</param>
        /// <param name="id">The id of the object.</param>
        public abstract IContent CreateContent(string mimeType, Guid id);

        /// <summary>
        /// Save the specified content.
        /// </summary>
        /// <param name="content">The content.</param>
        public virtual void SaveContent(IContent content)
        {
            // The one-argument overload always fires events.
            SaveContent(content, true);
        }
        /// <summary>
        /// Saves the content.
        /// </summary>
        /// <param name="content">The content to save.</param>
        /// <param name="fireEvents">if set to <c>true</c> events are fired.</param>
        public abstract void SaveContent(IContent content, bool fireEvents);

        /// <summary>
        /// Delete content item with the specified ID.
        /// </summary>
        /// <param name="id">Item to be deleted.</param>
        public void DeleteContent(Guid id)
        {
            // The item is loaded first, so deleting by id runs through the same path, with events,
            // as deleting the object.
            DeleteContent(GetContent(id));
        }
        /// <summary>
        /// Delete the specified content.
        /// </summary>
        /// <param name="content">Item to be deleted.</param>
        public void DeleteContent(IContent content)
        {
            DeleteContent(content, true);
        }
        /// <summary>
        /// Delete the specified content.
        /// </summary>
        /// <param name="content">Item to be deleted.</param>
        /// <param name="fireEvents">if set to <c>true</c> [fire events].</param>
        public abstract void DeleteContent(IContent content, bool fireEvents);
        
        /// <summary>
        /// Gets the content. This is preferred over "GetItem" because it allows caching to be implemented.
        /// </summary>
        public abstract IContent GetContent(System.Guid id);

        /// <summary>
        /// Gets the content. This is preferred over "GetItem" because it allows caching to be implemented.
        /// </summary>
        /// <param name="id">The item ID.</param>
        /// <param name="itemInfo">Determines the values version of the meta data. If no culture is supplied it gets all languages.</param>
        public abstract IContent GetContent(Guid id, string itemInfo);

		/// <summary>
		/// Gets the IContent with current languages. This overload, with the specified <see cref="Guid"/> - id's and name - meta fields 
		/// will retrieve content with current culture picked by
		/// <see cref="CultureSelector"/> by <see cref="Telerik.Localization.LocalizationManager.CurrentCulture"/>
		/// </summary>
		/// <param name="id">The content Guid id.</param>
		/// <returns>IContent value.</returns>
        public abstract IContent GetContentWithCurrentlLanguage(Guid id);
        
		/// <summary>
		/// Gets the list of IContent objects with specified from, max, sort expressions and filter.
		/// This overload will return all contents with current language.
		/// </summary>
		/// <param name="from">An integer specifying the index of the first item retrieved from the entire list 
		/// of data items, 0 for the first item. This is used to allow easy item paging functionality.</param>
		/// <param name="max">An integer specifying the maximum number of items, starting with from, to retrieve. 
		/// Use 0 to get all items.</param>
		/// <param name="sortExp">The sort expression that specifies how the returned data items 
		/// should be sorted. It contains the name of the field by which to sort and optionally the Asc or 
		/// Desc keyword, depending on the sort order, e.g. "ItemTitle Desc". Empty or null - no sorting.</param>
		/// <param name="tagName">Filter only the items containing this tag. If set to null or empty - no filtering.</param>
		/// <param name="status"><see cref="IContent.Status"/> of the <see cref="IContent"/>'s. If set to null this filter is ignored.</param>
		/// <param name="parentIDs">Filter only the items which are parents of those in this array.
		/// If set to null or empty array the parent filter is ignored.</param>
		/// <param name="filter">A list of additional filter to be applied over the items.</param>
		/// <returns>List of contents.</returns>
		public abstract IList GetContent(int from, int max, string sortExp, string tagName, 
            Nullable<ContentStatus> status, Guid[] parentIDs, params IMetaSearchInfo[] filter);

        /// <summary>
        /// Gets the list of IContent objects with specified from, max, info and sort expressions and filter.
        /// This overload will return contents with the specified version.
        /// </summary>
        /// <param name="from">An integer specifying the index of the first item retrieved from the entire list 
        /// of data items, 0 for the first item. This is used to allow easy item paging functionality.</param>
        /// <param name="max">An integer specifying the maximum number of items, starting with from, to retrieve. 
        /// Use 0 to get all items.</param>
        /// <param name="sortExp">The sort expression that specifies how the returned data items 
        /// should be sorted. It contains the name of the field by which to sort and optionally the Asc or 
        /// Desc keyword, depending on the sort order, e.g. "ItemTitle Desc". Empty or null - no sorting.</param>
        /// <param name="tagName">Filter only the items containing this tag. If set to null or empty - no filtering.</param>
        /// <param name="status"><see cref="IContent.Status"/> of the <see cref="IContent"/>'s. If set to null this filter is ignored.</param>
        /// <param name="itemInfo">Determines the values version of the meta data. If no culture is supplied it gets all languages.</param>
        /// <param name="parentIDs">Filter only the items which are parents of those in this array.
        /// If set to null or empty array the parent filter is ignored.</param>
        /// <param name="filter">A list of additional filter to be applied over the items.</param>
        public abstract IList GetContent(int from, int max, string sortExp, string tagName,
            Nullable<ContentStatus> status, string itemInfo, Guid[] parentIDs, params IMetaSearchInfo[] filter);

        /// <summary>
        /// Gets the list of IContent objects with specified from, max, itemInfo and sort expressions and filter.
        /// This overload will return contents with the specified version and condition for itemInfo filtering.
        /// </summary>
        /// <param name="from">An integer specifying the index of the first item retrieved from the entire list 
        /// of data items, 0 for the first item. This is used to allow easy item paging functionality.</param>
        /// <param name="max">An integer specifying the maximum number of items, starting with from, to retrieve. 
        /// Use 0 to get all items.</param>
        /// <param name="sortExp">The sort expression that specifies how the returned data items 
        /// should be sorted. It contains the name of the field by which to sort and optionally the Asc or 
        /// Desc keyword, depending on the sort order, e.g. "ItemTitle Desc". Empty or null - no sorting.</param>
        /// <param name="tagName">Filter only the items containing this tag. If set to null or empty - no filtering.</param>
        /// <param name="status"><see cref="IContent.Status"/> of the <see cref="IContent"/>'s. If set to null this filter is ignored.</param>
        /// <param name="itemInfo">Determines the values version of the meta data. If no culture is supplied it gets all languages.</param>
        /// <param name="itemInfoCondition">Specifies the search condition that is to be applied to meta informations provided in itemInfo param.</param>
        /// <param name="parentIDs">Filter only the items which are parents of those in this array.
        /// If set to null or empty array the parent filter is ignored.</param>
        /// <param name="filter">A list of additional filter to be applied over the items.</param>
        public abstract IList GetContent(int from, int max, string sortExp, string tagName,
            Nullable<ContentStatus> status, string itemInfo, SearchCondition itemInfoCondition, Guid[] parentIDs, params IMetaSearchInfo[] filter);
        
        /// <summary>
        /// Gets dynamically loaded data collection of ContentMetaData objects.
        /// </summary>
        /// <param name="filter"> A list of additional filter to be applied over the items.</param>
        /// <returns>A data collection of ContentMetaData objects.</returns>
        public abstract IList GetMetaData(params IMetaSearchInfo[] filter);

        /// <summary>
        /// Returns the specified a number of IContent items.
        /// </summary>
        /// <param name="status">The status of the items.</param>
        /// <param name="parentIDs">The parent IDs.</param>
        /// <param name="filter">The filter.</param>
        public abstract int ContentCount(Nullable<ContentStatus> status, Guid[] parentIDs, params IMetaSearchInfo[] filter);

		/// <summary>
		/// Returns the specified a number of IContent items.
		/// </summary>
		/// <param name="status">The status of the items.</param>
		/// <param name="parentIDs">The parent IDs.</param>
		/// <param name="tagId">Filter only the items containing the specified guid. </param>
		/// <param name="filter">The filter.</param>
		public virtual int ContentCount(Nullable<ContentStatus> status, Guid[] parentIDs, Guid tagId, params IMetaSearchInfo[] filter)
		{
			// Providers that support filtering by tag id must override this overload.
			throw new NotImplementedException("Method not implemented.");
		}

        /// <summary>
        /// Updates the content meta data silently without sending notifications and without updating the last modified meta
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="metaData">The data.</param>
        /// <param name="updateVersionData">if set to <c>true</c> the version data is updated to.</param>
        protected virtual bool UpdateContentMetaDataSilently(IContent content, IDictionary<string, object> metaData, bool updateVersionData)
        {
            // A null or empty dictionary saves nothing and returns false. Callers use this result
            // to decide whether to send a notification.
            if (metaData !=null && metaData.Count > 0)
            {
                foreach (KeyValuePair<string, object> ent in metaData)
                {
                    // The meta value is set on the content first. The version data below is
                    // updated one key at a time.
                    content.SetMetaData(ent.Key, ent.Value);
	                if (updateVersionData)
	                {
		                // The version item is looked up per key and for the current culture only.
		                // Versions stored under other cultures keep their old values.
		                IVersionItem item = Version.GetItem(content.ID, GetCurrentCulture());
		                if (item != null)
		                {
			                bool found = false;
			                IVersionData[] data = item.Data;
			                for (int i = 0; i < data.Length; i++)
							{
								IVersionData d = data[i];
								// Keys are compared with String.Compare, which is
								// culture-sensitive and case-sensitive. A key that differs only in
								// case counts as new and is added.
								if (String.Compare(d.Key, ent.Key) == 0)
								{
									found = true;
									// The match is replaced in the array in place, and the rest of
									// the data is left as it was.
									data[i] = new VersionData(d.Key, ent.Value);
									break;
								}
			                }
			                if (!found)
			                {
				                // add a new element
				                data = new VersionData[data.Length + 1];
				                // A key that is not found goes in at index 0, and the existing
				                // entries move up by one. For example, 3 existing entries become
				                // 4, with the new key first.
				                data[0] = new VersionData(ent.Key, ent.Value);
				                item.Data.CopyTo(data, 1);
			                }
			                item.Data = data;
			                // The version item is saved once for each key that is changed.
			                this.Version.SaveItem(item);
		                }
	                }
                }
                // The save runs with events turned off, so these updates do not trigger the normal
                // save notifications. The doc comment above also says the last-modified meta is
                // not updated.
                this.SaveContent(content, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Increases the view count of a particular content
        /// </summary>
        /// <param name="content">The content.</param>
        public virtual void IncreaseViewCount(IContent content)
        {
            object oldObj = content.GetMetaData(viewCountMetaKey);
            // When no value has been stored yet, the first view writes 1, not 0.
            int currentCount = 1;
            if (oldObj != null)
            {
                // The stored value may be any type that converts to an integer. A value that
                // cannot be converted throws here.
                currentCount = Convert.ToInt32(oldObj);
                currentCount++;
            }
            
            Dictionary<string, object> fields = new Dictionary<string, object>(1);
            fields.Add(viewCountMetaKey, currentCount);
            // Subscribers are notified only after the update has run. With the single entry built
            // above, UpdateContentMetaDataSilently always returns true here.
            if (this.UpdateContentMetaDataSilently(content, fields, true))
                CacheDependencyHandler.Current.Notify(this, new ExecutedEventArgs("ViewCountUpdated", Guid.Empty, typeof(IContent)));
        }

        /// <summary>
        /// Gets the view count of a particular content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>The count of view.</returns>
        public virtual int GetViewCount(IContent content)
        {
            // A content item with no stored count reports 0 views.
            int viewCount = 0;

            object stored = content.GetMetaData(viewCountMetaKey);
            if (stored != null)
                viewCount = Convert.ToInt32(stored);
            return viewCount;
        }

        /// <summary>
        /// Gets the culture used for the content of this provider.
        /// </summary>
        /// <returns>The invariant culture if localization is not allowed or the default culture is used; otherwise the current UI culture.</returns>
        public virtual CultureInfo GetCurrentCulture()
        {
            // Without localization the invariant culture is always used, whatever the request
            // culture is.
            if (!AllowLocalization)
                return CultureInfo.InvariantCulture;
            // The UI culture is used only when localization is on and the current culture is not
            // the default one. The default culture also maps to invariant.
            if (!Telerik.Localization.LocalizationManager.IsDefaultCulture)
                return CultureInfo.CurrentUICulture;
            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Gets the formatted url of the specified content item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual string GetContentUrl(IContent item)
        {
            return ContentUrlRewriterService.FormatURL(item, this);
        }
        
        /// <summary>
		/// Gets the content with the specified url.
		/// </summary>
		/// <param name="url">The url.</param>
		/// <returns>The <see cref="IContent"/> with the intended url/>.</returns>
        public abstract IContent GetContent(string url);
        #endregion

        #region Thumbnails

        /// <summary>
        /// Adds a thumbnail to the specified content.
        /// </summary>
        /// <param name="content">The content to which to add a thumbnail.</param>
        /// <param name="thumbData">The thumb data.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="name">The name.</param>
        /// <param name="deleteExistingThumbnails">If set to <c>true</c> existing thumbnails will be deleted.</param>
        public abstract IThumbnail AddThumbnail(IContent content, byte[] thumbData, string mimeType, string extension, string name, bool deleteExistingThumbnails);
        
        /// <summary>
        /// Saves the thumbnail.
        /// </summary>
        /// <param name="thumbnail">The thumbnail.</param>
        public abstract void SaveThumbnail(IThumbnail thumbnail);
        #endregion

        #region Content Comments

        /// <summary>
        /// Creates a new IComment object.
        /// </summary>
        /// <param name="item">The item.</param>
        public abstract IComment CreateComment(IContent item);

        /// <summary>
        /// Deletes the comment with the specified id.
        /// </summary>
        /// <param name="ID">The ID.</param>
        public abstract void DeleteComment(Guid ID);
        
        /// <summary>
        /// Gets the comment.
        /// </summary>
        /// <param name="ID">The Comment id.</param>
        /// <returns>IComment value.</returns>
        public abstract IComment GetComment(Guid ID);

        /// <summary>
        /// Gets all the comments for the specified content.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="showVisible">if set to <c>true</c> [show visible].</param>
        /// <param name="sortExp">The sort exp.</param>
        public abstract IList GetComments(Guid itemId, bool showVisible, string sortExp);
        
        /// <summary>
        /// Gets all the comments for the specified content.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="showVisible">if set to <c>true</c> [show visible].</param>
        /// <param name="sortExp">The sort exp.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="unreadComments">Sets the number of unread comments.</param>
        public abstract IList GetComments(Guid itemId, bool showVisible, string sortExp, string userName, out int unreadComments);

        /// <summary>
        /// Gets the comments sorted and limited by start index and maximum rows.
        /// </summary>
        /// <param name="sortExp">The sort exp.</param>
        /// <param name="startRowIndex">Start index of the row.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        public abstract IList GetComments(string sortExp, int startRowIndex, int maximumRows);
        
        /// <summary>
        /// Gets the comments sorted, limited and filtered by start index, maximum rows and filter expression.
        /// </summary>
        /// <param name="sortExp">A string specifying the query expression distinguising the comments to be returned.</param>
        /// <param name="startRowIndex">Start index of the row.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        /// <param name="filterExp">The query string for the comments search</param>
        public abstract IList GetComments(string sortExp, int startRowIndex, int maximumRows, string filterExp);

        /// <summary>
        /// Deletes a specified comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        public abstract void DeleteComment(IComment comment);

        /// <summary>
        /// Saves the specified comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        public abstract void SaveComment(IComment comment);

        /// <summary>
        /// Marks the specified comment as read.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="userName">Name of the user.</param>
        public abstract void MarkCommentAsRead(IComment comment, string userName);
        
        /// <summary>
        /// Marks the specified comments as read.
        /// </summary>
        /// <param name="comments">The comments.</param>
        /// <param name="userName">Name of the user.</param>
        public abstract void MarkCommentsAsRead(System.Collections.Generic.IList<IComment> comments, string userName);

        /// <summary>
        /// Marks the specified comment as unread.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="userName">Name of the user.</param>
        public abstract void MarkCommentAsUnread(IComment comment, string userName);
        
        /// <summary>
        /// Marks the specified comments as unread.
        /// </summary>
        /// <param name="comments">The comments.</param>
        /// <param name="userName">Name of the user.</param>
        public abstract void MarkCommentsAsUnread(System.Collections.Generic.IList<IComment> comments, string userName);
        #endregion

        #region Categories
        
        /// <summary>
        /// Creates a new ICategory object.
        /// </summary>
        public abstract ICategory CreateCategory();

        /// <summary>
        /// Creates a new ICategory object with the specified name..
        /// </summary>
        /// <param name="categoryName">The category name.</param>
        public abstract ICategory CreateCategory(string categoryName);

        /// <summary>
        /// Saves the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        public abstract void SaveCategory(ICategory category);

        /// <summary>
        /// Deletes the specified category.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        public abstract void DeleteCategory(Guid categoryId);
        
        /// <summary>
        /// Deletes the specified category.
        /// </summary>
        /// <param name="category">Category to be deleted.</param>
        public abstract void DeleteCategory(ICategory category);
        
        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        public abstract ICategory GetCategory(Guid categoryId);
        
        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        public abstract ICategory GetCategory(string categoryName);

        /// <summary>
        /// Gets all the categories.
        /// </summary>
        /// <param name="from">A integer containing the start index of the record from which to select categories.</param>
        /// <param name="max">A integer containing the max number of records which to select.</param>
        /// <param name="sortExp">The sort expression passed as a string.</param>
        public abstract IList GetCategories(int from, int max, string sortExp);

        /// <summary>
        /// Gets all the categories.
        /// </summary>
        /// <param name="from">A integer containing the start index of the record to select.</param>
        /// <param name="max">A integer containing the max number of records to select.</param>
        /// <param name="sortExp">The sort expression passed as a string.</param>
        /// <param name="calculateContentCount">If <c>true</c> than content count of each category will be calculated (sideeffect - slower query)</param>
        /// <param name="inlcudeZeroContentCategories">If <c>true</c> than categories with content count of zero will be included in the result list if <paramref name="calculateContentCount"/> is also true</param>
        public abstract IList GetCategories(int from, int max, string sortExp, bool calculateContentCount, bool inlcudeZeroContentCategories);
        
        /// <summary>
        /// Gets all the categories with the specified owner.
        /// </summary>
        /// <param name="owner">The owner name.</param>
        public abstract IList GetCategories(string owner);

        /// <summary>
        /// Renames the specified category. The category will be created or renamed if does not exists or exsists with different ID.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <param name="categoryName">Name of the category to be created or renamed.</param>
        public abstract void UpdateCategory(Guid categoryId, string categoryName);

        #endregion

        #region Tags

        /// <summary>
        /// Creates a new ITag object.
        /// </summary>
        public abstract ITag CreateTag();

        /// <summary>
        /// Creates a new ITag object with the specified name.
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        public abstract ITag CreateTag(string tagName);

        /// <summary>
        /// Saves the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public abstract void SaveTag(ITag tag);

        /// <summary>
        /// Tags the content.
        /// </summary>
        /// <param name="contentId">Content ID to assign the tags.</param>
        /// <param name="tags">List of tags separated by comma.</param>
        public abstract void TagContent(Guid contentId, System.Collections.Generic.List<string> tags);
        
        /// <summary>
        /// Tags the content.
        /// </summary>
        /// <param name="contentId">Content ID to assign the tags.</param>
        /// <param name="tags">List of tags separated by comma.</param>
        /// <param name="owner">Tags owner.</param>
        public abstract void TagContent(Guid contentId, System.Collections.Generic.List<string> tags, string owner);

        /// <summary>
        /// Detaches the tags from content.
        /// </summary>
        /// <param name="contentId">Content ID from which the tags should be removed.</param>
        public abstract void DetachTagsFromContent(Guid contentId);

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        public abstract ITag GetTag(Guid tagId);

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        public abstract ITag GetTag(string tagName);

        /// <summary>
        /// Gets all the tags.
        /// </summary>
        public abstract IList GetTags();

        /// <summary>
        /// Gets all the tags.
        /// </summary>
        /// <param name="sortExpression">The sort expression.</param>
        public abstract IList GetTags(string sortExpression);

        /// <summary>
        /// Gets all the tags.
        /// </summary>
        /// <param name="startIndex">Index of the start.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        /// <param name="sortExpression">The sort expression.</param>
        public abstract IList GetTags(int startIndex, int maximumRows, string sortExpression);
        
        /// <summary>
        /// Gets all the tags with specified owner and the specified sort expression.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="sortExpression">The sort expression.</param>
        /// <param name="incldueZeroContentTags">.</param>
        public abstract IList GetTags(string owner, string sortExpression, bool incldueZeroContentTags);

        /// <summary>
        /// Gets all the tags for the specified content.
        /// </summary>
        /// <param name="contentId">ITag's content element ID.</param>
        public abstract IList GetTags(Guid contentId);
        
        /// <summary>
        /// Deletes the specified tag.
        /// </summary>
        /// <param name="tagId">Tag id.</param>
        public abstract void DeleteTag(Guid tagId);
        

        /// <summary>
        /// Deletes the specified tag.
        /// </summary>
        /// <param name="tag">Tag"/> to be deleted.</param>
        public abstract void DeleteTag(ITag tag);

        #endregion
        
        #region Ratings

        /// <summary>
        /// Creates a new IRating object.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        public abstract IRating CreateRating(Guid itemId);
        
        /// <summary>
        /// Saves the ratings.
        /// </summary>
        /// <param name="rating">The rating.</param>
        public abstract void SaveRating(IRating rating);

        /// <summary>
        /// Gets the rating.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        public abstract IRating GetRating(Guid itemId);

        /// <summary>
        /// Deletes the rating with the specified itemId.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        public abstract void DeleteRating(Guid itemId);
        
        /// <summary>
        /// Deletes the specified rating.
        /// </summary>
        /// <param name="rating">The rating.</param>
        public abstract void DeleteRating(IRating rating);

        #endregion

        #region Import & Export

        /// <summary>
        /// Exports all meta fields for this content provider.
        /// </summary>
        /// <param name="dataSet">The data set in which the meta fields will be inserted.</param>
        /// <remarks>
        /// Tables names in the dataset should be retrieved with the GetExportedTableName method.
        /// </remarks>
        public virtual void Export(DataSet dataSet)
        {
            // Every table name is prefixed through GetExportedTableName. Several providers can
            // then export into one DataSet without name clashes, and Import must look the tables
            // up with the same names.
            DataTable contentItems = new DataTable(GetExportedTableName("ContentItems"));
            dataSet.Tables.Add(contentItems);
            contentItems.Columns.Add("ID", typeof(System.Guid));
            contentItems.Columns.Add("ParentID", typeof(System.Guid));
            contentItems.Columns.Add("MimeType", typeof(string));
            contentItems.Columns.Add("Languages", typeof(string));

            DataTable contents = new DataTable(GetExportedTableName("Contents"));
            dataSet.Tables.Add(contents);
            contents.Columns.Add("ID", typeof(Guid));
            contents.Columns.Add("Culture", typeof(int));
            contents.Columns.Add("TextContent", typeof(string));
            contents.Columns.Add("BinaryContent", typeof(byte[]));

            DataTable metaData = new DataTable(GetExportedTableName("MetaData"));
            dataSet.Tables.Add(metaData);
            metaData.Columns.Add("ContentID", typeof(Guid));
            metaData.Columns.Add("Culture", typeof(int));

            // Meta types that GetMetaFieldType does not map get no column, so their values are not
            // exported.
            foreach (IMetaInfo metaInfo in MetaKeys.Values)
            {
                Type type = GetMetaFieldType(metaInfo.ValueType);
                if (type != null)
                    metaData.Columns.Add(metaInfo.Key, type);
            }

			DataTable permissions = new DataTable(GetExportedTableName("Permissions"));
			dataSet.Tables.Add(permissions);
			permissions.Columns.Add("RoleProvider", typeof(string));
			permissions.Columns.Add("Role", typeof(string));
			permissions.Columns.Add("Grant", typeof(int));
			permissions.Columns.Add("Deny", typeof(int));

            DataTable thumbnails = new DataTable(GetExportedTableName("Thumbnails"));
            dataSet.Tables.Add(thumbnails);
            thumbnails.Columns.Add("ID", typeof(Guid));
            thumbnails.Columns.Add("ParentID", typeof(Guid));
            thumbnails.Columns.Add("Culture", typeof(int));
            thumbnails.Columns.Add("Content", typeof(byte[]));
            thumbnails.Columns.Add("Title", typeof(string));
            thumbnails.Columns.Add("MIMEType", typeof(string));
            thumbnails.Columns.Add("Extension", typeof(string));
            thumbnails.Columns.Add("Width", typeof(int));
            thumbnails.Columns.Add("Height", typeof(int));
            thumbnails.Columns.Add("Size", typeof(int));

            // from 0 and max 0 ask for every item, with no sorting and no tag, status or parent
            // filter.
            ICollection items = GetContent(0, 0, string.Empty, null, null, null, new IMetaSearchInfo[]{});
            foreach (IContent item in items)
            {
                DataRow row = contentItems.NewRow();
                row["ID"] = item.ID;
                row["MimeType"] = item.MimeType;
                // An empty ParentID is left as DBNull. Import checks for DBNull before it sets the
                // parent.
                if (item.ParentID != Guid.Empty)
                    row["ParentID"] = item.ParentID;
                contentItems.Rows.Add(row);

                foreach (string lang in item.Languages)
                {
                    // Setting Language switches which language version the content and meta reads
                    // below return.
                    item.Language = lang;
                    CultureInfo culture = CultureInfo.GetCultureInfo(lang);

                    DataRow content = contents.NewRow();
                    // A content row is kept only when ExportContent wrote text or binary data.
                    if (ExportContent(item, content))
                    {
                        content["ID"] = item.ID;
                        // The culture is stored as an LCID. Import turns it back with
                        // CultureInfo.GetCultureInfo(int).
                        content["Culture"] = culture.LCID;
                        contents.Rows.Add(content);
                    }

                    DataRow meta = metaData.NewRow();
                    bool hasMeta = false;
                    // start from 1 because we are skipping the ID column
                    for (int i = 1; i < metaData.Columns.Count; i++)
                    {
                        string key = metaData.Columns[i].ColumnName;
                        object val = item.GetMetaData(key);
                        if (val != null)
                        {
                            meta[key] = val;
                            hasMeta = true;
                        }
                    }
                    // A meta row is added only when at least one field had a value, so languages
                    // without meta leave no empty rows.
                    if (hasMeta)
                    {
                        meta["ContentID"] = item.ID;
                        meta["Culture"] = culture.LCID;
                        metaData.Rows.Add(meta);
                    }

                    // Thumbnails are written once for each language of the item, and each row is
                    // tagged with that culture.
                    if (item.Thumbnails.Count > 0)
                    {
                        foreach (IThumbnail thumbnail in item.Thumbnails)
                        {
                            DataRow thumbRow = thumbnails.NewRow();
                            thumbRow["ID"] = thumbnail.ID;
                            thumbRow["ParentID"] = item.ID;
                            thumbRow["Culture"] = culture.LCID;
                            thumbRow["Content"] = thumbnail.Content;
                            thumbRow["Title"] = thumbnail.Title;
                            thumbRow["MIMEType"] = thumbnail.MIMEType;
                            thumbRow["Extension"] = thumbnail.Extension;
                            thumbRow["Width"] = thumbnail.Width;
                            thumbRow["Height"] = thumbnail.Height;
                            thumbRow["Size"] = thumbnail.Size;
                            thumbnails.Rows.Add(thumbRow);
                        }
                    }
                }
            }

			// export permissions
			foreach (MembershipProvider mp in Membership.Providers)
			{
				foreach (KeyValuePair<string, ApplicationPermission> pair in this.Permissions.GetPermissions(mp.Name))
				{
					DataRow permission = permissions.NewRow();
					permission["RoleProvider"] = mp.Name;
					permission["Role"] = pair.Key;
					permission["Grant"] = pair.Value.Grant;
					permission["Deny"] = pair.Value.Deny;
					permissions.Rows.Add(permission);
				}
			}
        }


        /// <summary>
        /// Imports all meta fields for this content provider.
        /// </summary>
        /// <param name="dataSet">The data set with the meta fields.</param>
        public virtual void Import(DataSet dataSet)
        {
            // Tables are looked up by the prefixed names that Export writes.
            DataTable contentItems = dataSet.Tables[GetExportedTableName("ContentItems")];
            // With no ContentItems table the content import is skipped, but permissions below are
            // still imported.
            if (contentItems != null)
            {
                DataTable contents = dataSet.Tables[GetExportedTableName("Contents")];
                DataTable metaData = dataSet.Tables[GetExportedTableName("MetaData")];
                DataTable thumbnails = dataSet.Tables[GetExportedTableName("Thumbnails")];

                // The last argument false means no constraints are created, so child rows without
                // a matching parent do not throw when the relation is added.
                DataRelation defContentRelation = new DataRelation(GetExportedTableName("itemContents"), contentItems.Columns["ID"], contents.Columns["ID"], false);
                dataSet.Relations.Add(defContentRelation);

                // Meta rows are matched to content rows by the pair of id and culture, so each
                // language gets only its own meta.
                DataRelation defMetaDataRelation = new DataRelation(GetExportedTableName("itemMetaData"),
                    new DataColumn[] { contents.Columns["ID"], contents.Columns["Culture"] },
                    new DataColumn[] { metaData.Columns["ContentID"], metaData.Columns["Culture"] }, false);
                dataSet.Relations.Add(defMetaDataRelation);

                // Thumbnails are matched the same way, by parent id and culture.
                DataRelation defThumbnailsRelation = new DataRelation(GetExportedTableName("itemThumbnails"),
                    new DataColumn[] { contents.Columns["ID"], contents.Columns["Culture"] },
                    new DataColumn[] { thumbnails.Columns["ParentID"], thumbnails.Columns["Culture"] }, false);
                dataSet.Relations.Add(defThumbnailsRelation);

                foreach (DataRow itemRow in contentItems.Rows)
                {
                    // The exported ID is passed on, so the imported item keeps the same identity.
                    IContent item = CreateContent((string)itemRow["MimeType"], (System.Guid)itemRow["ID"]);
                    if (itemRow["ParentID"] != DBNull.Value) 
                        item.ParentID = (System.Guid)itemRow["ParentID"];

                    DataRow[] itemRows = itemRow.GetChildRows(defContentRelation);
                    foreach (DataRow contentRow in itemRows)
                    {
                        CultureInfo culture = CultureInfo.GetCultureInfo((int)contentRow["Culture"]);
                        // For the invariant culture the item's Language is left unchanged.
                        if (!culture.Equals(CultureInfo.InvariantCulture))
                            item.Language = culture.TwoLetterISOLanguageName;

                        // A language is added to the item's list only when content was actually
                        // read from the row.
                        if (ImportContent(item, contentRow))
                            item.Languages.Add(item.Language);

                        DataRow[] metaRows = contentRow.GetChildRows(defMetaDataRelation);
                        foreach (DataRow meta in metaRows)
                        {
                            foreach (IMetaInfo metaInfo in MetaKeys.Values)
                            {
                                object data = meta[metaInfo.Key];
                                // Both null and DBNull count as missing, so an absent value never
                                // overwrites a meta value.
                                if (data != null && data != DBNull.Value)
                                    item.SetMetaData(metaInfo.Key, data);
                            }
                        }

                        DataRow[] thumbnailsRows = contentRow.GetChildRows(defThumbnailsRelation);
                        foreach (DataRow t in thumbnailsRows)
                        {
                            IThumbnail tmb = AddThumbnail(item, (byte[])t["Content"], (string)t["MIMEType"], (string)t["Extension"], (string)t["Title"], t == thumbnailsRows[0]);

                            // Width, Height and Size are optional in the data set, and each is
                            // applied only when present.
                            if (t["Width"] != DBNull.Value) tmb.Width = Convert.ToInt32(t["Width"]);
                            if (t["Height"] != DBNull.Value) tmb.Height = Convert.ToInt32(t["Height"]);
                            if (t["Size"] != DBNull.Value) tmb.Size = Convert.ToInt32(t["Size"]);
                            SaveThumbnail(tmb);
                        }
                    }
                    // Every imported item is saved as Published with events turned off, whatever
                    // its state was when exported.
                    item.Status = ContentStatus.Published;
                    SaveContent(item, false);
                }
            }

			// import permissions
			DataTable permissions = dataSet.Tables[GetExportedTableName("Permissions")];
			if (permissions != null)
			{
				foreach (DataRow permission in permissions.Rows)
				{
					// A missing RoleProvider falls back to the current role provider name.
					Permissions.SetPermissions((int)permission["Grant"], (int)permission["Deny"],
						permission["RoleProvider"] == DBNull.Value ? UserManager.GetCurrentRoleProviderName() : (string)permission["RoleProvider"],
						(string)permission["Role"]);
				}
			}
        }

        /// <summary>
        /// Exports the content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="row">The row.</param>
        protected virtual bool ExportContent(IContent content, DataRow row)
        {
            object contentData = content.Content;
            // Null content produces no row.
            if (contentData != null)
            {
                // Text is stored in TextContent and bytes in BinaryContent. Any other content type
                // is reported as not exported.
                if (contentData is string)
                    row["TextContent"] = contentData;
                else if (contentData is byte[])
                    row["BinaryContent"] = contentData;
                else
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the name of the exported table with the supplied name.
        /// </summary>
        /// <param name="name">The name.</param>
        protected virtual string GetExportedTableName(string name)
        {
            // For example, a provider named "News" and the name "Contents" give "News_Contents".
            return this.Name + "_" + name;
        }

        /// <summary>
        /// Imports the content from the supplied row. 
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="row">The row.</param>
        protected virtual bool ImportContent(IContent content, DataRow row)
        {
            // Text is preferred when both columns hold data. When neither does, this returns false
            // and the language is not recorded.
            if (row["TextContent"] != DBNull.Value)
                content.Content = (string)row["TextContent"];
            else if (row["BinaryContent"] != DBNull.Value)
                content.Content = (byte[])row["BinaryContent"];
            else
                return false;
            return true;
        }

        /// <summary>
        /// Maps meta value types to DataTable column types. A null result means the field is left
        /// out of the export.
        /// </summary>
        private Type GetMetaFieldType(MetaValueTypes type)
        {
            switch (type)
            {
                case MetaValueTypes.ShortText:
                case MetaValueTypes.LongText: return typeof(string);
                case MetaValueTypes.Boolean: return typeof(bool);
                case MetaValueTypes.DateTime: return typeof(DateTime);
                case MetaValueTypes.FloatingPoint: return typeof(Double);
                case MetaValueTypes.Integer: return typeof(int);
                case MetaValueTypes.Guid: return typeof(Guid);
                case MetaValueTypes.Binary: return typeof(byte[]);
                default: return null;
            }
        }
        #endregion

        #region Design-time methods

        /// <summary>
        /// Gets custom descriptor.
        /// </summary>
        /// <param name="parent">Parent descriptor.</param>
        /// <param name="instance">Content item.</param>
        public virtual ICustomTypeDescriptor GetDescriptor(ICustomTypeDescriptor parent, IContent instance)
        {
			return new ContentTypeDescriptor(parent, instance);
        }

		/// <summary>
		/// Gets meta keys.
		/// </summary>
		/// <param name="content">Content item.</param>
		/// <remarks>New content items might have different meta keys by overriding this method.</remarks>
		public virtual IDictionary<string, IMetaInfo> GetMetaKeys(IContent content)
		{
			return MetaKeys;
		}
		#endregion

		#endregion

		/// <summary>
		/// Get the list of categories.
		/// </summary>
		/// <param name="rootCategory">The root category.</param>
		/// <remarks>Returns all categories which are childs of the root category sorted by sortOrder field.</remarks>
		public virtual IList GetCategoriesTree(ICategory rootCategory)
		{
			return null;
		}

		/// <summary>
		/// Get the list of categories in reversed order starting from the childCategory and going to to all of its parents to the root categories.
		/// </summary>
		/// <param name="childCategory">The child category.</param>
		/// <remarks>Returns all categories sorted by level in desceding order</remarks>
		public virtual IList GetCategoriesTreeReverse(ICategory childCategory)
		{
			return null;
		}

        #region IUrlRewriteService Member
        /// <summary>
        /// Get the instance of the UrlRewriteService for provided content.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual UrlRewriterService GetUrlRewriterService(IContent item)
        {
            return ContentUrlRewriterService.Instance;
        }

        /// <summary>
        /// Get the instance of the UrlRewriteService.
        /// </summary>
        /// <returns></returns>
        public virtual UrlRewriterService GetUrlRewriterService()
        {
            return ContentUrlRewriterService.Instance;
        }
        #endregion

        #region Bulk methods
        
        /// <summary>
        /// Updates all the items in list which are not marked for deletion
        /// </summary>
        /// <param name="list"></param>
		/// <param name="predicate">Returns true if needs to apply the changes</param>
        public virtual void BulkUpdate<T>(IList list, Predicate<T> predicate)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Updates all the items in list which are not marked for deletion
        /// </summary>
        /// <param name="list"></param>
        /// <param name="update">Delegate which updates the item information and returns true if the object need to be updated</param>
		/// <param name="predicate">Returns true if needs to apply the changes</param>
		public virtual void BulkUpdate<T>(IList list, IsForUpdate<T> update, Predicate<T> predicate)
        {
            throw new NotSupportedException();
        }

		/// <summary>
        /// Deletes all the items in list
        /// </summary>
        public virtual void BulkDelete(IList list)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Deletes all the items in list which are marked for deletion
        /// </summary>
        /// <param name="list"></param>
        /// <param name="update">Delegate which returns true if the object should be deleted</param>
        public virtual void BulkDelete<T>(IList list, IsForUpdate<T> update)
        {
            throw new NotSupportedException();
        }

        public virtual void BulkSpam(List<IComment> comments)
        {
            throw new NotSupportedException();
        }


		#endregion

		#region Helpers

		/// <summary>
		/// Gets the value for the specified meta field
		/// </summary>
		/// <param name="key">Name of the meta field</param>
		/// <param name="item">Content item</param>
		public virtual string GetUrlMetaPart(string key, IContent item)
		{
			object obj = item.GetMetaData(key);
			// This starts empty, so a missing meta value yields an empty part instead of reaching
			// the null check below.
			string part = string.Empty;
			if (obj != null)
			{
				if (obj is DateTime)
				{
					// Dates use the configured UrlDateTimeFormat, so every URL formats dates the
					// same way. A null format falls back to the default DateTime string.
					part = ((DateTime)obj).ToString(UrlDateTimeFormat);
				}
				else
					part = obj.ToString();
			}
			return ReplaceReservedSymbols(part);
		}

		/// <summary>
		/// Gets the url part from the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="item">The item.</param>
		public virtual string GetUrlPart(string key, IContent item)
		{
			switch (key)
			{
				// The hash of the Guid is cast to uint so that the URL part never carries a minus
				// sign. Two different items can share the same hash, so this part is not unique.
				// "{GUID}" gives the full identifier instead.
				case "{ID}": return ((uint)item.ID.GetHashCode()).ToString();
				case "{GUID}": return item.ID.ToString();
				// The provider name goes through the same symbol replacement and URL encoding as
				// meta values.
				case "{Provider}": return ReplaceReservedSymbols(Name);
				// An unknown key adds nothing to the URL and raises no error.
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Replaces the reserved symbols. 
		/// </summary>
		/// <param name="str">The str.</param>
		/// <remarks>Used by <see cref="GetUrlMetaPart">GetUrlMetaPart</see> and <see cref="GetUrlPart">GetUrlPart</see> To process the generated values from the meta fields and the key Provider</remarks>
		protected virtual string ReplaceReservedSymbols(string str)
		{
			if (str == null)
				throw new ArgumentNullException("str");
			// An empty value is returned as it is, without building the regex or encoding.
			if (str.Length == 0)
				return str;

			// The regex is compiled on the first use and then kept for the life of the provider. A
			// later change to UrlReplaceSymbolsRegEx has no effect once it has been built.
			if (replaceReservedSymbols == null)
			{
				replaceReservedSymbols = new Regex(UrlReplaceSymbolsRegEx, RegexOptions.Compiled);
			}

			char[] whites = UrlWhitespaceChar.ToCharArray();
			// Each run of reserved symbols collapses into a single UrlWhitespaceChar, and leading
			// or trailing separators are then trimmed. For example, with the default pattern and
			// "-", "Hello, World!" becomes "Hello-World-" and then "Hello-World".
			str = replaceReservedSymbols.Replace(str, UrlWhitespaceChar).Trim(whites);
			// Encoding is the last step, so any characters the pattern does not match still
			// produce a valid URL segment.
			return HttpUtility.UrlEncode(str);
		}

		#endregion Helpers

		#region Output cache methods

		public virtual BrowserCache RetrieveContentCache(IContent content)
        {
            return new BrowserCache();
        }

        public virtual CacheDependency GetContentCacheDependency(IContent content)
        {
            // The dependency is keyed on the content ID, so changes to that item can invalidate
            // the cached output.
            return new GCItemCacheDependency(content.ID);
        }

        public virtual bool GetRequireContentCaching(IContent content)
        {
            return false;
        }

        public virtual ICacheSettings GetCacheSettings(IContent content)
        {
            return null;
        }

        #endregion
        
        #region UrlInteractions

        public virtual string GetUrlWithExtension(IContent content)
        {
            return content.Url;
        }
  
        #endregion

        #region Streaming Methods

        /// <summary>
        /// Gets a value indicating whether streaming provider is enabled for this data provider
        /// </summary>
        /// <value>The streaming is enabled.</value>
        public virtual bool StreamingIsEnabled
        {
            get
            {
                return streamingIsEnabled;
            }
            set
            {
                streamingIsEnabled = value;
            }
        }

        /// <summary>
        /// The current streaming content provider used.
        /// </summary>
        /// <value>The streaming provider.</value>
        public virtual IStreamingContentProvider StreamingProvider
        {
            get
            {
                if (StreamingIsEnabled)
                {
                    // The lookup runs only while nothing has been found yet. When the default name
                    // is not in the dictionary, the field stays null, and the lookup is repeated
                    // on the next read.
                    if (streamingProvider == null && !AvailableStreamingProviders.TryGetValue(DefaultStreamingProvider, out streamingProvider))
                    {
                        streamingProvider = null;
                    }
                    return streamingProvider;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The list of available streaming providers.
        /// Need to be overriden in order to provide available streaming providers
        /// </summary>
        /// <value>The available streaming providers.</value>
        public virtual IDictionary<string, IStreamingContentProvider> AvailableStreamingProviders
        {
            // The base class returns a new empty dictionary on each read, so without an override
            // StreamingProvider is always null.
            get { return new Dictionary<string,IStreamingContentProvider>(); }
        }

        /// <summary>
        /// The name of the default streaming provider.
        /// </summary>
        /// <value>The default streaming provider.</value>
        public virtual string DefaultStreamingProvider
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 52428800 bytes is 50 × 1024 × 1024, which is 50 MB.
        /// </summary>
        private long streamingChunkSize = 52428800L;
        /// <summary>
        /// The chunk portion size, the file of which should be streamed.
        /// </summary>
        /// <example>
        /// If the file that we want to stream is 1 GB and the this size is 10MB this means that streaming should
        /// be split into 100 parts where each part is 10 MB
        /// </example>
        /// <remarks>
        /// The default value is set to 50MB 
        /// </remarks>
        /// <value>The size of the chunk.</value>
        public virtual long StreamingChunkSize
        {
            get
            {
                return streamingChunkSize;
            }
            set
            {
                streamingChunkSize = value;
            }
        }


        #endregion
        
        #region ProviderBase Members
        /// <summary>
        /// Initializes the provider.
        /// </summary>
        /// <param name="name">The friendly name of the provider.</param>
        /// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // base.Initialize sets Name. It must run first because LoadTemplates builds its
            // default paths from Name.
            base.Initialize(name, config);
            LoadTemplates(config);

            securityProviderName = config["securityProviderName"];
            versioningProviderName = config["versioningProviderName"];
            defaultMetaField = config["defaultMetaField"];
            localizationProviderName = config["localizationProviderName"];

            urlRewriteFormat = config["urlRewriteFormat"];
            urlDateTimeFormat = config["urlDateTimeFormat"];
            // An unset setting gives "-".
            urlWhitespaceChar = config["urlWhitespaceChar"] ?? "-";
            urlReplaceSymbolsRegEx = config["urlReplaceSymbolsRegEx"];
            // An unset or empty setting falls back to the built-in pattern of whitespace and
            // punctuation symbols.
            if (string.IsNullOrEmpty(urlReplaceSymbolsRegEx))
                urlReplaceSymbolsRegEx = @"[\s\*\?\+\$\.\(\)\[\]\}\|\^\<\>\\~`,!@#&=':;/%""‘’]+";
            // Enum.Parse is case-sensitive here and throws on an unknown mode name. An empty
            // setting keeps the enum default.
            if (!string.IsNullOrEmpty(config["urlCacheMode"])) urlCacheMode = (UrlCacheMode)Enum.Parse(typeof(UrlCacheMode), config["urlCacheMode"]);
            // bool.Parse throws on any value other than true or false. The same holds for the
            // flags below.
            if (!string.IsNullOrEmpty(config["lowercaseUrls"])) lowercaseUrls = bool.Parse(config["lowercaseUrls"]);

            if (!string.IsNullOrEmpty(urlRewriteFormat))
            {
                // The extension is taken from the rewrite format itself, so it matches the
                // extension of the generated URLs.
                CmsHttpRequest request = new CmsHttpRequest(urlRewriteFormat);
                contentExtension = request.LongExtension;
            }
            else
            {
                contentExtension = string.Empty;
            }
            thumbnailExtension = config["thumbnailExtension"];
            // Both null and empty fall back to the default thumbnail extension.
            if (string.IsNullOrEmpty(thumbnailExtension))
                thumbnailExtension = ".tmb.ashx";

            string val = config["visible"];
            if (!string.IsNullOrEmpty(val)) visible = bool.Parse(val);

            val = config["allowVersioning"];
            if (!string.IsNullOrEmpty(val)) allowVersioning = bool.Parse(val);

            val = config["allowWorkflow"];
            if (!string.IsNullOrEmpty(val)) allowWorkflow = bool.Parse(val);

            val = config["allowLocalization"];
            if (!string.IsNullOrEmpty(val)) allowLocalization = bool.Parse(val);

            val = config["commentsModeration"];
            if (!string.IsNullOrEmpty(val)) commentsModeration = bool.Parse(val);

            val = config["allowComments"];
            if (!string.IsNullOrEmpty(val)) allowComments = bool.Parse(val);

            cachingProviderName = config["cachingProviderName"];
            // Only null is replaced, so that the Cache getter can compare the name. An empty value
            // is kept as it is.
            if (cachingProviderName == null)
                cachingProviderName = string.Empty;

            viewCountMetaKey = config["viewCountMetaKey"];
            // An empty or missing key falls back to "View_Count", so view counting always has a
            // meta key.
            if (string.IsNullOrEmpty(viewCountMetaKey))
                viewCountMetaKey = "View_Count";
            
            // Permissions are created last, once all settings have been read.
            secRoot = new Telerik.Cms.Engine.Security.GlobalPermissions(this);
        }

        /// <summary>
        /// Load all templates used in content provider widgets from the config and sets default values if not defined.
        /// </summary>
        /// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
        protected virtual void LoadTemplates(NameValueCollection config)
        {
            // Admin template defaults live in a folder named after the provider. Each config
            // attribute overrides one of these paths.
            string appPath = "~/Sitefinity/Admin/ControlTemplates/" + Name + "/";

            listTemplate = GetStringValue(config, "listTemplate", appPath + "ControlPanelList.ascx");
            insertTemplate = GetStringValue(config, "insertTemplate", appPath + "ControlPanelInsert.ascx");
            editTemplate = GetStringValue(config, "editTemplate", appPath + "ControlPanelEdit.ascx");
            permissionsTemplate = GetStringValue(config, "permissionsTemplate", appPath + "ControlPanelPermissions.ascx");
            commandPanelTemplate = GetStringValue(config, "commandPanelTemplate", appPath + "CommandPanel.ascx");
            editorTemplate = GetStringValue(config, "editorTemplate", appPath + "EditorTemplate.ascx");
            shareContentDialogTemplate = GetStringValue(config, "shareContentDialogTemplate", appPath + "NewContentDialog.ascx");
            selectContentDialogTemplate = GetStringValue(config, "selectContentDialogTemplate", appPath + "SelectContentDialog.ascx");

            contentSelectorTemplate = GetStringValue(config, "contentSelectorTemplate", appPath + "ContentSelector.ascx");
            commentsListTemplate = GetStringValue(config, "commentsListTemplate", appPath + "CommentsList.ascx");
            commentsEditTemplate = GetStringValue(config, "commentsEditTemplate", appPath + "CommentsEdit.ascx");
            tagEditorTemplate = GetStringValue(config, "tagEditorTemplate", appPath + "TagEditor.ascx");
            tagsManagementTemplate = GetStringValue(config, "tagsManagementTemplate", appPath + "TagsManagement.ascx");
            // The tag selector default is a shared path and does not depend on the provider name.
            tagSelectorTemplate = GetStringValue(config, "tagSelectorTemplate", "~/Sitefinity/Admin/ControlTemplates/Selectors/TagSelector.ascx");
            categoriesManagementTemplate = GetStringValue(config, "categoriesManagementTemplate", appPath + "CategoriesManagement.ascx");
            categoriesFieldTemplate = GetStringValue(config, "categoriesFieldTemplate", appPath + "CategoriesField.ascx");
            categoriesSelectorTemplate = GetStringValue(config, "categoriesSelectorTemplate", appPath + "CategoriesSelector.ascx");
            // The RSS templates default to empty, which means none is configured.
            rssTemplate = GetStringValue(config, "rssTemplate", "");
            rssContentSelectorTemplate = GetStringValue(config, "rssContentSelectorTemplate", "");

            contentVersionViewUrl = GetStringValue(config, "contentVersionViewUrl", appPath + "ContentVersionView.aspx");

            string publicTemplateAppPath = "~/Sitefinity/ControlTemplates/" + Name + "/";

            tagsListPublicTemplate = GetStringValue(config, "tagsListPublicTemplate", publicTemplateAppPath + "TagsList.ascx");
            commentsListPublicTemplate = GetStringValue(config, "commentsListPublicTemplate", publicTemplateAppPath + "CommentsList.ascx");
            categoriesListPublicTemplate = GetStringValue(config, "categoriesListPublicTemplate", publicTemplateAppPath + "CategoriesList.ascx");
            categoriesTreePublicTemplate = GetStringValue(config, "categoriesTreePublicTemplate", publicTemplateAppPath + "CategoriesTree.ascx");
            archiveTemplate = GetStringValue(config, "archiveTemplate", publicTemplateAppPath + "ArchiveTemplate.ascx");
            bloggersListTemplate = GetStringValue(config, "bloggersListTemplate", publicTemplateAppPath + "BloggersList.ascx");

            contentItemListTemplate = GetStringValue(config, "contentItemListTemplate", publicTemplateAppPath + "ContentViewItemList.ascx");
            contentSingleItemTemplate = GetStringValue(config, "contentSingleItemTemplate", publicTemplateAppPath + "ContentViewSingleItem.ascx");

            ratingTemplate = GetStringValue(config, "ratingTemplate", publicTemplateAppPath + "RatingControl.ascx");
            socialBookmarkTemplate = GetStringValue(config, "socialBookmarkTemplate", publicTemplateAppPath + "socialBookmarkTemplate.xml");
            socialBookmarkImageFolder = GetStringValue(config, "socialBookmarkImageFolder", publicTemplateAppPath + "SocialBookmark/");

        }

        /// <summary>
        /// Called when all available meta fields for the content item are initialized. This method should 
        /// bo used to do additional initialization which requires Meta fieds to be initialized first.
        /// </summary>
        protected internal virtual void OnMetaFieldsInitialized()
        {
            IMetaInfo metaInfo = null;
            // View counting is wired up only when the view-count key is registered among the meta
            // keys.
            if (MetaKeys.TryGetValue(viewCountMetaKey, out metaInfo))
            {
                IUrlService service = UrlServices.GetLanguageService();
                // subscribe for the viewing event
                if (service != null)
                    service.SubscribeExternalEvent("ContentViewing_" + Name, new EventHandler<ExternalEventArgs>(OnContentViewing));
            }
        }

        /// <summary>
        /// Called internally when a content item is viewed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Telerik.Web.ExternalEventArgs"/> instance containing the event data.</param>
        protected virtual void OnContentViewing(object sender, ExternalEventArgs args)
        {
            ContentUrlRewriteData userData = args.Data as ContentUrlRewriteData;
            if (userData != null)
            {
                // The rewrite data must hold a Guid. Any other type makes this cast throw.
                IContent item = GetContent((Guid)userData.Data);
                // An id that no longer resolves to content is ignored.
                if (item != null)
                {
                    IncreaseViewCount(item);
                }
            }
        }

        /// <summary>
        /// Gets the string value
        /// </summary>
        protected string GetStringValue(System.Collections.Specialized.NameValueCollection config, string valueName, string defaultValue)
        {
            string val = config[valueName];
            // Only a missing attribute gets the default. An attribute set to an empty string stays
            // empty.
            return (val == null) ? defaultValue : val;
        }
        #endregion
    }
}
