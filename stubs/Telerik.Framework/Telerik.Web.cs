// Stand-in for the host: Telerik.Web (toolbox items, URL rewriting services and their data, attributes
// of the page editor, the bases of the older control panels).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework;

namespace Telerik.Web
{
    /// <summary>A control that a module offers to the page editor's toolbox.</summary>
    public class ToolboxItem : IToolboxItem
    {
        public ToolboxItem(Type controlType)
        {
            this.ControlType = controlType;
            this.DisplayName = controlType.Name;
            this.Section = "Content";
        }

        public Type ControlType { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Section { get; set; }
    }

    /// <summary>What a URL rewriting service found for a URL.</summary>
    public interface IUrlRewriteData
    {
        /// <summary>The query string key under which the data is handed to the page.</summary>
        string Key { get; }
        object Data { get; }
        string ProviderName { get; }
        string QueryString { get; }
        SiteMapNode BuildSiteMap(SiteMapProvider siteMapProvider);
    }

    public abstract class UrlRewriteData : IUrlRewriteData
    {
        protected UrlRewriteData(string key, object data, string providerName, string queryString)
        {
            this.Key = key;
            this.Data = data;
            this.ProviderName = providerName;
            this.QueryString = queryString;
        }

        public string Key { get; private set; }
        public object Data { get; private set; }
        public string ProviderName { get; private set; }
        public string QueryString { get; private set; }

        public abstract SiteMapNode BuildSiteMap(SiteMapProvider siteMapProvider);

        public override bool Equals(object obj)
        {
            UrlRewriteData other = obj as UrlRewriteData;
            return other != null && other.Key == Key && object.Equals(other.Data, Data);
        }

        public override int GetHashCode()
        {
            return (Key ?? string.Empty).GetHashCode() ^ (Data == null ? 0 : Data.GetHashCode());
        }
    }

    public interface IUrlRewriterService
    {
        IUrlRewriteData GetUrlData(string path);
        string GetItemUrl(object item);
    }

    /// <summary>
    /// Base of the services that map URLs to items: keeps one instance per service type and caches
    /// the data found for a URL.
    /// </summary>
    public abstract class UrlRewriterService : IUrlRewriterService
    {
        private static readonly Dictionary<Type, UrlRewriterService> services = new Dictionary<Type, UrlRewriterService>();
        private readonly Dictionary<string, IUrlRewriteData> cache = new Dictionary<string, IUrlRewriteData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The one instance of the service type.</summary>
        public static T GetService<T>() where T : UrlRewriterService, new()
        {
            // The type's static initializer may create and register the instance itself.
            RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
            lock (services)
            {
                UrlRewriterService service;
                if (!services.TryGetValue(typeof(T), out service))
                {
                    service = new T();
                    services[typeof(T)] = service;
                    service.Initialize();
                }
                return (T)service;
            }
        }

        /// <summary>The registered services, in the order they were created.</summary>
        public static IList<UrlRewriterService> Services
        {
            get
            {
                lock (services)
                    return new List<UrlRewriterService>(services.Values);
            }
        }

        public abstract string ItemKey { get; }
        public abstract string ProviderKey { get; }

        /// <summary>Prepares the service; called once when it is created.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>The cached data of the URL, or null.</summary>
        public virtual IUrlRewriteData GetUrlData(string path)
        {
            lock (cache)
            {
                IUrlRewriteData data;
                return cache.TryGetValue(path, out data) ? data : null;
            }
        }

        protected void Cache(string url, IUrlRewriteData data)
        {
            lock (cache)
                cache[url] = data;
        }

        /// <summary>Forgets the URLs cached for the data.</summary>
        protected void RemoveUrlData(UrlRewriteData data)
        {
            lock (cache)
            {
                List<string> urls = new List<string>();
                foreach (KeyValuePair<string, IUrlRewriteData> entry in cache)
                    if (data.Equals(entry.Value))
                        urls.Add(entry.Key);
                foreach (string url in urls)
                    cache.Remove(url);
            }
        }

        /// <summary>The cached URL of the item with the id, or null.</summary>
        protected string GetItemUrl(Guid id)
        {
            lock (cache)
            {
                foreach (KeyValuePair<string, IUrlRewriteData> entry in cache)
                    if (entry.Value.Data is Guid && (Guid)entry.Value.Data == id)
                        return entry.Key;
            }
            return null;
        }

        public abstract string GetItemUrl(object item);

        public virtual string GetItemUrl(object item, bool useCache)
        {
            return GetItemUrl(item);
        }
    }

