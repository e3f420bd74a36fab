/*
 * Acts as the generic content admin host: it registers the list, preview, edit, new and history
 * views, each typed with itself as host, and passes through its own host's manager, so those views
 * reach the content manager through Host.Manager.
 */
using System.Web.UI;
using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    public class ContentItemsView : ViewModeControl<GenericControlPanel>, IGenericContentHost
    {
        #region IGenericContentHost Members

        /// <summary>
        /// A content manager instance. It is used by all paging controls in design mode.
        /// </summary>
		public virtual ContentManager Manager
		{
			get
			{
                return this.Host.Manager;
			}
		}

        protected override string AdditionalTemplateKey
        {
            get
            {
                // The content provider's name is the additional template key.
                return this.Host.Manager.Provider.Name;
            }
        }

        protected override void CreateViews()
        {
            this.AddView<ContentItemsList<ContentItemsView>>();
            this.AddView<ContentItemPreview<ContentItemsView>>();
            this.AddView<ContentItemEdit<ContentItemsView>>();
            // Only the new-item view gets title and description resource keys, looked up through
            // Messages.ResourceManager.
            this.AddView<ContentItemNew<ContentItemsView>>(
                null,
                "ContentItemNew_Title",
                "ContentItemNew_Description",
                string.Empty,
                Messages.ResourceManager);
            this.AddView<ContentItemHistory<ContentItemsView>>();
        }

        #endregion
    }
}
