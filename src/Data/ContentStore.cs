/*
 * Keeps the provider's records in memory, one copy per data file, and stores them in that file as
 * an XML DataSet. The records are content items with their per-culture values and meta values,
 * thumbnails, comments and who read them, categories, tags and their links to items, ratings and
 * variables. Open returns the shared store for a path and reads the file the first time that path
 * is asked for. Callers then read and change the public collections and call Save, which rebuilds
 * the DataSet from memory and swaps the new file in. Load and Save both use CreateDataSet for the
 * table layout, and TypeTag, ToText and FromText carry meta values through text without losing
 * their types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// The records of every provider that uses one data file. They are kept in memory and written
	/// to the file, as one DataSet with its schema, after each change. All access goes through a
	/// lock on the store instance, since it is shared by all requests and by every provider
	/// configured with the same file.
	/// </summary>
	internal sealed class ContentStore
	{
		/// <summary>
		/// Shared by all callers in the process and keyed by path without regard to case, so
		/// "Data.xml" and "data.xml" give the same store. The lock in Open guards it.
		/// </summary>
		private static readonly Dictionary<string, ContentStore> stores = new Dictionary<string, ContentStore>(StringComparer.OrdinalIgnoreCase);

		private readonly string path;

		/// <summary>
		/// Records are keyed by their own ID. The lists below have no key here and are searched by
		/// their callers.
		/// </summary>
		public readonly Dictionary<Guid, ContentData> Contents = new Dictionary<Guid, ContentData>();
		public readonly List<ThumbnailItem> Thumbnails = new List<ThumbnailItem>();
		public readonly Dictionary<Guid, CommentItem> Comments = new Dictionary<Guid, CommentItem>();
		public readonly Dictionary<Guid, CategoryItem> Categories = new Dictionary<Guid, CategoryItem>();
		public readonly List<TagItem> Tags = new List<TagItem>();
		/// <summary>
		/// Links between items and tags. A link has no ID of its own.
		/// </summary>
		public readonly List<TaggedContentItem> Links = new List<TaggedContentItem>();
		public readonly Dictionary<Guid, RatingItem> Ratings = new Dictionary<Guid, RatingItem>();
		/// <summary>
		/// Variables by application and name: the key is the application, a line break and the
		/// name. Global variables have an empty application.
		/// </summary>
		public readonly Dictionary<string, string> Variables = new Dictionary<string, string>(StringComparer.Ordinal);

		private ContentStore(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// Gets the store of the file, reading the file the first time it is asked for.
		/// </summary>
		public static ContentStore Open(string path)
		{
			// Load runs inside this lock, so two first requests for the same path read the file
			// once. If Load throws, the store is not added and the next Open reads the file again.
			lock (stores)
			{
				ContentStore store;
				if (!stores.TryGetValue(path, out store))
				{
					store = new ContentStore(path);
					store.Load();
					stores.Add(path, store);
				}
				return store;
			}
		}

		/// <summary>
		/// Null and empty applications give the same key: (null, "Theme") gives "\nTheme". Save
		/// splits the key at its first line break, so a line break may appear in the name but not
		/// in the application.
		/// </summary>
		public static string VariableKey(string application, string name)
		{
			return (application ?? string.Empty) + "\n" + name;
		}

		#region Reading

		private void Load()
		{
			// A missing file leaves the new collections empty, and the first Save creates the
			// file.
			if (!File.Exists(path))
				return;

			DataSet ds = CreateDataSet();
			// IgnoreSchema fills only the tables and columns that CreateDataSet declares, with
			// their declared types, so the casts below to Guid, int, bool and DateTime hold. The
			// schema that Save writes into the file is not used for reading.
			ds.ReadXml(path, XmlReadMode.IgnoreSchema);

			// Items are read before their content and meta values, which are attached to them by
			// ContentID. Value rows whose item is missing are skipped.
			foreach (DataRow row in ds.Tables["Contents"].Rows)
			{
				ContentData data = new ContentData();
				data.ID = (Guid)row["ID"];
				data.Application = Text(row, "Application");
				data.ParentID = GuidOf(row, "ParentID");
				data.MimeType = Text(row, "MimeType");
				data.Status = (ContentStatus)IntOf(row, "Status");
				data.Owner = Text(row, "Owner");
				data.DateCreated = DateOf(row, "DateCreated");
				data.DateModified = DateOf(row, "DateModified");
				data.Url = Text(row, "Url");
				data.ItemInfo = Text(row, "ItemInfo");
				// The cultures are joined with semicolons and the default culture has an empty
				// name, so the list "", "de" is stored as ";de" and splits back into both names.
				string languages = Text(row, "Languages");
				if (languages != null)
					data.Languages.AddRange(languages.Split(';'));
				data.StreamingProviderName = Text(row, "StreamingProviderName");
				Contents[data.ID] = data;
			}

			foreach (DataRow row in ds.Tables["ContentValues"].Rows)
			{
				ContentData data;
				if (!Contents.TryGetValue((Guid)row["ContentID"], out data))
					continue;
				// A binary value wins over text. Save writes any value that is not a byte array as
				// invariant text, so a number stored as content, for example, comes back as a
				// string.
				object value = row["Binary"] != DBNull.Value ? row["Binary"] : Text(row, "Text");
				data.Contents[Text(row, "Culture") ?? string.Empty] = value;
			}

			foreach (DataRow row in ds.Tables["MetaValues"].Rows)
			{
				ContentData data;
				if (!Contents.TryGetValue((Guid)row["ContentID"], out data))
					continue;
				// FromText restores the type named by the tag, and a row without a value is
				// dropped. Text that does not parse for its tag makes the parse throw, which fails
				// the whole load.
				object value = FromText(Text(row, "Type"), Text(row, "Value"));
				if (value != null)
					data.GetMeta(Text(row, "Culture") ?? string.Empty, true)[Text(row, "Key")] = value;
			}

			foreach (DataRow row in ds.Tables["Thumbnails"].Rows)
			{
				// Records read from the file carry no provider.
				ThumbnailItem thumbnail = new ThumbnailItem(null);
				thumbnail.ID = (Guid)row["ID"];
				thumbnail.ContentID = GuidOf(row, "ContentID");
				thumbnail.Content = row["Content"] == DBNull.Value ? null : (byte[])row["Content"];
				thumbnail.Title = Text(row, "Title");
				thumbnail.MIMEType = Text(row, "MimeType");
				thumbnail.Extension = Text(row, "Extension");
				thumbnail.Width = IntOf(row, "Width");
				thumbnail.Height = IntOf(row, "Height");
				thumbnail.Size = IntOf(row, "Size");
				thumbnail.DateCreated = DateOf(row, "DateCreated");
				thumbnail.DateModified = DateOf(row, "DateModified");
				Thumbnails.Add(thumbnail);
			}

			foreach (DataRow row in ds.Tables["Comments"].Rows)
			{
				// With a null provider, Parent returns null. CommentItem.Clone sets a provider on
				// its copy.
				CommentItem comment = new CommentItem(null, (Guid)row["ID"]);
				comment.Application = Text(row, "Application");
				comment.ContentID = GuidOf(row, "ContentID");
				comment.Text = Text(row, "Text");
				comment.Author = Text(row, "Author");
				comment.Email = Text(row, "Email");
				comment.WebSite = Text(row, "WebSite");
				comment.IpAddress = Text(row, "IpAddress");
				comment.Owner = Text(row, "Owner");
				// A missing Visible value reads as hidden.
				comment.Visible = row["Visible"] != DBNull.Value && (bool)row["Visible"];
				comment.DateCreated = DateOf(row, "DateCreated");
				Comments[comment.ID] = comment;
			}

			// Read after the comments, because reads are attached to them by CommentID. Reads of
			// unknown comments are ignored, and a null user name is kept as an empty one.
			foreach (DataRow row in ds.Tables["CommentReads"].Rows)
			{
				CommentItem comment;
				if (Comments.TryGetValue((Guid)row["CommentID"], out comment))
					comment.ReadBy.Add(Text(row, "UserName") ?? string.Empty);
			}

			foreach (DataRow row in ds.Tables["Categories"].Rows)
			{
				// ContentCount is not stored and stays 0 here.
				CategoryItem category = new CategoryItem();
				category.ID = (Guid)row["ID"];
				category.Application = Text(row, "Application");
				category.CategoryName = Text(row, "Name");
				category.ParentCategoryID = GuidOf(row, "ParentID");
				category.DateCreated = DateOf(row, "DateCreated");
				category.Owner = Text(row, "Owner");
				Categories[category.ID] = category;
			}

			foreach (DataRow row in ds.Tables["Tags"].Rows)
			{
				TagItem tag = new TagItem();
				tag.ID = (Guid)row["ID"];
				tag.Application = Text(row, "Application");
				tag.TagName = Text(row, "Name");
				Tags.Add(tag);
			}

			foreach (DataRow row in ds.Tables["TaggedContents"].Rows)
			{
				TaggedContentItem link = new TaggedContentItem();
				link.Application = Text(row, "Application");
				link.ContentID = GuidOf(row, "ContentID");
				link.TagID = GuidOf(row, "TagID");
				link.Owner = Text(row, "Owner");
				Links.Add(link);
			}

			foreach (DataRow row in ds.Tables["Ratings"].Rows)
			{
				RatingItem rating = new RatingItem();
				rating.ID = (Guid)row["ID"];
				rating.Application = Text(row, "Application");
				rating.VotesSum = IntOf(row, "VotesSum");
				rating.VotesCount = IntOf(row, "VotesCount");
				Ratings[rating.ID] = rating;
			}

			foreach (DataRow row in ds.Tables["Variables"].Rows)
				Variables[VariableKey(Text(row, "Application"), Text(row, "Name"))] = Text(row, "Value");
		}

		/// <summary>
		/// These helpers map DBNull to null, Guid.Empty, 0 or DateTime.MinValue. Any other value is
		/// cast to the column's declared type.
		/// </summary>
		private static string Text(DataRow row, string column)
		{
			object value = row[column];
			return value == DBNull.Value ? null : (string)value;
		}

		private static Guid GuidOf(DataRow row, string column)
		{
			object value = row[column];
			return value == DBNull.Value ? Guid.Empty : (Guid)value;
		}

		private static int IntOf(DataRow row, string column)
		{
			object value = row[column];
			return value == DBNull.Value ? 0 : (int)value;
		}

		private static DateTime DateOf(DataRow row, string column)
		{
			object value = row[column];
			return value == DBNull.Value ? DateTime.MinValue : (DateTime)value;
		}

		#endregion

		#region Writing

		/// <summary>
		/// Writes every record to the file. Called by the provider, inside the lock, after each
		/// change.
		/// </summary>
		public void Save()
		{
			// The DataSet is rebuilt from memory on each call, so the file holds the whole store
			// and not only the changed record.
			DataSet ds = CreateDataSet();

			DataTable table = ds.Tables["Contents"];
			DataTable values = ds.Tables["ContentValues"];
			DataTable metas = ds.Tables["MetaValues"];
			foreach (ContentData data in Contents.Values)
			{
				// Rows.Add takes values by position, so each argument list must follow the column
				// order declared in CreateDataSet. A change to either one needs the same change in
				// the other and in Load.
				table.Rows.Add(data.ID, Db(data.Application), data.ParentID, Db(data.MimeType), (int)data.Status, Db(data.Owner),
					data.DateCreated, data.DateModified, Db(data.Url), Db(data.ItemInfo), string.Join(";", data.Languages.ToArray()),
					Db(data.StreamingProviderName));

				foreach (KeyValuePair<string, object> value in data.Contents)
				{
					// A null value is not written, so after a reload that culture has no content
					// and ContentItem falls back to the parent cultures.
					if (value.Value == null)
						continue;
					byte[] binary = value.Value as byte[];
					if (binary != null)
						values.Rows.Add(data.ID, value.Key, DBNull.Value, binary);
					else
						values.Rows.Add(data.ID, value.Key, Convert.ToString(value.Value, CultureInfo.InvariantCulture), DBNull.Value);
				}

				foreach (KeyValuePair<string, Dictionary<string, object>> culture in data.Meta)
				{
					foreach (KeyValuePair<string, object> meta in culture.Value)
					{
						if (meta.Value != null)
							metas.Rows.Add(data.ID, culture.Key, meta.Key, TypeTag(meta.Value), ToText(meta.Value));
					}
				}
			}

			table = ds.Tables["Thumbnails"];
			foreach (ThumbnailItem t in Thumbnails)
				table.Rows.Add(t.ID, t.ContentID, Db(t.Content), Db(t.Title), Db(t.MIMEType), Db(t.Extension), t.Width, t.Height, t.Size, t.DateCreated, t.DateModified);

			table = ds.Tables["Comments"];
			DataTable reads = ds.Tables["CommentReads"];
			foreach (CommentItem c in Comments.Values)
			{
				table.Rows.Add(c.ID, Db(c.Application), c.ContentID, Db(c.Text), Db(c.Author), Db(c.Email), Db(c.WebSite), Db(c.IpAddress), Db(c.Owner), c.Visible, c.DateCreated);
				foreach (string user in c.ReadBy)
					reads.Rows.Add(c.ID, user);
			}

			table = ds.Tables["Categories"];
			foreach (CategoryItem c in Categories.Values)
				table.Rows.Add(c.ID, Db(c.Application), Db(c.CategoryName), c.ParentCategoryID, c.DateCreated, Db(c.Owner));

			table = ds.Tables["Tags"];
			foreach (TagItem t in Tags)
				table.Rows.Add(t.ID, Db(t.Application), Db(t.TagName));

			table = ds.Tables["TaggedContents"];
			foreach (TaggedContentItem l in Links)
				table.Rows.Add(Db(l.Application), l.ContentID, l.TagID, Db(l.Owner));

			table = ds.Tables["Ratings"];
			foreach (RatingItem r in Ratings.Values)
				table.Rows.Add(r.ID, Db(r.Application), r.VotesSum, r.VotesCount);

			table = ds.Tables["Variables"];
			foreach (KeyValuePair<string, string> v in Variables)
			{
				// Splits at the first line break, the reverse of VariableKey: "\nTheme" gives
				// application "" and name "Theme".
				int i = v.Key.IndexOf('\n');
				table.Rows.Add(v.Key.Substring(0, i), v.Key.Substring(i + 1), Db(v.Value));
			}

			// The file is written beside the old one first and then swapped in, so a failed write
			// does not leave a half-written file.
			string directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory))
				Directory.CreateDirectory(directory);
			string temp = path + ".tmp";
			ds.WriteXml(temp, XmlWriteMode.WriteSchema);
			// File.Replace needs an existing target, so the first write moves the temporary file
			// into place instead.
			if (File.Exists(path))
				File.Replace(temp, path, null);
			else
				File.Move(temp, path);
		}

		/// <summary>
		/// A DataRow cannot hold null. DBNull marks a missing value, and Load's helpers map it
		/// back.
		/// </summary>
		private static object Db(object value)
		{
			return value ?? DBNull.Value;
		}

		#endregion

		#region Schema

		private static DataSet CreateDataSet()
		{
			DataSet ds = new DataSet("ContentData");
			ds.Locale = CultureInfo.InvariantCulture;

			AddTable(ds, "Contents", "ID", typeof(Guid), "Application", typeof(string), "ParentID", typeof(Guid), "MimeType", typeof(string),
				"Status", typeof(int), "Owner", typeof(string), "DateCreated", typeof(DateTime), "DateModified", typeof(DateTime),
				"Url", typeof(string), "ItemInfo", typeof(string), "Languages", typeof(string),
				"StreamingProviderName", typeof(string));
			AddTable(ds, "ContentValues", "ContentID", typeof(Guid), "Culture", typeof(string), "Text", typeof(string), "Binary", typeof(byte[]));
			AddTable(ds, "MetaValues", "ContentID", typeof(Guid), "Culture", typeof(string), "Key", typeof(string), "Type", typeof(string), "Value", typeof(string));
			AddTable(ds, "Thumbnails", "ID", typeof(Guid), "ContentID", typeof(Guid), "Content", typeof(byte[]), "Title", typeof(string),
				"MimeType", typeof(string), "Extension", typeof(string), "Width", typeof(int), "Height", typeof(int), "Size", typeof(int),
				"DateCreated", typeof(DateTime), "DateModified", typeof(DateTime));
			AddTable(ds, "Comments", "ID", typeof(Guid), "Application", typeof(string), "ContentID", typeof(Guid), "Text", typeof(string),
				"Author", typeof(string), "Email", typeof(string), "WebSite", typeof(string), "IpAddress", typeof(string),
				"Owner", typeof(string), "Visible", typeof(bool), "DateCreated", typeof(DateTime));
			AddTable(ds, "CommentReads", "CommentID", typeof(Guid), "UserName", typeof(string));
			AddTable(ds, "Categories", "ID", typeof(Guid), "Application", typeof(string), "Name", typeof(string), "ParentID", typeof(Guid),
				"DateCreated", typeof(DateTime), "Owner", typeof(string));
			AddTable(ds, "Tags", "ID", typeof(Guid), "Application", typeof(string), "Name", typeof(string));
			AddTable(ds, "TaggedContents", "Application", typeof(string), "ContentID", typeof(Guid), "TagID", typeof(Guid), "Owner", typeof(string));
			AddTable(ds, "Ratings", "ID", typeof(Guid), "Application", typeof(string), "VotesSum", typeof(int), "VotesCount", typeof(int));
			AddTable(ds, "Variables", "Application", typeof(string), "Name", typeof(string), "Value", typeof(string));
			return ds;
		}

		/// <summary>
		/// The arguments alternate a column name and its Type, and the order in which they are
		/// given is the column order.
		/// </summary>
		private static void AddTable(DataSet ds, string name, params object[] columns)
		{
			DataTable table = ds.Tables.Add(name);
			for (int i = 0; i < columns.Length; i += 2)
				table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
		}

		#endregion

		#region Meta values

		/// <summary>
		/// Names the type of a meta value, so that it is read back with the type it was stored with.
		/// Values of other types are kept as their text.
		/// </summary>
		private static string TypeTag(object value)
		{
			if (value is byte[])
				return "Binary";
			// The type codes listed use their type's name as the tag, such as "Int32" or
			// "DateTime", and FromText matches each of these names. Other types, among them SByte,
			// the unsigned integers and Char, fall to "String" and come back as text. A Guid
			// reports TypeCode.Object and gets its own tag.
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
				case TypeCode.DateTime:
					return value.GetType().Name;
				default:
					return value is Guid ? "Guid" : "String";
			}
		}

		private static string ToText(object value)
		{
			if (value is byte[])
				return Convert.ToBase64String((byte[])value);
			// These are round-trip formats. "o" keeps a date's ticks and kind, and "R" keeps the
			// exact value of a float or double, so 0.1 is written as "0.1" and parses back to the
			// same double.
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is float)
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static object FromText(string type, string text)
		{
			if (text == null)
				return null;
			CultureInfo inv = CultureInfo.InvariantCulture;
			switch (type)
			{
				case "Binary": return Convert.FromBase64String(text);
				case "Boolean": return bool.Parse(text);
				case "Byte": return byte.Parse(text, inv);
				case "Int16": return short.Parse(text, inv);
				case "Int32": return int.Parse(text, inv);
				case "Int64": return long.Parse(text, inv);
				case "Single": return float.Parse(text, inv);
				case "Double": return double.Parse(text, inv);
				case "Decimal": return decimal.Parse(text, inv);
				// RoundtripKind restores the Kind that the "o" format wrote, so a UTC date stays
				// UTC.
				case "DateTime": return DateTime.Parse(text, inv, DateTimeStyles.RoundtripKind);
				case "Guid": return new Guid(text);
				default: return text;
			}
		}

		#endregion
	}
}
