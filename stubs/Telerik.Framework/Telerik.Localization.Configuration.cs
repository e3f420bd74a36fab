// Stand-in for the host: Telerik.Localization.Configuration.
namespace Telerik.Localization.Configuration
{
    /// <summary>How the site keeps localized data.</summary>
    public enum PersistenceMode
    {
        /// <summary>Localization is off.</summary>
        Disabled,
        /// <summary>Localized texts are kept in files; content is not edited per language.</summary>
        File,
        /// <summary>Localized texts and content are kept in the data store, per language.</summary>
        Database
    }
}
