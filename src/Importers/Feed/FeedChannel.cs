/*
 * Holds one feed channel's descriptive fields together with the FeedItem objects read from it, and
 * is marked serializable. The constructor starts Type at Unknown and several public string fields
 * at empty rather than null. The item list is created on first access through Feeds, so a new
 * channel carries no list until it is read.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
#endregion

namespace Telerik.Cms.Engine.Importers.Feed
{
    /// <summary>
    /// Feed channel containing the channel info and the extracted feed items.
    /// </summary>
    [Serializable]
    public class FeedChannel
    {
        public string Favicon;

        /// <summary>
        /// Public backing field for Feeds; it stays null until Feeds is first read, so code using
        /// the field directly must handle null.
        /// </summary>
        public IList<FeedItem> _RSSItemCollection;
        protected string _description;
        protected string _link;

        public string FeedSource;
        public string ReadItemIds;
        public FeedProcessor.ContentTypeEnum Type;
        protected string _title;
        protected string _urlHash;

        private string _language;

        #region Public Properties

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if (this._description != value)
                {
                    this._description = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language
        {
            get
            {
                return this._language;
            }
            set
            {
                this._language = value;
            }
        }

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }

        public string Link
        {
            get
            {
                return this._link;
            }
            set
            {
                if (this._link != value)
                {
                    this._link = value;
                }
            }
        }

        /// <summary>
        /// There is no setter; items are added through the returned list, which is created here on
        /// first access and reused afterwards.
        /// </summary>
        public IList<FeedItem> Feeds
        {
            get
            {
                if (this._RSSItemCollection == null)
                {
                    this._RSSItemCollection = new List<FeedItem>();
                }

                return this._RSSItemCollection;
            }
        }

        public string UrlHash
        {
            get
            {
                return this._urlHash;
            }
            set
            {
                if (this._urlHash != value)
                {
                    this._urlHash = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedChannel"/> class.
        /// </summary>
        public FeedChannel()
        {
            // Empty strings let callers read these fields without a null check; Title, Link,
            // Description, Language and UrlHash are not set here and start null.
            Type = FeedProcessor.ContentTypeEnum.Unknown;
            FeedSource = string.Empty;
            ReadItemIds = string.Empty;
            Favicon = string.Empty;
        }
        #endregion
    }
}
