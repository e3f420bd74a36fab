using System;
using System.Collections.Generic;
using System.IO;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.Streaming;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// Streaming of large items: with streaming enabled (the section's "streamingIsEnabled"), the
	/// binary content of an item that is larger than one chunk ("streamingChunkSize") is stored
	/// through the streaming provider named "streamingProviderName", in chunk files kept in a
	/// folder beside the data file (GenericContent.xml: GenericContent.chunks), and the item keeps
	/// no content of its own. Items streamed before stay readable when streaming is disabled.
	/// </summary>
	public partial class DefaultContentProvider
	{
		private Dictionary<string, IStreamingContentProvider> streamingProviders;

		private void InitializeStreaming(string dataFile)
		{
			SectionHandler section = ConfigHelper.Handler;
			StreamingChunkSize = section.StreamingChunkSize;
			StreamingIsEnabled = section.StreamingIsEnabled;
			streamingProviders = new Dictionary<string, IStreamingContentProvider>();
			streamingProviders.Add(section.StreamingProviderName, new ChunkStreamingProvider(Path.ChangeExtension(dataFile, ".chunks"), StreamingChunkSize));
		}

		public override IDictionary<string, IStreamingContentProvider> AvailableStreamingProviders
		{
			get { return streamingProviders; }
		}

		public override string DefaultStreamingProvider
		{
			get { return ConfigHelper.Handler.StreamingProviderName; }
		}

		/// <summary>
		/// Stores binary content larger than one chunk through the streaming provider.
		/// </summary>
		private void StreamContent(ContentItem item)
		{
			byte[] binary = item.Content as byte[];
			IStreamingContentProvider streaming = StreamingProvider;
			if (streaming == null || binary == null || binary.LongLength <= StreamingChunkSize)
				return;
			item.StreamingProviderName = DefaultStreamingProvider;
			using (UploadStream upload = streaming.GetUploadStream(item))
				StreamHelper.CopyStream(new MemoryStream(binary), upload, false, this);
			item.Content = null;
		}

		private void DeleteStreamedContent(Guid id)
		{
			ContentItem item = GetContent(id) as ContentItem;
			if (item != null && item.StreamingProvider != null)
				item.StreamingProvider.DeleteContent(item);
		}
	}
}
