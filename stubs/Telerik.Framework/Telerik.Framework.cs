// Stand-in for the host: Telerik.Framework.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Telerik.Security.Permissions;

namespace Telerik.Framework
{
    /// <summary>A control that works through AJAX calls of its own.</summary>
    public interface IAjaxControl { }

    /// <summary>A control that may have nothing to show.</summary>
    public interface IEmptyControl { }

    /// <summary>A module whose data the host can export and import.</summary>
    public interface IExporterModule
    {
        string Name { get; }
        DataSet Export();
        void Import(DataSet source);
    }

    /// <summary>A control that a module offers to the page editor's toolbox.</summary>
    public interface IToolboxItem
    {
        Type ControlType { get; }
        string DisplayName { get; }
        string Description { get; }
        string Section { get; }
    }

    /// <summary>A command of a module's control panel.</summary>
    public interface IControlPanelCommand { }

    /// <summary>
    /// A module of the host whose parts are secured: its name and title, the controls it offers,
    /// its control panel and the roots of its permissions.
    /// </summary>
    public abstract class SecuredModule
    {
        public abstract string Name { get; }
        public abstract string Title { get; }
        public abstract string Description { get; }
        public abstract IList<IToolboxItem> Controls { get; }
        public abstract Control CreateControlPanel(TemplateControl parent);
        public abstract IControlPanelCommand[] CreateToolBoxControls(TemplateControl parent);
        public abstract ISecured SecurityRoot { get; }
        public abstract IDictionary<string, ISecured> SecurityRoots { get; }
    }
}

namespace Telerik.Framework
{
    using System.Configuration;

    /// <summary>
    /// The modules of the site: the types named in the application setting "Telerik.Modules"
    /// (assembly-qualified type names separated by semicolons), created once.
    /// </summary>
    public static class ModuleManager
    {
        private static List<SecuredModule> modules;

        public static IList<SecuredModule> Modules
        {
            get
            {
                if (modules == null)
                {
                    List<SecuredModule> list = new List<SecuredModule>();
                    string types = ConfigurationManager.AppSettings["Telerik.Modules"] ?? string.Empty;
                    foreach (string typeName in types.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        list.Add((SecuredModule)Activator.CreateInstance(Type.GetType(typeName.Trim(), true)));
                    modules = list;
                }
                return modules;
            }
        }

        /// <summary>The module with the name, or null.</summary>
        public static SecuredModule GetModule(string name)
        {
            foreach (SecuredModule module in Modules)
                if (string.Equals(module.Name, name, StringComparison.OrdinalIgnoreCase))
                    return module;
            return null;
        }
    }
}
