using System;
using System.Web;
using System.Web.Services;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Globalization;

using Telerik.Web;
using Telerik.Framework.Search;
using Telerik.Framework.Utilities;
using Telerik.Cms;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Configuration;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// This class is used by the Telerik Search Engine and implements the IIndexingServiceClient interface in order to provide basic functionality.
	/// </summary>
	public class ContentIndexProvider : IIndexingServiceClient
	{
		/// <summary>
		/// Occurs when a new collection of items is ready to be indexed.
		/// </summary>
		public event EventHandler<IndexEventArgs> Index;
		/// <summary>
		/// Holds the optional values to be indexed.
		/// </summary>
		protected IDictionary<string, string> additionalFields;
		/// <summary>
		/// Gets the name of the data provider.
		/// </summary>
		/// <value>The name of the data provider.</value>
		public virtual string DataProviderName
		{
			get
			{
				if (null != manager)
				{
					return manager.Provider.Name;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the URL that marks a root for the site.
		/// </summary>
		protected string baseUrl;

		/// <summary>
		/// Gets the filtrer string.
		/// </summary>
		/// <value>The filter expression.</value>
		public virtual string FilterExpression
		{
			get { return filterExprssion; }
		}

		/// <summary>
		/// Gets the IDs of the content items which are to be retrieved.
		/// </summary>
		/// <value>The parent IDs.</value>
		public virtual Guid[] ParentIDs
		{
			get { return parentIDs; }
		}
		/// <summary>
		/// The <see cref="ContentManager"/>
		/// </summary>
		protected ContentManager manager;
		/// <summary>
		/// Holds the filter expression.
		/// </summary>
		protected string filterExprssion;
		/// <summary>
		/// Holds the IDs of the content items which are to be retrieved.
		/// </summary>
		protected Guid[] parentIDs;
		/// <summary>
		/// Holds the source method of the items.
		/// </summary>
		protected RetrievalMethod retrievalMethod;
		/// <summary>
		/// Holds the meta keys.
		/// </summary>
		protected string[] metaFields;

		#region IIndexer Members

		/// <summary>
		/// Gets the name of the service that is to be exposed to indexing clients.
		/// </summary>
		public virtual string Name
		{
			get { return "ContentIndex"; }
		}

		/// <summary>
		/// Gets the description of the service that can be used by graphical interface facilities. The returned value can be null.
		/// </summary>
		public virtual string Description
		{
			get { return Messages.ContentIndexProvider_Description; }
		}

		#endregion

		protected virtual ContentManager Manager
		{
			get { return manager; }
		}

		protected virtual string[] MetaFields
		{
			get { return metaFields; }
		}

		/// <summary>
		/// Gets the additional search data registered by the provider. The provider uses the dictionary key to load the actual search data in the <see cref="ContentIndexerInfo"/> object.
		/// </summary>
		public virtual IDictionary<string, string> AdditionalFields
		{
			get { return additionalFields; }
		}

		/// <summary>
		/// Gets the key used to identify the search item.
		/// </summary>
		protected virtual string ContentItemKeyImpl
		{
			get { return "CntItem"; }
		}

		/// <summary>
		/// Gets the key for the content provider.
		/// </summary>
		protected virtual string ContentProviderKeyImpl
		{
			get { return "CntProv"; }
		}

		/// <summary>
		/// Gets information about the indexed Content.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="content">The content.</param>
		protected virtual IIndexerInfo GetIndexerInfo(string path, IContent content)
		{
			return GetIndexerInfo(path, content, null);
		}

		/// <summary>
		/// Gets the indexer info.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="content">The content.</param>
		/// <param name="cult">The cult.</param>
		protected virtual IIndexerInfo GetIndexerInfo(string path, IContent content, CultureInfo cult)
		{
			if (null != AdditionalFields && AdditionalFields.Count > 0)
			{
				return new ContentIndexerInfo(path, content, MetaFields, cult, AdditionalFields);
			}
			else
			{
				return new ContentIndexerInfo(path, content, MetaFields, cult);
			}
		}

		#region IIndexProvider Members

		/// <summary>
		/// Gets the IIndexerInfo objects which represent the content that has to be crawled and indexed.
		/// </summary>
		public virtual IIndexerInfo[] GetContentToIndex()
		{
			// Only the native source mode supplies indexer info; in web mode GetUrlsToIndex
			// supplies URLs instead, and this returns an empty array.
			if (retrievalMethod != RetrievalMethod.NativeSource)
			{
				return new IIndexerInfo[0];
			}

			if (null == manager)
			{
				throw new InvalidOperationException(Messages.NotInitialized);
			}

			// Both retrieval paths request published items under the configured parent IDs and
			// filter, so GetContentToIndex and GetUrlsToIndex cover the same set.
			IList items = manager.GetContent(0, 0, string.Empty, ContentStatus.Published, ParentIDs, FilterExpression);
			List<IContent> contents = new List<IContent>();
			//// remove any repetitions
			foreach (IContent item in items)
			{
				// Repeats are removed with Contains, which is linear, so this pass is quadratic in
				// the item count; equality depends on the IContent implementation.
				if (!contents.Contains(item))
				{
					contents.Add(item);
				}
			}

			CultureInfo cult;
			string path;

			List<IIndexerInfo> infoList = new List<IIndexerInfo>(contents.Count);
			foreach (IContent item in contents)
			{
				if (item != null)
				{
					if (manager.Provider.AllowLocalization)
					{
						// With localization every language of an item gets its own entry and URL;
						// otherwise one entry is made with no culture.
						foreach (string lang in item.Languages)
						{
							// GetCultureInfo throws for an unknown culture name, which stops the
							// whole run.
							cult = CultureInfo.GetCultureInfo(lang);
							path = GetItemUrl(item, baseUrl, cult);
							infoList.Add(GetIndexerInfo(path, item, cult));
						}
					}
					else
					{
						path = GetItemUrl(item, baseUrl, null);
						infoList.Add(GetIndexerInfo(path, item));
					}
				}
			}
			return infoList.ToArray();
		}


		/// <summary>
		/// Gets the list of URLs which the provider requires to be crawled. This method is ignored if <see cref="IIndexingProvider.GetContentToIndex"/> returns IndexInformation array. The urls are processed and <see cref="IIndexerInfo"/> objects are generated from the crawled data.
		/// </summary>
		public virtual string[] GetUrlsToIndex()
		{
			if (retrievalMethod != RetrievalMethod.Web)
			{
				return new string[0];
			}

			if (null == manager)
			{
				throw new InvalidOperationException(Messages.NotInitialized);
			}

			IList content = manager.GetContent(0, 0, string.Empty, ContentStatus.Published, ParentIDs, FilterExpression);
			List<string> urls = new List<string>(content.Count);

			for (int i = 0; i < content.Count; i++)
			{
				if (manager.Provider.AllowLocalization)
				{
					IContent item = (IContent)content[i];
					foreach (string lang in item.Languages)
					{
						// Language is switched before building the URL, since the URL may be
						// formatted from language-dependent fields.
						item.Language = lang;
						urls.Add(UrlPath.ResolveAbsoluteUrl(GetItemUrl(item, baseUrl, CultureInfo.GetCultureInfo(lang))));
					}
				}
				else
				{
					urls.Add(UrlPath.ResolveAbsoluteUrl(GetItemUrl((IContent)content[i], baseUrl, null)));
				}
			}
			return urls.ToArray();
		}

		/// <summary>
		/// Initializes the IIndexProvider.
		/// </summary>
		/// <param name="settings">The settings.</param>
		public virtual void Initialize(IDictionary<string, string> settings)
		{
			string providerName;
			string value;
			GuidArrayConverter converter;

			if (!settings.TryGetValue("DataProviderName", out providerName))
			{
				providerName = GetDefaultContentProvider();
			}
			manager = CreateManager(providerName);

			settings.TryGetValue("FilterExpression", out filterExprssion);

			// ParentIDs comes as a string converted by GuidArrayConverter; when absent or empty an
			// empty array is used.
			if (settings.TryGetValue("ParentIDs", out value) && !string.IsNullOrEmpty(value))
			{
				converter = new GuidArrayConverter();
				parentIDs = (Guid[])converter.ConvertFrom(value);
			}
			else
			{
				parentIDs = new Guid[0];
			}

			if (settings.TryGetValue("BaseUrl", out baseUrl) && !string.IsNullOrEmpty(baseUrl))
			{
				// The base URL is resolved, any extension is cut off and a trailing slash added.
				// Example: "~/news.aspx" becomes "/app/news/". The cut uses the last dot anywhere,
				// so a dot in a folder name also truncates.
				baseUrl = UrlPath.ResolveUrl(baseUrl);
				int suffix = baseUrl.LastIndexOf('.');
				if (suffix != -1)
				{
					baseUrl = baseUrl.Substring(0, suffix);
				}
				baseUrl = VirtualPathUtility.AppendTrailingSlash(baseUrl);
			}

			if (settings.TryGetValue("RetrievalMethod", out value))
			{
				// Enum.Parse is case-sensitive here and throws for an unknown value; without the
				// setting, NativeSource is used.
				retrievalMethod = (RetrievalMethod)Enum.Parse(typeof(RetrievalMethod), value);
			}
			else
			{
				retrievalMethod = RetrievalMethod.NativeSource;
			}

			((Telerik.IEventExecute)manager.Provider).Executed += new EventHandler<Telerik.ExecutedEventArgs>(ContentProvider_Executed);

			List<string> fields = new List<string>(manager.Provider.MetaKeys.Count);
			// Only searchable meta keys are indexed.
			foreach (MetaInfo meta in manager.Provider.MetaKeys.Values)
			{
				if (meta.Searchable)
				{
					fields.Add(meta.Key);
				}
			}
			metaFields = fields.ToArray();
		}

		#endregion

		/// <summary>
		/// Gets the item URL.
		/// </summary>
		/// <param name="contentItem">The content item.</param>
		/// <param name="singleItemUrl">The single item URL.</param>
		/// <param name="culture">The culture.</param>
		protected virtual string GetItemUrl(IContent contentItem, string singleItemUrl, CultureInfo culture)
		{
			// When baseUrl was not configured, an empty base URL is used.
			String url = singleItemUrl ?? string.Empty;

			// Items without their own URL are addressed by query string on the base page, e.g.
			// "/news/?CntProv=Default&CntItem=<id>"; any query already on the base URL is dropped.
			if (string.IsNullOrEmpty(contentItem.Url))
			{
				//strip QS
				int index = url.IndexOf('?');
				if (-1 != index)
				{
					url = url.Substring(0, index);
				}

				url = url + "?" + ContentProviderKeyImpl + "=" + contentItem.ProviderName + "&" + ContentItemKeyImpl + "=" + contentItem.ID;
			}
			else
			{
				String contentUrl = contentItem.Url + manager.Provider.ContentExtension;
				// check if the content URL is being rewritten and if so append the QS part of the URL
				if (manager.Provider.UrlFormatQueryStringIndex != -1)
				{
					contentUrl = contentUrl + "?" + ContentUrlRewriterService.FormatURL(contentItem, manager.Provider, ContentUrlRewriterService.FormatOptions.QueryString);
				}


				// A path beginning with "~" is app-relative and used as is; any other path is
				// joined to the base URL after its extension or query string is removed.
				if (!contentUrl.StartsWith("~"))
				{
					//// strip any extension from the path
					int suffix = url.LastIndexOf('.');
					if (suffix != -1)
					{
						url = url.Substring(0, suffix);
					}
					else
					{
						suffix = url.IndexOf('?');
						if (-1 != suffix)
						{
							url = url.Substring(0, suffix);
						}
					}

					//// resolve the url to the current path
					contentUrl = VirtualPathUtility.RemoveTrailingSlash(url) + contentUrl;
				}

				url = contentUrl;
			}

			return url;
		}

		/// <summary>
		/// Gets the default content provider.
		/// </summary>
		protected virtual string GetDefaultContentProvider()
		{
			return ConfigHelper.Handler.DefaultProvider;
		}

		/// <summary>
		/// Creates the manager.
		/// </summary>
		/// <param name="providerName">Name of the provider.</param>
		protected virtual ContentManager CreateManager(string providerName)
		{
			return new ContentManager(providerName);
		}

		protected virtual void ContentProvider_Executed(object sender, Telerik.ExecutedEventArgs e)
		{
			switch (e.CommandName)
			{
				case "UpdateContent":
				case "CreateContent":
					IContent item = (IContent)e.Data;
					// Unpublished items are ignored, matching the published-only bulk retrieval.
					if (item.Status != ContentStatus.Published)
					{
						return;
					}

					IIndexerInfo[] indexerInfoes;

					if (retrievalMethod == RetrievalMethod.NativeSource)
					{
						if (manager.Provider.AllowLocalization)
						{
							// Only the item's current language is reindexed, not all of its
							// languages.
							CultureInfo cult = CultureInfo.GetCultureInfo(item.Language);
							string path = GetItemUrl(item, baseUrl, cult);
							indexerInfoes = new IIndexerInfo[]{GetIndexerInfo(path, item, cult)};
						}
						else
						{
							string path = GetItemUrl(item, baseUrl, null);
							indexerInfoes = new IIndexerInfo[] { GetIndexerInfo(path, item) };
						}
						OnIndex(new IndexEventArgs(indexerInfoes));
					}
					else
					{
						// In web retrieval mode any create or update of a published item throws
						// from inside the provider's Executed event.
						throw new NotImplementedException("Web Request retrieval method has not been implemented yet.");
					}
					break;
				case "DeleteContent":
					Guid itemID = e.ItemID;
					// Deletion removes the entries by item ID, covering every culture of the item
					// at once.
					if(itemID != Guid.Empty)
					{
						OnIndex(new IndexEventArgs("DeleteIndex", new Guid[] { itemID }));
					}
					break;
			}
		}

		/// <summary>
		/// Raises the <see cref="E:Index"/> event.
		/// </summary>
		/// <param name="args">The <see cref="Telerik.Framework.Search.IndexEventArgs"/> instance containing the event data.</param>
		protected virtual void OnIndex(IndexEventArgs args)
		{
			if (null != Index)
			{
				Index(this, args);
			}
		}

	}
}
