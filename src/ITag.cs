/*
 * Describes a tag: its ID, name, count of tagged items and the tagged content.
 */
using System;
using System.Collections;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface ITag
	{
		Guid ID { get; set; }
		string TagName { get; set; }
		int ContentsTagged { get; }
		IList TaggedContent { get; }
	}
	#endregion
}
