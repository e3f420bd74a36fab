using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Web.Caching;
using System.Web;


using Telerik.Security;
using Telerik.Web;
using Telerik.Cms;
using Telerik.Cms.Web;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Resources;
using Telerik.Security.Permissions;
using Telerik.Localization;


namespace Telerik.Cms.Engine
{
    /// <summary>
    /// The ContentUrlRewriteService is used to create the full relative URL of an item based on the provider rewrite settings.
	/// It also provides the funcitonality to find the item based on its URL.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">One instance allowed.</exception>
    public class ContentUrlRewriterService : UrlRewriterService
    {
        #region Fields
        /// <summary>
        /// Matches a token in square brackets (group 1, a meta field) or in braces (group 2, a URL
        /// part).
        /// </summary>
        private static Regex regex = new Regex(@"\[([^\]]*)]|{([^}]*)}");
        private static object syncRoot = new object();
        private static ContentUrlRewriterService instance = UrlRewriterService.GetService<ContentUrlRewriterService>();

        private string itemKey;
        private string providerKey;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the single instance of the ContentUrlRewriterService class.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">One instance allowed.</exception>
        public ContentUrlRewriterService()
        {
            // Only one instance may register for content change notifications; a second
            // constructor call throws.
            if (instance == null)
            {
                ManagerBase<ContentProviderBase>.Executed +=
                    new EventHandler<ExecutedEventArgs>(ContentManager_Executed);
                instance = this;
                return;
            }

            throw new InvalidOperationException(Messages.OneInstanceAllowed);
        }

        private void ContentManager_Executed(object sender, ExecutedEventArgs e)
        {
            // Any executed manager operation on a content item drops its cached URL data, so the
            // next lookup recomputes it.
            if (e.Data is IContent)
            {
                IContent content = (IContent)e.Data;
                UrlRewriteData data = new ContentUrlRewriteData(this.GetItemKey(content), content.ID);
                this.RemoveUrlData(data);
            }
        }

        /// <summary>
        /// The query key of the item's provider, or this service's own key when the provider has
        /// none; the shared key itself is left as it is.
        /// </summary>
        private string GetItemKey(IContent content)
        {
            ContentProviderBase provider;
            if (!String.IsNullOrEmpty(content.ProviderName)
                && ContentManager.Providers.TryGetValue(content.ProviderName, out provider)
                && !String.IsNullOrEmpty(provider.ContentItemKey))
            {
                return provider.ContentItemKey;
            }
            return this.ItemKey;
        }

