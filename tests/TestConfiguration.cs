using System;
using System.Runtime.CompilerServices;
using Telerik.Cms.Engine.Configuration;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a method that runs when the test assembly is loaded (C# 9 module initializer).</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// Reads the module's configuration (App.config) before any test runs. Under Mono, the first
    /// use of System.Web's runtime (HttpUtility, for one) makes ConfigurationManager read the
    /// web configuration instead of App.config from then on.
    /// </summary>
    internal static class TestConfiguration
    {
        [ModuleInitializer]
        internal static void Load()
        {
            if (ConfigHelper.Handler == null)
                throw new InvalidOperationException("The section telerik/cmsEngine of App.config was not read.");
        }
    }
}
