using System;
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// A tag of <see cref="DefaultContentProvider"/>, with the links to the content items that
	/// carry it.
	/// </summary>
	public sealed class TagItem : ITag
	{
		private int contentsTagged;
		private List<ITaggedContent> taggedContent = new List<ITaggedContent>();

		internal string Application;

		internal TagItem()
		{
		}

		public Guid ID { get; set; }
		public string TagName { get; set; }

		/// <summary>
		/// Gets the number of content items that carry the tag (of the owner asked for, when the
		/// tags were listed for one owner).
		/// </summary>
		public int ContentsTagged
		{
			get { return contentsTagged; }
		}

		/// <summary>
		/// Gets the <see cref="ITaggedContent"/> links counted by <see cref="ContentsTagged"/>.
		/// </summary>
		public IList TaggedContent
		{
			get { return taggedContent; }
		}

		internal TagItem Clone(List<ITaggedContent> links)
		{
			TagItem copy = new TagItem();
			copy.ID = ID;
			copy.TagName = TagName;
			copy.Application = Application;
			if (links != null)
			{
				copy.taggedContent = links;
				List<Guid> contents = new List<Guid>();
				foreach (ITaggedContent link in links)
				{
					if (!contents.Contains(link.ContentID))
						contents.Add(link.ContentID);
				}
				copy.contentsTagged = contents.Count;
			}
			return copy;
		}
	}

	/// <summary>
	/// The link between a tag and a content item of <see cref="DefaultContentProvider"/>, with
	/// the user who tagged the item.
	/// </summary>
	public sealed class TaggedContentItem : ITaggedContent
	{
		internal TaggedContentItem()
		{
		}

		public string Application { get; set; }
		public Guid ContentID { get; set; }
		public Guid TagID { get; set; }
		public string Owner { get; set; }

		internal TaggedContentItem Clone()
		{
			return (TaggedContentItem)MemberwiseClone();
		}
	}
}
