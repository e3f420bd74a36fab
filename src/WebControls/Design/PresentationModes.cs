/*
 * Holds a list of presentation modes declared as inner markup and exposes them as child controls.
 * Accessing Controls first runs EnsureChildControls, which rebuilds the children from the Modes
 * list.
 */
using Telerik.Framework.Web.Design;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using Telerik.Framework.Web;
using Telerik.Cms.Web.UI;
using System.Web.UI;
using System.ComponentModel.Design.Serialization;

namespace Telerik.Cms.Engine.WebControls.Design
{
    /// <summary>
    /// Inner markup is parsed as properties, with Modes as the default property, so nested mode
    /// elements fill the list.
    /// </summary>
    [ParseChildren(true, "Modes")]
    public class PresentationModes : System.Web.UI.Control
    {
        List<PresentationMode> modes;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<PresentationMode> Modes
        {
            get
            {
                if (modes == null)
                    modes = new List<PresentationMode>();
                return modes;
            }
            set
            {
                modes = value;
            }
        }
        public override ControlCollection Controls
        {
            get
            {
                // This makes any read of Controls see the modes as children.
                EnsureChildControls();
                return base.Controls;
            }
        }

        protected override void CreateChildControls()
        {
            // Clears the children, then adds each mode in list order.
            Controls.Clear();

            foreach (PresentationMode mode in Modes)
            {
                Controls.Add(mode);
            }
        }
    }
}
