/*
 * Describes a comment on a content item: its parent item, text, author details, client IP address,
 * owner and visibility, plus whether a given user has read it and its creation date.
 */
using System;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IComment
	{
		Guid ID { get; }
		IContent Parent { get; }

		string Text { get; set; }
		string Author { get; set; }
		string Email { get; set; }
		string WebSite { get; set; }
		string IpAddress { get; set; }
		string Owner { get; set; }
		bool Visible { get; set; }
		
		bool IsReadByUser(string userName);
		DateTime GetCreationDate();		
	}
	#endregion
}
