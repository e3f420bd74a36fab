/*
 * A rating record: its ID, the sum of votes and the vote count.
 */
using System;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IRating
	{
		Guid ID { get; set; }
		int VotesSum { get; set; }
		int VotesCount { get; set; }
	}

	#endregion
}
