using System;
using Telerik.Caching;

namespace Telerik.Cms.Engine
{
    /// <summary>
    /// The ContentResponseSettings class is used by the <see cref="ContentGateway"/>
    /// as a container class for content caching.
    /// </summary>
    public class ContentResponseSettings : ResponseSettings
    {
        /// <summary>
        /// The fields are set only by the constructor, so an instance never changes after it is
        /// built.
        /// </summary>
        private DateTime lastModified;
        private string mimeType;
        private string fileName;
        private BrowserCache browserCache;
        private bool usesOriginalExtensionMapping;

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentResponseSettings"/> class.
		/// </summary>
		/// <param name="lastModified">The last modified.</param>
		/// <param name="mimeType">Type of the MIME.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="browserCache">The browser cache.</param>
		/// <param name="usesOriginalExtensionMapping">if set to <c>true</c> [uses original extension mapping].</param>
        public ContentResponseSettings(DateTime lastModified,
                                        string mimeType,
                                        string fileName,
                                        BrowserCache browserCache,
                                        bool usesOriginalExtensionMapping)
        {
            this.lastModified = lastModified;
            this.mimeType = mimeType;
            this.fileName = fileName;
            this.browserCache = browserCache;
            this.usesOriginalExtensionMapping = usesOriginalExtensionMapping;
        }

        #region Public Properties

		/// <summary>
		/// Gets the last modified.
		/// </summary>
		/// <value>The last modified.</value>
        public DateTime LastModified
        {
            get
            {
                return this.lastModified;
            }
        }
        /// <summary>
        /// Gets the MIME type passed to the constructor; no default is applied, so it may be null.
        /// </summary>
        public string MimeType
        {
            get
            {
                return this.mimeType;
            }
        }
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        /// <summary>
        /// Gets the client side cache settings for the content page
        /// </summary>
        public BrowserCache CacheSettings
        {
            // May be null if the caller passed no browser cache settings; nothing here substitutes
            // a default.
            get
            {
                return this.browserCache;
            }
        }

        /// <summary>
        /// True when the response uses the original extension mapping; the value is stored as given
        /// and never derived here.
        /// </summary>
        public bool UsesOriginalExtensionMapping
        {
            get
            {
                return usesOriginalExtensionMapping;
            }
        }

        #endregion

    }
}
