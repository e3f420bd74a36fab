/*
 * Describes a content category: its ID, application, name, creation date, content count and parent
 * category ID.
 */
using System;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface ICategory
	{
		Guid ID { get; set; }
		string Application { get; set; }
		string CategoryName { get; set; }
		DateTime DateCreated { get; set; }
		int ContentCount { get; set; }
		Guid ParentCategoryID { get; set; }
	}
	#endregion
}
