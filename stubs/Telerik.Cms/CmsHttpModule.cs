// Stand-in for the host: the HTTP module of the CMS. It serves templates embedded in assemblies and
// rewrites the URLs of items to the page that shows them.
using System;
using System.Configuration;
using System.Web;
using System.Web.Hosting;
using Telerik.Cms.Web.UI;
using Telerik.Web;

namespace Telerik.Cms.Web
{
    /// <summary>
    /// Asks the URL rewriting services named in the application setting "Telerik.UrlRewriters"
    /// (assembly-qualified type names, separated by semicolons) for the data of each request's URL;
    /// when one knows the URL, the data goes to Context.Items under its key and the request is
    /// rewritten to the page in the setting "Telerik.UrlRewriting.ItemPage", keeping its query.
    /// Only URLs without an extension or with the page's extension are rewritten: the others (an
    /// item's binary content, its thumbnail) go to the handler of their extension.
    /// </summary>
    public class CmsHttpModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            EmbeddedTemplates.Register();
            application.BeginRequest += new EventHandler(OnBeginRequest);
        }

        public void Dispose()
        {
        }

        private static void OnBeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            string path = context.Request.AppRelativeCurrentExecutionFilePath;
            string itemPage = ConfigurationManager.AppSettings["Telerik.UrlRewriting.ItemPage"];
            if (string.IsNullOrEmpty(itemPage) || HostingEnvironment.VirtualPathProvider.FileExists(path)
                || HostingEnvironment.VirtualPathProvider.DirectoryExists(path))
                return;
            string extension = VirtualPathUtility.GetExtension(path);
            if (extension.Length > 0 && !extension.Equals(VirtualPathUtility.GetExtension(itemPage), StringComparison.OrdinalIgnoreCase))
                return;
            foreach (UrlRewriterService service in GetServices())
            {
                IUrlRewriteData data = service.GetUrlData(path.Substring(1));
                if (data == null)
                    continue;
                context.Items[data.Key] = data;
                string query = context.Request.Url.Query.TrimStart('?');
                if (!string.IsNullOrEmpty(data.QueryString))
                    query = query.Length == 0 ? data.QueryString : data.QueryString + "&" + query;
                context.RewritePath(itemPage, string.Empty, query);
                return;
            }
        }

        private static UrlRewriterService[] GetServices()
        {
            string types = ConfigurationManager.AppSettings["Telerik.UrlRewriters"] ?? string.Empty;
            string[] names = types.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            UrlRewriterService[] services = new UrlRewriterService[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                Type type = Type.GetType(names[i].Trim(), true);
                services[i] = (UrlRewriterService)typeof(UrlRewriterService).GetMethod("GetService").MakeGenericMethod(type).Invoke(null, null);
            }
            return services;
        }
    }
}
