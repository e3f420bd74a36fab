/*
 * Configures a value selector for categories. Each setting reads view state and falls back to a
 * default when nothing is stored, so a default is never written to view state until it is
 * assigned. The defaults are a content web service path, the "Categories" target and the
 * ContentService type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using Telerik.Cms.Engine.Services;
using Telerik.Cms.Web.UI;
using Telerik.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Design.Selectors
{
    public class CategorySelector : ValueSelector<string>
    {
        public override string WebServicePath
        {
            get
            {
                // A stored value wins even when it is empty, so after assigning "" the getter
                // returns "" rather than the default path.
                object obj = ViewState[ "WebServicePath" ];
                if ( obj != null )
                {
                    return ( string )obj;
                }
                return "~/Sitefinity/Admin/Services/ContentService.asmx";
            }
            set
            {
                ViewState[ "WebServicePath" ] = value;
            }
        }

        public override string SelectorTarget
        {
            get
            {
                object obj = ViewState[ "SelectorTarget" ];
                if ( obj != null )
                {
                    return ( string )obj;
                }
                return "Categories";
            }
            set
            {
                ViewState[ "SelectorTarget" ] = value;
            }
        }

        public override Type WebServiceType
        {
            get
            {
                object obj = ViewState[ "WebServiceType" ];
                if ( obj != null )
                {
                    return ( Type )obj;
                }
                return typeof( ContentService );
            }
            set
            {
                ViewState[ "WebServiceType" ] = value;
            }
        }
    }
}
