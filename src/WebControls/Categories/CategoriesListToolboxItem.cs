/*
 * Registers CategoriesList in the toolbox under "Tags & Categories", with a localized display name
 * and description.
 */
using Telerik.Web;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Categories
{
    internal class CategoriesListToolboxItem : ToolboxItem
    {
        public CategoriesListToolboxItem()
            : base(typeof(CategoriesList))
        {
            this.DisplayName = Messages.CategoriesList_DisplayName;
            this.Description = Messages.CategoriesList_Description;
            this.Section = "Tags & Categories";
        }
    }
}
