// Stand-in for the host: Telerik.Cms.Web (requests as the CMS sees them, the base of its HTTP handlers).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using Telerik.Caching;

namespace Telerik.Cms.Web
{
    /// <summary>
    /// An application-relative request path ("/segment/.../name.ext") split into its parts.
    /// </summary>
    public class CmsHttpRequest
    {
        private readonly string path;
        private readonly NameValueCollection query;

        /// <summary>The current request of the site.</summary>
        public CmsHttpRequest()
            : this(CurrentRawUrl())
        {
        }

        public CmsHttpRequest(string url)
        {
            url = url ?? string.Empty;
            string queryString = string.Empty;
            int queryStart = url.IndexOf('?');
            if (queryStart >= 0)
            {
                queryString = url.Substring(queryStart + 1);
                url = url.Substring(0, queryStart);
            }
            if (url.StartsWith("~"))
                url = url.Substring(1);
            this.path = url;
            this.query = HttpUtility.ParseQueryString(queryString);
        }

        public static CmsHttpRequest Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                CmsHttpRequest current = context.Items[typeof(CmsHttpRequest)] as CmsHttpRequest;
                if (current == null)
                    context.Items[typeof(CmsHttpRequest)] = current = new CmsHttpRequest();
                return current;
            }
        }

        private static string CurrentRawUrl()
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
                return string.Empty;
            HttpRequest request = context.Request;
            string appPath = request.ApplicationPath.TrimEnd('/');
            string url = request.Url.PathAndQuery;
            return url.Substring(appPath.Length);
        }

        /// <summary>The path without the query, relative to the application.</summary>
        public string Path
        {
            get { return path; }
        }

        public NameValueCollection QueryStirng
        {
            get { return query; }
        }

        /// <summary>The extension from the first dot of the last segment on (".tmb.ashx").</summary>
        public string LongExtension
        {
            get
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                int dot = name.IndexOf('.');
                return dot < 0 ? string.Empty : name.Substring(dot);
            }
        }

        public string[] PathSegments
        {
            get
            {
                string[] segments = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                return segments.Length == 0 ? new string[] { string.Empty } : segments;
            }
        }
    }

    /// <summary>Writes the response data of an item itself.</summary>
    public delegate void ResponseDataWriter(HttpResponse response, object data);

    /// <summary>Response data that is written by a delegate.</summary>
    public class CustomResponseDataWriter
    {
        private readonly object data;
        private readonly ResponseDataWriter writer;

        public CustomResponseDataWriter(object data, ResponseDataWriter writer)
        {
            this.data = data;
            this.writer = writer;
        }

        public void Write(HttpResponse response)
        {
            writer(response, data);
        }
    }

    /// <summary>
    /// Serves the item that a request names: finds it, gets its data and response settings, and writes them.
    /// An unknown item gives 404.
    /// </summary>
    public abstract class CmsHttpHandlerBase : IHttpHandler
    {
        public virtual bool IsReusable
        {
            get { return true; }
        }

        protected abstract object GetContentItem(HttpContext httpContext);

        protected abstract object GetContentData(HttpContext httpContext, string extension, object item, out ResponseSettings responseSettings);

        protected abstract void SetResponseSettings(HttpContext context, ResponseSettings settings);

        public virtual void ProcessRequest(HttpContext context)
        {
            object item = GetContentItem(context);
            if (item == null)
                throw new HttpException(404, "Not found");
            string extension = new CmsHttpRequest(context.Request.Path.Substring(context.Request.ApplicationPath.TrimEnd('/').Length)).LongExtension;
            ResponseSettings settings;
            object data = GetContentData(context, extension, item, out settings);
            SetResponseSettings(context, settings);
            HttpResponse response = context.Response;
            if (response.StatusCode == 304)
                return;
            if (data is CustomResponseDataWriter)
                ((CustomResponseDataWriter)data).Write(response);
            else if (data is byte[])
                response.BinaryWrite((byte[])data);
            else if (data is Stream)
                ((Stream)data).CopyTo(response.OutputStream);
            else if (data != null)
                response.Write(data.ToString());
        }
    }
}
