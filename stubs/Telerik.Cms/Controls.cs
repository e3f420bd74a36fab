// Stand-in for the host: small controls of the CMS's user interface and the request context.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>A label for the field with the ID in <see cref="TargetID"/>.</summary>
    public class FieldLabel : Label
    {
        public string TargetID
        {
            get { return AssociatedControlID; }
            set { AssociatedControlID = value; }
        }
    }

    /// <summary>
    /// Warns the user before he leaves a form with unsaved changes; buttons that save or cancel the
    /// form are let through.
    /// </summary>
    public static class MonitorChanges
    {
        public const string BypassAttribute = "data-bypass-monitor";

        public static void BypassButtons(IButtonControl button)
        {
            WebControl control = button as WebControl;
            if (control != null)
                control.Attributes[BypassAttribute] = "true";
            else if (button is HtmlControl)
                ((HtmlControl)button).Attributes[BypassAttribute] = "true";
        }
    }

    /// <summary>A drop-down list whose items are grouped under headings (HTML optgroup).</summary>
    public class OptgroupDropDownList : DropDownList
    {
        private const string GroupAttribute = "optgroup";

        /// <summary>Starts a group: the items added after it belong to it.</summary>
        public void AddGroup(string title)
        {
            ListItem group = new ListItem(title, string.Empty);
            group.Attributes[GroupAttribute] = "true";
            group.Enabled = true;
            Items.Add(group);
        }

        protected override object SaveViewState()
        {
            List<int> groups = new List<int>();
            for (int i = 0; i < Items.Count; i++)
                if (Items[i].Attributes[GroupAttribute] != null)
                    groups.Add(i);
            return new Pair(base.SaveViewState(), groups.ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(pair.First);
            foreach (int i in (int[])pair.Second)
                if (i < Items.Count)
                    Items[i].Attributes[GroupAttribute] = "true";
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            bool open = false;
            foreach (ListItem item in Items)
            {
                if (item.Attributes[GroupAttribute] != null)
                {
                    if (open)
                        writer.WriteEndTag("optgroup");
                    writer.WriteBeginTag("optgroup");
                    writer.WriteAttribute("label", item.Text, true);
                    writer.Write(HtmlTextWriter.TagRightChar);
                    open = true;
                    continue;
                }
                writer.WriteBeginTag("option");
                if (item.Selected)
                    writer.WriteAttribute("selected", "selected");
                writer.WriteAttribute("value", item.Value, true);
                writer.Write(HtmlTextWriter.TagRightChar);
                HttpUtility.HtmlEncode(item.Text, writer);
                writer.WriteEndTag("option");
            }
            if (open)
                writer.WriteEndTag("optgroup");
        }
    }

    /// <summary>The request as the CMS sees it.</summary>
    public static class CmsContext
    {
        /// <summary>True when a search engine's crawler makes the request.</summary>
        public static bool IsCrawlerRequest
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context != null && context.Request.Browser != null && context.Request.Browser.Crawler;
            }
        }

        /// <summary>The URL of the page requested, or null outside a request.</summary>
        public static CmsHttpRequest CurrentUrl
        {
            get { return HttpContext.Current == null ? null : CmsHttpRequest.Current; }
        }
    }

    /// <summary>A copy of the query string of the current request that can be changed and written back.</summary>
    public class HttpUrlQuery : NameValueCollection
    {
        public HttpUrlQuery(NameValueCollection query)
            : base(query)
        {
        }

        public static HttpUrlQuery Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return new HttpUrlQuery(context == null ? new NameValueCollection() : context.Request.QueryString);
            }
        }

        /// <summary>"?key=value&amp;..." or an empty string.</summary>
        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (string key in AllKeys)
                if (key != null)
                    parts.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(this[key]));
            return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts.ToArray());
        }
    }
}

namespace Telerik.Cms.Web
{
    /// <summary>Helpers for the pages of the site.</summary>
    public static class CmsHelper
    {
        /// <summary>The URL of the page with the id (the key of its site map node), or null.</summary>
        public static string GetPageUrl(Guid pageId, HttpContext context)
        {
            SiteMapNode node = SiteMap.Provider.FindSiteMapNodeFromKey(pageId.ToString());
            return node == null ? null : node.Url;
        }
    }
}
