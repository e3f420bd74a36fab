/*
 * Checks that binary items of the Files provider that are too large for one chunk are stored as
 * chunks and sent back whole. StreamedSite saves a 2500-byte item and a 1000-byte item in the test
 * process with streaming on. It then copies the data file and the large item's chunk files into
 * the site's App_Data before the site starts. The first test checks the stored form in process and
 * then downloads the large item over HTTP. The second writes chunks directly through
 * ChunkStreamingProvider to check their ordering, the effect of a missing chunk and the removal of
 * chunk info.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Telerik.Cms.Engine.Streaming;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>Large items stored in chunks and sent back by ContentHttpHandler.</summary>
    public class StreamingTests : IClassFixture<StreamingTests.StreamedSite>
    {
        private readonly StreamedSite site;

        public StreamingTests(StreamedSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The site, with a large and a small binary item of the Files provider (whose URLs the
        /// site serves through ContentHttpHandler) saved through ContentManager with streaming
        /// enabled (App.config: chunks of 1024 bytes).
        /// </summary>
        public class StreamedSite : SiteFixture
        {
            public readonly byte[] Large = Bytes(2500);
            public readonly byte[] Small = Bytes(1000);
            public readonly IStreamableContent LargeItem;
            public readonly IContent SmallItem;

            public StreamedSite()
            {
                ContentManager manager = new ContentManager("Files");
                // Streaming is on only around the two saves; the finally block turns it off again
                // even if a save throws.
                manager.StreamingIsEnabled = true;
                try
                {
                    LargeItem = (IStreamableContent)manager.GetContent(Save(manager, Large));
                    SmallItem = manager.GetContent(Save(manager, Small));
                }
                finally
                {
                    manager.StreamingIsEnabled = false;
                }
                UseTestData();
                string chunks = Path.Combine(DataFolder, "GenericContent.chunks");
                Directory.CreateDirectory(chunks);
                // Copies only the large item's chunk files, named by its ID with any extension,
                // into the site's chunk folder.
                foreach (string file in Directory.GetFiles(Path.Combine("TestData", "GenericContent.chunks"), LargeItem.ID + ".*"))
                    File.Copy(file, Path.Combine(chunks, Path.GetFileName(file)));
            }

            private static Guid Save(ContentManager manager, byte[] bytes)
            {
                IContent item = manager.CreateContent("application/octet-stream");
                item.Content = bytes;
                item.SetMetaData("Name", "Streamed " + item.ID);
                manager.SaveContent(item);
                return item.ID;
            }
        }

        [Fact]
        public void TheHandlerSendsALargeItemBackFromItsChunks()
        {
            IChunkInfo info = ((IChunkContentProvider)site.LargeItem.StreamingProvider).GetChunkInfo(site.LargeItem);
            // The large item keeps no bytes in Content; its data is held in its chunks.
            Assert.Null(site.LargeItem.Content);
            // 2500 bytes at 1024 per chunk split as 1024 + 1024 + 452, which makes three chunks.
            Assert.Equal(3, info.NumberOfChunks);
            // The small item's 1000 bytes come back through Content exactly as they were saved.
            Assert.Equal(site.Small, site.SmallItem.Content);

            site.Start();
            using (HttpClient http = new HttpClient())
            {
                // Dropping the first two characters of UrlWithExtension makes it a path relative
                // to BaseUrl.
                HttpResponseMessage response = http.GetAsync(site.BaseUrl + site.LargeItem.UrlWithExtension.Substring(2)).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(site.Large, response.Content.ReadAsByteArrayAsync().Result);
            }
        }

        [Fact]
        public void ChunksAreReadInTheOrderOfTheirOrdinalsAndAMissingOneFailsTheRead()
        {
            ChunkStreamingProvider provider = (ChunkStreamingProvider)site.LargeItem.StreamingProvider;
            Guid id = Guid.NewGuid();
            IChunkInfo info = provider.CreateChunkInfo(id);
            // The info declares two chunks and 5 bytes, matching "abc" plus "de".
            info.NumberOfChunks = 2;
            info.TotalSize = 5;
            provider.SaveChunkInfo(info);
            SaveChunk(provider, id, 1, "de");
            // Chunk 1 is saved before chunk 0, so getting "abcde" back shows that ordinals, not
            // save order, decide the order of reading.
            SaveChunk(provider, id, 0, "abc");

            // An item with the same ID, created but never saved, is enough for the provider to
            // find the chunks.
            IStreamableContent item = (IStreamableContent)new ContentManager("Files").Provider.CreateContent("text/plain", id);
            using (DownloadStream stream = provider.GetDownloadStream(item))
                Assert.Equal("abcde", new StreamReader(stream).ReadToEnd());

            // With chunk 0 deleted, the info still counts two chunks, and the read must throw
            // InvalidDataException instead of returning short data.
            provider.DeleteChunkData(provider.GetChunkData(id, 0));
            using (DownloadStream stream = provider.GetDownloadStream(item))
                Assert.Throws<InvalidDataException>(() => new StreamReader(stream).ReadToEnd());
            provider.DeleteContent(item);
            // Deleting the content also removes its chunk info.
            Assert.Null(provider.QueryChunkInfo(id));
        }

        private static void SaveChunk(IChunkContentProvider provider, Guid id, int ordinal, string text)
        {
            IChunkData chunk = provider.CreateChunkData(id, ordinal);
            chunk.Data = System.Text.Encoding.ASCII.GetBytes(text);
            chunk.BytesUsed = chunk.Data.Length;
            provider.SaveChunkData(chunk);
        }

        private static byte[] Bytes(int count)
        {
            byte[] bytes = new byte[count];
            // Seeding Random with the count gives the same bytes on every run.
            new Random(count).NextBytes(bytes);
            return bytes;
        }
    }
}
