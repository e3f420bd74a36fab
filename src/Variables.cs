/*
 * Named variable keys; only the security root ID is defined.
 */
namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public enum Variables
	{
		SecurityRootID
	}
	#endregion
}
