using System;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// A thumbnail image of a content item of <see cref="DefaultContentProvider"/>.
	/// </summary>
	public sealed class ThumbnailItem : IThumbnail
	{
		private readonly DefaultContentProvider provider;

		internal Guid ContentID;

		internal ThumbnailItem(DefaultContentProvider provider)
		{
			this.provider = provider;
		}

		public byte[] Content { get; set; }
		public Guid ID { get; set; }
		public string Title { get; set; }
		public string MIMEType { get; set; }
		public string Extension { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int Size { get; set; }
		public DateTime DateModified { get; set; }
		public DateTime DateCreated { get; set; }

		/// <summary>
		/// Gets the URL that serves the thumbnail: the item's URL with the provider's thumbnail
		/// extension.
		/// </summary>
		public string Url
		{
			get { return provider == null ? string.Empty : provider.GetThumbnailUrl(ContentID); }
		}

		internal ThumbnailItem Clone(DefaultContentProvider owner)
		{
			ThumbnailItem copy = new ThumbnailItem(owner);
			copy.ContentID = ContentID;
			copy.Content = Content;
			copy.ID = ID;
			copy.Title = Title;
			copy.MIMEType = MIMEType;
			copy.Extension = Extension;
			copy.Width = Width;
			copy.Height = Height;
			copy.Size = Size;
			copy.DateModified = DateModified;
			copy.DateCreated = DateCreated;
			return copy;
		}
	}
}