    /// <summary>Data of an event that another part of the site raises.</summary>
    public class ExternalEventArgs : EventArgs
    {
        public ExternalEventArgs(object data)
        {
            this.Data = data;
        }

        public object Data { get; private set; }
    }

    /// <summary>The URL context of a page.</summary>
    public interface ICmsUrlContext
    {
        SiteMapNode GetSiteMapNode();
    }

    /// <summary>A service that resolves localized URLs.</summary>
    public interface IUrlService
    {
        ICmsUrlContext GetUrlContext(Guid id);
        void SubscribeExternalEvent(string eventName, EventHandler<ExternalEventArgs> handler);
        string ResolveLanguageUrl(string url);
    }

    /// <summary>The site's URL services.</summary>
    public static class UrlServices
    {
        /// <summary>
        /// The service that resolves localized URLs. The stand-in site has none: pages are not
        /// localized by URL, so this is null.
        /// </summary>
        public static IUrlService GetLanguageService()
        {
            return null;
        }
    }

    /// <summary>
    /// Marks a template path property: the embedded template used when no path is set, and the folder
    /// where a site keeps its own copy.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EmbeddedTemplateAttribute : Attribute
    {
        private readonly string description;

        public EmbeddedTemplateAttribute(string resourceName, string description, string defaultExternalPath, bool isFrontEnd, string lastModified)
        {
            this.ResourceName = resourceName;
            this.description = description;
            this.DefaultExternalPath = defaultExternalPath;
            this.IsFrontEnd = isFrontEnd;
            this.LastModified = lastModified;
        }

        public string ResourceName { get; private set; }
        public string DefaultExternalPath { get; private set; }
        public bool IsFrontEnd { get; private set; }
        public string LastModified { get; private set; }

        public virtual string Description
        {
            get { return description; }
        }
    }

    /// <summary>Tells whether the page editor keeps the property's value.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CmsPersistableAttribute : Attribute
    {
        public CmsPersistableAttribute(bool persistable)
        {
            this.Persistable = persistable;
        }

        public bool Persistable { get; private set; }
    }

    /// <summary>Tells whether the page editor shows the property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CmsBrowsableAttribute : Attribute
    {
        public CmsBrowsableAttribute(bool browsable)
        {
            this.Browsable = browsable;
        }

        public bool Browsable { get; private set; }
    }

    /// <summary>Base of the older control panels of modules: the panel and its command panels.</summary>
    public abstract class ControlPanelBase : CompositeControl
    {
        protected CommandPanelBase[] commandPnls;

        public virtual string Title
        {
            get { return (string)ViewState["Title"]; }
            set { ViewState["Title"] = value; }
        }

        /// <summary>The command panels that the host shows beside the panel.</summary>
        public CommandPanelBase[] CommandPanels
        {
            get { return commandPnls; }
        }

        /// <summary>
        /// A child the panel drops (when it shows another view) leaves the page's control state
        /// before the page saves it: under Mono the saved states are matched to the controls by
        /// their order of registration. The new children start without the state of the old ones.
        /// </summary>
        protected override void RemovedControl(Control control)
        {
            base.RemovedControl(control);
            ClearChildControlState();
            Page page = Page;
            if (page != null && page.RequiresControlState(control))
            {
                page.PreRenderComplete += delegate
                {
                    if (control.Parent == null)
                        page.UnregisterRequiresControlState(control);
                };
            }
        }
    }

    /// <summary>Base of the command panels beside the older control panels.</summary>
    public abstract class CommandPanelBase : CompositeControl
    {
        private readonly ControlPanelBase controlPanel;

        protected CommandPanelBase(ControlPanelBase controlPanel)
        {
            this.controlPanel = controlPanel;
        }

        public ControlPanelBase ControlPanel
        {
            get { return controlPanel; }
        }

        /// <summary>Creates the panel's controls again.</summary>
        public virtual void Refresh()
        {
            ChildControlsCreated = false;
        }
    }

    /// <summary>Resolves application-relative URLs.</summary>
    public static class UrlPath
    {
        public static string ResolveUrl(string url)
        {
            return ResolveUrl(url, false);
        }

        /// <summary>"~/x" as "/app/x", or as "http://host/app/x" when an absolute URL is asked for.</summary>
        public static string ResolveUrl(string url, bool resolveAsAbsoluteUrl)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            if (url.StartsWith("~"))
                url = VirtualPathUtility.ToAbsolute(url);
            if (resolveAsAbsoluteUrl && url.StartsWith("/") && HttpContext.Current != null)
                url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + url;
            return url;
        }

        public static string ResolveAbsoluteUrl(string url)
        {
            return ResolveUrl(url, true);
        }
    }
}
