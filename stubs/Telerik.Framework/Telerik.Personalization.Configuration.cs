// Stand-in for the host: Telerik.Personalization.Configuration.
using System.Configuration;

namespace Telerik.Personalization.Configuration
{
    /// <summary>
    /// Gives the personalization section of the site's configuration ("telerik/personalization"),
    /// or a section with default values when the site declares none.
    /// </summary>
    public static class ConfigHelper
    {
        public static PersonalizationSection Handler
        {
            get
            {
                PersonalizationSection section = ConfigurationManager.GetSection("telerik/personalization") as PersonalizationSection;
                return section ?? new PersonalizationSection();
            }
        }
    }

    /// <summary>
    /// The personalization settings of the site, e.g.
    /// &lt;personalization&gt;&lt;dashboardVisibility&gt;&lt;add key="..." visible="false" /&gt;&lt;/dashboardVisibility&gt;&lt;/personalization&gt;.
    /// </summary>
    public class PersonalizationSection : ConfigurationSection
    {
        /// <summary>Whether each dashboard item is shown to users who have not chosen yet.</summary>
        [ConfigurationProperty("dashboardVisibility")]
        public DashboardVisibilityCollection DashboardVisibilitySettings
        {
            get { return (DashboardVisibilityCollection)base["dashboardVisibility"]; }
        }
    }

    /// <summary>The default visibility of dashboard items, by setting key.</summary>
    [ConfigurationCollection(typeof(DashboardVisibilityElement))]
    public class DashboardVisibilityCollection : ConfigurationElementCollection
    {
        /// <summary>The configured visibility of the key; true when the key is not configured.</summary>
        public bool IsVisible(string key)
        {
            DashboardVisibilityElement element = (DashboardVisibilityElement)BaseGet(key);
            return element == null || element.Visible;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DashboardVisibilityElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DashboardVisibilityElement)element).Key;
        }
    }

    /// <summary>The default visibility of one dashboard item.</summary>
    public class DashboardVisibilityElement : ConfigurationElement
    {
        [ConfigurationProperty("key", IsRequired = true, IsKey = true)]
        public string Key
        {
            get { return (string)base["key"]; }
        }

        [ConfigurationProperty("visible", DefaultValue = true)]
        public bool Visible
        {
            get { return (bool)base["visible"]; }
        }
    }
}
