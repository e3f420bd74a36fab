/*
 * Enumerations for joining search terms and for comparing a field with a value; every member has
 * an explicit number.
 */
namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	// Enumerations:
	public enum JoinType
	{
		And = 0,
		Or = 1,
		In = 2,
		None = 3
	}

	public enum SearchCondition
	{
		Equal = 1,
		NotEqual = 2,
		LessThen = 3,
		LessOrEqual = 4,
		GreaterThen = 5,
		GreaterOrEqual = 6,
		Like = 7,
		Null = 8,
		NotNull = 9
	}
	#endregion
}
