/*
 * Control that works against one provider and holds its selected categories as an array of
 * strings.
 */
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.WebControls;
using Telerik.Cms.Engine.WebControls.Admin;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Engine.WebControls.Categories
{
	#region Unsorted members declarations
	public interface ICategorizedControl
	{
		string ProviderName { get; set; }
		string[] SelectedCategories { get; set; }
	}
	#endregion
}
