/*
 * Carries URL rewrite data for a content item and turns it into a site map node named after the
 * item's title. An omitted provider name or query string becomes an empty string.
 */
using System;
using System.Web;
using Telerik.Web;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Data type used in UrlRewrite for content items
	/// </summary>
	public class ContentUrlRewriteData : UrlRewriteData
	{
		#region constructors
		public ContentUrlRewriteData(string key, object data)
			: this(key, data, string.Empty, string.Empty)
		{
		}

		public ContentUrlRewriteData(string key, object data, string providerName)
			: this(key, data, providerName, string.Empty)
		{
		}

		public ContentUrlRewriteData(string key, object data, string providerName, string queryString)
			: base(key, data, providerName, queryString)
		{
		}
		#endregion

		#region implementation of UrlRewriteData methods
		public override System.Web.SiteMapNode BuildSiteMap(SiteMapProvider siteMapProvider)
		{
			ContentProviderBase provider = ContentManager.Providers[this.ProviderName];
			if (provider != null)
			{
				IMetaInfo meta;
				// Title is tried before Name; a node results only if that field is short text and
				// the item's value is non-empty, else null is returned.
				if(provider.MetaKeys.TryGetValue("Title", out meta) || provider.MetaKeys.TryGetValue("Name", out meta))
				{
					if (meta.ValueType == MetaValueTypes.ShortText)
					{
						// Data must hold the item's Guid, as it is cast directly.
						IContent content = ContentManager.Providers[this.ProviderName].GetContent((Guid)this.Data);
						if (content != null)
						{
							string title = (string)content.GetMetaData(meta.Key);
							if (!string.IsNullOrEmpty(title))
							{
								return new SiteMapNode(siteMapProvider, title, string.Empty, title);
							}
						}

					}
				}
			}
			return null;
		}
		#endregion
	}
}
