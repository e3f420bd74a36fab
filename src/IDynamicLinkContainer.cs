/*
 * A content item that also reports whether it has dynamic links.
 */
namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IDynamicLinkContainer: IContent
	{
		bool HasDynamicLinks { get; }
	}
	#endregion
}
