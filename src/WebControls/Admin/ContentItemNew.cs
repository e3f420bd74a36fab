/*
 * New-item view that reuses all of the edit view's logic with its own template,
 * ContentNewView.ascx. With DataItemId empty, the base class shows the "type your content" text,
 * demands Create and saves by creating a new item.
 */
namespace Telerik.Cms.Engine.WebControls.Admin
{
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Cms;
    using Telerik.Cms.Engine;
    using Telerik.Cms.Engine.Resources;
    using Telerik.Cms.Web.UI;
    using Telerik.Localization;
    
    public class ContentItemNew<THost> : ContentItemEdit<THost>
        where THost : Control, IGenericContentHost
    {
        private const string ContentItemNewTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.ContentNewView.ascx";

        [WebSysTemplate(ContentItemNewTemplateName, "ContentItemsView_NewTemplate_Desc", "/Generic_Content/", false, "2008-11-16")]
        public override string LayoutTemplatePath
        {
            get
            {
                return base.LayoutTemplatePath;
            }
            set
            {
                base.LayoutTemplatePath = value;
            }
        }

        protected override string LayoutTemplateName
        {
            get { return ContentItemNewTemplateName; }
        }

        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // setup back button for breadcrumbs
            if (this.BackButton1 != null)
            {
                // Runs after the base setup and points the back link to the items list.
                this.BackButton1.NavigateUrl = this.GetListCommand();
            }
        }
    }
}
