/*
 * Provides the comments preview view: it supplies its embedded layout template and exposes the
 * host's ContentManager. Template lookup is additionally keyed by the provider name, and the
 * LayoutTemplatePath override only carries the WebSysTemplate attribute for the template.
 */
using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// Represents a user control that renders comments.
    /// </summary>
    public class CommentsPreview<THost> : ViewModeControl<THost> where THost : System.Web.UI.Control, IGenericContentHost
    {
        private const string CommentsPreviewTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.CommentsPreview.ascx";

        [WebSysTemplate(CommentsPreviewTemplateName, "CommentsView_PreviewTemplate_Desc", "/Generic_Content/", false, "2009-01-19")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        protected override string LayoutTemplateName
        {
            get { return CommentsPreviewTemplateName; }
        }

        public virtual ContentManager Manager
        {
            get { return Host.Manager; }
        }

        #region Helpers

        protected override string AdditionalTemplateKey
        {
            get { return Host.Manager.Provider.Name; }
        }

        #endregion
    }
}
