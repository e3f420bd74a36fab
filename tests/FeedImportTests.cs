/*
 * Checks that FeedQuery turns RSS and Atom documents into a FeedChannel of items, and that a
 * keyword filter given to Parse narrows those items. Each test reads either a sample file from the
 * Data folder beside the test assembly, through the Parse helper, or a feed built in memory.
 */
using System;
using System.IO;
using System.Text;
using Telerik.Cms.Engine.Importers.Feed;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    public class FeedImportTests
    {
        /// <summary>
        /// Opens the sample under the application's base directory. Parse returns inside the using
        /// block, so the query has read all it needs before the stream is disposed. A null filter
        /// calls the Parse overload that takes no filter.
        /// </summary>
        private static FeedChannel Parse(string file, string filter = null)
        {
            using (Stream stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", file)))
            {
                FeedQuery query = new FeedQuery(stream);
                return filter == null ? query.Parse() : query.Parse(filter);
            }
        }

        [Fact]
        public void ReadsTheItemsOfAnRssFeed()
        {
            FeedChannel channel = Parse("news.rss");

            Assert.Equal("Harbour News", channel.Title);
            Assert.Equal(2, channel.Feeds.Count);
            Assert.Equal("New ferry line opens", channel.Feeds[0].Title);
            Assert.Equal("http://news.example/ferry", channel.Feeds[0].Link);
            Assert.Equal(new DateTime(2009, 3, 3, 10, 30, 0), channel.Feeds[0].PublishDate);
            Assert.Contains("Trade", channel.Feeds[1].Categories);

            // A feed written without whitespace between its elements, with an item whose permalink guid is its only link and
            // an item with a description alone.
            string compact = "<rss version=\"2.0\"><channel><title>T</title><item><title>A</title><guid isPermaLink=\"true\">http://news.example/fish</guid>"
                + "<category>Trade</category><category>Fish</category></item><item><description>Short note</description></item></channel></rss>";
            // The feed is passed as UTF-8 bytes in memory, so this case needs no sample file.
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(compact)))
            {
                FeedChannel parsed = new FeedQuery(stream).Parse();
                Assert.Equal(new[] { "Trade", "Fish" }, parsed.Feeds[0].Categories);
                Assert.Equal("http://news.example/fish", parsed.Feeds[0].Link);
                Assert.Equal("Short note", parsed.Feeds[1].Description);
            }
        }

        [Fact]
        public void ReadsTheEntriesOfAnAtomFeed()
        {
            FeedChannel channel = Parse("notes.atom");

            Assert.Equal("Field Notes", channel.Title);
            FeedItem entry = Assert.Single(channel.Feeds);
            Assert.Equal("Spring count of birds", entry.Title);
            Assert.Equal("http://notes.example/birds", entry.Link);
            Assert.Equal(new DateTime(2009, 4, 1, 12, 0, 0), entry.PublishDate);
        }

        [Fact]
        public void KeepsOnlyItemsWithEveryKeyword()
        {
            // As the three asserts expect, "market; pier" keeps the one item that has both words,
            // and "ferry market" matches no single item. " ; " holds no keyword at all, so both
            // items stay.
            Assert.Equal("Fish market moves", Assert.Single(Parse("news.rss", "market; pier").Feeds).Title);
            Assert.Empty(Parse("news.rss", "ferry market").Feeds);
            Assert.Equal(2, Parse("news.rss", " ; ").Feeds.Count);
        }
    }
}
