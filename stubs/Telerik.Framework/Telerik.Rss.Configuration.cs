// Stand-in for the host: Telerik.Rss.Configuration.
using System;

namespace Telerik.Rss.Configuration
{
    /// <summary>
    /// The settings of a feed registered with RssProviderService: which feed provider and channels it
    /// reads, how many items, their order and type, the page that shows one item, and the title,
    /// link and description of the feed itself.
    /// </summary>
    public class RssFeedSettings
    {
        public int itemCount;
        /// <summary>The feed provider; the first registered one when empty.</summary>
        public string feedProviderName;
        public SyndicationType syndicationType;
        public Guid[] selectedChannels;
        public string sortExpression;
        public string channelLink;
        public string channelTitle;
        public string channelDescription;
        public string singleItemPage;
    }
}
