/*
 * Rewrites an image URL at render time. A value starting with "~/" is resolved as an app-relative
 * path, and a value of the form "[provider]id" is looked up as a content item in that provider and
 * replaced by its resolved URL, or by "Item not found" text.
 */
using System;
using System.Web.UI;
using Telerik.Framework.Web;

using System.ComponentModel;

namespace Telerik.Cms.Engine.WebControls
{
    public class SitefinityImage : System.Web.UI.WebControls.Image
    {
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            if (!String.IsNullOrEmpty(this.ImageUrl))
            {
                if (this.ImageUrl.StartsWith("~/") || this.ImageUrl.StartsWith("["))
                {
                    // The resolved value is written back into ImageUrl, so it becomes part of the
                    // control's own state.
                    this.ImageUrl = ResolveImageUrl(this, this.ImageUrl);
                }
            }
            base.Render(writer);
        }

        /// <summary>
        /// add support for media items. They are managed by the normal image widget
        /// </summary>
        public static string ResolveImageUrl(Control control, string val)
        {
            if (val.StartsWith("~/"))
            {
                return control.ResolveUrl(val);
            }
            else
            {
                // find the url
                int index = val.IndexOf("]");
                if (index < 0)
                {
                    return val;
                }
                // For "[Lib]x", index is 4, so the provider name is Substring(1, 3) = "Lib" and
                // the id text is everything after the bracket.
                string providerName = val.Substring(1, index - 1);
                string idstring = val.Substring(index + 1);

                // A malformed id string makes the Guid constructor throw a FormatException.
                System.Guid id = new System.Guid(idstring);

                if (ContentManager.Providers.ContainsKey(providerName))
                {
                    IContent content = ContentManager.Providers[providerName].GetContent(id);
                    if (content != null)
                    {
                        // An item whose URL does not start with "~/" is treated the same as a
                        // missing item.
                        if (content.UrlWithExtension.StartsWith("~/"))
                        {
                            return control.ResolveUrl(content.UrlWithExtension);
                        }
                    }
                }
                return "Item not found: [" + providerName + "]" + id;
            }
        }

        [Browsable(false)]
        public override bool GenerateEmptyAlternateText
        {
            // The getter always returns true and the setter ignores its value, so an empty alt
            // attribute is emitted.
            get
            {
                return true;
            }
            set
            {
            }
        }
    }
}
