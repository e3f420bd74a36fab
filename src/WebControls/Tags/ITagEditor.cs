/*
 * Tag editor for one content item that saves its tags by content ID.
 */
using System;

namespace Telerik.Cms.Engine.WebControls.Tags
{
	#region Unsorted members declarations
	public interface ITagEditor
	{
		string ProviderName { get; set; }
		Guid ContentId { get; set; }

		void SaveTags(Guid contentId);
	}
	#endregion
}
