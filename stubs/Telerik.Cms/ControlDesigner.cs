// Stand-in for the host: the base of the designers that the page editor opens for controls.
// (Namespace Telerik.Framework.Web.Design; it lives beside the CMS containers it is built from.)
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;

namespace Telerik.Framework.Web.Design
{
    /// <summary>Base of the designers: the site given to a designed control while it is designed.</summary>
    public abstract class ControlDesignerBase : CompositeControl
    {
        /// <summary>A site that tells a control it is in design mode.</summary>
        public class Site : ISite
        {
            public IComponent Component { get { return null; } }
            public IContainer Container { get { return null; } }
            public bool DesignMode { get { return true; } }
            public string Name { get; set; }

            public object GetService(Type serviceType)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The designer of a control in the page editor: its own template, the control it designs, and
    /// what it does when the editor saves.
    /// </summary>
    public abstract class ControlDesigner : ControlDesignerBase
    {
        private GenericContainer container;

        /// <summary>The control being designed.</summary>
        public Control DesignedControl { get; set; }

        public virtual string Title
        {
            get { return GetType().Name; }
        }

        public virtual string LayoutTemplatePath
        {
            get { return (string)ViewState["LayoutTemplatePath"]; }
            set { ViewState["LayoutTemplatePath"] = value; }
        }

        protected virtual string LayoutTemplateName
        {
            get { return null; }
        }

        /// <summary>Raised when the designer has changed a property of the designed control.</summary>
        public event EventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>Creates the designer's controls again.</summary>
        public virtual void Refresh()
        {
            ChildControlsCreated = false;
        }

        /// <summary>Called when the page editor saves the designed control.</summary>
        public virtual void OnSaving()
        {
        }

        protected GenericContainer Container
        {
            get
            {
                EnsureChildControls();
                return container;
            }
        }

        protected virtual GenericContainer CreateContainer()
        {
            return new GenericContainer();
        }

        protected override void CreateChildControls()
        {
            container = ControlUtils.AddLayout(this, CreateContainer(),
                ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, GetType(), GetType(), GetType(), null));
            InitializeControls(container);
        }

        protected virtual void InitializeControls(Control viewContainer)
        {
        }
    }
}
