/*
 * Describes how one content item is split into chunks (count, total size, chunk size), and lets
 * callers enumerate its chunks or fetch one by ordinal.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IChunkInfo : IEnumerable<IChunkData>
	{
		Guid ContentID { get; }

		int NumberOfChunks { get; set; }
		long TotalSize { get; set; }
		long ChunkSize { get; set; }
		
		IChunkData GetChunk(int ordinal);
	}
	#endregion
}
