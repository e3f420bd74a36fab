// A block of HTML on the site's pages whose text the page editor edits with the module's HTML
// editor (HtmlContentEditor, the older editor of a GenericContent), inline or as a shared item.
using Telerik.Cms.Engine.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;

namespace Site
{
    public class HtmlBlock : GenericContent, IContentContainer
    {
        [WebEditor("Telerik.Cms.Engine.WebControls.HtmlContentEditor, Telerik.Cms.Engine")]
        public override string Content
        {
            get { return base.Content; }
            set { base.Content = value; }
        }
    }
}
