/*
 * Describes one spam provider entry in configuration: a required name and type, plus optional key
 * and siteUrl attributes that default to empty strings. Protector builds its provider from the
 * default entry, passing Key and then SiteUrl, in that order, to the type's constructor.
 */
using System;
using System.Configuration;

namespace Telerik.Cms.Engine.SpamProtector.Configuration
{
    /// <summary>
    /// Represents a single spam provider configuration element
    /// </summary>
    internal class SpamProtectorElement : ConfigurationElement
    {
		[ConfigurationProperty("name", IsRequired = true, DefaultValue = "")]
		public string Name
		{
            get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		[ConfigurationProperty("type", IsRequired = true, DefaultValue = "")]
		public string Type
		{
			get { return (string)this["type"]; }
			set { this["type"] = value; }
		}

		[ConfigurationProperty("key", IsRequired = false, DefaultValue = "")]
		public string Key
		{
			get { return (string)this["key"]; }
			set { this["key"] = value; }
		}

        [ConfigurationProperty("siteUrl", IsRequired = false, DefaultValue = "")]
        public string SiteUrl
        {
            get { return (string)this["siteUrl"]; }
            set { this["siteUrl"] = value; }
        }
	
    }
}
