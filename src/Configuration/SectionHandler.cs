using System;
using System.Configuration;
using Telerik.Cms.Engine.Streaming;

namespace Telerik.Cms.Engine.Configuration
{
	/// <summary>
	/// Cms configurations section
	/// </summary>
	public class SectionHandler : ConfigurationSection
	{
		#region Constuctors

		/// <summary>
		/// Initializes a new instance of the <see cref="SectionHandler"/> class.
		/// </summary>
		public SectionHandler()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the default provider.
		/// </summary>
		/// <value>The default provider.</value>
		[ConfigurationProperty( "defaultProvider" )]
		[StringValidator]
		public string DefaultProvider
		{
			get
			{
				return ( string )base[ "defaultProvider" ];
			}
			set
			{
				base[ "defaultProvider" ] = value;
			}
		}

		/// <summary>
		/// Gets a list of the content providers.
		/// </summary>
		/// <value>The content providers.</value>
		[ConfigurationProperty( "providers" )]
		public ProviderSettingsCollection Providers
		{
			// Nested collections and elements are always instantiated by the configuration system,
			// even when the tag is missing, so this getter never returns null.
			get { return ( ProviderSettingsCollection )base[ "providers" ]; }
		}

		/// <summary>
		/// Gets a list of the meta fields
		/// </summary>
		/// <value>The meta fields.</value>
		[ConfigurationProperty("metaFields")]
		public MetaFieldCollection MetaFields
		{
			get { return (MetaFieldCollection)base["metaFields"]; }
		}

		/// <summary>
		/// Gets a list of the content view setting types.
		/// </summary>
		/// <value>The content view settings.</value>
		[ConfigurationProperty( "contentViewSettings" )]
		public ContentViewSettingsCollection ContentViewSettings
		{
			get { return ( ContentViewSettingsCollection )base[ "contentViewSettings" ]; }
		}

		/// <summary>
		/// Gets a list of the feed providers.
		/// </summary>
		/// <value>The rss providers.</value>
		[Obsolete]
		[ConfigurationProperty( "rssProviders" )]
		public ProviderSettingsCollection RssProviders
		{
			// Still bound so existing files declaring rssProviders keep loading. The attribute
			// only makes new callers see a compiler warning.
			get { return ( ProviderSettingsCollection )base[ "rssProviders" ]; }
		}


		/// <summary>
		/// Gets/sets the URL to personalizable setting controlls
		/// </summary>
		[ConfigurationProperty( "personalizationSettingTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Personalization/GenericContentSettings.ascx", IsRequired = false )]
		public string SettingTemplate
		{
			// An application-relative path; omitting the attribute falls back to the default
			// template path.
			get { return (string)base[ "personalizationSettingTemplate" ]; }
			set { base[ "personalizationSettingTemplate" ] = value; }
		}

        /// <summary>
        /// Gets or sets the name of the streaming provider.
        /// </summary>
        /// <value>The name of the streaming provider.</value>
        [ConfigurationProperty("streamingProviderName", DefaultValue="Nolics", IsRequired=false)]
        [StringValidator]
        public string StreamingProviderName
        {
            // The default applies only when the attribute is omitted. An explicit value replaces
            // it as written.
            get { return (string)base["streamingProviderName"]; }
            set { base["streamingProviderName"] = value; }
        }

        /// <summary>
        /// Gets or sets the streaming is enabled.
        /// </summary>
        /// <value>The streaming is enabled.</value>
        [ConfigurationProperty("streamingIsEnabled", IsRequired = false, DefaultValue = false)]
        public bool StreamingIsEnabled
        {
            // Off unless the attribute is set to true.
            get { return (bool)base["streamingIsEnabled"]; }
            set { base["streamingIsEnabled"] = value; }
		}

        /// <summary>
        /// Gets or sets the size of the streaming chunk.
        /// </summary>
        /// <value>The size of the streaming chunk.</value>
        [ConfigurationProperty("streamingChunkSize", IsRequired = false, DefaultValue = 52428800L)]
        [LongValidator(MinValue=1, MaxValue=Int64.MaxValue)]
        public long StreamingChunkSize
        {
            // The default 52428800 is 50 × 1024 × 1024. The validator rejects zero and negative
            // values when the section is read or the setter is used.
            get { return (long)base["streamingChunkSize"]; }
            set { base["streamingChunkSize"] = value; }
        }


		/// <summary>
		/// Gets or sets the setting order.
		/// </summary>
		/// <value>The setting order.</value>
		[ConfigurationProperty( "settingOrder", DefaultValue = 9, IsRequired = false )]
		public int SettingOrder
		{
			// The default is 9 when omitted. There is no validator, so any int is accepted,
			// including negatives.
			get { return ( int )base[ "settingOrder" ]; }
			set { base[ "settingOrder" ] = value; }
		}

		/// <summary>
		/// Gets/sets the URL to modified content control in dashboards
		/// </summary>
		[ConfigurationProperty( "dashboardModifiedContentTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Personalization/ModifiedContent.ascx", IsRequired = false )]
		public string DashboardModifiedContentTemplate
		{
			get { return ( string )base[ "dashboardModifiedContentTemplate" ]; }
			set { base[ "dashboardModifiedContentTemplate" ] = value; }
		}

		/// <summary>
		/// Gets or sets the browser cache settings.
		/// </summary>
		/// <value>The browser cache settings.</value>
		[ConfigurationProperty("browserCacheSettings")]
		public BrowserCacheSettingsElement BrowserCacheSettings
		{
			// Like the collections, this element exists with its own defaults even when the tag is
			// absent.
			get { return (BrowserCacheSettingsElement) base["browserCacheSettings"]; }
		}

		/// <summary>
		/// Gets or sets the thumbnail resize settings.
		/// </summary>
		/// <value>The resize settings.</value>
		[ConfigurationProperty("thumbnailResizeSettings", IsRequired = false)]
		public ThumbnailResizeSettingsElement ThumbnailResizeSettings
		{
			get { return (ThumbnailResizeSettingsElement)base["thumbnailResizeSettings"]; }
		}

		#endregion
	}
}
