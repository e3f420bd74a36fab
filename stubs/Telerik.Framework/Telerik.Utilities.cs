// Stand-in for the host: Telerik.Utilities (type lookup by name, logging, benchmarks, a three-state bool).
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web.Compilation;
using System.Web.Hosting;

namespace Telerik.Utilities
{
    /// <summary>Finds a type by its name: assembly-qualified, compiled by the site, or in a loaded assembly.</summary>
    public static class TypeResolutionService
    {
        /// <summary>Returns the type, or null when no type has that name.</summary>
        public static Type ResolveType(string typeName)
        {
            return ResolveType(typeName, false);
        }

        public static Type ResolveType(string typeName, bool throwOnError)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                if (throwOnError)
                {
                    throw new ArgumentNullException("typeName");
                }
                return null;
            }

            Type type = Type.GetType(typeName, false, false);
            if (type == null && HostingEnvironment.IsHosted)
            {
                // Types of App_Code and of the site's other compiled folders.
                type = BuildManager.GetType(typeName, false, false);
            }
            if (type == null && typeName.IndexOf(',') < 0)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName, false, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null && throwOnError)
            {
                throw new TypeLoadException("Could not load type '" + typeName + "'.");
            }
            return type;
        }
    }

    /// <summary>Writes errors to System.Diagnostics.Trace.</summary>
    public static class Log
    {
        public static void Exception(Exception exception)
        {
            Trace.TraceError("{0}", exception);
        }

        public static void Exception(object sender, string message, Exception exception)
        {
            string source = sender == null ? string.Empty : sender.GetType().FullName + ": ";
            Trace.TraceError("{0}{1}{2}{3}", source, message, Environment.NewLine, exception);
        }
    }

    /// <summary>Marks a block of code to be measured; the stand-in measures nothing.</summary>
    public sealed class CodeBenchmark : IDisposable
    {
        private CodeBenchmark()
        {
        }

        public static CodeBenchmark Start()
        {
            return new CodeBenchmark();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A bool that may also be unset (null), as a database column can be.</summary>
    public struct DBBool
    {
        // 0 is unset, 1 is true, -1 is false, so default(DBBool) is unset.
        private readonly sbyte value;

        private DBBool(sbyte value)
        {
            this.value = value;
        }

        public bool IsNull
        {
            get { return value == 0; }
        }

        public bool IsTrue
        {
            get { return value > 0; }
        }

        public static implicit operator DBBool(bool value)
        {
            return new DBBool(value ? (sbyte)1 : (sbyte)-1);
        }

        public override string ToString()
        {
            return IsNull ? string.Empty : (IsTrue ? "true" : "false");
        }
    }
}
