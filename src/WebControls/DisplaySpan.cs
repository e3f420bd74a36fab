/*
 * Time span options: all, or one, two or three years.
 */
namespace Telerik.Cms.Engine.WebControls
{
	#region Unsorted members declarations
	public enum DisplaySpan
	{
		All,
		OneYear,
		TwoYears,
		ThreeYears
	}
	#endregion
}
