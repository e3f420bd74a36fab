/*
 * Describes a thumbnail image: its bytes, ID, title, MIME type and extension, width and height,
 * size, URL, and creation and modification dates.
 */
using System;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IThumbnail
	{
		byte[] Content { get; set; }
		Guid ID { get; set; }
		string Title { get; set; }
		string MIMEType { get; set; }
		string Extension { get; set; }
		int Width { get; set; }
		int Height { get; set; }
		int Size { get; set; }
		string Url { get; }
		DateTime DateModified { get; set; }
		DateTime DateCreated { get; set; }
	}
	#endregion
}
