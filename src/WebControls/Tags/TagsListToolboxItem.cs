/*
 * Registers TagsList as a toolbox item, with a localized display name and description, under the
 * "Tags & Categories" section.
 */
using Telerik.Web;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Tags
{
    public class TagsListToolboxItem : ToolboxItem
    {
        public TagsListToolboxItem()
            : base(typeof(TagsList))
        {
            this.DisplayName = Messages.TagsList_DisplayName;
            this.Description = Messages.TagsList_Description;
            this.Section = "Tags & Categories";
        }
    }
}
