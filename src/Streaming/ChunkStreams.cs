/*
 * Two forward-only streams over an item's chunks. ChunkUploadStream cuts written bytes into chunks
 * of the info's ChunkSize and saves each full chunk under the next ordinal; on close it saves the
 * remainder and then the info. ChunkDownloadStream reads the chunks back in ordinal order through
 * the info's enumerator until TotalSize bytes have been returned. The reader depends on the chunk
 * count and sizes that the writer records in the info.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Telerik.Cms.Engine.Streaming
{
    /// <summary>
    /// Stores the bytes written to it as chunks of the item's <see cref="IChunkInfo.ChunkSize"/>,
    /// numbered from 0; closing it stores the last, shorter chunk and the chunk info.
    /// </summary>
    internal sealed class ChunkUploadStream : UploadStream
    {
        private readonly IChunkContentProvider provider;
        private readonly IChunkInfo info;
        /// <summary>
        /// A chunk is saved as soon as it reaches ChunkSize bytes, so this buffer only holds the
        /// unfinished rest.
        /// </summary>
        private readonly MemoryStream chunk = new MemoryStream();
        private bool closed;

        public ChunkUploadStream(IChunkContentProvider provider, IChunkInfo info)
        {
            this.provider = provider;
            this.info = info;
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { return info.TotalSize; }
        }

        public override long Position
        {
            // Reports the bytes written so far; Write adds them to TotalSize as it goes.
            get { return info.TotalSize; }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (closed)
                throw new ObjectDisposedException(GetType().Name);
            while (count > 0)
            {
                // Fills the current chunk up to ChunkSize. For example, with ChunkSize 4, 3 bytes
                // already buffered and 6 bytes written: 1 byte completes chunk n, the next 4 bytes
                // make chunk n+1, and the last byte stays buffered, while TotalSize grows by 6.
                int part = (int)Math.Min(count, info.ChunkSize - chunk.Length);
                chunk.Write(buffer, offset, part);
                offset += part;
                count -= part;
                info.TotalSize += part;
                if (chunk.Length == info.ChunkSize)
                    SaveChunk();
            }
        }

        public override void WriteByte(byte value)
        {
            Write(new byte[] { value }, 0, 1);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // The closed flag makes a second Dispose do nothing, so the remainder and the info are
            // saved once. An upload of zero bytes still saves an info with no chunks. When the
            // size is an exact multiple of ChunkSize, no empty chunk is saved.
            if (disposing && !closed)
            {
                closed = true;
                if (chunk.Length > 0)
                    SaveChunk();
                provider.SaveChunkInfo(info);
            }
            base.Dispose(disposing);
        }

        private void SaveChunk()
        {
            // The ordinal is the number of chunks saved so far, so ordinals run 0, 1, 2 without
            // gaps, as the reader's enumerator expects.
            IChunkData data = provider.CreateChunkData(info.ContentID, info.NumberOfChunks);
            // GetBuffer hands over the stream's internal array, which can be longer than its
            // content; that is why BytesUsed is set. SetLength(0) then reuses the same array,
            // which relies on SaveChunkData having stored the bytes before it returns.
            data.Data = chunk.GetBuffer();
            data.BytesUsed = chunk.Length;
            provider.SaveChunkData(data);
            info.NumberOfChunks++;
            chunk.SetLength(0);
        }
    }

    /// <summary>
    /// Reads an item's chunks in the order of their ordinals. The chunks must hold the item's
    /// <see cref="IChunkInfo.TotalSize"/> bytes: a missing or short chunk fails the read.
    /// </summary>
    internal sealed class ChunkDownloadStream : DownloadStream
    {
        private readonly IChunkInfo info;
        private readonly IEnumerator<IChunkData> chunks;
        private IChunkData chunk;
        private int chunkPosition;
        private long position;

        public ChunkDownloadStream(IChunkInfo info)
        {
            this.info = info;
            this.chunks = info.GetEnumerator();
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { return info.TotalSize; }
        }

        public override long Position
        {
            get { return position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (count > 0 && position < info.TotalSize)
            {
                // Moves to the next chunk when none is loaded yet or the current one is used up; a
                // chunk with no bytes gives a part of 0 and is passed over on the next round.
                if (chunk == null || chunkPosition == chunk.BytesUsed)
                {
                    if (!chunks.MoveNext())
                        throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture,
                            "The chunks of the item {0} hold {1} of its {2} bytes.", info.ContentID, position, info.TotalSize));
                    chunk = chunks.Current;
                    chunkPosition = 0;
                }
                // Copies the smallest of three amounts: what the caller still wants, what is left
                // in the chunk, and what is left of TotalSize. With TotalSize 10 and chunks of 4,
                // 4 and 2 bytes, Read(count 6) returns 4 bytes from chunk 0 and 2 from chunk 1. A
                // following Read(count 100) returns the last 2 bytes of chunk 1 and the 2 of chunk
                // 2, and any later Read returns 0.
                int part = (int)Math.Min(Math.Min(count, chunk.BytesUsed - chunkPosition), info.TotalSize - position);
                Buffer.BlockCopy(chunk.Data, chunkPosition, buffer, offset, part);
                chunkPosition += part;
                position += part;
                offset += part;
                count -= part;
                read += part;
            }
            return read;
        }

        public override int ReadByte()
        {
            byte[] one = new byte[1];
            // Returns -1 once TotalSize bytes have been read, which marks the end of the stream as
            // Stream.ReadByte does.
            return Read(one, 0, 1) == 0 ? -1 : one[0];
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                chunks.Dispose();
            base.Dispose(disposing);
        }
    }
}
