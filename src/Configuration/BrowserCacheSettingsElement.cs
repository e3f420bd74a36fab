using System.Configuration;

namespace Telerik.Cms.Engine.Configuration
{
	#region BrowserCacheSettingsElement

	/// <summary>
	/// Represents a single BrowserCache settings element
	/// </summary>
	public class BrowserCacheSettingsElement : ConfigurationElement
	{
		#region last modified date enabled

		/// <summary>
		/// Gets/Sets if the Last modified information should be sent to browser
		/// </summary>
		[ConfigurationProperty("lastModifiedDateEnabled", DefaultValue="true")]
		public bool LastModifiedDateEnabled
		{
			get
			{
				// Missing attribute yields the declared default, true.
				return (bool)this["lastModifiedDateEnabled"];
			}
		}
		#endregion

		#region content expiration
		/// <summary>
		/// Gets/Sets if the content expiration is enabled
		/// </summary>
		[ConfigurationProperty("contentExpirationEnabled", DefaultValue="false")]
		public bool ContentExpirationEnabled
		{
			get
			{
				// Off unless configured; the expirationSettings element applies only when this
				// flag is true.
				return (bool)this["contentExpirationEnabled"];
			}
		}

		/// <summary>
		/// Gets/Sets the ExpirationSettings for the browser cache
		/// </summary>
		[ConfigurationProperty("expirationSettings")]
		public ExpirationSettingsElement ExpirationSettings
		{
			get
			{
				// The configuration system always returns an element here, holding defaults when
				// the section is absent.
				return (ExpirationSettingsElement)this["expirationSettings"];
			}
		}
		#endregion
	}
	#endregion
}
