/*
 * Whether categories are keyed by their ID or by their name.
 */
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.WebControls;
using Telerik.Cms.Engine.WebControls.Admin;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Categories
{
	#region Unsorted members declarations
	public enum CategoryKeyTypes
	{
		ID,
		Name
	}
	#endregion
}
