// Stand-in for the host: Telerik.Web.UI grid (RadGrid).
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// A grid whose rows are drawn in the browser: the server renders an empty table (with the
    /// control's id, CSS class and style) that client script fills from a web service.
    /// </summary>
    public class RadGrid : WebControl
    {
        public RadGrid()
            : base(HtmlTextWriterTag.Table)
        {
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Tbody);
            writer.RenderEndTag();
        }
    }
}
