using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Telerik.Cms.Engine.Streaming;
using Telerik.Security;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// The stored values of one content item: its fields, and its content and meta values per
	/// culture. The invariant culture (an empty name) holds the values of the default culture.
	/// </summary>
	internal sealed class ContentData
	{
		public Guid ID;
		public Guid ParentID;
		public string Application;
		public string MimeType;
		public ContentStatus Status;
		public string Owner;
		public DateTime DateCreated;
		public DateTime DateModified;
		public string Url;
		public string ItemInfo;
		public string StreamingProviderName;
		public readonly List<string> Languages = new List<string>();
		public readonly Dictionary<string, object> Contents = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, Dictionary<string, object>> Meta = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

		public Dictionary<string, object> GetMeta(string culture, bool create)
		{
			Dictionary<string, object> values;
			if (!Meta.TryGetValue(culture, out values) && create)
			{
				values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				Meta.Add(culture, values);
			}
			return values;
		}

		public ContentData Clone()
		{
			// The values themselves (strings, numbers, byte arrays) are shared; the collections
			// are copied, so changes to the copy do not reach the original.
			ContentData copy = new ContentData
			{
				ID = ID, ParentID = ParentID, Application = Application, MimeType = MimeType, Status = Status, Owner = Owner,
				DateCreated = DateCreated, DateModified = DateModified, Url = Url, ItemInfo = ItemInfo,
				StreamingProviderName = StreamingProviderName
			};
			copy.Languages.AddRange(Languages);
			foreach (KeyValuePair<string, object> entry in Contents)
				copy.Contents.Add(entry.Key, entry.Value);
			foreach (KeyValuePair<string, Dictionary<string, object>> entry in Meta)
				copy.Meta.Add(entry.Key, new Dictionary<string, object>(entry.Value, StringComparer.OrdinalIgnoreCase));
			return copy;
		}
	}

	/// <summary>
	/// A content item of <see cref="DefaultContentProvider"/>. The content and the localizable
	/// meta values are read and written in the culture named by <see cref="Language"/>; a value
	/// missing in that culture is taken from its parent cultures and then from the default
	/// culture. Changes are stored by <see cref="ContentProviderBase.SaveContent(IContent)"/>.
	/// </summary>
	public sealed class ContentItem : IContent, IStreamableContent, IOwnership, IDynamicLinkContainer
	{
		private readonly DefaultContentProvider provider;
		private readonly ContentData data;
		private string language;
		private List<IThumbnail> thumbnails;

		internal ContentItem(DefaultContentProvider provider, ContentData data, string language)
		{
			this.provider = provider;
			this.data = data;
			this.language = language ?? string.Empty;
		}

		internal DefaultContentProvider Provider
		{
			get { return provider; }
		}

		internal ContentData Data
		{
			get { return data; }
		}

		#region IContent Members

		public Guid ID
		{
			get { return data.ID; }
			set { data.ID = value; }
		}

		public Guid ParentID
		{
			get { return data.ParentID; }
			set { data.ParentID = value; }
		}

		public string MimeType
		{
			get { return data.MimeType; }
			set { data.MimeType = value; }
		}

		/// <summary>
		/// Gets or sets the content in the current <see cref="Language"/>.
		/// </summary>
		public object Content
		{
			get
			{
				object value;
				foreach (string culture in CultureChain(StorageCulture))
				{
					if (data.Contents.TryGetValue(culture, out value))
						return value;
				}
				return null;
			}
			set
			{
				// Null removes the value, so the content of the parent cultures shows through.
				if (value == null)
					data.Contents.Remove(StorageCulture);
				else
					data.Contents[StorageCulture] = value;
				AddLanguage();
			}
		}

		/// <summary>
		/// Gets whether the text content has dynamic links, which pages show as the URLs of the
		/// linked items.
		/// </summary>
		public bool HasDynamicLinks
		{
			get { return Telerik.Cms.Web.LinkParser.ContainsDynamicLinks(Content as string); }
		}

		public string ProviderName
		{
			get { return provider.Name; }
		}

		public IList Comments
		{
			get { return provider.GetComments(data.ID, false, string.Empty); }
		}

		/// <summary>
		/// Gets or sets the name of the culture whose values are read and written; an empty
		/// string stands for the default culture.
		/// </summary>
		public string Language
		{
			get { return language; }
			set { language = value ?? string.Empty; }
		}

		/// <summary>
		/// Gets the names of the cultures in which the item has values.
		/// </summary>
		public IList<string> Languages
		{
			get { return data.Languages; }
		}

		public DateTime DateCreated
		{
			get { return data.DateCreated; }
		}

		public DateTime DateModified
		{
			get { return data.DateModified; }
		}

		public ContentStatus Status
		{
			get { return data.Status; }
			set { data.Status = value; }
		}

		public IList Thumbnails
		{
			get
			{
				if (thumbnails == null)
					thumbnails = provider.LoadThumbnails(data.ID);
				return thumbnails;
			}
		}

		public string Url
		{
			get { return data.Url; }
			set { data.Url = value; }
		}

		public string UrlWithExtension
		{
			get { return provider.GetUrlWithExtension(this); }
		}

		public string ThumbnailUrl
		{
			get { return string.IsNullOrEmpty(data.Url) ? string.Empty : data.Url + provider.ThumbnailExtension; }
		}

		public string ItemInfo
		{
			get { return data.ItemInfo; }
			set { data.ItemInfo = value; }
		}

		/// <summary>
		/// Gets the value of the meta field, or null when it has none.
		/// </summary>
		public object GetMetaData(string key)
		{
			if (key == null)
				return null;
			object value;
			foreach (string culture in CultureChain(MetaCulture(key)))
			{
				Dictionary<string, object> values = data.GetMeta(culture, false);
				if (values != null && values.TryGetValue(key, out value))
					return value;
			}
			return null;
		}

		/// <summary>
		/// Sets the value of the meta field; null removes it.
		/// </summary>
		public void SetMetaData(string key, object value)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			string culture = MetaCulture(key);
			if (value == null)
			{
				Dictionary<string, object> values = data.GetMeta(culture, false);
				if (values != null)
					values.Remove(key);
			}
			else
			{
				data.GetMeta(culture, true)[key] = value;
			}
			AddLanguage();
		}

		public int UnreadCommentsCount(string userName)
		{
			int unread;
			provider.GetComments(data.ID, false, string.Empty, userName, out unread);
			return unread;
		}

		#endregion

		#region IStreamableContent Members

		/// <summary>
		/// Gets or sets the name of the streaming provider that keeps the item's binary content;
		/// null when the content is kept with the item.
		/// </summary>
		public string StreamingProviderName
		{
			get { return data.StreamingProviderName; }
			set { data.StreamingProviderName = value; }
		}

		public IStreamingContentProvider StreamingProvider
		{
			get
			{
				IStreamingContentProvider streaming = null;
				if (!string.IsNullOrEmpty(data.StreamingProviderName))
					provider.AvailableStreamingProviders.TryGetValue(data.StreamingProviderName, out streaming);
				return streaming;
			}
		}

		#endregion

		#region IOwnership Members

		public string Owner
		{
			get { return data.Owner; }
			set { data.Owner = value; }
		}

		#endregion

		#region Cultures

		/// <summary>
		/// The culture in which values are written: the item's language when the provider allows
		/// localization, otherwise the default culture.
		/// </summary>
		private string StorageCulture
		{
			get { return provider.AllowLocalization ? language : string.Empty; }
		}

		/// <summary>
		/// Meta fields that are not declared localizable keep one value for all cultures.
		/// </summary>
		private string MetaCulture(string key)
		{
			IMetaInfo info;
			if (provider.MetaKeys.TryGetValue(key, out info) && info.Localizable)
				return StorageCulture;
			return string.Empty;
		}

		private void AddLanguage()
		{
			string culture = StorageCulture;
			if (!data.Languages.Contains(culture))
				data.Languages.Add(culture);
		}

		/// <summary>
		/// The culture, its parents and the default culture, in this order.
		/// </summary>
		private static IEnumerable<string> CultureChain(string name)
		{
			yield return name;
			if (name.Length == 0)
				yield break;
			CultureInfo culture = null;
			try
			{
				culture = CultureInfo.GetCultureInfo(name).Parent;
			}
			catch (ArgumentException)
			{
				// An unknown culture name has no parents; only the default culture follows.
			}
			while (culture != null && culture.Name.Length > 0)
			{
				yield return culture.Name;
				culture = culture.Parent;
			}
			yield return string.Empty;
		}

		#endregion
	}
}
