/*
 * Parses an RSS file that has a channel but no items through FeedQuery, once without and once with
 * a filter word, and expects the channel's title and an empty item list both times.
 */
using System;
using System.IO;
using Telerik.Cms.Engine.Importers.Feed;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>Feed import: a feed without items.</summary>
    public class EmptyFeedTests
    {
        [Fact]
        public void AFeedWithNoItemsGivesItsChannelWithNoItems()
        {
            foreach (string filter in new[] { null, "ferry" })
            {
                // The file is opened relative to the application's base directory, under Data.
                using (Stream stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "empty.rss")))
                {
                    FeedQuery query = new FeedQuery(stream);
                    FeedChannel channel = filter == null ? query.Parse() : query.Parse(filter);

                    Assert.Equal("Quiet Harbour", channel.Title);
                    Assert.Empty(channel.Feeds);
                }
            }
        }
    }
}
