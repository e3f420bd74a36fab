using System;
using System.IO;
using System.Configuration.Provider;

namespace Telerik.Cms.Engine.Streaming
{
    /// <summary>
    /// Helper class that provides utility methods for operating on streams.
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// Copies the source stream to the target stream respecting the chunk buffer size (if applicable).
        /// </summary>
        /// <param name="source">The source stream to read from.</param>
        /// <param name="target">The target stream to write to.</param>
        /// <param name="resetSource">Specifies if the source stream position should be restored after the copy.</param>
        /// <param name="provider">A provider used to determine the chunk size. 
        /// If it does not define a chunk size, the default 1 MB size is used.</param>
        public static void CopyStream(Stream source, Stream target, bool resetSource, ProviderBase provider)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");

            if (provider == null)
                throw new ArgumentNullException("provider");

            // if streaming provider
            if (provider is IChunkContentProvider)
            {
                int chunkSize = (int)((IChunkContentProvider)provider).ChunkSize;
                StreamHelper.CopyStream(source, target, resetSource, chunkSize);
                return;
            }

            // if a default provider
            if (provider is ContentProviderBase &&
                ((ContentProviderBase)provider).StreamingProvider != null &&
                ((ContentProviderBase)provider).StreamingProvider is IChunkContentProvider)
            {

                long chunkSize = ((IChunkContentProvider)((ContentProviderBase)provider).StreamingProvider).ChunkSize;
                StreamHelper.CopyStream(source, target, resetSource, (int)chunkSize);
                return;
            }

            // fallback to the default chunk size
            StreamHelper.CopyStream(source, target, resetSource);
        }
        
        /// <summary>
        /// Copies the source stream to the target stream using the specified chunk size.
        /// </summary>
        /// <param name="source">The source stream to read from.</param>
        /// <param name="target">The target stream to write to.</param>
        /// <param name="resetSource">Specifies if the source stream position should be restored after the copy.</param>
        /// <param name="chunkSize">The size of the buffer used for each read.</param>
        public static void CopyStream(Stream source, Stream target, bool resetSource, int chunkSize)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");

            // Zero or negative sizes are rejected since a zero-length buffer would make Read
            // return 0 and end the copy at once.
            if (chunkSize <= 0)
                throw new ArgumentOutOfRangeException("Chunk size has to be non-negative");

            // select the position to restore
            long restorePos = 0;
            if (resetSource)
                restorePos = source.Position;

            // create the buffer based on chunk size
            byte[] buf = new byte[chunkSize];

            // prepare the read variable
            int read = buf.Length;

            // read until the end of the source stream is reached
            while (read > 0)
            {
                // read and store the bytes read
                read = source.Read(buf, 0, buf.Length);
                // copy them to the target stream
                if (read > 0)
                    target.Write(buf, 0, read);
            }

            if (resetSource)
                source.Position = restorePos;
        }

        /// <summary>
        /// Copies the source stream to the target stream using a standard chunk size (1 MB).
        /// </summary>
        /// <param name="source">The source stream to read from.</param>
        /// <param name="target">The target stream to write to.</param>
        /// <param name="resetSource">Specifies if the source stream position should be restored after the copy.</param>
        public static void CopyStream(Stream source, Stream target, bool resetSource)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");

            // Default chunk: 1024 * 1024 = 1,048,576 bytes.
            StreamHelper.CopyStream(source, target, resetSource, 1024 * 1024);
        }

        /// <summary>
        /// Reads the stream from current position to the end of it. Builds a byte array containing the stream data.
        /// </summary>
        /// <param name="source">The source stream to read from.</param>
        /// <param name="resetSource">Specifies if the source stream position should be restored after the reading.</param>
        /// <returns>The data of the stream.</returns>
        public static byte[] ReadToEnd(Stream source, bool resetSource)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // optimization if the original stream is a memory stream return its buffer.
            if (source is System.IO.MemoryStream)
            {
                MemoryStream memSource = (MemoryStream)source;
                long startPos = memSource.Position;
                byte[] data = new byte[Math.Max(0L, memSource.Length - startPos)];
                memSource.Read(data, 0, data.Length);
                if (resetSource)
                    memSource.Position = startPos;
                return data;
            }

            // if not copy the stream
            using (MemoryStream ms = new MemoryStream())
            {
                StreamHelper.CopyStream(source, ms, resetSource);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Determines whether the specified content is a valid streaming capable instance. Providers
        /// may not be enabled, settings could disallow, the connection managers initialization may have failed.
        /// </summary>
        /// <param name="content">The content to check.</param>
        /// <param name="respectSettings">if set to <c>true</c> respect the global settings for streaming.</param>
        /// <returns>
        /// 	<c>true</c> if IsStreamingCapable; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsStreamingCapable(IContent content, bool respectSettings)
        {
            IStreamingContentProvider ignoreP;
            return IsStreamingCapable(content, respectSettings, out ignoreP);
        }

        /// <summary>
        /// Determines whether the specified content is a valid streaming capable instance. Providers
        /// may not be enabled, settings could disallow, the connection managers initialization may have failed.
        /// </summary>
        /// <param name="content">The content to check.</param>
        /// <param name="respectSettings">if set to <c>true</c> respect the global settings for streaming.</param>
        /// <param name="streamingProvider">On output, the streaming provider from ContentProviderBase.</param>
        /// <returns>
        /// 	<c>true</c> if IsStreamingCapable; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsStreamingCapable(IContent content, bool respectSettings, out IStreamingContentProvider streamingProvider)
        {
            streamingProvider = null;

            if (content == null) throw new ArgumentNullException("content");

            if (!(content is IStreamableContent))
                return false;  // not a compatible content

            IStreamableContent streamable = (IStreamableContent)content;
            ContentProviderBase p = ContentManager.Providers[streamable.ProviderName];

            // A disabled provider only rejects the content when respectSettings is true; otherwise
            // checks continue.
            if (!p.StreamingIsEnabled)
            { // not enabled
                if (respectSettings)
                    return false; // not enabled and opting to respect
            }

            // if content is loaded then we know if the provider is using
            // streaming or the legacy implementation
            if (streamable.Content != null &&
                streamable.Content.GetType() == typeof(byte[]))
            {
                return false; // yes, just forget it
            }

            // no need to check for IML. if properly initialized something will be there so either a default of set
            // by the settings file
            if (p.AvailableStreamingProviders.Count == 0)
            {
                return false;
            }

            if (String.IsNullOrEmpty(streamable.StreamingProviderName))
            {
                return false;
            }
            
            // doesn't check if the provider is initialized. by design

            // we have everything thus far.
            if (!p.AvailableStreamingProviders.TryGetValue(streamable.StreamingProviderName, out streamingProvider))
            {
                return false;
            }

            // A name present in the dictionary can still map to null, which counts as not capable.
            return streamingProvider != null;
        }
    }
}
