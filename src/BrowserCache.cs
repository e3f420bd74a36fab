using Telerik.Cms.Engine.Configuration;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Holds the browser cache options for content
	/// </summary>
	public class BrowserCache
	{
		#region constructors
		/// <summary>
		/// Initializes a new BrowserCache with the configured settings
		/// </summary>
		public BrowserCache()
		{
			// The parameterless Expiration constructor supplies the expiration part, so only the
			// last-modified flag is read from configuration here.
			expiration = new Expiration();
			lastModifiedDateEnabled = ConfigHelper.Handler.BrowserCacheSettings.LastModifiedDateEnabled;
		}

		/// <summary>
		/// Initializes a new BrowserCache with the specified settings
		/// </summary>
		/// <param name="lastModifiedDateEnabled">Whether the last modified date is sent. When null, the configured value is used.</param>
		/// <param name="expiration">The expiration settings.</param>
		public BrowserCache(bool? lastModifiedDateEnabled, Expiration expiration)
		{
			this.expiration = expiration;
			// A null flag means "use the configured value"; an explicit true or false always
			// overrides configuration.
			if (!lastModifiedDateEnabled.HasValue)
			{
				this.lastModifiedDateEnabled = ConfigHelper.Handler.BrowserCacheSettings.LastModifiedDateEnabled;
				return;
			}
			this.lastModifiedDateEnabled = lastModifiedDateEnabled.Value;
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets/Sets if the Last modified information should be sent to browser
		/// </summary>
		public bool LastModifiedDateEnabled
		{
			get
			{
				return lastModifiedDateEnabled;
			}
			set
			{
				lastModifiedDateEnabled = value;
			}
		}

		/// <summary>
		/// Gets/Sets the expiration settings
		/// </summary>
		public Expiration Expiration
		{
			get
			{
				return expiration;
			}
			set
			{
				expiration = value;
			}
		}
		#endregion

		#region fields
		private bool lastModifiedDateEnabled;
		private Expiration expiration;
		#endregion
	}
}
