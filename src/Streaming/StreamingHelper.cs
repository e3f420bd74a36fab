/*
 * Contracts for streamed content storage. IStreamingContentProvider hands out download and upload
 * streams for an IStreamableContent and deletes its content. IChunkContentProvider stores content
 * as one chunk info record plus numbered chunk data records. It offers create, get, query, save
 * and delete operations, and every create, get and query operation comes in two overloads: one
 * takes a content ID and the other takes the content item.
 */
using System;


namespace Telerik.Cms.Engine.Streaming
{
	#region Unsorted members declarations
	public interface IStreamingContentProvider
	{
		DownloadStream GetDownloadStream(IStreamableContent content);
		UploadStream GetUploadStream(IStreamableContent content);

		void DeleteContent(IStreamableContent content);
	}

	public interface IChunkContentProvider
	{
		IChunkInfo CreateChunkInfo(Guid contentID);
		IChunkInfo CreateChunkInfo(IContent contentToAttachTo);
		IChunkInfo GetChunkInfo(Guid contentID);
		IChunkInfo GetChunkInfo(IContent content);
		IChunkInfo QueryChunkInfo(IContent content);
		IChunkInfo QueryChunkInfo(Guid contentID);

		void DeleteChunkInfo(IChunkInfo chunkInfoToDelete);
		void SaveChunkInfo(IChunkInfo chunkToSave);

		IChunkData CreateChunkData(Guid contentID, int ordinal);
		IChunkData CreateChunkData(IContent contentToAttachTo, int ordinal);
		IChunkData GetChunkData(IContent contentAttachedTo, int ordinal);
		IChunkData GetChunkData(Guid contentID, int ordinal);
		IChunkData QueryChunkData(IContent contentAttachedTo, int ordinal);
		IChunkData QueryChunkData(Guid contentID, int ordinal);
		
		void DeleteChunkData(IChunkData dataToDelete);
		void SaveChunkData(IChunkData dataToSave);

		long ChunkSize { set; get; }
	}
	#endregion
}
