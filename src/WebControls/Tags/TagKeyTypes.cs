/*
 * Whether tags are keyed by their ID or by their name.
 */
namespace Telerik.Cms.Engine.WebControls.Tags
{
	#region Unsorted members declarations
	public enum TagKeyTypes
	{
		ID,
		Name
	}
	#endregion
}
