/*
 * Registers the comments list, edit and preview views and implements IGenericContentHost itself,
 * passing its own host's ContentManager through Manager. Each child view takes CommentsView<THost>
 * as its host, so their Host.Manager calls reach the outer host's manager.
 */
using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// Represents a factory control for rendering comments lists and views.
    /// </summary>
    public class CommentsView<THost> : ViewModeControl<THost>, IGenericContentHost where THost : System.Web.UI.Control, IGenericContentHost
    {
        #region Properties

        public virtual ContentManager Manager
        {
            get { return Host.Manager; }
        }

        #endregion

        #region Helpers

        protected override string AdditionalTemplateKey
        {
            get { return Host.Manager.Provider.Name; }
        }

        #endregion

        #region Create Views
        protected override void CreateViews()
        {
            AddView<CommentsList<CommentsView<THost>>>();
            AddView<CommentsEdit<CommentsView<THost>>>();
            AddView<CommentsPreview<CommentsView<THost>>>();
        }

        #endregion
    }
}
