using System;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// The votes given to a content item of <see cref="DefaultContentProvider"/>; its
	/// <see cref="ID"/> is the id of the item.
	/// </summary>
	public sealed class RatingItem : IRating
	{
		internal string Application;

		internal RatingItem()
		{
		}

		public Guid ID { get; set; }
		public int VotesSum { get; set; }
		public int VotesCount { get; set; }

		internal RatingItem Clone()
		{
			return (RatingItem)MemberwiseClone();
		}
	}
}
