/*
 * Stores each streamed item's bytes as numbered chunk files plus one info file in a single folder,
 * and hands out streams over them. GetUploadStream clears the item's files and returns a
 * ChunkUploadStream, which saves chunks through SaveChunkData and, when closed, the info through
 * SaveChunkInfo. GetDownloadStream reads the info and returns a ChunkDownloadStream that walks the
 * chunks with ChunkInfo's enumerator, which loads each one through GetChunkData. The only state
 * kept in memory is the folder and the chunk size given to new infos; everything else lives in the
 * files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Telerik.Cms.Engine.Streaming
{
    /// <summary>
    /// Keeps the binary content of streamed items as chunk files in one folder: "{id}.{ordinal}"
    /// holds the bytes of a chunk and "{id}.info" the number of chunks, the total size and the
    /// chunk size of the item. Chunks are addressed by their ordinal, so they may be saved in any
    /// order. The Get methods throw when the record is missing; the Query methods return null.
    /// </summary>
    public class ChunkStreamingProvider : IStreamingContentProvider, IChunkContentProvider
    {
        private readonly string folder;

        /// <summary>
        /// Creates a provider that keeps its chunk files in <paramref name="folder"/>.
        /// </summary>
        public ChunkStreamingProvider(string folder, long chunkSize)
        {
            // The folder need not exist yet: the Save methods create it on demand, and
            // DeleteChunkInfo returns when it is missing.
            this.folder = folder;
            this.ChunkSize = chunkSize;
        }

        /// <summary>
        /// Only infos created after a change get the new size. A saved info keeps the chunk size it
        /// was written with, and QueryChunkInfo reads that size back, so content already stored
        /// stays readable.
        /// </summary>
        public long ChunkSize { get; set; }

        #region IStreamingContentProvider Members

        public DownloadStream GetDownloadStream(IStreamableContent content)
        {
            // GetChunkInfo throws InvalidOperationException when the item has no info file; chunk
            // files are read only as the stream is read.
            return new ChunkDownloadStream(GetChunkInfo(content));
        }

        /// <summary>
        /// Deletes what the item has stored and returns a stream that stores the bytes written
        /// to it as the item's new content when it is closed.
        /// </summary>
        public UploadStream GetUploadStream(IStreamableContent content)
        {
            // Deleting first removes every chunk of the older content, so a shorter upload cannot
            // leave stale higher ordinals behind. Until the returned stream is closed the item has
            // no info file, so GetDownloadStream throws for it.
            DeleteContent(content);
            return new ChunkUploadStream(this, CreateChunkInfo(content));
        }

        public void DeleteContent(IStreamableContent content)
        {
            IChunkInfo info = QueryChunkInfo(content);
            if (info != null)
                DeleteChunkInfo(info);
        }

        #endregion

        #region Chunk info

        /// <summary>
        /// The new info counts zero chunks and zero bytes and is not written here;
        /// ChunkUploadStream counts both up and saves the info when it is closed.
        /// </summary>
        public IChunkInfo CreateChunkInfo(Guid contentID)
        {
            ChunkInfo info = new ChunkInfo(this, contentID);
            info.ChunkSize = ChunkSize;
            return info;
        }

        public IChunkInfo CreateChunkInfo(IContent contentToAttachTo)
        {
            return CreateChunkInfo(contentToAttachTo.ID);
        }

        public IChunkInfo GetChunkInfo(Guid contentID)
        {
            IChunkInfo info = QueryChunkInfo(contentID);
            if (info == null)
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "The item {0} has no streamed content.", contentID));
            return info;
        }

        public IChunkInfo GetChunkInfo(IContent content)
        {
            return GetChunkInfo(content.ID);
        }

        public IChunkInfo QueryChunkInfo(IContent content)
        {
            return QueryChunkInfo(content.ID);
        }

        public IChunkInfo QueryChunkInfo(Guid contentID)
        {
            string path = FilePath(contentID, "info");
            if (!File.Exists(path))
                return null;
            // The file holds three invariant-culture numbers separated by single spaces, in the
            // order SaveChunkInfo writes them: chunk count, total size, chunk size. For example,
            // "3 2500000 1048576" means two full chunks of 1048576 bytes and a last chunk of
            // 402848.
            string[] values = File.ReadAllText(path).Split(' ');
            ChunkInfo info = new ChunkInfo(this, contentID);
            info.NumberOfChunks = Int32.Parse(values[0], CultureInfo.InvariantCulture);
            info.TotalSize = Int64.Parse(values[1], CultureInfo.InvariantCulture);
            info.ChunkSize = Int64.Parse(values[2], CultureInfo.InvariantCulture);
            return info;
        }

        /// <summary>
        /// Deletes the info of the item and all its chunks.
        /// </summary>
        public void DeleteChunkInfo(IChunkInfo chunkInfoToDelete)
        {
            if (!Directory.Exists(folder))
                return;
            // The pattern "{id}.*" matches this item's info file and all of its ordinal chunk
            // files, because each of those names starts with the full id followed by a dot.
            foreach (string file in Directory.GetFiles(folder, chunkInfoToDelete.ContentID.ToString() + ".*"))
                File.Delete(file);
        }

        public void SaveChunkInfo(IChunkInfo chunkToSave)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(FilePath(chunkToSave.ContentID, "info"), String.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
                chunkToSave.NumberOfChunks, chunkToSave.TotalSize, chunkToSave.ChunkSize));
        }

        #endregion

        #region Chunk data

        public IChunkData CreateChunkData(Guid contentID, int ordinal)
        {
            ChunkData data = new ChunkData();
            data.ContentID = contentID;
            data.Ordinal = ordinal;
            return data;
        }

        public IChunkData CreateChunkData(IContent contentToAttachTo, int ordinal)
        {
            return CreateChunkData(contentToAttachTo.ID, ordinal);
        }

        public IChunkData GetChunkData(IContent contentAttachedTo, int ordinal)
        {
            return GetChunkData(contentAttachedTo.ID, ordinal);
        }

        public IChunkData GetChunkData(Guid contentID, int ordinal)
        {
            IChunkData data = QueryChunkData(contentID, ordinal);
            if (data == null)
                throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture, "The chunk {1} of the item {0} is missing.", contentID, ordinal));
            return data;
        }

        public IChunkData QueryChunkData(IContent contentAttachedTo, int ordinal)
        {
            return QueryChunkData(contentAttachedTo.ID, ordinal);
        }

        public IChunkData QueryChunkData(Guid contentID, int ordinal)
        {
            // Ordinals are formatted with the invariant culture here, in DeleteChunkData and in
            // SaveChunkData, so all three build the same file name.
            string path = FilePath(contentID, ordinal.ToString(CultureInfo.InvariantCulture));
            if (!File.Exists(path))
                return null;
            IChunkData data = CreateChunkData(contentID, ordinal);
            // BytesUsed is the file's length, so a short last chunk reads back with its true size.
            data.Data = File.ReadAllBytes(path);
            data.BytesUsed = data.Data.Length;
            return data;
        }

        public void DeleteChunkData(IChunkData dataToDelete)
        {
            // File.Delete does nothing when the file is already gone, so deleting a chunk that was
            // never saved does not throw.
            File.Delete(FilePath(dataToDelete.ContentID, dataToDelete.Ordinal.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Stores the first <see cref="IChunkData.BytesUsed"/> bytes of the chunk's data.
        /// </summary>
        public void SaveChunkData(IChunkData dataToSave)
        {
            Directory.CreateDirectory(folder);
            // Only BytesUsed bytes are written because Data may be a longer reusable buffer;
            // ChunkUploadStream passes MemoryStream.GetBuffer(). File.Create overwrites a chunk
            // saved earlier under the same ordinal. The bytes are on disk before this returns, so
            // the caller can reuse its buffer afterwards.
            using (FileStream file = File.Create(FilePath(dataToSave.ContentID, dataToSave.Ordinal.ToString(CultureInfo.InvariantCulture))))
                file.Write(dataToSave.Data, 0, (int)dataToSave.BytesUsed);
        }

        #endregion

        private string FilePath(Guid contentID, string suffix)
        {
            return Path.Combine(folder, contentID.ToString() + "." + suffix);
        }

        private sealed class ChunkData : IChunkData
        {
            public Guid ContentID { get; set; }
            public byte[] Data { get; set; }
            public int Ordinal { get; set; }
            public long BytesUsed { get; set; }
        }

        private sealed class ChunkInfo : IChunkInfo
        {
            private readonly ChunkStreamingProvider provider;
            private readonly Guid contentID;

            public ChunkInfo(ChunkStreamingProvider provider, Guid contentID)
            {
                this.provider = provider;
                this.contentID = contentID;
            }

            public Guid ContentID
            {
                get { return contentID; }
            }

            public int NumberOfChunks { get; set; }
            public long TotalSize { get; set; }
            public long ChunkSize { get; set; }

            public IChunkData GetChunk(int ordinal)
            {
                return provider.GetChunkData(contentID, ordinal);
            }

            /// <summary>
            /// Yields the chunks in the order of their ordinals.
            /// </summary>
            public IEnumerator<IChunkData> GetEnumerator()
            {
                // The enumeration is lazy: each step reads one chunk file, so a missing chunk
                // throws InvalidDataException only when the enumeration reaches it. Ordinals run
                // from 0 to NumberOfChunks - 1, the same ones ChunkUploadStream assigns.
                for (int i = 0; i < NumberOfChunks; i++)
                    yield return GetChunk(i);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
