/*
 * Holds the data of one feed entry as plain properties over protected fields, plus the public
 * fields ExtendedNodes and IsRead. Nothing is validated or computed apart from Categories, which
 * creates its list on first read. Unset fields keep their type defaults: strings are null, numbers
 * 0, IsRead false and PublishDate DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Telerik.Cms.Engine;

namespace Telerik.Cms.Engine.Importers.Feed
{
    /// <summary>
    /// This is the wrapped feed item.
    /// </summary>
    public class FeedItem
    {
        /// <summary>
        /// Never created by this class, so it is null until a caller assigns a dictionary.
        /// </summary>
        public Dictionary<string, string> ExtendedNodes;

        /// <summary>
        /// Public backing field for Categories; it is null until Categories is first read, so
        /// direct readers must handle null.
        /// </summary>
        public IList<string> _categories;

        protected int _channelID;

        protected string _description;
        protected string _encodedContent;
        protected string _guid;

        /// <summary>
        /// Starts false for a new item.
        /// </summary>
        public bool IsRead;

        protected string _hash;
        protected int _iD;
        protected string _link;
        protected string _mediaInfo;
        protected string _previewImage;
        /// <summary>
        /// Holds DateTime.MinValue until a date is assigned, so an unset publish date cannot be
        /// told apart from that value.
        /// </summary>
        protected DateTime _publishDate;

        protected int _serialNo;
        protected string _title;
        protected string _xML;

        #region Public Properties

        public int ChannelID
        {
            get
            {
                return this._channelID;
            }
            set
            {
                this._channelID = value;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        public string EncodedContent
        {
            get
            {
                return this._encodedContent;
            }
            set
            {
                this._encodedContent = value;
            }
        }

        public string Guid
        {
            get
            {
                return this._guid;
            }
            set
            {
                this._guid = value;
            }
        }

        public string Hash
        {
            get
            {
                return this._hash;
            }
            set
            {
                this._hash = value;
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
                this._link = value;
            }
        }

        public string MediaInfo
        {
            get
            {
                return this._mediaInfo;
            }
            set
            {
                this._mediaInfo = value;
            }
        }

        public string PreviewImage
        {
            get
            {
                return this._previewImage;
            }
            set
            {
                this._previewImage = value;
            }
        }

        public DateTime PublishDate
        {
            get
            {
                return this._publishDate;
            }
            set
            {
                this._publishDate = value;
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

        public string XML
        {
            get
            {
                return this._xML;
            }
            set
            {
                this._xML = value;
            }
        }

        /// <summary>
        /// There is no setter; categories are added through the returned list, which is created on
        /// first access and reused afterwards.
        /// </summary>
        public IList<string> Categories
        {
            get
            {
                if (this._categories == null)
                {
                    this._categories = new List<string>();
                }

                return this._categories;
            }
        }

        #endregion
    }
}
