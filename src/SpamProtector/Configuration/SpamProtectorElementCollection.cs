/*
 * Holds spam provider elements keyed by their Name attribute. The string indexer finds an entry by
 * that name and returns null when no element matches.
 */
using System.Web;
using System.Security.Permissions;
using System.Configuration;

namespace Telerik.Cms.Engine.SpamProtector.Configuration
{
    /// <summary>
	/// Holds a collection of provider configuration elements
	/// </summary>
    internal class SpamProtectorElementCollection : ConfigurationElementCollection
    {
		protected override ConfigurationElement CreateNewElement()
		{
			return new SpamProtectorElement();
		}

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((SpamProtectorElement)element).Name;
        }

		public SpamProtectorElement this[string name]
		{
			get
			{
				return base.BaseGet(name) as SpamProtectorElement;
			}
		}
    }
}
