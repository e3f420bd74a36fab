using System;
using Telerik.Security;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// A category of <see cref="DefaultContentProvider"/>. Categories nest through
	/// <see cref="ParentCategoryID"/>; content items name their category in the "Category" meta
	/// field.
	/// </summary>
	public sealed class CategoryItem : ICategory, IOwnership
	{
		internal CategoryItem()
		{
		}

		public Guid ID { get; set; }
		public string Application { get; set; }
		public string CategoryName { get; set; }
		public DateTime DateCreated { get; set; }

		/// <summary>
		/// Gets or sets the number of content items in the category. It is filled only when the
		/// categories are asked for with their content count.
		/// </summary>
		public int ContentCount { get; set; }

		public Guid ParentCategoryID { get; set; }
		public string Owner { get; set; }

		internal CategoryItem Clone()
		{
			return (CategoryItem)MemberwiseClone();
		}
	}
}
