using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Web;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Renders HTML anchor element that points to Cms items.
    /// </summary>
    public class SitefinityHyperLink : HyperLink
    {
        #region Protected members

        /// <summary>
        /// Renders the attributes with the item's URL in place of the link's [provider]id.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string val = this.NavigateUrl;
            this.NavigateUrl = this.GetItemUrl(val, true);
            base.AddAttributesToRender(writer);
            this.NavigateUrl = val;
        }

        /// <summary>
        /// Renders the contents of the control.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the rendered content.</param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // An image URL takes priority over child controls and Text.
            string val = this.ImageUrl;

            if (val.Length > 0)
            {
                Image img = new Image();
                img.ImageUrl = this.GetItemUrl(val, true);
                img.ToolTip = img.ImageUrl;
                img.RenderControl(writer);
            }
            else if (this.HasControls())
            {
                base.RenderContents(writer);
            }
            else
            {
                writer.Write(this.Text);
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// Gets the resolved URL
        /// </summary>
        /// <param name="val">The URL</param>
        /// <param name="resolveAsAbsoluteUrl">Specifies whether to resolve an absolute URL for the item.</param>
        /// <returns>If item is not found returns the given value otherwise returns the item URL.</returns>
        /// <exclude />
        private string GetItemUrl(string val, bool resolveAsAbsoluteUrl)
        {
            // App-relative paths are resolved directly; other values are expected in the form
            // [provider]guid.
            if (val.StartsWith("~/"))
                return this.ResolveUrl(val);

            int idBegin = val.IndexOf("]");
            // A value that does not start with "[" or lacks a closing bracket is returned unchanged.
            if (idBegin < 0 || !val.StartsWith("["))
                return val;

            // "[Html]0f..." yields provider "Html" and the text
            // after "]" as the ID.
            string providerName = val.Substring(1, idBegin - 1);
            string itemId = val.Substring(idBegin + 1);

            // Throws FormatException when the part after "]" is not a GUID.
            Guid id = new Guid(itemId);

            if (ContentManager.Providers.ContainsKey(providerName))
            {
                IContent content = ContentManager.Providers[providerName].GetContent(id);

                if (content != null)
                {
                    return VirtualPathUtility.ToAbsolute(content.UrlWithExtension, this.Context.Request.ApplicationPath);
                }
            }
            else
            {
                // An unknown provider name is treated as a page reference resolved by its ID.
                var pageUrl = CmsHelper.GetPageUrl(id, this.Context);
                if (!string.IsNullOrEmpty(pageUrl))
                {
                    return pageUrl;
                }
            }

            // An unresolved item yields a readable placeholder, not an empty URL.
            return "Item not found: [" + providerName + "]" + id;
        }
        #endregion
    }
}
