using System.Configuration;
using System.Web;

namespace Telerik.Cms.Engine.SpamProtector.Configuration
{
    /// <summary>
    /// Gets a typed collection of spam protector elements settings configuration section.
    /// </summary>
    internal class SpamProtectorSection : ConfigurationSection
    {
        #region Static Propertis

        /// <summary>
        /// Gets the current instance.
        /// </summary>
        /// <value>The current.</value>
        /// <exception cref="T:System.Configuration.ConfigurationErrorsException">Throws if the section is not inititalized correctly.</exception>
        public static SpamProtectorSection Current
        {
            // GetSection returns null when the section is not declared, so Current can be null.
            get { return (SpamProtectorSection)ConfigurationManager.GetSection("telerik/spamProtector"); }
        }

        #endregion

        #region Configuration Properties

        /// <summary>
        /// Contains the name of the default provider configured in the defaultProvider attribute
        /// </summary>
        [ConfigurationProperty("defaultProvider", IsRequired = true, DefaultValue = "")]
        public string DefaultProviderName
        {
            get { return (string)this["defaultProvider"]; }
            set { this["defaultProvider"] = value; }
        }

        /// <summary>
        /// When true, Protector skips loading any provider and reports everything as not spam.
        /// </summary>
        [ConfigurationProperty("disabled", IsRequired = false, DefaultValue = false)]
        public bool Disabled
        {
            get { return (bool)this["disabled"]; }
            set { this["disabled"] = value; }
        }
        /// <summary>
        /// Gets the default provider element.
        /// </summary>
        /// <value>The default provider element.</value>
        public SpamProtectorElement DefaultProvider
        {
            get
            {
                // Null when no configured provider carries the default name. Protector catches the
                // resulting failure and stays not installed.
                return this.Providers[this.DefaultProviderName];
            }
        }

        /// <summary>
        /// Gets the collection of configured spam providers
        /// </summary>
        /// <value>The providers.</value>
        [ConfigurationProperty("providers", IsRequired = false)]
        public SpamProtectorElementCollection Providers
        {
            get
            {
                return this["providers"] as SpamProtectorElementCollection;

            }
        }
        #endregion
    }
}
