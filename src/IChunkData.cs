/*
 * Describes one numbered chunk of a content item's stored bytes and how many bytes it uses.
 */
using System;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IChunkData
	{
		Guid ContentID { get; set; }
		byte[] Data { get; set; }
		int Ordinal { get; set; }
		long BytesUsed { get; set; }
	}
	#endregion
}
