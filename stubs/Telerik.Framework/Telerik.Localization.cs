// Stand-in for the host: Telerik.Localization (the cultures of the site and the culture of the request).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Threading;
using Telerik.Localization.Configuration;

namespace Telerik.Localization
{
    /// <summary>
    /// Tells which cultures the site offers, which one is the default and which one the current
    /// request uses (the UI culture of the thread). The cultures are read from the appSettings
    /// entry "LocalizationCultures" (names separated by commas, the first is the default); without
    /// it the site has one culture, CultureInfo.DefaultThreadCurrentUICulture or else the installed
    /// UI culture. The mode is read from "LocalizationPersistenceMode".
    /// </summary>
    public class LocalizationManager
    {
        private readonly string providerName;

        /// <summary>A manager for the named localization provider.</summary>
        public LocalizationManager(string providerName)
        {
            this.providerName = providerName;
        }

        /// <summary>The cultures the site offers; the first is the default culture.</summary>
        public static IList<CultureInfo> Cultures
        {
            get
            {
                List<CultureInfo> cultures = new List<CultureInfo>();
                string setting = ConfigurationManager.AppSettings["LocalizationCultures"];
                if (!string.IsNullOrEmpty(setting))
                {
                    foreach (string name in setting.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        CultureInfo culture = CultureInfo.GetCultureInfo(name.Trim());
                        if (!cultures.Contains(culture))
                        {
                            cultures.Add(culture);
                        }
                    }
                }
                if (cultures.Count == 0)
                {
                    cultures.Add(CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.InstalledUICulture);
                }
                return cultures;
            }
        }

        public static CultureInfo DefaultCulture
        {
            get { return Cultures[0]; }
        }

        /// <summary>
        /// The culture of the current request. Setting it changes the UI culture of the thread.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }

        /// <summary>True when the current request uses the default culture.</summary>
        public static bool IsDefaultCulture
        {
            get { return string.Equals(CultureInfo.CurrentUICulture.Name, DefaultCulture.Name, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// How localized data is kept: the appSettings entry "LocalizationPersistenceMode"; without it,
        /// Database when the site offers more than one culture, otherwise Disabled.
        /// </summary>
        public static PersistenceMode PersistenceMode
        {
            get
            {
                string setting = ConfigurationManager.AppSettings["LocalizationPersistenceMode"];
                if (!string.IsNullOrEmpty(setting))
                {
                    return (PersistenceMode)Enum.Parse(typeof(PersistenceMode), setting.Trim(), true);
                }
                return Cultures.Count > 1 ? PersistenceMode.Database : PersistenceMode.Disabled;
            }
        }
    }
}
