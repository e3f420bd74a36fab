// Stand-in for the host: Telerik.Framework.Web.Design.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Framework.Web.Design
{
    /// <summary>Names the designer (by assembly-qualified type name) that the page editor opens for a control.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ControlDesignerAttribute : Attribute
    {
        public ControlDesignerAttribute(string designerTypeName)
        {
            this.DesignerTypeName = designerTypeName;
        }

        public string DesignerTypeName { get; private set; }
    }
}
