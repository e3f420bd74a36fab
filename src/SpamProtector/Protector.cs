using System;
using Telerik.Cms.Engine.SpamProtector;
using Telerik.Cms.Engine.SpamProtector.Configuration;

namespace Telerik.Cms.Engine.SpamProtector
{
    /// <summary>
	/// Checks submitted content for spam through the configured default provider.
	/// </summary>
    public class Protector : IDisposable
    {
        private static readonly IProvider provider;
        static readonly bool _notInstalled;

        /// <summary>
        /// Initializes the <see cref="Protector"/> class.
        /// </summary>
        static Protector()
        {
            _notInstalled = false;
            // Runs once per application domain. A failure here, such as a missing section, unknown
            // provider name or unloadable type, marks protection as not installed instead of
            // failing type initialization.
            try
            {
                if (SpamProtectorSection.Current.Disabled)
                {
                    _notInstalled = true;
                    return;
                }
                SpamProtectorElement element = SpamProtectorSection.Current.DefaultProvider;
                provider = Activator.CreateInstance(Type.GetType(element.Type), new object[] { element.Key, element.SiteUrl }) as IProvider;
            }
            catch
            {
                _notInstalled = true;
            }
        }


        public static bool IsInstalled
        {
            get { return !_notInstalled; }
        } 

        public bool SubmitSpam(string url, string author, string text)
        {
            // With protection off, submissions report false and all content passes as not spam.
            if (_notInstalled)
            {
                // there is not default provider specified
                // content protection is disabled/not installed
                return false;
            }
            return provider.SubmitSpam(url, author, text);
        }

        public bool IsSpamContent(string url, string author, string text)
        {
            if (_notInstalled)
            {
                // there is not default provider specified
                // content protection is disabled/not installed
                return false;
            }
            return provider.IsSpamContent(url, author, text);
        }

        /// <summary>
        /// Nothing to release, because the provider is static and shared by all instances.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
