/*
 * Turns the published items of one content provider into RSS items. Initialize must run first: it
 * resolves the provider name from the settings, then the request context, then the query string,
 * then configuration, and it parses the count, parent IDs, summary, sort and filter settings
 * before creating the ContentManager. GetRssItems then loads data through CreateDataSource and
 * fills each RssItem through the overridable Set* hooks. GetDependencies ties cached feeds to the
 * provider, and GetItemUrl builds links that carry ContentProviderKey and ContentItemKey so a
 * request can be traced back to its item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.Common;
using System.Security.Permissions;
using System.Web;
using System.Web.Caching;
using Telerik.Utilities;
using Telerik.Framework.Utilities;
using Telerik.Caching;
using Telerik.Cms.Engine.Caching;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web;
using Telerik.Rss;
using Telerik.Security;
using Telerik.Web;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Base class of all RssChannelProviders.
	/// </summary>
	public class RssChannelProvider : IRssProvider, ICacheableObject, IFilterableContentControl
	{
		#region Properties

		public virtual string Name
		{
			get
			{
				return Messages.RssChannelProvider_Name;
			}
		}

		public virtual string Description
		{
			get
			{
				return Messages.RssChannelProvider_Description;
			}
		}

		/// <summary>
		/// Stays null until Initialize has created the manager.
		/// </summary>
		protected virtual ContentManager Manager
		{
			get
			{
				return manager;
			}
		}

		/// <summary>
		/// Used as the HttpContext.Items key in Initialize and as a query parameter name in
		/// GetItemUrl, so generated links can be read back.
		/// </summary>
		public virtual string ContentItemKey
		{
			get
			{
				return "CntItem";
			}
		}

		public virtual string ContentProviderKey
		{
			get
			{
				return "CntProv";
			}
		}
		
		#endregion

		#region Public Fields

		/// <summary>
		/// Configuration setting key for the number of ContentItem <see cref="RssItem"/>s to return.
		/// </summary>
		public const string KeyItemCount = "ItemCount";

		/// <summary>
		/// Configuration setting key for the URL of the ContentItem page.
		/// </summary>
		public const string KeyItemUrl = "ItemUrl";

		/// <summary>
		/// Configuration setting key for the parents of the ContentItem <see cref="RssItem"/>s to return.
		/// </summary>
		public const string KeyParentIDs = "ParentIDs";

		/// <summary>
		/// Configuration setting key for the name of the <see cref="ContentProviderBase">ContentProvider</see>.
		/// All the Category <see cref="RssItem"/>s will be from this ContentProvider.
		/// </summary>
		public const string KeyProviderName = "ProviderName";

		/// <summary>
		/// Configuration setting key for the type of <see cref="RssItem"/>s to return.
		/// </summary>
		public const string KeySyndicationType = "SyndicationType";

		/// <summary>
		/// Configuration setting key for the summary settings of the ContentItem <see cref="RssItem"/>s to return.
		/// </summary>
		public const string KeySummarySettings = "SummarySettings";

		/// <summary>
		/// Configuration setting key for the sort expression of the ContentItem <see cref="RssItem"/>s to return.
		/// </summary>
		public const string KeySortExpr = "SortExpr";

		/// <summary>
		/// Configuration setting key for the meta fields filter of the ContentItem <see cref="RssItem"/>s to return.
		/// </summary>
		public const string KeyFilterExpr = "FilterExpr";

		#endregion

		#region Fields

		/// <summary>
		/// Gets or sets FilterExpression.
		/// </summary>
		public virtual string FilterExpression
		{
			get { return this.filterExpression; }
			set { this.filterExpression = value; }
		}

		public virtual string ProviderName
		{
			get { return this.providerName; }
		}


		/// <summary>
		/// Defaults to 15. A setting that is present but not numeric leaves 0, because
		/// Int32.TryParse writes 0 when it fails.
		/// </summary>
		private int itemCount = 15;
		private string filterExpression = string.Empty;
		private string itemUrl;
		private Guid[] parentIDs;
		private string providerName;
		private SyndicationType syndicationType;
		private SummarySettings summarySettings;
		private ContentManager manager;
		private string sortExpr;
		private string keyFilterExpression;
		
		private ContentFilterBuilder filterBuilder;
		#endregion

		#region Public Methods

		/// <summary>
		/// Every item goes through the hooks in a fixed order, and SetGeneralProps runs first, so a
		/// missing item URL fails before any other field is set.
		/// </summary>
		public virtual IList<RssItem> GetRssItems(NameValueCollection query)
		{
			IList dataSource = CreateDataSource();
			List<RssItem> items = new List<RssItem>(dataSource.Count);
			RssItem rssItem;
			foreach (IContent contentItem in dataSource)
			{
				rssItem = new RssItem();
				SetGeneralProps(rssItem, contentItem);
				SetAuthor(rssItem, contentItem);
				SetTitle(rssItem, contentItem);
				SetPubDate(rssItem, contentItem);
				SetDescription(rssItem, contentItem);
				items.Add(rssItem);
			}
			return items;
		}

		public string KeyFilterExpression
		{
			get { return keyFilterExpression; }
			set { keyFilterExpression = value; }
		}
				
		public ContentFilterBuilder FilterBuilder
		{
			get
			{
				// Created lazily on first access and bound to this instance.
				if (filterBuilder == null)
				{
					filterBuilder = new ContentFilterBuilder(this);
				}
				return this.filterBuilder;
			}
		}


		/// <summary>
		/// Resolves the provider, then parses the remaining settings, and creates the manager last
		/// so that it uses the final provider name.
		/// </summary>
		public virtual void Initialize(IDictionary<string, string> settings)
		{
			string value;
			if (settings.TryGetValue(KeyProviderName, out value) && (!string.IsNullOrEmpty(value)))
			{
				this.providerName = value;
			}
			if (string.IsNullOrEmpty(this.providerName))
			{
				HttpContext context = HttpContext.Current;
				if (context != null)
				{
					// A rewrite entry stored in the request's Items takes precedence over a
					// provider name in the query string.
					if (context.Items.Contains(this.ContentItemKey))
					{
						this.providerName = ((IUrlRewriteData)context.Items[this.ContentItemKey]).ProviderName;
					}
					else
					{
						if ((context.Request != null) && (!string.IsNullOrEmpty(context.Request[this.ContentProviderKey])))
						{
							this.providerName = context.Request[this.ContentProviderKey];
						}
					}
				}
				if (string.IsNullOrEmpty(this.providerName))
				{
					this.providerName = GetDefaultContentProvider();
				}
			}
			if (settings.TryGetValue(KeyItemCount, out value) && (!string.IsNullOrEmpty(value)))
			{
				Int32.TryParse(value, out this.itemCount);
			}
			if (settings.TryGetValue(KeyParentIDs, out value) && (!string.IsNullOrEmpty(value)))
			{
				// Parent IDs are parsed from a string by GuidArrayConverter. When the setting is
				// absent, an empty array is used, so CreateDataSource never receives null.
				this.parentIDs = (Guid[])new GuidArrayConverter().ConvertFromString(value);
			}
			else
			{
				this.parentIDs = new Guid[0];
			}
			if (settings.TryGetValue(KeySyndicationType, out value) && (!string.IsNullOrEmpty(value)))
			{
				// Enum.Parse throws for a name that SyndicationType does not define. When the
				// setting is absent, the field keeps its default value.
				this.syndicationType = (SyndicationType)Enum.Parse(typeof(SyndicationType), value);
			}
			if (settings.TryGetValue(KeySummarySettings, out value) && (!string.IsNullOrEmpty(value)))
			{
				this.summarySettings = SummarySettings.Parse(value);
			}
			else
			{
				this.summarySettings = SummarySettings.Default;
			}

			if (settings.TryGetValue(KeyFilterExpr, out value) && (!string.IsNullOrEmpty(value)))
			{
				// Stored in KeyFilterExpression, which is separate from FilterExpression.
				KeyFilterExpression = value;
			}

			// When the key is absent, TryGetValue sets itemUrl to null, and GetItemUrl then throws
			// ArgumentNullException for every item.
			settings.TryGetValue(KeyItemUrl, out this.itemUrl);
			
			settings.TryGetValue(KeySortExpr, out this.sortExpr);
						
			
			this.manager = CreateManger(this.providerName);
		}

		public CacheDependency[] GetDependencies()
		{
			// A single dependency keyed on the provider name, so the cached feed is tied to that
			// provider's content.
			return new CacheDependency[] { 
				new GCCacheDependency(this.ProviderName)
			};
		}

		#endregion

		#region Protected Methods

		protected virtual void SetGeneralProps(RssItem item, IContent content)
		{
			string itemUrl = GetItemUrl(content, this.itemUrl);
			// Because ResolveAbsoluteUrls is true, the resolved path is expected to be absolute.
			// The Uri constructor with UriKind.Absolute rejects anything else.
			itemUrl = UrlPath.ResolveUrl(itemUrl, ResolveAbsoluteUrls);
			item.Link = new Uri(itemUrl, UriKind.Absolute);
			item.Comments = itemUrl;
			item.Guid = new RssGuid(content.ID.ToString(), (DBBool)false);
		}

		/// <summary>
		/// Uses the Author metadata when the provider defines that key. Otherwise, or when it is
		/// empty, the owner is used, and "(Unknown)" is the last fallback.
		/// </summary>
		protected virtual void SetAuthor(RssItem item, IContent content)
		{
			string author = null;
			if (this.manager.MetaKeys.ContainsKey("Author"))
			{
				author = content.GetMetaData("Author") as string;
			}
			if (string.IsNullOrEmpty(author) && (content is IOwnership))
			{
				author = ((IOwnership)content).Owner;
			}
			if (string.IsNullOrEmpty(author))
			{
				author = "(Unknown)";
			}
			item.Author = author;
		}

		/// <summary>
		/// Which key applies is decided only by key existence: Title first, then Name, then the
		/// literal "(Unknown)". A defined key with an empty value leaves the title null.
		/// </summary>
		protected virtual void SetTitle(RssItem item, IContent content)
		{
			string title = null;
			if (this.manager.MetaKeys.ContainsKey("Title"))
			{
				title = content.GetMetaData("Title") as string;
			}
			else if (this.manager.MetaKeys.ContainsKey("Name"))
			{
				title = content.GetMetaData("Name") as string;
			}
			else
			{
				title = "(Unknown)";
			}
			item.Title = title;
		}

		protected virtual void SetPubDate(RssItem item, IContent content)
		{
			if (this.manager.MetaKeys.ContainsKey("Publication_Date"))
			{
				// The metadata value is unboxed to DateTime, so it must hold a DateTime. Providers
				// without the key fall back to DateModified.
				item.PubDate = (DateTime)content.GetMetaData("Publication_Date");
			}
			else
			{
				item.PubDate = content.DateModified;
			}
		}

		protected virtual void SetDescription(RssItem item, IContent content)
		{
			string description;
			// Content mode uses the body as it is, MetaField mode reads the named field, and any
			// other mode builds a text summary through SummaryParser.
			if (summarySettings.Mode == SummarySettings.SummaryMode.Content)
			{
				description = (content.Content as string);
			}
			else if (summarySettings.Mode == SummarySettings.SummaryMode.MetaField)
			{
				description = (content.GetMetaData(summarySettings.MetaField) as string);
			}
			else
			{
				description = this.GetTextSummary(content.Content as string);
			}
			IDynamicLinkContainer container = content as IDynamicLinkContainer;
			if ((container != null) && container.HasDynamicLinks)
			{
				// Dynamic links inside the description are rewritten through ResolveItemUrl, so
				// the feed carries resolved URLs.
				description = LinkParser.ResolveLinks(description, new GetItemUrl(ResolveItemUrl));
			}
			item.Description = description;
		}

		protected virtual string ResolveItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
		{
			// Whether the URL is absolute is decided by ResolveAbsoluteUrls.
			return ContentManager.ResolveItemUrl(provider, id, this.ResolveAbsoluteUrls);
		}

		/// <summary>
		/// Gets a value indication whether the values resulting from <see cref="M:ResolveUrl"/> and <see cref="M:ResolveClientUrl"/> will be absolute urls.
		/// </summary>
		protected virtual bool ResolveAbsoluteUrls
		{
			get
			{
				return true;
			}
		}

		protected virtual string GetTextSummary(string text)
		{
			return SummaryParser.GetSummary(text, summarySettings);
		}

		/// <summary>
		/// Without an item Url, the base query is replaced by provider and item parameters:
		/// "~/news.aspx?x=1" becomes "~/news.aspx?CntProv=P&amp;CntItem=&lt;id&gt;". With Url
		/// "/article" and extension ".aspx", the base is cut at its last dot, giving
		/// "~/news/article.aspx".
		/// </summary>
		protected virtual string GetItemUrl(IContent contentItem, string baseUrl)
		{
			if (baseUrl == null)
			{
				throw new ArgumentNullException("baseUrl");
			}
			string itemUrl = String.Empty;
			string result = baseUrl;
			if (String.IsNullOrEmpty(contentItem.Url))
			{
				int index = result.IndexOf('?');
				if (index != -1)
				{
					result = result.Substring(0, index);
				}
				result = String.Concat(new object[]{
					result, '?', 
                    this.ContentProviderKey, '=', 
                    contentItem.ProviderName, '&', 
                    this.ContentItemKey, '=', 
                    contentItem.ID, itemUrl});
			}
			else
			{
				string path = contentItem.Url + this.manager.Provider.ContentExtension;
				if (this.manager.Provider.UrlFormatQueryStringIndex != -1)
				{
					// Providers whose UrlFormatQueryStringIndex is not -1 get the query string
					// built by ContentUrlRewriterService appended to the path.
					path = path + "?" + ContentUrlRewriterService.FormatURL(contentItem, this.manager.Provider, ContentUrlRewriterService.FormatOptions.QueryString);
				}
				else if (itemUrl.Length > 0)
				{
					itemUrl = "?";
				}
				if (!path.StartsWith("~"))
				{
					// Only when the base has no dot is it cut at '?' instead.
					int lastDotIndex = result.LastIndexOf('.');
					if (lastDotIndex != -1)
					{
						result = result.Substring(0, lastDotIndex);
					}
					else
					{
						int qsIndex = result.IndexOf('?');
						if (qsIndex != -1)
						{
							result = result.Substring(0, qsIndex);
						}
					}
					path = VirtualPathUtility.RemoveTrailingSlash(result) + path;
				}
				result = path + itemUrl;
			}
			// When a language service is registered, it may rewrite the URL for the current
			// language. Otherwise the URL is returned unchanged.
			IUrlService languageService = UrlServices.GetLanguageService();
			if (languageService != null)
			{
				return languageService.ResolveLanguageUrl(result);
			}
			return result;
		}

		protected virtual IList CreateDataSource()
		{
			// Requests at most itemCount published items from index 0, using the configured sort,
			// the parent IDs, and the meta filters that FilterBuilder parses.
			return this.manager.GetContent(0, this.itemCount, this.sortExpr, ContentStatus.Published, this.parentIDs, FilterBuilder.ParseMetaFieldsFilter());
		}

		/// <summary>
		/// Virtual so that subclasses can supply their own manager for the resolved provider name.
		/// </summary>
		protected virtual ContentManager CreateManger(string providerName)
		{
			return new ContentManager(providerName);
		}


		protected virtual string GetDefaultContentProvider()
		{
			return ConfigHelper.Handler.DefaultProvider;
		}

		[Obsolete("Use FilterBuilder.AddFilter method in Initialize method")]
		protected virtual IMetaSearchInfo[] CreateFilter(string fiterExpression)
		{
			// Both obsolete hooks return empty arrays.
			return new IMetaSearchInfo[0];
		}

		/// <summary>
		/// Creates a default filter for <see cref="ContentManager.GetContent(int,int,string,Nullable{ContentStatus},Guid[],IMetaSearchInfo[])"/>
		/// </summary>
		/// <returns>An <see cref="IMetaSearchInfo"/> array</returns>
		[Obsolete("Use FilterBuilder.AddFilter method in Initialize method")]
		protected virtual IMetaSearchInfo[] CreateDefaultFilter()
		{
			return new IMetaSearchInfo[0];
		}
		#endregion
	}
}
