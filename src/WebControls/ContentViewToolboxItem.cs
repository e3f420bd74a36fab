/*
 * Supplies the toolbox entry for the ContentView control. The base toolbox item is bound to the
 * ContentView type, and the constructor fills in the entry's display name and description from the
 * Messages resource class.
 */
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine.WebControls.Design;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework.Web.Design;
using Telerik.Framework.Web;
using System.Xml.Serialization;
using Telerik.Framework.Search;
using Telerik.Localization.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Design;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Versioning;
using System.Security.Permissions;
using Telerik.Security;


namespace Telerik.Cms.Engine.WebControls
{
    public class ContentViewToolboxItem : Telerik.Web.ToolboxItem
    {
        public ContentViewToolboxItem()
            : base(typeof(ContentView))
        {
            this.DisplayName = Messages.ContentView_DisplayName;
            this.Description = Messages.ContentView_Description;
        }
    }
}
