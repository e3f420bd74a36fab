/*
 * Links one tag to one content item, with application and owner.
 */
using System;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface ITaggedContent
	{
		string Application { get; set; }
		Guid ContentID { get; set; }
		Guid TagID { get; set; }
		string Owner { get; set; }
	}
	#endregion
}
