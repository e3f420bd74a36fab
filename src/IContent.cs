/*
 * Describes a stored content item: identity and parent, MIME type and payload, provider, comments,
 * language and available languages, creation and modification dates, status, thumbnails, URLs and
 * free-form metadata read and written by key. ContentStatus names the three states that Status
 * uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IContent
	{
		Guid ID { get; set; }
		Guid ParentID { get; set; }
		string MimeType { get; set; }
		object Content { get; set; }
		
		string ProviderName { get; }
		IList Comments { get; }
		
		string Language { get; set; }
		IList<string> Languages { get; }
		
		DateTime DateCreated { get; }
		DateTime DateModified { get; }
		
		ContentStatus Status { get; set; }
		IList Thumbnails { get; }
		
		string Url { get; set; }
		string UrlWithExtension { get; }
		string ThumbnailUrl { get; }
		
		string ItemInfo { get; set; }
		
		object GetMetaData(string key);
		void SetMetaData(string key, object value);

		int UnreadCommentsCount(string userName);		
	}

	// Enumerations:
	public enum ContentStatus
	{
		Draft,
		Published,
		Archived
	}
	#endregion
}
