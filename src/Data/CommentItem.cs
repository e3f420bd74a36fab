using System;
using System.Collections.Generic;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// A comment of <see cref="DefaultContentProvider"/> on one of its content items, with the
	/// names of the users who have read it.
	/// </summary>
	public sealed class CommentItem : IComment
	{
		private readonly DefaultContentProvider provider;
		private readonly Guid id;
		private IContent parent;

		internal string Application;
		internal Guid ContentID;
		internal DateTime DateCreated;
		internal readonly HashSet<string> ReadBy = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		internal CommentItem(DefaultContentProvider provider, Guid id)
		{
			this.provider = provider;
			this.id = id;
		}

		public Guid ID
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the content item the comment belongs to, or null when it no longer exists.
		/// </summary>
		public IContent Parent
		{
			get
			{
				if (parent == null && provider != null)
					parent = provider.GetContent(ContentID);
				return parent;
			}
		}

		public string Text { get; set; }
		public string Author { get; set; }
		public string Email { get; set; }
		public string WebSite { get; set; }
		public string IpAddress { get; set; }
		public string Owner { get; set; }
		public bool Visible { get; set; }

		public bool IsReadByUser(string userName)
		{
			return ReadBy.Contains(userName ?? string.Empty);
		}

		public DateTime GetCreationDate()
		{
			return DateCreated;
		}

		internal CommentItem Clone(DefaultContentProvider owner)
		{
			CommentItem copy = new CommentItem(owner, id);
			copy.Application = Application;
			copy.ContentID = ContentID;
			copy.DateCreated = DateCreated;
			copy.Text = Text;
			copy.Author = Author;
			copy.Email = Email;
			copy.WebSite = WebSite;
			copy.IpAddress = IpAddress;
			copy.Owner = Owner;
			copy.Visible = Visible;
			copy.ReadBy.UnionWith(ReadBy);
			return copy;
		}
	}
}
