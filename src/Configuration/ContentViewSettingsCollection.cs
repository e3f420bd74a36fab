/*
 * Holds view setting elements keyed by their Type string, letting the configuration system create,
 * identify and add one entry per display type.
 */
using System.Configuration;

namespace Telerik.Cms.Engine.Configuration
{
	#region ContentViewSettingsCollection

	/// <summary>
	/// A collection of ContentViewSettingsElement items.
	/// </summary>
	public class ContentViewSettingsCollection : ConfigurationElementCollection
	{
		#region configuration element methods
		protected override ConfigurationElement CreateNewElement()
		{
			return new ContentViewSettingElement();
		}

		protected override ConfigurationElement CreateNewElement(string elementType)
		{
			return new ContentViewSettingElement(elementType);
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// Type is the collection key, so two elements sharing a Type count as the same entry.
			return ((ContentViewSettingElement)element).Type;
		}
		#endregion

		public void Insert(ContentViewSettingElement element)
		{
			base.BaseAdd(element);
		}
	}
	#endregion
}
