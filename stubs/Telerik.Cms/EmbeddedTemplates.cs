// Stand-in for the host: serves the templates and scripts that assemblies embed as resources under
// virtual paths, so that pages can load them like files.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// A virtual path provider for "~/Embedded/{assembly}/{resource name}": the resource of that
    /// name in the assembly of that name.
    /// </summary>
    public class EmbeddedTemplates : VirtualPathProvider
    {
        private const string Folder = "/Embedded/";
        private static readonly object syncRoot = new object();
        private static bool registered;

        /// <summary>Registers the provider once for the application.</summary>
        public static void Register()
        {
            if (registered || !HostingEnvironment.IsHosted)
                return;
            lock (syncRoot)
            {
                if (!registered)
                {
                    HostingEnvironment.RegisterVirtualPathProvider(new EmbeddedTemplates());
                    registered = true;
                }
            }
        }

        public static string GetVirtualPath(Assembly assembly, string resourceName)
        {
            return "~" + Folder + assembly.GetName().Name + "/" + resourceName;
        }

        private static bool TryResolve(string virtualPath, out Assembly assembly, out string resourceName)
        {
            assembly = null;
            resourceName = null;
            string path = VirtualPathUtility.ToAppRelative(virtualPath);
            if (!path.StartsWith("~" + Folder, StringComparison.OrdinalIgnoreCase))
                return false;
            string rest = path.Substring(Folder.Length + 1);
            int slash = rest.IndexOf('/');
            if (slash <= 0)
                return false;
            string assemblyName = rest.Substring(0, slash);
            resourceName = rest.Substring(slash + 1);
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loaded.GetName().Name == assemblyName)
                {
                    assembly = loaded;
                    return loaded.GetManifestResourceInfo(resourceName) != null;
                }
            }
            return false;
        }

        public override bool FileExists(string virtualPath)
        {
            Assembly assembly;
            string resourceName;
            return TryResolve(virtualPath, out assembly, out resourceName) || Previous.FileExists(virtualPath);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            Assembly assembly;
            string resourceName;
            if (TryResolve(virtualPath, out assembly, out resourceName))
                return new ResourceFile(virtualPath, assembly, resourceName);
            return Previous.GetFile(virtualPath);
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            Assembly assembly;
            string resourceName;
            if (TryResolve(virtualPath, out assembly, out resourceName))
                return null;
            return Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
        }

        private sealed class ResourceFile : VirtualFile
        {
            private readonly Assembly assembly;
            private readonly string resourceName;

            public ResourceFile(string virtualPath, Assembly assembly, string resourceName)
                : base(virtualPath)
            {
                this.assembly = assembly;
                this.resourceName = resourceName;
            }

            public override Stream Open()
            {
                return assembly.GetManifestResourceStream(resourceName);
            }
        }
    }
}
