using System.Configuration;

namespace Telerik.Cms.Engine.Configuration
{
	/// <summary>
	/// Represents expiration settings element
	/// </summary>
	public class ExpirationSettingsElement : ConfigurationElement
	{
		#region constructors

		/// <summary>
		/// Initializes a new ExpirationSettingsElement instance
		/// </summary>
		public ExpirationSettingsElement()
		{
		}
        #endregion

		#region option
        /// <summary>
        /// Gets/Sets the ExpirationSettingsElement Option. Default value: ExpirationOptions.ExpireImmediately
        /// </summary>
		[ConfigurationProperty("option", DefaultValue="ExpireImmediately")]
		public ExpirationOptions Option
		{
			get
			{
				// The string default is converted to the enum by the configuration system; an
				// unknown name fails at load.
				return (ExpirationOptions)this["option"];
			}
		}
		#endregion

		#region value
        /// <summary>
        /// Gets the Expiration Value. Default vlaue: 0
        /// </summary>
		[ConfigurationProperty("value", DefaultValue="0")]
		public string Value
		{
			get
			{
				// Kept as a string; interpretation depends on Option and is done by the caller.
				return (string)this["value"];
			}
		}
		#endregion
	}
}
