using System;
using System.Configuration;

namespace Telerik.Cms.Engine.Configuration
{
	/// <summary>
	/// A ContentViewSettingsElement item. 
	/// </summary>
	public class ContentViewSettingElement : ConfigurationElement
	{
		#region construct, destruct operations/methods
		public ContentViewSettingElement()
		{
		}

		public ContentViewSettingElement(string type)
		{
			// Sets the key attribute; required, so a config entry without a type fails validation.
			Type = type;
		}
		#endregion

		#region type
		/// <summary>
		/// The name of the action where content should be dispalyed in. CMS, Live, etc.
		/// </summary>
		[ConfigurationProperty("type", DefaultValue="", IsRequired=true, IsKey=true)]
		public string Type
		{
			get
			{
				return (string)this["type"];
			}
			set
			{
				this["type"] = value;
			}
		}		
		#endregion
	}
}