        /// <summary>  
        /// Gets a reference to the static instance. 
        /// </summary>  
        public static ContentUrlRewriterService Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ContentUrlRewriterService class with the specified keys.
        /// </summary>
        /// <param name="itemKey">The key to the page part of the QueryString.</param>
        /// <param name="providerKey">The key to the provider part of the QueryString.</param>
        public ContentUrlRewriterService(string itemKey, string providerKey)
        {
            // This constructor skips the single-instance check and event registration.
            this.itemKey = itemKey;
            this.providerKey = providerKey;
        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets the key to the id part of the URL.
        /// </summary>
        /// <value>The item key.</value>
        public override string ItemKey
        {
            get
            {
				if (string.IsNullOrEmpty(this.itemKey))
				{
					// Default query key when none was configured.
					return "CntItem";
				}
				return this.itemKey;
            }
        }
        /// <summary>
        /// Gets the key to the provider part of the URL.
        /// </summary>
        /// <value>The provider key.</value>
        public override string ProviderKey
        {
            get
            {
				if (string.IsNullOrEmpty(this.providerKey))
				{
					return "CntProv";
				}
				return this.providerKey;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns a UrlRewriteData object 
	    /// that contains the data of a file based on its relative URL.
	    /// </summary>
	    /// <param name="path">The path.</param>
	    /// <returns>
	    /// A UrlRewriteData object that contains the information required to rewrite
	    /// a URL or null if no data is available for the url.
	    /// </returns>
        public override IUrlRewriteData GetUrlData(string path)
        {
            return this.GetUrlData(new CmsHttpRequest(path));
        }

        /// <summary>
        /// Returns a UrlRewriteData object 
        /// that contains the data of a file based on its relative URL.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>
        /// A UrlRewriteData object that contains the information required to rewrite
        /// a URL or null if no data is available for the url.
        /// </returns>
        public virtual IUrlRewriteData GetUrlData(CmsHttpRequest request)
        {
            // Strips the extension. For "/news/item.aspx" with extension ".aspx" the lookup key is
            // "/news/item".
            string itemUrl = request.Path.Substring(0, request.Path.Length - request.LongExtension.Length);
            IUrlRewriteData retVal = base.GetUrlData(itemUrl);
            if (retVal != null)
            {
                return retVal;
            }
            IContent content = this.GetContentItemImpl(request);
            if (content != null)
            {
                retVal = new ContentUrlRewriteData(this.GetItemKey(content), content.ID, content.ProviderName);
                // Caches only hits; a URL with no item is searched again on each request.
                this.Cache(itemUrl, retVal);
            }
            return retVal;
        }

        /// <summary>
		/// Determines the content item based on its URL.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>The content item.</returns>
        public virtual IContent GetContentItem(string path)
        {
            return this.GetContentItem(new CmsHttpRequest(path));
        }

        /// <summary>
        /// Determines the content item based on its URL.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>
        /// The content item.
        /// </returns>
        public virtual IContent GetContentItem(CmsHttpRequest request)
        {
            IUrlRewriteData data = this.GetUrlData(request);
            if (data != null)
            {
                return ContentManager.Providers[data.ProviderName].GetContent((Guid)data.Data);
            }
            return null;
        }


        /// <summary>
        /// Determines the content item based on its URL.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="query">The query.</param>
        /// <returns>The content item.</returns>
        protected virtual IContent GetContentItemImpl(string path, string query)
        {
            string url = String.IsNullOrEmpty(query) ? path : (query.StartsWith("?") ? path + query : path + "?" + query);
            return this.GetContentItem(new CmsHttpRequest(url));
        }

        /// <summary>
        /// Determines the content item based on the request URL.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The content item or null if none is found.</returns>
        protected virtual IContent GetContentItemImpl(CmsHttpRequest request)
        {
            IContent content = null;
            ContentProviderBase provider = null;
            string providerName = request.QueryStirng[this.ProviderKey];
            if (String.IsNullOrEmpty(providerName))
            {
                // Without a provider query value the first path segment is tried as a provider
                // name.
                providerName = request.PathSegments[0];
            }

            string itemUrl = request.Path.Substring(0, request.Path.Length - request.LongExtension.Length);

            if (!String.IsNullOrEmpty(providerName) && ContentManager.Providers.TryGetValue(providerName, out provider))
            {
                // Formats beginning with "~" store URLs with a leading "~", so the lookup key must
                // match.
                content = provider.GetContent(provider.UrlRewriteFormat.StartsWith("~") ? "~" + itemUrl : itemUrl);

                if (content == null)
                {
                    //try encoding the string
                    string url = (provider.UrlRewriteFormat.StartsWith("~") ? "~" + itemUrl : itemUrl);
                    // Second attempt rebuilds the path with each segment URL-encoded; empty
                    // segments are dropped, so doubled slashes collapse.
                    string[] urlSegments = itemUrl.Split('/');
                    url = (url.StartsWith("~") ? "~" : String.Empty);
                    for (int urlIndex = 0; urlIndex < urlSegments.Length; urlIndex++)
                    {
                        if (!String.IsNullOrEmpty(urlSegments[urlIndex]))
                            url += "/" + HttpUtility.UrlEncode(urlSegments[urlIndex]);
                    }
                    content = provider.GetContent(url);
                }
            }
            else
            {
                // Cleared so the fallback loop below searches every provider, not skipping an
                // unknown name.
                providerName = null;
            }

            if (content == null)
            {
                foreach (ContentProviderBase p in ContentManager.Providers.Values)
                {
                    if (p.UrlCacheMode != UrlCacheMode.None &&
                        !String.IsNullOrEmpty(p.UrlRewriteFormat) &&
                        p.Name != providerName)
                    {
                        content = p.GetContent(p.UrlRewriteFormat.StartsWith("~") ? "~" + itemUrl : itemUrl);
                        if (content != null)
                            break;

                        //try encoding the string
                        string url = (p.UrlRewriteFormat.StartsWith("~") ? "~" + itemUrl : itemUrl);
                        string[] urlSegments = itemUrl.Split('/');
                        url = (url.StartsWith("~") ? "~" : String.Empty);
                        for (int urlIndex = 0; urlIndex < urlSegments.Length; urlIndex++)
                        {
                            if (!String.IsNullOrEmpty(urlSegments[urlIndex]))
                                url += "/" + HttpUtility.UrlEncode(urlSegments[urlIndex]);
                        }

                        content = p.GetContent(url);

                        if (content != null)
                            break;
                    }
                }
            }


            return content;
        }

        /// <summary>
		/// Determins the relative URL of a ContentItem.
		/// </summary>
		/// <param name="item">The item that url will be calculated for.</param>
		/// <param name="useCache">If set to true the cached URL is used when available.</param>
		/// <returns>The relative URL of the item</returns>
		public override string GetItemUrl(object item, bool useCache)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            IContent content = item as IContent;
            if (content == null)
            {
                throw new InvalidCastException(Messages.MustImplementIContent);
            }

            string url = null;
            if (useCache)
            {
                url = base.GetItemUrl(content.ID);
            }

            if (String.IsNullOrEmpty(url))
            {
                ContentProviderBase provider = ContentManager.Providers[content.ProviderName];
                url = ContentUrlRewriterService.FormatURL(content, provider, FormatOptions.Path);
                CmsHttpRequest request = new CmsHttpRequest(url);
                // Removes the extension so the URL matches the extensionless form stored and
                // looked up.
                url = url.Substring(0, url.Length - request.LongExtension.Length);

                // A changed URL is checked for clashes; the item's current URL is kept as is,
                // since it would otherwise collide with itself.
                if (!url.Equals(content.Url, StringComparison.OrdinalIgnoreCase))
                {
                    url = GetUniqueUrl(url, content);
                }
            }

            return url;
        }

        /// <summary>
        /// Determins the relative URL of a ContentItem.
        /// </summary>
        /// <param name="item">The item that url will be calculated for.</param>
        /// <returns>The relative URL of the item</returns>
        public override string GetItemUrl(object item)
        {
            return this.GetItemUrl(item, true);
        }


        /// <summary>
        /// This method may be used by deriving types to initialize data.
        /// </summary>
        /// <remarks>Will be called every time the module doesn't find the settings in the web.config</remarks>
        public override void Initialize()
        {
            base.Initialize();

            //update the items of providers whose url settings have changed.
            foreach (ContentProviderBase provider in ContentManager.Providers.Values)
            {
                if (provider.UrlCacheMode != UrlCacheMode.None &&
                    provider.GetUrlRewriterService() == this)
                {
                    // The stored variable name is spelled "UrlRewriteFromat"; reads and writes
                    // below must use that same spelling.
                    string format = provider.GetVariable("UrlRewriteFromat");
                    string cacheMode = provider.GetVariable("UrlCacheMode");
                    if (format != provider.UrlRewriteFormat || cacheMode != provider.UrlCacheMode.ToString())
                    {
                        // When format or cache mode changed, all published items are re-saved with
                        // a no-op update so their URLs are regenerated, then the new settings are
                        // recorded.
                        IList content = provider.GetContent(0, 0, String.Empty, (string)null, ContentStatus.Published, (Guid[])null);
                        provider.BulkUpdate(content,
                            delegate(IContent cnt) { });
                        provider.SetVariable("UrlRewriteFromat", provider.UrlRewriteFormat);
                        provider.SetVariable("UrlCacheMode", provider.UrlCacheMode.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Formats the URL of the specified item, including path and query string.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The formatted URL</returns>
        public static string FormatURL(IContent item, ContentProviderBase provider)
        {
            return ContentUrlRewriterService.FormatURL(item, provider, FormatOptions.Path | FormatOptions.QueryString);
        }


        /// <summary>
        /// Formats the URL of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="options">The parts of the URL to format.</param>
        /// <returns>The formatted URL</returns>
        public static string FormatURL(IContent item, ContentProviderBase provider, FormatOptions options)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            lock (syncRoot)
            {
                if (provider.UrlCacheMode == UrlCacheMode.None || String.IsNullOrEmpty(provider.UrlRewriteFormat))
                {
                    // Providers without URL caching or a format produce no URL.
                    return String.Empty;
                }


                MatchEvaluator evaluator = new MatchEvaluator(
                    delegate(Match m)
                    {
                        string value = m.ToString();
                        string key = m.Groups[1].ToString();
                        if (value.StartsWith("["))
                        {
                            return provider.GetUrlMetaPart(key, item);
                        }
                        else
                        {
                            return provider.GetUrlPart(value, item);
                        }
                    });

                //Replacing the variables
                string url;
                // Only the query part asked for, but the format has none.
                if ((options & FormatOptions.Path) == 0
                    && provider.UrlFormatQueryStringIndex == -1)
                {
                    return String.Empty;
                }
                else if ((options & FormatOptions.Path) == 0)
                {
                    // Query part only: text after the separator index.
                    url = provider.UrlRewriteFormat.Substring(provider.UrlFormatQueryStringIndex + 1);
                }
                else if ((options & FormatOptions.QueryString) == 0
                    && provider.UrlFormatQueryStringIndex != -1)
                {
                    // Path only: text before the separator index; a format without one is used
                    // whole.
                    url = provider.UrlRewriteFormat.Substring(0, provider.UrlFormatQueryStringIndex);
                }
                else
                {
                    url = provider.UrlRewriteFormat;
                }

                string path = regex.Replace(url, evaluator);
                // path[0] throws on an empty result, so the format must not evaluate to an empty
                // string.
                if (path[0] != '/' && !path.StartsWith("~/") && (options & FormatOptions.Path) != 0)
                {
                    path = "/" + path;
                }

                if ((options & FormatOptions.EnsureUnique) != 0 && (options & FormatOptions.Path) != 0)
                {
                    path = GetUniqueUrl(path, item);
                }

                // Lowercasing happens after the uniqueness check, so the suffix is lowercased too.
                return (provider.LowercaseUrls) ? path.ToLower() : path;
            }
        }

        private static string GetUniqueUrl(string path, IContent item)
        {
            string lowerUrl = path.ToLower();
            // Relies on the static instance; GetUrlData returns null when no item owns the URL.
            if (instance.GetUrlData(lowerUrl) != null)
            {
                // The suffix goes before the extension: "/a/b.aspx" becomes "/a/b-123.aspx", and
                // "/a/b" becomes "/a/b-123".
                int lastDot = path.LastIndexOf('.');
                // Unsigned so the suffix has no minus sign; hash codes can collide, so uniqueness
                // is not guaranteed.
                string hash = ((UInt32)item.ID.GetHashCode()).ToString();
                if (lastDot == 0)
                    path = path.Insert(lastDot, hash);
                else if (lastDot > 0)
                    path = path.Insert(lastDot, "-" + hash);
                else
                    path = path + "-" + hash;
            }
            return path;
        }

        /// <summary>
        /// Values that represent FormatOptions.
        /// </summary>
        [FlagsAttribute]
        public enum FormatOptions
        {
            /// <summary>
            /// Format path only.
            /// </summary>
            Path = 0x1,
            /// <summary>
            /// Format querty string only.
            /// </summary>
            QueryString = 0x2,
            /// <summary>
            /// Format a unique path.
            /// </summary>
            EnsureUnique = 0x4
        }

        #endregion
    }
}
