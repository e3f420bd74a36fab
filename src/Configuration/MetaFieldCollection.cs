/*
 * Holds meta field elements keyed by their Key, so configuration can create, look up and insert
 * field definitions.
 */
using System.Configuration;

namespace Telerik.Cms.Engine.Configuration
{
	/// <summary>
	/// A collection of MetaFieldElement items.
	/// </summary>
	public class MetaFieldCollection : ConfigurationElementCollection
	{
		#region configuration element methods
		protected override ConfigurationElement CreateNewElement()
		{
			return new MetaFieldElement();
		}

		/// <summary>
		/// An element built from just a name gets that name as Key and ShortText as its value type.
		/// </summary>
		protected override ConfigurationElement CreateNewElement(string elementName)
		{
			return new MetaFieldElement(elementName, MetaValueTypes.ShortText);
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((MetaFieldElement)element).Key;
		}
		#endregion

		public void Insert(MetaFieldElement element)
		{
			base.BaseAdd(element);
		}
	}
}
