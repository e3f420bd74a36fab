using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Telerik.Caching;
using Telerik.Cms.Engine.SpamProtector;
using Telerik.Security;
using Telerik.Web;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// The module's content provider. It keeps content items, comments, categories, tags,
	/// ratings, thumbnails and variables in memory and writes them, after each change, to an XML
	/// file (by default App_Data/GenericContent.xml of the site; see the "dataFile" attribute).
	/// Providers configured with the same file share it, each seeing only its own records
	/// (its <see cref="Application"/> is its name), except for global variables.
	/// </summary>
	public partial class DefaultContentProvider : ContentProviderBase, IEventExecute
	{
		private const string DefaultDataFile = "GenericContent.xml";

		private ContentStore store;

		/// <summary>
		/// Raised after content items and comments are created, updated or deleted.
		/// </summary>
		public event EventHandler<ExecutedEventArgs> Executed;

		#region Initialization

		/// <summary>
		/// Opens the data file and reads the settings of the base class. The attribute "dataFile"
		/// names the file: a rooted path, an application path ("~/..."), or a path relative to
		/// the site's App_Data folder (the current directory when not hosted).
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			if (config == null)
				throw new ArgumentNullException("config");
			// The store must be open before the base class runs, because it reads the security
			// root variable while it initializes.
			store = ContentStore.Open(GetDataFilePath(config["dataFile"]));
			base.Initialize(name, config);
			InitializeStreaming(GetDataFilePath(config["dataFile"]));
		}

		private static string GetDataFilePath(string file)
		{
			bool hosted = HostingEnvironment.IsHosted;
			if (string.IsNullOrEmpty(file))
				file = DefaultDataFile;
			if (file.StartsWith("~/", StringComparison.Ordinal))
			{
				if (hosted)
					return Path.GetFullPath(HostingEnvironment.MapPath(file));
				file = file.Substring(2);
			}
			string folder = hosted ? Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data") : Directory.GetCurrentDirectory();
			return Path.GetFullPath(Path.IsPathRooted(file) ? file : Path.Combine(folder, file));
		}

		#endregion

		#region Context

		/// <summary>
		/// Gets the name under which the provider's records are stored: the provider's name.
		/// </summary>
		public override string Application
		{
			get { return Name; }
		}

		public override bool SupportsLocalization
		{
			get { return true; }
		}

		public override string GetVariable(string name)
		{
			return GetVariable(name, false);
		}

		/// <summary>
		/// Gets a variable of this provider or, when <paramref name="global"/> is true, one shared
		/// by all providers. Returns null when it is not set.
		/// </summary>
		public override string GetVariable(string name, bool global)
		{
			lock (store)
			{
				string value;
				store.Variables.TryGetValue(ContentStore.VariableKey(global ? null : Name, name), out value);
				return value;
			}
		}

		public override void SetVariable(string name, string value)
		{
			SetVariable(name, value, false);
		}

		/// <summary>
		/// Sets a variable of this provider or, when <paramref name="global"/> is true, one shared
		/// by all providers. A null value removes it.
		/// </summary>
		public override void SetVariable(string name, string value, bool global)
		{
			lock (store)
			{
				string key = ContentStore.VariableKey(global ? null : Name, name);
				if (value == null)
					store.Variables.Remove(key);
				else
					store.Variables[key] = value;
				store.Save();
			}
		}

		#endregion

		#region Content

		public override IContent CreateContent(string mimeType)
		{
			return CreateContent(mimeType, Guid.NewGuid());
		}

		/// <summary>
		/// Creates an item, not yet stored, owned by the current user and in the current culture.
		/// </summary>
		public override IContent CreateContent(string mimeType, Guid id)
		{
			ContentData data = new ContentData();
			data.ID = id == Guid.Empty ? Guid.NewGuid() : id;
			data.Application = Name;
			data.MimeType = mimeType;
			data.Owner = SecurityManager.GetCurrentUserName();
			data.DateCreated = DateTime.Now;
			data.DateModified = data.DateCreated;
			return new ContentItem(this, data, CurrentLanguage);
		}

		/// <summary>
		/// Stores the item. Its URL is set through the URL rewriter service when the provider
		/// has a URL format; the modification date is updated unless the save is silent
		/// (<paramref name="fireEvents"/> false) and the item already exists.
		/// </summary>
		public override void SaveContent(IContent content, bool fireEvents)
		{
			if (content == null)
				throw new ArgumentNullException("content");

			ContentItem item = content as ContentItem;
			if (item == null || item.Provider != this)
				item = CopyContent(content);
			if (item.ID == Guid.Empty)
				item.ID = Guid.NewGuid();
			StreamContent(item);

			// An item saved over a stored one with no URL of its own (Import) keeps the stored URL,
			// so that it does not clash with itself.
			ContentData stored;
			lock (store)
				if (string.IsNullOrEmpty(item.Url) && store.Contents.TryGetValue(item.ID, out stored))
					item.Url = stored.Url;
			// The URL is computed outside the lock: the rewriter service looks the URL up in
			// every provider to keep it unique.
			string url = null;
			if (UrlCacheMode != UrlCacheMode.None && !string.IsNullOrEmpty(UrlRewriteFormat))
			{
				UrlRewriterService service = GetUrlRewriterService(item);
				if (service != null)
					url = service.GetItemUrl(item, false);
			}

			bool created;
			lock (store)
			{
				ContentData existing;
				created = !store.Contents.TryGetValue(item.ID, out existing);
				DateTime now = DateTime.Now;
				ContentData data = item.Data;
				data.Application = Name;
				if (url != null)
					data.Url = url;
				if (created)
				{
					if (data.DateCreated == DateTime.MinValue)
						data.DateCreated = now;
					data.DateModified = now;
					if (string.IsNullOrEmpty(data.Owner))
						data.Owner = SecurityManager.GetCurrentUserName();
				}
				else
				{
					data.DateCreated = existing.DateCreated;
					data.DateModified = fireEvents ? now : existing.DateModified;
				}
				// Languages may have been added twice (the base class's Import adds them itself).
				List<string> languages = new List<string>();
				foreach (string language in data.Languages)
				{
					if (!languages.Contains(language ?? string.Empty))
						languages.Add(language ?? string.Empty);
				}
				data.Languages.Clear();
				data.Languages.AddRange(languages);

				store.Contents[data.ID] = data.Clone();
				store.Save();
			}

			if (!object.ReferenceEquals(item, content))
			{
				content.Url = item.Url;
				IOwnership ownership = content as IOwnership;
				if (ownership != null)
					ownership.Owner = item.Owner;
			}
			if (fireEvents)
				OnExecuted(new ExecutedEventArgs(created ? "CreateContent" : "UpdateContent", item.ID, typeof(IContent), content));
		}

		/// <summary>
		/// Makes an item of this provider from an item of another kind, keeping the stored values
		/// that the other item does not carry.
		/// </summary>
		private ContentItem CopyContent(IContent content)
		{
			ContentItem item;
			lock (store)
			{
				ContentData existing;
				if (content.ID != Guid.Empty && store.Contents.TryGetValue(content.ID, out existing))
					item = new ContentItem(this, existing.Clone(), CurrentLanguage);
				else
					item = (ContentItem)CreateContent(content.MimeType, content.ID);
			}
			if (!string.IsNullOrEmpty(content.Language))
				item.Language = content.Language;
			item.ParentID = content.ParentID;
			item.MimeType = content.MimeType;
			item.Status = content.Status;
			item.ItemInfo = content.ItemInfo;
			item.Url = content.Url;
			item.Content = content.Content;
			foreach (string key in MetaKeys.Keys)
				item.SetMetaData(key, content.GetMetaData(key));
			IOwnership ownership = content as IOwnership;
			if (ownership != null && !string.IsNullOrEmpty(ownership.Owner))
				item.Owner = ownership.Owner;
			return item;
		}

		/// <summary>
		/// Deletes the item together with its comments, tag links, rating and thumbnails.
		/// </summary>
		public override void DeleteContent(IContent content, bool fireEvents)
		{
			if (content == null)
				return;
			Guid id = content.ID;
			DeleteStreamedContent(id);
			lock (store)
			{
				store.Contents.Remove(id);
				List<Guid> comments = new List<Guid>();
				foreach (CommentItem comment in store.Comments.Values)
				{
					if (comment.ContentID == id)
						comments.Add(comment.ID);
				}
				foreach (Guid commentId in comments)
					store.Comments.Remove(commentId);
				store.Links.RemoveAll(delegate(TaggedContentItem link) { return link.ContentID == id && link.Application == Name; });
				store.Thumbnails.RemoveAll(delegate(ThumbnailItem thumbnail) { return thumbnail.ContentID == id; });
				RatingItem rating;
				if (store.Ratings.TryGetValue(id, out rating) && rating.Application == Name)
					store.Ratings.Remove(id);
				store.Save();
			}
			if (fireEvents)
				OnExecuted(new ExecutedEventArgs("DeleteContent", id, typeof(IContent), content));
		}

		/// <summary>
		/// Gets the item in the current culture, or null when there is none with the id.
		/// </summary>
		public override IContent GetContent(Guid id)
		{
			lock (store)
			{
				ContentData data = FindContent(id);
				return data == null ? null : new ContentItem(this, data.Clone(), CurrentLanguage);
			}
		}

		/// <summary>
		/// Gets the item with the id when its <see cref="IContent.ItemInfo"/> equals
		/// <paramref name="itemInfo"/> (case ignored); a null or empty itemInfo does not filter.
		/// </summary>
		public override IContent GetContent(Guid id, string itemInfo)
		{
			IContent item = GetContent(id);
			if (item != null && !string.IsNullOrEmpty(itemInfo) &&
				!ContentQuery.Evaluate(item.ItemInfo, MetaValueTypes.ShortText, SearchCondition.Equal, new object[] { itemInfo }))
				return null;
			return item;
		}

		public override IContent GetContentWithCurrentlLanguage(Guid id)
		{
			return GetContent(id);
		}

		/// <summary>
		/// Gets the item whose stored URL equals <paramref name="url"/>, ignoring case.
		/// </summary>
		public override IContent GetContent(string url)
		{
			if (string.IsNullOrEmpty(url))
				return null;
			lock (store)
			{
				foreach (ContentData data in store.Contents.Values)
				{
					if (data.Application == Name && string.Equals(data.Url, url, StringComparison.OrdinalIgnoreCase))
						return new ContentItem(this, data.Clone(), CurrentLanguage);
				}
			}
			return null;
		}

		public override IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter)
		{
			return GetContent(from, max, sortExp, tagName, status, null, SearchCondition.Equal, parentIDs, filter);
		}

		public override IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, string itemInfo, Guid[] parentIDs, params IMetaSearchInfo[] filter)
		{
			return GetContent(from, max, sortExp, tagName, status, itemInfo, SearchCondition.Equal, parentIDs, filter);
		}

		/// <summary>
		/// Gets the items, in the current culture, that meet every given filter; a null or empty
		/// tag name, status, item info or parent list does not filter. Without a sort expression
		/// the items come in the order they were created.
		/// </summary>
		public override IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, string itemInfo,
			SearchCondition itemInfoCondition, Guid[] parentIDs, params IMetaSearchInfo[] filter)
		{
			lock (store)
			{
				List<ContentItem> found = Query(tagName, Guid.Empty, status, itemInfo, itemInfoCondition, parentIDs, filter);
				found = ContentQuery.Page(ContentQuery.Sort(found, sortExp, GetContentField), from, max);
				List<IContent> result = new List<IContent>(found.Count);
				foreach (ContentItem item in found)
					result.Add(new ContentItem(this, item.Data.Clone(), item.Language));
				return result;
			}
		}

		/// <summary>
		/// Gets the values of the provider's meta fields, in the current culture, of the items
		/// that meet the filter: one <see cref="IMetaData"/> for each value that is set.
		/// </summary>
		public override IList GetMetaData(params IMetaSearchInfo[] filter)
		{
			List<IMetaData> result = new List<IMetaData>();
			lock (store)
			{
				foreach (ContentItem item in Query(null, Guid.Empty, null, null, SearchCondition.Equal, null, filter))
				{
					foreach (IMetaInfo info in MetaKeys.Values)
					{
						object value = item.GetMetaData(info.Key);
						if (value != null)
							result.Add(new MetaDataItem(info, item.ID, value));
					}
				}
			}
			return result;
		}

		public override int ContentCount(ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter)
		{
			return ContentCount(status, parentIDs, Guid.Empty, filter);
		}

		/// <summary>
		/// Counts the items that meet the filters; a tag id of Guid.Empty does not filter.
		/// </summary>
		public override int ContentCount(ContentStatus? status, Guid[] parentIDs, Guid tagId, params IMetaSearchInfo[] filter)
		{
			lock (store)
			{
				return Query(null, tagId, status, null, SearchCondition.Equal, parentIDs, filter).Count;
			}
		}

		/// <summary>
		/// Gets the URL of the item with the provider's content extension, or an empty string
		/// when the item has no URL.
		/// </summary>
		public override string GetUrlWithExtension(IContent content)
		{
			if (content == null || string.IsNullOrEmpty(content.Url))
				return string.Empty;
			return content.Url + ContentExtension;
		}

		/// <summary>
		/// Selects the provider's items, sorted by creation, as views on the stored data (not
		/// copies). Must be called inside the lock.
		/// </summary>
		private List<ContentItem> Query(string tagName, Guid tagId, ContentStatus? status, string itemInfo, SearchCondition itemInfoCondition,
			Guid[] parentIDs, IMetaSearchInfo[] filter)
		{
			List<Guid> tagIds = null;
			if (!string.IsNullOrEmpty(tagName) || tagId != Guid.Empty)
			{
				tagIds = new List<Guid>();
				foreach (TagItem tag in store.Tags)
				{
					if (tag.Application == Name && (tag.ID == tagId ||
						(!string.IsNullOrEmpty(tagName) && string.Equals(tag.TagName, tagName, StringComparison.OrdinalIgnoreCase))))
						tagIds.Add(tag.ID);
				}
			}
			Dictionary<Guid, bool> tagged = null;
			if (tagIds != null)
			{
				tagged = new Dictionary<Guid, bool>();
				foreach (TaggedContentItem link in store.Links)
				{
					if (link.Application == Name && tagIds.Contains(link.TagID))
						tagged[link.ContentID] = true;
				}
			}

			string language = CurrentLanguage;
			List<ContentItem> result = new List<ContentItem>();
			foreach (ContentData data in store.Contents.Values)
			{
				if (data.Application != Name)
					continue;
				if (status.HasValue && data.Status != status.Value)
					continue;
				if (parentIDs != null && parentIDs.Length > 0 && Array.IndexOf(parentIDs, data.ParentID) < 0)
					continue;
				if (tagged != null && !tagged.ContainsKey(data.ID))
					continue;
				if (!string.IsNullOrEmpty(itemInfo) &&
					!ContentQuery.Evaluate(data.ItemInfo, MetaValueTypes.ShortText, itemInfoCondition, new object[] { itemInfo }))
					continue;
				ContentItem item = new ContentItem(this, data, language);
				if (ContentQuery.Matches(item, filter, MetaKeys))
					result.Add(item);
			}
			return ContentQuery.Sort(result, "DateCreated", GetContentField);
		}

		private object GetContentField(ContentItem item, string key)
		{
			return ContentQuery.GetField(item, key, MetaKeys);
		}

		private ContentData FindContent(Guid id)
		{
			ContentData data;
			if (store.Contents.TryGetValue(id, out data) && data.Application == Name)
				return data;
			return null;
		}

		/// <summary>
		/// The culture of the items handed out: the default culture (empty name) unless the
		/// provider is localized and the current culture is another one.
		/// </summary>
		private string CurrentLanguage
		{
			get { return GetCurrentCulture().Name; }
		}

		#endregion

		#region Thumbnails

		/// <summary>
		/// Adds a thumbnail to the item and stores it at once, after removing the item's other
		/// thumbnails when <paramref name="deleteExistingThumbnails"/> is true.
		/// </summary>
		public override IThumbnail AddThumbnail(IContent content, byte[] thumbData, string mimeType, string extension, string name, bool deleteExistingThumbnails)
		{
			if (content == null)
				throw new ArgumentNullException("content");
			// The item's list is read before the store changes, so it is not loaded with the new
			// thumbnail already in it.
			IList list = content is ContentItem ? content.Thumbnails : null;

			ThumbnailItem thumbnail = new ThumbnailItem(this);
			thumbnail.ID = Guid.NewGuid();
			thumbnail.ContentID = content.ID;
			thumbnail.Content = thumbData;
			thumbnail.MIMEType = mimeType;
			thumbnail.Extension = extension;
			thumbnail.Title = name;
			thumbnail.Size = thumbData == null ? 0 : thumbData.Length;
			thumbnail.DateCreated = DateTime.Now;
			thumbnail.DateModified = thumbnail.DateCreated;

			lock (store)
			{
				if (deleteExistingThumbnails)
					store.Thumbnails.RemoveAll(delegate(ThumbnailItem t) { return t.ContentID == thumbnail.ContentID; });
				store.Thumbnails.Add(thumbnail.Clone(null));
				store.Save();
			}

			if (list != null)
			{
				if (deleteExistingThumbnails)
					list.Clear();
				list.Add(thumbnail);
			}
			return thumbnail;
		}

		/// <summary>
		/// Stores the changes of a thumbnail added with <see cref="AddThumbnail"/>.
		/// </summary>
		public override void SaveThumbnail(IThumbnail thumbnail)
		{
			if (thumbnail == null)
				throw new ArgumentNullException("thumbnail");
			lock (store)
			{
				int index = store.Thumbnails.FindIndex(delegate(ThumbnailItem t) { return t.ID == thumbnail.ID; });
				ThumbnailItem own = thumbnail as ThumbnailItem;
				if (index < 0 && own == null)
					throw new ArgumentException("The thumbnail was not added through this provider.", "thumbnail");

				ThumbnailItem stored = new ThumbnailItem(null);
				stored.ContentID = own != null ? own.ContentID : store.Thumbnails[index].ContentID;
				stored.ID = thumbnail.ID;
				stored.Content = thumbnail.Content;
				stored.Title = thumbnail.Title;
				stored.MIMEType = thumbnail.MIMEType;
				stored.Extension = thumbnail.Extension;
				stored.Width = thumbnail.Width;
				stored.Height = thumbnail.Height;
				stored.Size = thumbnail.Size;
				stored.DateCreated = thumbnail.DateCreated;
				stored.DateModified = DateTime.Now;
				thumbnail.DateModified = stored.DateModified;
				if (index < 0)
					store.Thumbnails.Add(stored);
				else
					store.Thumbnails[index] = stored;
				store.Save();
			}
		}

		internal List<IThumbnail> LoadThumbnails(Guid contentId)
		{
			List<IThumbnail> result = new List<IThumbnail>();
			lock (store)
			{
				foreach (ThumbnailItem thumbnail in store.Thumbnails)
				{
					if (thumbnail.ContentID == contentId)
						result.Add(thumbnail.Clone(this));
				}
			}
			return result;
		}

		internal string GetThumbnailUrl(Guid contentId)
		{
			lock (store)
			{
				ContentData data = FindContent(contentId);
				if (data == null || string.IsNullOrEmpty(data.Url))
					return string.Empty;
				return data.Url + ThumbnailExtension;
			}
		}

		#endregion

		#region Comments

		/// <summary>
		/// Creates a comment on the item, not yet stored, owned by the current user; it is visible
		/// unless comments are moderated.
		/// </summary>
		public override IComment CreateComment(IContent item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			CommentItem comment = new CommentItem(this, Guid.NewGuid());
			comment.Application = Name;
			comment.ContentID = item.ID;
			comment.DateCreated = DateTime.Now;
			comment.Owner = SecurityManager.GetCurrentUserName();
			comment.Visible = !CommentsModeration;
			return comment;
		}

		public override void SaveComment(IComment comment)
		{
			if (comment == null)
				throw new ArgumentNullException("comment");
			CommentItem item = comment as CommentItem;
			bool created;
			lock (store)
			{
				CommentItem stored;
				created = !store.Comments.TryGetValue(comment.ID, out stored);
				if (item == null)
				{
					// A comment of another kind can only update a stored one.
					if (created)
						throw new ArgumentException("The comment was not created by this provider.", "comment");
					item = stored.Clone(this);
					item.Text = comment.Text;
					item.Author = comment.Author;
					item.Email = comment.Email;
					item.WebSite = comment.WebSite;
					item.IpAddress = comment.IpAddress;
					item.Owner = comment.Owner;
					item.Visible = comment.Visible;
				}
				store.Comments[item.ID] = item.Clone(null);
				store.Save();
			}
			OnExecuted(new CommentExecutedEventArgs(created ? "CreateComment" : "UpdateComment", item.ID, item.ContentID, typeof(IContent), comment));
		}

		public override void DeleteComment(Guid ID)
		{
			IComment comment = GetComment(ID);
			if (comment != null)
				DeleteComment(comment);
		}

		public override void DeleteComment(IComment comment)
		{
			if (comment == null)
				return;
			CommentItem stored;
			lock (store)
			{
				if (!store.Comments.TryGetValue(comment.ID, out stored) || stored.Application != Name)
					return;
				store.Comments.Remove(comment.ID);
				store.Save();
			}
			OnExecuted(new CommentExecutedEventArgs("DeleteComment", comment.ID, stored.ContentID, typeof(IContent), comment));
		}

		public override IComment GetComment(Guid ID)
		{
			lock (store)
			{
				CommentItem comment;
				if (store.Comments.TryGetValue(ID, out comment) && comment.Application == Name)
					return comment.Clone(this);
				return null;
			}
		}

		/// <summary>
		/// Gets the comments of the item; only the visible ones when <paramref name="showVisible"/>
		/// is true. Without a sort expression they come oldest first.
		/// </summary>
		public override IList GetComments(Guid itemId, bool showVisible, string sortExp)
		{
			return SelectComments(delegate(CommentItem c) { return c.ContentID == itemId && (!showVisible || c.Visible); }, sortExp, 0, 0);
		}

		/// <summary>
		/// Gets the comments of the item and counts those among them that the user has not read.
		/// </summary>
		public override IList GetComments(Guid itemId, bool showVisible, string sortExp, string userName, out int unreadComments)
		{
			IList comments = GetComments(itemId, showVisible, sortExp);
			unreadComments = 0;
			foreach (IComment comment in comments)
			{
				if (!comment.IsReadByUser(userName))
					unreadComments++;
			}
			return comments;
		}

		public override IList GetComments(string sortExp, int startRowIndex, int maximumRows)
		{
			return SelectComments(delegate(CommentItem c) { return true; }, sortExp, startRowIndex, maximumRows);
		}

		/// <summary>
		/// Gets the comments that meet the filter. It is made of parts ended by ";":
		/// "ParentID:&lt;guid&gt;" keeps the comments of that item, "GroupID:&lt;guid&gt;" those of
		/// the items whose parent is that id, and "&lt;Field&gt;:&lt;words&gt;" those whose field
		/// (Text, Author, Email, WebSite, IpAddress or Owner; any of them for another name)
		/// contains every word, ignoring case.
		/// </summary>
		public override IList GetComments(string sortExp, int startRowIndex, int maximumRows, string filterExp)
		{
			Guid? parentId = null;
			Guid? groupId = null;
			List<KeyValuePair<string, string[]>> searches = new List<KeyValuePair<string, string[]>>();
			if (!string.IsNullOrEmpty(filterExp))
			{
				foreach (string part in filterExp.Split(';'))
				{
					int colon = part.IndexOf(':');
					if (colon < 0)
						continue;
					string field = part.Substring(0, colon).Trim();
					string value = part.Substring(colon + 1).Trim();
					if (string.Equals(field, "ParentID", StringComparison.OrdinalIgnoreCase))
						parentId = ParseGuid(value);
					else if (string.Equals(field, "GroupID", StringComparison.OrdinalIgnoreCase))
						groupId = ParseGuid(value);
					else
						searches.Add(new KeyValuePair<string, string[]>(field, value.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)));
				}
			}

			return SelectComments(delegate(CommentItem c)
			{
				if (parentId.HasValue && c.ContentID != parentId.Value)
					return false;
				if (groupId.HasValue)
				{
					ContentData content = FindContent(c.ContentID);
					if (content == null || content.ParentID != groupId.Value)
						return false;
				}
				foreach (KeyValuePair<string, string[]> search in searches)
				{
					if (!CommentContains(c, search.Key, search.Value))
						return false;
				}
				return true;
			}, sortExp, startRowIndex, maximumRows);
		}

		private static Guid ParseGuid(string value)
		{
			try
			{
				return new Guid(value);
			}
			catch (FormatException)
			{
				// An id that cannot be read matches no comment.
				return new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
			}
		}

		private static bool CommentContains(CommentItem comment, string field, string[] words)
		{
			string[] fields = { "Text", "Author", "Email", "WebSite", "IpAddress", "Owner" };
			foreach (string name in fields)
			{
				if (string.Equals(name, field, StringComparison.OrdinalIgnoreCase))
				{
					fields = new string[] { name };
					break;
				}
			}
			foreach (string word in words)
			{
				bool found = false;
				foreach (string name in fields)
				{
					string text = (string)ContentQuery.GetField(comment, name);
					if (text != null && text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0)
					{
						found = true;
						break;
					}
				}
				if (!found)
					return false;
			}
			return true;
		}

		private IList SelectComments(Func<CommentItem, bool> match, string sortExp, int from, int max)
		{
			lock (store)
			{
				List<CommentItem> found = new List<CommentItem>();
				foreach (CommentItem comment in store.Comments.Values)
				{
					if (comment.Application == Name && match(comment))
						found.Add(comment);
				}
				found = ContentQuery.Sort(found, "DateCreated", ContentQuery.GetField);
				found = ContentQuery.Page(ContentQuery.Sort(found, sortExp, ContentQuery.GetField), from, max);
				List<IComment> result = new List<IComment>(found.Count);
				foreach (CommentItem comment in found)
					result.Add(comment.Clone(this));
				return result;
			}
		}

		public override void MarkCommentAsRead(IComment comment, string userName)
		{
			MarkComments(new IComment[] { comment }, userName, true);
		}

		public override void MarkCommentsAsRead(IList<IComment> comments, string userName)
		{
			MarkComments(comments, userName, true);
		}

		public override void MarkCommentAsUnread(IComment comment, string userName)
		{
			MarkComments(new IComment[] { comment }, userName, false);
		}

		public override void MarkCommentsAsUnread(IList<IComment> comments, string userName)
		{
			MarkComments(comments, userName, false);
		}

		/// <summary>
		/// Records that the user has (or has not) read the comments. An empty user name stands
		/// for the current user.
		/// </summary>
		private void MarkComments(IList<IComment> comments, string userName, bool read)
		{
			if (comments == null)
				return;
			if (string.IsNullOrEmpty(userName))
				userName = SecurityManager.GetCurrentUserName();
			lock (store)
			{
				foreach (IComment comment in comments)
				{
					if (comment == null)
						continue;
					CommentItem stored;
					if (store.Comments.TryGetValue(comment.ID, out stored))
						Mark(stored, userName, read);
					CommentItem own = comment as CommentItem;
					if (own != null)
						Mark(own, userName, read);
				}
				store.Save();
			}
		}

		private static void Mark(CommentItem comment, string userName, bool read)
		{
			if (read)
				comment.ReadBy.Add(userName);
			else
				comment.ReadBy.Remove(userName);
		}

		#endregion

		#region Categories

		public override ICategory CreateCategory()
		{
			return CreateCategory(null);
		}

		/// <summary>
		/// Creates a category, not yet stored, owned by the current user.
		/// </summary>
		public override ICategory CreateCategory(string categoryName)
		{
			CategoryItem category = new CategoryItem();
			category.ID = Guid.NewGuid();
			category.Application = Name;
			category.CategoryName = categoryName;
			category.DateCreated = DateTime.Now;
			category.Owner = SecurityManager.GetCurrentUserName();
			return category;
		}

		public override void SaveCategory(ICategory category)
		{
			if (category == null)
				throw new ArgumentNullException("category");
			lock (store)
			{
				CategoryItem stored;
				store.Categories.TryGetValue(category.ID, out stored);
				CategoryItem item = new CategoryItem();
				item.ID = category.ID == Guid.Empty ? Guid.NewGuid() : category.ID;
				category.ID = item.ID;
				item.Application = Name;
				item.CategoryName = category.CategoryName;
				item.ParentCategoryID = category.ParentCategoryID;
				item.DateCreated = stored != null ? stored.DateCreated : (category.DateCreated == DateTime.MinValue ? DateTime.Now : category.DateCreated);
				IOwnership ownership = category as IOwnership;
				item.Owner = ownership != null ? ownership.Owner : (stored != null ? stored.Owner : SecurityManager.GetCurrentUserName());
				store.Categories[item.ID] = item;
				store.Save();
			}
		}

		public override void DeleteCategory(ICategory category)
		{
			if (category != null)
				DeleteCategory(category.ID);
		}

		/// <summary>
		/// Deletes the category and the categories under it.
		/// </summary>
		public override void DeleteCategory(Guid categoryId)
		{
			lock (store)
			{
				CategoryItem root = FindCategory(categoryId);
				if (root == null)
					return;
				foreach (CategoryItem category in CategoryTree(root))
					store.Categories.Remove(category.ID);
				store.Save();
			}
		}

		public override ICategory GetCategory(Guid categoryId)
		{
			lock (store)
			{
				CategoryItem category = FindCategory(categoryId);
				return category == null ? null : category.Clone();
			}
		}

		/// <summary>
		/// Gets the category with the name, ignoring case, or null.
		/// </summary>
		public override ICategory GetCategory(string categoryName)
		{
			if (categoryName == null)
				return null;
			lock (store)
			{
				foreach (CategoryItem category in store.Categories.Values)
				{
					if (category.Application == Name && string.Equals(category.CategoryName, categoryName, StringComparison.OrdinalIgnoreCase))
						return category.Clone();
				}
				return null;
			}
		}

		public override IList GetCategories(int from, int max, string sortExp)
		{
			return GetCategories(from, max, sortExp, false, true);
		}

		/// <summary>
		/// Gets the categories, sorted and paged. With <paramref name="calculateContentCount"/> each
		/// carries the number of items (of any status) whose "Category" meta value names it, and
		/// categories without items are left out unless <paramref name="inlcudeZeroContentCategories"/>.
		/// </summary>
		public override IList GetCategories(int from, int max, string sortExp, bool calculateContentCount, bool inlcudeZeroContentCategories)
		{
			lock (store)
			{
				Dictionary<string, int> counts = null;
				if (calculateContentCount)
				{
					counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
					string language = CurrentLanguage;
					foreach (ContentData data in store.Contents.Values)
					{
						if (data.Application != Name)
							continue;
						object value = new ContentItem(this, data, language).GetMetaData("Category");
						string name = value == null ? null : value.ToString();
						if (!string.IsNullOrEmpty(name))
						{
							int count;
							counts.TryGetValue(name, out count);
							counts[name] = count + 1;
						}
					}
				}

				List<ICategory> result = new List<ICategory>();
				foreach (CategoryItem category in SortedCategories())
				{
					CategoryItem copy = category.Clone();
					if (counts != null)
					{
						int count;
						counts.TryGetValue(copy.CategoryName ?? string.Empty, out count);
						if (count == 0 && !inlcudeZeroContentCategories)
							continue;
						copy.ContentCount = count;
					}
					result.Add(copy);
				}
				return ContentQuery.Page(ContentQuery.Sort(result, sortExp, ContentQuery.GetField), from, max);
			}
		}

		/// <summary>
		/// Gets the categories of the owner (ignoring case), sorted by name; an empty owner gets
		/// all.
		/// </summary>
		public override IList GetCategories(string owner)
		{
			lock (store)
			{
				List<ICategory> result = new List<ICategory>();
				foreach (CategoryItem category in SortedCategories())
				{
					if (string.IsNullOrEmpty(owner) || string.Equals(category.Owner, owner, StringComparison.OrdinalIgnoreCase))
						result.Add(category.Clone());
				}
				return ContentQuery.Sort(result, "CategoryName", ContentQuery.GetField);
			}
		}

		/// <summary>
		/// Renames the category with the id, or creates it with that id and name when there is
		/// none.
		/// </summary>
		public override void UpdateCategory(Guid categoryId, string categoryName)
		{
			ICategory category = GetCategory(categoryId);
			if (category == null)
			{
				category = CreateCategory(categoryName);
				category.ID = categoryId;
			}
			category.CategoryName = categoryName;
			SaveCategory(category);
		}

		/// <summary>
		/// Gets the category followed by all the categories under it, each followed by its own
		/// (children by name). Null, or a category that is not stored, gives an empty list.
		/// </summary>
		public override IList GetCategoriesTree(ICategory rootCategory)
		{
			List<ICategory> result = new List<ICategory>();
			if (rootCategory == null)
				return result;
			lock (store)
			{
				CategoryItem root = FindCategory(rootCategory.ID);
				if (root != null)
				{
					foreach (CategoryItem category in CategoryTree(root))
						result.Add(category.Clone());
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the category followed by its parent, the parent's parent and so on up to the top.
		/// Null, or a category that is not stored, gives an empty list.
		/// </summary>
		public override IList GetCategoriesTreeReverse(ICategory childCategory)
		{
			List<ICategory> result = new List<ICategory>();
			if (childCategory == null)
				return result;
			lock (store)
			{
				List<Guid> seen = new List<Guid>();
				CategoryItem category = FindCategory(childCategory.ID);
				while (category != null && !seen.Contains(category.ID))
				{
					seen.Add(category.ID);
					result.Add(category.Clone());
					category = FindCategory(category.ParentCategoryID);
				}
			}
			return result;
		}

		private CategoryItem FindCategory(Guid id)
		{
			CategoryItem category;
			if (id != Guid.Empty && store.Categories.TryGetValue(id, out category) && category.Application == Name)
				return category;
			return null;
		}

		/// <summary>
		/// The provider's categories in the order they were created.
		/// </summary>
		private List<CategoryItem> SortedCategories()
		{
			List<CategoryItem> list = new List<CategoryItem>();
			foreach (CategoryItem category in store.Categories.Values)
			{
				if (category.Application == Name)
					list.Add(category);
			}
			return ContentQuery.Sort(list, "DateCreated", ContentQuery.GetField);
		}

		/// <summary>
		/// The category and its descendants, depth first; a category is never listed twice, even
		/// when the parent links form a loop.
		/// </summary>
		private List<CategoryItem> CategoryTree(CategoryItem root)
		{
			List<CategoryItem> all = ContentQuery.Sort(SortedCategories(), "CategoryName", ContentQuery.GetField);
			List<CategoryItem> result = new List<CategoryItem>();
			AddSubtree(root, all, result);
			return result;
		}

		private static void AddSubtree(CategoryItem category, List<CategoryItem> all, List<CategoryItem> result)
		{
			if (result.Contains(category))
				return;
			result.Add(category);
			foreach (CategoryItem child in all)
			{
				if (child.ParentCategoryID == category.ID)
					AddSubtree(child, all, result);
			}
		}

		#endregion

		#region Tags

		public override ITag CreateTag()
		{
			return CreateTag(null);
		}

		/// <summary>
		/// Creates a tag, not yet stored.
		/// </summary>
		public override ITag CreateTag(string tagName)
		{
			TagItem tag = new TagItem();
			tag.ID = Guid.NewGuid();
			tag.Application = Name;
			tag.TagName = tagName;
			return tag;
		}

		public override void SaveTag(ITag tag)
		{
			if (tag == null)
				throw new ArgumentNullException("tag");
			lock (store)
			{
				if (tag.ID == Guid.Empty)
					tag.ID = Guid.NewGuid();
				TagItem item = new TagItem();
				item.ID = tag.ID;
				item.Application = Name;
				item.TagName = tag.TagName;
				int index = store.Tags.FindIndex(delegate(TagItem t) { return t.ID == item.ID; });
				if (index < 0)
					store.Tags.Add(item);
				else
					store.Tags[index] = item;
				store.Save();
			}
		}

		public override void TagContent(Guid contentId, List<string> tags)
		{
			TagContent(contentId, tags, SecurityManager.GetCurrentUserName());
		}

		/// <summary>
		/// Makes the tags the item's whole set of tags, creating the tags that do not exist (names
		/// compare without regard to case). New links get the owner; kept ones keep theirs. A null
		/// list changes nothing.
		/// </summary>
		public override void TagContent(Guid contentId, List<string> tags, string owner)
		{
			if (tags == null)
				return;
			lock (store)
			{
				List<Guid> wanted = new List<Guid>();
				foreach (string text in tags)
				{
					string name = text == null ? string.Empty : text.Trim();
					if (name.Length == 0)
						continue;
					TagItem tag = store.Tags.Find(delegate(TagItem t)
					{
						return t.Application == Name && string.Equals(t.TagName, name, StringComparison.OrdinalIgnoreCase);
					});
					if (tag == null)
					{
						tag = (TagItem)CreateTag(name);
						store.Tags.Add(tag);
					}
					if (!wanted.Contains(tag.ID))
						wanted.Add(tag.ID);
				}

				store.Links.RemoveAll(delegate(TaggedContentItem link)
				{
					return link.Application == Name && link.ContentID == contentId && !wanted.Contains(link.TagID);
				});
				foreach (Guid tagId in wanted)
				{
					bool linked = store.Links.Exists(delegate(TaggedContentItem link)
					{
						return link.Application == Name && link.ContentID == contentId && link.TagID == tagId;
					});
					if (!linked)
					{
						TaggedContentItem link = new TaggedContentItem();
						link.Application = Name;
						link.ContentID = contentId;
						link.TagID = tagId;
						link.Owner = owner;
						store.Links.Add(link);
					}
				}
				store.Save();
			}
		}

		public override void DetachTagsFromContent(Guid contentId)
		{
			lock (store)
			{
				store.Links.RemoveAll(delegate(TaggedContentItem link) { return link.Application == Name && link.ContentID == contentId; });
				store.Save();
			}
		}

		public override ITag GetTag(Guid tagId)
		{
			lock (store)
			{
				List<ITag> tags = ListTags(null, true, delegate(TagItem t) { return t.ID == tagId; });
				return tags.Count == 0 ? null : tags[0];
			}
		}

		/// <summary>
		/// Gets the tag with the name, ignoring case, or null.
		/// </summary>
		public override ITag GetTag(string tagName)
		{
			lock (store)
			{
				List<ITag> tags = ListTags(null, true, delegate(TagItem t) { return string.Equals(t.TagName, tagName, StringComparison.OrdinalIgnoreCase); });
				return tags.Count == 0 ? null : tags[0];
			}
		}

		public override IList GetTags()
		{
			return GetTags(0, 0, null);
		}

		public override IList GetTags(string sortExpression)
		{
			return GetTags(0, 0, sortExpression);
		}

		/// <summary>
		/// Gets all the tags, sorted and paged; without a sort expression in the order they were
		/// created.
		/// </summary>
		public override IList GetTags(int startIndex, int maximumRows, string sortExpression)
		{
			lock (store)
			{
				List<ITag> tags = ListTags(null, true, null);
				return ContentQuery.Page(ContentQuery.Sort(tags, sortExpression, ContentQuery.GetField), startIndex, maximumRows);
			}
		}

		/// <summary>
		/// Gets the tags that the owner (ignoring case) has put on items, with the number of items
		/// the owner tagged; an empty owner gets every tag with all its items. Tags on no item are
		/// included only with <paramref name="incldueZeroContentTags"/> and an empty owner.
		/// </summary>
		public override IList GetTags(string owner, string sortExpression, bool incldueZeroContentTags)
		{
			lock (store)
			{
				return ContentQuery.Sort(ListTags(owner, incldueZeroContentTags, null), sortExpression, ContentQuery.GetField);
			}
		}

		/// <summary>
		/// Gets the tags of the item.
		/// </summary>
		public override IList GetTags(Guid contentId)
		{
			lock (store)
			{
				List<Guid> ids = new List<Guid>();
				foreach (TaggedContentItem link in store.Links)
				{
					if (link.Application == Name && link.ContentID == contentId)
						ids.Add(link.TagID);
				}
				return ListTags(null, true, delegate(TagItem t) { return ids.Contains(t.ID); });
			}
		}

		public override void DeleteTag(ITag tag)
		{
			if (tag != null)
				DeleteTag(tag.ID);
		}

		/// <summary>
		/// Deletes the tag and its links to items.
		/// </summary>
		public override void DeleteTag(Guid tagId)
		{
			lock (store)
			{
				store.Tags.RemoveAll(delegate(TagItem t) { return t.Application == Name && t.ID == tagId; });
				store.Links.RemoveAll(delegate(TaggedContentItem link) { return link.Application == Name && link.TagID == tagId; });
				store.Save();
			}
		}

		/// <summary>
		/// Copies of the provider's tags (in the order created) with their links, counted for the
		/// owner when one is given. Must be called inside the lock.
		/// </summary>
		private List<ITag> ListTags(string owner, bool includeZero, Func<TagItem, bool> match)
		{
			List<ITag> result = new List<ITag>();
			foreach (TagItem tag in store.Tags)
			{
				if (tag.Application != Name || (match != null && !match(tag)))
					continue;
				List<ITaggedContent> links = new List<ITaggedContent>();
				foreach (TaggedContentItem link in store.Links)
				{
					if (link.Application == Name && link.TagID == tag.ID &&
						(string.IsNullOrEmpty(owner) || string.Equals(link.Owner, owner, StringComparison.OrdinalIgnoreCase)))
						links.Add(link.Clone());
				}
				if (links.Count == 0 && (!includeZero || !string.IsNullOrEmpty(owner)))
					continue;
				result.Add(tag.Clone(links));
			}
			return result;
		}

		#endregion

		#region Ratings

		/// <summary>
		/// Creates an empty rating for the item, not yet stored.
		/// </summary>
		public override IRating CreateRating(Guid itemId)
		{
			RatingItem rating = new RatingItem();
			rating.ID = itemId;
			rating.Application = Name;
			return rating;
		}

		public override void SaveRating(IRating rating)
		{
			if (rating == null)
				throw new ArgumentNullException("rating");
			lock (store)
			{
				RatingItem item = new RatingItem();
				item.ID = rating.ID;
				item.Application = Name;
				item.VotesSum = rating.VotesSum;
				item.VotesCount = rating.VotesCount;
				store.Ratings[item.ID] = item;
				store.Save();
			}
		}

		/// <summary>
		/// Gets the rating of the item, or null when it has none.
		/// </summary>
		public override IRating GetRating(Guid itemId)
		{
			lock (store)
			{
				RatingItem rating;
				if (store.Ratings.TryGetValue(itemId, out rating) && rating.Application == Name)
					return rating.Clone();
				return null;
			}
		}

		public override void DeleteRating(IRating rating)
		{
			if (rating != null)
				DeleteRating(rating.ID);
		}

		public override void DeleteRating(Guid itemId)
		{
			lock (store)
			{
				RatingItem rating;
				if (store.Ratings.TryGetValue(itemId, out rating) && rating.Application == Name)
				{
					store.Ratings.Remove(itemId);
					store.Save();
				}
			}
		}

		#endregion

		#region Bulk methods

		/// <summary>
		/// Applies the change to each item of the list that is a <typeparamref name="T"/> and
		/// saves it (content items, comments, categories, tags, ratings or thumbnails).
		/// </summary>
		public override void BulkUpdate<T>(IList list, Predicate<T> predicate)
		{
			BulkUpdate<T>(list, null, predicate);
		}

		/// <summary>
		/// For each item of the list that is a <typeparamref name="T"/> and for which
		/// <paramref name="update"/> (when given) returns true, applies the change and saves it.
		/// </summary>
		public override void BulkUpdate<T>(IList list, IsForUpdate<T> update, Predicate<T> predicate)
		{
			if (list == null)
				return;
			foreach (object entry in new ArrayList(list))
			{
				if (!(entry is T))
					continue;
				T item = (T)entry;
				if (update != null && !update(item))
					continue;
				if (predicate != null)
					predicate(item);
				Save(entry);
			}
		}

		/// <summary>
		/// Deletes each item of the list.
		/// </summary>
		public override void BulkDelete(IList list)
		{
			if (list == null)
				return;
			foreach (object entry in new ArrayList(list))
				Delete(entry);
		}

		/// <summary>
		/// Deletes each item of the list that is a <typeparamref name="T"/> and for which
		/// <paramref name="update"/> returns true.
		/// </summary>
		public override void BulkDelete<T>(IList list, IsForUpdate<T> update)
		{
			if (list == null)
				return;
			foreach (object entry in new ArrayList(list))
			{
				if (entry is T && (update == null || update((T)entry)))
					Delete(entry);
			}
		}

		/// <summary>
		/// Reports the comments as spam to the configured spam protector and hides them.
		/// </summary>
		public override void BulkSpam(List<IComment> comments)
		{
			if (comments == null)
				return;
			using (Protector protector = new Protector())
			{
				foreach (IComment comment in comments)
				{
					if (comment == null)
						continue;
					protector.SubmitSpam(comment.WebSite, comment.Author, comment.Text);
					comment.Visible = false;
					SaveComment(comment);
				}
			}
		}

		private void Save(object entry)
		{
			if (entry is IContent)
				SaveContent((IContent)entry, true);
			else if (entry is IComment)
				SaveComment((IComment)entry);
			else if (entry is ICategory)
				SaveCategory((ICategory)entry);
			else if (entry is ITag)
				SaveTag((ITag)entry);
			else if (entry is IRating)
				SaveRating((IRating)entry);
			else if (entry is IThumbnail)
				SaveThumbnail((IThumbnail)entry);
		}

		private void Delete(object entry)
		{
			if (entry is IContent)
				DeleteContent((IContent)entry, true);
			else if (entry is IComment)
				DeleteComment((IComment)entry);
			else if (entry is ICategory)
				DeleteCategory((ICategory)entry);
			else if (entry is ITag)
				DeleteTag((ITag)entry);
			else if (entry is IRating)
				DeleteRating((IRating)entry);
		}

		#endregion

		#region Events

		/// <summary>
		/// Raises <see cref="Executed"/> and tells the cache dependencies of the module that the
		/// item has changed. Called outside the lock.
		/// </summary>
		private void OnExecuted(ExecutedEventArgs e)
		{
			EventHandler<ExecutedEventArgs> handler = Executed;
			if (handler != null)
				handler(this, e);
			CacheDependencyHandler.Current.Notify(this, e);
		}

		#endregion
	}
}
