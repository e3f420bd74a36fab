/*
 * Contracts for content filtering: one filter statement with two operands, a condition and a join
 * type, and a control that carries a filter expression and a provider name.
 */
using Telerik.Cms.Engine.WebControls;

namespace Telerik.Cms.Engine.ContentViewFiltering
{
	#region Unsorted members declarations
	public interface IContentFilterStatement
	{
		string LeftOperand { get; set; }
		string RightOperand { get; set; }
		
		ContentFilter.Condition Condition { get; set; }
		ContentFilter.JoinType JoinType { get; set; }

		string GetRightOperandWithoutSyntax();
	}

	public interface IFilterableContentControl
	{
		string FilterExpression { get; set; }
		string ProviderName { get; }
	}
	#endregion
}
