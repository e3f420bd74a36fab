// Stand-in for the host: the site map of the CMS. The site's pages come from the site map file;
// on a page that shows an item by its URL, the node that the item's URL rewrite data builds is the
// current node, below that page.
using System.Web;
using Telerik.Web;

namespace Telerik.Cms.Web
{
    public class CmsSiteMapProvider : XmlSiteMapProvider
    {
        /// <summary>The node of the item that the URL rewriting module found, else the page's node.</summary>
        public override SiteMapNode CurrentNode
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context != null)
                {
                    foreach (object value in context.Items.Values)
                    {
                        IUrlRewriteData data = value as IUrlRewriteData;
                        SiteMapNode node = data == null ? null : data.BuildSiteMap(this);
                        if (node != null)
                            return node;
                    }
                }
                return base.CurrentNode;
            }
        }

        /// <summary>An item's node (not in the map) has the page that shows it as its parent.</summary>
        public override SiteMapNode GetParentNode(SiteMapNode node)
        {
            SiteMapNode parent = base.GetParentNode(node);
            if (parent == null && node != RootNode && FindSiteMapNodeFromKey(node.Key) == null)
                return base.CurrentNode;
            return parent;
        }
    }
}
