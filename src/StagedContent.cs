using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration.Provider;

using Telerik.Security;
using Telerik.Versioning;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Engine
{
    /// <summary>
    /// Represents a staged content item. Contains the data of a content item that is being edited and will be saved to a content store.
    /// The staged content can be created from a version item or copied from another content item, and it can be published
    /// back either to a content item or to a version item.
    /// </summary>
    [Serializable]
    public sealed class StagedContent : IDynamicLinkContainer, IContent, IOwnership
    {
        #region Fields


        private Guid id;
		private Guid parentId;
		private string mimeType;
        private string providerName;
		private object content;
        private IContent orgContObj;
        private string owner;
        private bool locked;
        private string modifier;
        private string language;
        private Guid workflowInstanceId;
        private ContentStatus status;
        private string itemInfo;
        private string applicationName;
        private bool containsRelativeLinks;
        private string url;
        private string thumbnailUrl;

        // Allow editing of the Content to be delayed if needed. This benefits
        // both normal editors and streaming providers which want to store the 
        // content separately
        private bool lazyLoadContent;

        // Used for meta data.
        private Dictionary<string, object> metaData = new Dictionary<string,object>();
        #endregion

        #region Constructors
        #region Public

        /// <summary>
        /// Initializes a new instance of the StagedContent class for the specified version item, using the specified provider.
        /// </summary>
        /// <param name="item">the item to load the data from</param>
        /// <param name="provider">the provider used to load the item</param>
        public StagedContent(IVersionItem item, ContentProviderBase provider)
            : this(item, provider, false)
        {}

        /// <summary>
        /// Copy constructor that doesn't affect the source content.
        /// </summary>
        /// <param name="content">The content to copy the data from.</param>
        public StagedContent(IContent content)
        {
            // Call static method to fill in the properties.
            if (content == null)
                throw new ArgumentNullException("content");

            // Copy sets ID only when the target's ID is Guid.Empty, so this new instance takes the
            // source ID.
            StagedContent.Copy(content, this);
            this.orgContObj = content;
        }

        /// <summary>
        /// Initializes a new instance of the StagedContent class for the specified version item, using the specified provider.
        /// </summary>
        /// <param name="item">the item to load the data from</param>
        /// <param name="provider">the provider used to load the item</param>
        /// <param name="lazyLoadContent">if set to <c>true</c> the content is loaded when it is first requested.</param>
        public StagedContent(IVersionItem item, ContentProviderBase provider, bool lazyLoadContent)
        {
            // Kept so the Content getter knows to fetch the "Content" entry from version storage
            // on first read; when true only the non-binary data is loaded now.
            this.lazyLoadContent = lazyLoadContent; // preserve for later.

            // The data array is chosen from item before the null check below, so a null item fails
            // here with a NullReferenceException rather than the ArgumentNullException.
            IVersionData[] data = lazyLoadContent ? item.NonBinaryData : item.Data;

            if (item == null)
                throw new ArgumentNullException("item");
            if (provider == null)
                throw new ArgumentNullException("provider");

            // The live content item is looked up by the version's ID; it may be null, and every
            // later use of orgContObj is guarded for that.
            this.orgContObj = provider.GetContent(item.ID);

            if (this.orgContObj is IOwnership)
            {
                this.owner = ((IOwnership)this.orgContObj).Owner;
            }
            // set the fields from the IVersionItem
            this.id = item.ID;
            this.providerName = provider.Name;
            this.mimeType = (string)GetData(data, "MimeType");

            if (!lazyLoadContent)
            {
                this.content = GetData(data, "Content");
            }

            object objValue = GetData(data, "WorkflowInstanceId");
            if (objValue != null)
            {
                this.workflowInstanceId = (Guid)objValue;
            }

            objValue = GetData(data, "ParentID");
            if (objValue != null)
                this.parentId = (Guid)objValue;

            // ItemInfo doubles as a marker: when the version stores none, the parent ID is taken
            // from the live item instead of the version data.
            objValue = GetData(data, "ItemInfo");

            if (objValue != null)
            {
                this.itemInfo = (string)objValue;
            }
            else
            {
                if (this.orgContObj != null)
                    this.parentId = this.orgContObj.ParentID;
            }

            if (this.orgContObj != null)
            {
                this.url = this.orgContObj.Url;
                this.thumbnailUrl = this.orgContObj.ThumbnailUrl;
            }


            objValue = GetData(data, "ApplicationName");
            if (objValue != null)
            {
                this.applicationName = (string)objValue;
            }
            else
            {
                this.applicationName = String.Empty;
            }

            // A version without this entry is treated as containing relative links, so link
            // processing still runs on older data.
            objValue = GetData(data, "ContainsRelativeLinks");
            if (objValue != null)
            {
                this.containsRelativeLinks = (bool)objValue;
            }
            else
            {
                this.containsRelativeLinks = true;
            }

            this.locked = item.Locked;
            this.modifier = item.Modifier;
            this.language = item.Culture.Name;
            if (this.orgContObj != null)
                this.status = this.orgContObj.Status;

            // read the data from the item
            foreach (IMetaInfo info in provider.MetaKeys.Values)
            {
                // Every meta key known to the provider gets an entry, null when the version lacks
                // it, so GetMetaData never misses a provider key.
                metaData[info.Key] = GetData(data, info.Key);
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public Guid ID
		{
            set { this.id = value; }
			get { return this.id; }
		}
		/// <summary>
		/// Gets/sets the ID of the parent document in the
		/// logical document tree.
		/// </summary>
        public Guid ParentID
		{
			set { this.parentId = value; }
            get { return this.parentId; }
		}

		/// <summary>
		/// Gets/sets the MIME type of the content.
		/// </summary>
        public string MimeType
		{
			set { this.mimeType = value; }
            get { return this.mimeType; }
		}

		/// <summary>
		/// Gets/sets the content itself. The retrieved value should be always 
		/// in a format appropriate for the marshalling mechanism used.
		/// </summary>
		public object Content
		{
			get 
            {
                // Loads once per instance: after the first read content is non-null and no further
                // storage call is made. A stored null content is fetched again on every read.
                if (this.lazyLoadContent && this.content == null)
                {
                    // Relies on providerName, id and language set by the constructor; a null
                    // language makes the CultureInfo constructor throw.
                    IVersionItem item = new ContentManager(this.providerName).Version.GetItem(this.id, new System.Globalization.CultureInfo(this.language));
                    this.content = this.GetData(item.Data, "Content");
                }

                return content; 
            }
			set { this.content = value; }
		}

        /// <summary>
        /// Gets the content that is used for editing.
        /// </summary>
        public object ContentForEdit
        {
            // Bypasses the lazy load, so this returns null until Content has been read or a value
            // assigned.
            get { return this.content; }
            set { this.content = value; }
        }

		/// <summary>
		/// Gets/sets the URL of the content.
		/// </summary>
        public string Url
		{
			set { this.url = value; }
            get { return this.url; }
		}

		/// <summary>
		/// Gets the url of of the content with the extension.
		/// </summary>
        public string UrlWithExtension
		{
            // Uses the live item, not this staged copy, so unsaved URL edits here are not
            // reflected.
            get { return ContentManager.Providers[this.ProviderName].GetUrlWithExtension(this.orgContObj);  }
        }

    
        /// <summary>
        /// Gets or sets the relative URL for the thumbnail of the current content item.
        /// </summary>
        /// <value>The thumbnail URL.</value>
        public string ThumbnailUrl
		{
            set { this.thumbnailUrl = value; } 
            get { return this.thumbnailUrl; }
		}

        /// <summary>
        /// Defines whether or not this content's data contains relative link urls.
        /// </summary>
        public bool HasDynamicLinks
        {
            get { return this.containsRelativeLinks; }
        }

        /// <summary>
        /// Gets the name of the virtual directory that is the root of the application where the content item is stored.
        /// </summary>
        /// <value>The name of the application.</value>
        public string ApplicationName
        {
            get 
            {
                //when hosted and no application name is stored, use the root application path
                if (System.Web.Hosting.HostingEnvironment.IsHosted &&
                    String.IsNullOrEmpty(this.applicationName))
                    return System.Web.HttpContext.Current.Request.ApplicationPath;
                else return this.applicationName; 
            }
        }

        /// <summary>
		/// Gets/sets the name of the provider used for the underlying
		/// content item.
		/// </summary>
        public string ProviderName
		{
            set { this.providerName = value; }
            get { return this.providerName; }
		}

        /// <summary>
        /// Gets a collection of comments bound to this content item.
        /// </summary>
        public IList Comments
        {
            get
            {
                // Each call builds a new ContentManager and queries comments again; nothing is
                // cached.
                ContentManager manager = new ContentManager(this.providerName);
                return manager.GetComments(this.ID);
            }
        }


        /// <summary>
        /// Gets the unread comments count for the specified user
        /// </summary>
        /// <returns>The number of unread comments.</returns>
        public int UnreadCommentsCount(string userName)
        {
            int unreadComments = 0;
            ContentManager manager = new ContentManager(this.providerName);
            manager.GetComments(this.ID, userName, out unreadComments);
            return unreadComments;
        }

        /// <summary>
        /// Gets and sets the owner of the item.
        /// </summary>
        public string Owner
        {
            set
            {
                this.owner = value;
            }
            get
            {
                return this.owner;
            }
        }

        /// <summary>
        /// Gets the default owner rights.
        /// </summary>
        public int DefaultOwnerRights
        {
            get
            {
                return ApplicationPermission.DefaultOwnerRights;
            }
        }

        /// <summary>
        /// Gets the content object that the staged content was created from
        /// </summary>
        public IContent ContentObject
        {
            get { return this.orgContObj; }
        }
        /// <summary>
        /// Gets the modifier of the item
        /// </summary>
        public string Modifier
        {
            get { return this.modifier; }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the item is locked
        /// </summary>
        public bool Locked
        {
            get { return this.locked; }
        }

        
        /// <summary>
        /// Gets and sets the language of the item.
        /// </summary>
        public string Language
        {
            set
            {
                this.language = value;
            }
            get
            {
                return this.language;
            }
        }

        /// <summary>
        /// Not supported for staged content.
        /// </summary>
        public System.Collections.Generic.IList<string> Languages
        {
            // Staged content holds one language only, in Language.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets the workflow instance id.
        /// </summary>
        public Guid WorkflowInstanceId
        {
            get
            {
                return this.workflowInstanceId;
            }
            set
            {
                this.workflowInstanceId = value;
            }
        }

        #region IContent Members

        /// <summary>
        /// Always returns DateTime.MinValue.
        /// </summary>
        public DateTime DateCreated
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Always returns DateTime.MinValue.
        /// </summary>
        public DateTime DateModified
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public ContentStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

        /// <summary>
        /// Gets or sets the item info.
        /// </summary>
        /// <value>The item info.</value>
        public string ItemInfo
        {
            get
            {
                return this.itemInfo;
            }
            set
            {
                this.itemInfo = value;
            }
        }


        #region IContent Members

        /// <summary>
        /// Gets the thumbnails of the item.
        /// </summary>
        /// <value>An empty list.</value>
        public IList Thumbnails
        {
            get { return new List<IThumbnail>(); }
        }
        #endregion


        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Retreives meta data for the specified key. 
        /// </summary>
        /// <param name="key">The key that identifies the meta data.</param>
        /// <returns>The meta data.</returns>
        public object GetMetaData(string key)
        {
            // Throws KeyNotFoundException for a key that was never set; keys from the provider's
            // MetaKeys are always present after the version-item constructor.
            return this.metaData[key];
        }
        /// <summary>
        /// Sets the meta data for a specified key.
        /// </summary>
        /// <param name="key">The key that identifies the meta data.</param>
        /// <param name="value">The meta data <see cref="System.Object"/> that will be stored.</param>
        public void SetMetaData(string key, object value)
        {
            this.metaData[key] = value;
        }

        /// <summary>
        /// Publishes the item back to the content store.
        /// </summary>
        /// <param name="content">The content item that receives the data.</param>
        public void Publish(IContent content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            StagedContent.Copy(this, content);
        }

        /// <summary>
        /// Used to publish an IVersionItem back to the database. The IVersionItem is represented by the Item property.
        /// </summary>
        public void Publish(IVersionItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (item.ID == Guid.Empty)
                item.ID = this.id;

            ContentProviderBase provider = ContentManager.Providers[this.providerName];
            // Save the data into the item
            VersionData[] data = new VersionData[provider.MetaKeys.Count + 7];
            data[0] = new VersionData("MimeType", this.mimeType);
            // Reads through the Content property, so lazily loaded content is fetched before it
            // is written to the version.
            data[1] = new VersionData("Content", this.Content);
            data[2] = new VersionData("WorkflowInstanceId", this.workflowInstanceId);
            data[3] = new VersionData("ParentID", this.parentId);
            data[4] = new VersionData("ItemInfo", this.itemInfo);
            string applicationName;
            // When hosted the current request's application path always wins over the stored name.
            if (System.Web.Hosting.HostingEnvironment.IsHosted)
                applicationName = System.Web.HttpContext.Current.Request.ApplicationPath;
            else applicationName = this.ApplicationName;
            data[5] = new VersionData("ApplicationName", applicationName);

            //set the dynamic links flag
            bool isDynamicContent;

            // Only applys to text/Html!
            if (this.MimeType.StartsWith("text/html"))
                isDynamicContent = Web.LinkParser.ContainsDynamicLinks(this.Content as string);
            else isDynamicContent = false;

            data[6] = new VersionData("ContainsRelativeLinks", isDynamicContent);

            int counter = 7;
            object val;
            foreach (string key in provider.MetaKeys.Keys)
            {
                if (this.metaData.TryGetValue(key, out val))
                {
                    data[counter++] = new VersionData(key, val);
                }
            }
            item.Data = data;
        }

        /// <summary>
		/// Gets the value of specified key.
        /// </summary>
        private object GetData(IVersionData[] data, string key)
        {
            // Returns the value for the meta-data with the given key.
            for (int i = 0; i < data.Length; i++)
            {
                // Linear scan; with duplicate keys the first entry wins, and a missing key yields
                // null.
                if (data[i].Key == key)
                {
                    return data[i].Data;
                }
            }
            return null;
        }
        #endregion

        #region Static
        private static object syncRoot = new object();

        /// <summary>
        /// Copies all IContent properties from one IContent instance to another.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <param name="target">The target object.</param>
        public static void Copy(IContent source, IContent target)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");

            // One static lock guards all copies across instances, so concurrent copies run one at
            // a time.
            lock (syncRoot)
            {
                // ID Should always be set first. 
                if (target.ID == Guid.Empty)
                    target.ID = source.ID;

                // Source might be same as target ID or a wholly different one (starting with Guid.Empty)
                if (target is StagedContent)
                {
                    StagedContent t = (StagedContent)target;
                    t.ProviderName = source.ProviderName;

                    if (source is StagedContent)
                    {
                        StagedContent s = (StagedContent)source;
                        t.WorkflowInstanceId = s.workflowInstanceId;
                    }
                }

                target.MimeType = source.MimeType;

                // An empty source language leaves the target's language unchanged.
                if (!String.IsNullOrEmpty(source.Language))
                    target.Language = source.Language;

                // On a lazily loaded StagedContent source this read triggers the storage load.
                target.Content = source.Content;
                target.ParentID = source.ParentID;
                target.ItemInfo = source.ItemInfo;
                target.Status = source.Status;

                if (source is IOwnership && target is IOwnership)
                {
                    ((IOwnership)target).Owner = ((IOwnership)source).Owner;
                }

                // Copy meta data
                foreach (IMetaInfo info in ContentManager.Providers[source.ProviderName].MetaKeys.Values)
                {
                    target.SetMetaData(info.Key, source.GetMetaData(info.Key));
                }
            }
        }
        #endregion
    }
}
