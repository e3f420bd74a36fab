using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.Services;

using Telerik.Web;
using Telerik.Utilities;
using Telerik.Framework.Search;
using Telerik.Framework.Utilities;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine.Configuration;

using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Class which wraps the Content for presentation to a <see cref="IIndexingProvider"/>.
	/// </summary>
	public class ContentIndexerInfo : IIndexerInfo
	{
		/// <summary>
		/// Gets the path of the content item.
		/// </summary>
		/// <value>The path.</value>
		protected string path;
		/// <summary>
		/// Gets the mime type of the content item.
		/// </summary>
		/// <value>The type of the MIME.</value>
		protected string mimeType;
		/// <summary>
		/// Gets the content item.
		/// </summary>
		protected IContent content;
		/// <summary>
		/// Gets the meta fields of the item which will be stored for every indexed item.
		/// </summary>
		/// <value>The meta fields.</value>
		protected string[] metaFields;
		/// <summary>
		/// Gets culture for which the content is provided.
		/// </summary>
		protected string culture;
		/// <summary>
		/// Holds the optional values to be indexed.
		/// </summary>
		protected IDictionary<string, string> additionalFields;

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentIndexerInfo"/> class.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="content">The content.</param>
		/// <param name="metaFields">The meta fields.</param>
		public ContentIndexerInfo(string path, IContent content, string[] metaFields) : this(path, content, metaFields, (CultureInfo)null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentIndexerInfo"/> class for a particular culture.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="content">The content.</param>
		/// <param name="metaFields">The meta fields.</param>
		/// <param name="culture">The culture for which the content is provided.</param>
		/// <param name="additionalFields">The additional meta fields associated with the item.</param>
		public ContentIndexerInfo(string path, IContent content, string[] metaFields, CultureInfo culture, IDictionary<string, string> additionalFields)
			: this(path, content, metaFields, culture)
		{
			this.additionalFields = additionalFields;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentIndexerInfo"/> class for a particular culture.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="content">The content.</param>
		/// <param name="metaFields">The meta fields.</param>
		/// <param name="culture">The culture for which the content is provided.</param>
		public ContentIndexerInfo(string path, IContent content, string[] metaFields, CultureInfo culture)
		{
			// The path is stored exactly as given; ResolveIndexPath prefixes it with the culture
			// when one is set, so two cultures of one item give distinct index paths.
			this.path = path;
			this.content = content;
			// A null array becomes an empty one so GetData can test Length without a null check.
			if (metaFields == null)
			{
				this.metaFields = new string[0];
			}
			else
			{
				this.metaFields = metaFields;
			}
			// A null culture is stored as an empty string, so the culture field is never null
			// after construction and GetData always takes the empty-culture branch for it.
			this.culture = (null != culture) ? culture.Name : string.Empty;
		}

		#region IIndexerInfo Members

		/// <summary>
		/// Gets the path of the indexed item. This path will uniquely identify the item in the index and can be used for item removal.
		/// </summary>
		/// <value>The path.</value>
		public virtual string Path
		{
			get { return path; }
		}

		/// <summary>
		/// Gets the type of the MIME.
		/// </summary>
		/// <value>The type of the MIME.</value>
		public virtual string MimeType
		{
			get { return content.MimeType; }
		}

		/// <summary>
		/// Gets the encoding of the data returned from <see cref="IIndexerInfo.GetData"/>.
		/// </summary>
		public virtual Encoding Encoding
		{
			get { return Encoding.Unicode; }
		}

		/// <summary>
		/// Gets culture for which the content is provided.
		/// </summary>
		public virtual string Culture
		{
			get { return culture; }
		}

		/// <summary>
		/// Gets the ID of the item.
		/// </summary>
		/// <remarks>If the ItemID is returned it will be treated as unique along with <see cref="IIndexerInfo.Path"/>.</remarks>
		public virtual Guid ItemID
		{
			get
			{
				if (content != null)
				{
					return content.ID;
				}
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Gets this instance data in raw format.
		/// </summary>
		/// <value>Data.</value>
		public virtual byte[] GetData()
		{
			Type type;
			PropertyInfo langProperty;

			if (null != culture)
			{
				// With no culture, a LangID property found by reflection is set to 127 instead of
				// assigning Language; content types without that property are left unchanged.
				if (culture.Length == 0)
				{
					type = content.GetType();
					langProperty = type.GetProperty("LangID");
					if (null != langProperty)
					{
						langProperty.SetValue(content, 127, null);
					}
				}
				else
				{
					// Setting Language on the shared content object changes which translation
					// Content and the metadata return, so it must come before they are read.
					content.Language = culture;
				}
			}

			// Content is cast to string; a non-string value fails the cast here.
			string result = (string)content.Content;
			// Metadata is appended only when there are meta fields, so additional fields alone are
			// never written out.
			if (metaFields.Length > 0)
			{
				result += GetMetaData();
			}
			// The bytes match the Encoding property, UTF-16, which consumers use to decode them.
			return Encoding.GetBytes(result);
		}

		#endregion

		/// <summary>
		/// Gets the meta data in XML format.
		/// </summary>
		protected virtual string GetMetaData()
		{
			StringBuilder sb = new StringBuilder();
			string data;

			foreach (string metaField in metaFields)
			{
				try
				{
					// Each field is read separately; an exception is logged and that field is
					// skipped, so one bad field does not stop indexing of the item.
					data = Convert.ToString(content.GetMetaData(metaField));
					// Null or empty values produce no element at all.
					if (!string.IsNullOrEmpty(data))
					{
						sb.AppendLine();
						sb.Append("<");
						// Underscores are removed from the tag name, so "Meta_Title" becomes the
						// element "MetaTitle"; values are appended without escaping.
						sb.Append(metaField.Replace("_", ""));
						sb.Append(">");
						sb.Append(data);
						sb.Append("</");
						sb.Append(metaField.Replace("_", ""));
						sb.Append(">");
					}
				}
				catch (Exception e)
				{
					Log.Exception(e);
				}
			}

			if (null != additionalFields && additionalFields.Count > 0)
			{
				// add dynamic(always string) additional fields
				foreach (KeyValuePair<string, string> pair in additionalFields)
				{
					// Additional fields follow the same rules as meta fields: empty values are
					// skipped and underscores are stripped from the key.
					if (!string.IsNullOrEmpty(pair.Value))
					{
						sb.AppendLine();
						sb.Append("<");
						sb.Append(pair.Key.Replace("_", ""));
						sb.Append(">");
						sb.Append(pair.Value);
						sb.Append("</");
						sb.Append(pair.Key.Replace("_", ""));
						sb.Append(">");
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Resolves the index path.
		/// </summary>
		public string ResolveIndexPath()
		{
			// Example: culture "de-DE" and path "/news/a" give "{de-DE}/news/a"; with no culture
			// the path is returned as is.
			if (!string.IsNullOrEmpty(culture))
			{
				return "{" + this.Culture + "}" + this.Path;
			}
			return this.Path;
		}
	}
}
