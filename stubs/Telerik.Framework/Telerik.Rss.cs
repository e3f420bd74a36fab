// Stand-in for the host: Telerik.Rss (feed providers, channels, items, the registry of feeds and the
// HTTP handler that writes them).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Telerik.Rss.Configuration;
using Telerik.Utilities;

namespace Telerik.Rss
{
    /// <summary>The format a feed is written in.</summary>
    public enum SyndicationType
    {
        /// <summary>RSS 2.0.</summary>
        Rss,
        /// <summary>Atom 1.0.</summary>
        Atom
    }

    /// <summary>Makes the items of a channel: set up from the channel's settings, then asked for the items.</summary>
    public interface IRssProvider
    {
        string Name { get; }
        string Description { get; }
        void Initialize(IDictionary<string, string> settings);

        /// <summary>The items of the feed; query is the query string of the feed request.</summary>
        IList<RssItem> GetRssItems(NameValueCollection query);
    }

    /// <summary>One entry of a feed.</summary>
    public class RssItem
    {
        public string Title { get; set; }
        public Uri Link { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        /// <summary>The URL of the page with the comments of the item.</summary>
        public string Comments { get; set; }
        public RssGuid Guid { get; set; }
        public DateTime PubDate { get; set; }
    }

    /// <summary>The unique identifier of a feed entry, and whether it is also the entry's URL.</summary>
    public class RssGuid
    {
        public RssGuid(string value, DBBool isPermaLink)
        {
            this.Value = value;
            this.IsPermaLink = isPermaLink;
        }

        public string Value { get; private set; }

        /// <summary>Unset when the feed does not say.</summary>
        public DBBool IsPermaLink { get; private set; }
    }

    /// <summary>
    /// A channel a feed can be made of: the type of the <see cref="IRssProvider"/> that makes its
    /// items and the settings that provider is initialized with.
    /// </summary>
    public class RssChannel
    {
        public RssChannel()
        {
            this.Settings = new Dictionary<string, string>();
        }

        public Guid ChannelId { get; set; }
        public string Title { get; set; }

        /// <summary>The type name of the channel's <see cref="IRssProvider"/>.</summary>
        public string ProviderType { get; set; }

        public IDictionary<string, string> Settings { get; set; }
    }

    /// <summary>
    /// A feed provider, created from the site's configuration; it offers channels. Initializing it
    /// registers it with <see cref="RssProviderService"/> under its name.
    /// </summary>
    public abstract class RssProviderBase : System.Configuration.Provider.ProviderBase
    {
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            RssProviderService.RegisterProvider(this);
        }

        public abstract IList<RssChannel> GetChannels();
    }

    /// <summary>
    /// A feed provider with one channel, given in its configuration: "channelId", "channelTitle",
    /// "channelProvider" (the type name of the channel's <see cref="IRssProvider"/>); every other
    /// attribute is a setting of the channel.
    /// </summary>
    public class ConfigRssProvider : RssProviderBase
    {
        private readonly List<RssChannel> channels = new List<RssChannel>();

        public override void Initialize(string name, NameValueCollection config)
        {
            RssChannel channel = new RssChannel();
            channel.ChannelId = new Guid(config["channelId"]);
            channel.Title = config["channelTitle"];
            channel.ProviderType = config["channelProvider"];
            config.Remove("channelId");
            config.Remove("channelTitle");
            config.Remove("channelProvider");
            base.Initialize(name, config);
            foreach (string key in config)
            {
                channel.Settings[key] = config[key];
            }
            this.channels.Clear();
            this.channels.Add(channel);
        }

        public override IList<RssChannel> GetChannels()
        {
            return this.channels;
        }
    }

    /// <summary>
    /// Keeps, in memory, the feed providers (by name, in the order they were registered) and the
    /// feeds pages register (by URL, as given).
    /// </summary>
    public static class RssProviderService
    {
        private static readonly object sync = new object();
        private static readonly List<RssProviderBase> providers = new List<RssProviderBase>();
        private static readonly Dictionary<string, RssFeedSettings> feeds = new Dictionary<string, RssFeedSettings>(StringComparer.Ordinal);

        /// <summary>Registers (or replaces) the feed served at the URL.</summary>
        public static void RegisterFeed(string url, RssFeedSettings settings)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }
            lock (sync)
            {
                feeds[url] = settings;
            }
        }

        public static IList<string> GetFeedProviderNames()
        {
            lock (sync)
            {
                List<string> names = new List<string>(providers.Count);
                foreach (RssProviderBase provider in providers)
                {
                    names.Add(provider.Name);
                }
                return names;
            }
        }

        /// <summary>The provider with the name, or null.</summary>
        public static RssProviderBase GetFeedProvider(string name)
        {
            lock (sync)
            {
                return providers.Find(delegate(RssProviderBase p) { return p.Name == name; });
            }
        }

        internal static void RegisterProvider(RssProviderBase provider)
        {
            lock (sync)
            {
                int index = providers.FindIndex(delegate(RssProviderBase p) { return p.Name == provider.Name; });
                if (index < 0)
                {
                    providers.Add(provider);
                }
                else
                {
                    providers[index] = provider;
                }
            }
        }

        internal static RssProviderBase GetDefaultProvider()
        {
            lock (sync)
            {
                return providers.Count > 0 ? providers[0] : null;
            }
        }

        internal static RssFeedSettings GetFeed(string url)
        {
            lock (sync)
            {
                RssFeedSettings settings;
                feeds.TryGetValue(url, out settings);
                return settings;
            }
        }
    }

    /// <summary>
    /// Answers a request for a registered feed. The feed is found by the request's raw path
    /// (without the query string) in lower case, as pages register it. Each selected channel of
    /// the feed's provider gets an <see cref="IRssProvider"/> of its type, initialized with the
    /// channel's settings over which the feed's item count ("ItemCount"), sort ("SortExpr"), item
    /// page ("ItemUrl") and type ("SyndicationType") are set; their items, newest first and cut to
    /// the feed's item count, are written as RSS 2.0 or Atom 1.0. A site maps the handler to its feed
    /// URLs (e.g. *.rss).
    /// </summary>
    public class RssFeedHandler : IHttpHandler
    {
        private const string AtomNamespace = "http://www.w3.org/2005/Atom";

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string url = context.Request.RawUrl;
            int queryIndex = url.IndexOf('?');
            if (queryIndex >= 0)
            {
                url = url.Substring(0, queryIndex);
            }
            RssFeedSettings feed = RssProviderService.GetFeed(url.ToLower());
            if (feed == null)
            {
                throw new HttpException(404, "No feed is registered at " + url + ".");
            }
            RssProviderBase provider = string.IsNullOrEmpty(feed.feedProviderName)
                ? RssProviderService.GetDefaultProvider()
                : RssProviderService.GetFeedProvider(feed.feedProviderName);
            if (provider == null)
            {
                throw new HttpException(404, "The feed provider '" + feed.feedProviderName + "' is not registered.");
            }

            List<RssItem> items = new List<RssItem>();
            if (feed.selectedChannels != null)
            {
                foreach (RssChannel channel in provider.GetChannels())
                {
                    if (Array.IndexOf(feed.selectedChannels, channel.ChannelId) >= 0)
                    {
                        items.AddRange(GetChannelItems(channel, feed, context.Request.QueryString));
                    }
                }
            }
            IEnumerable<RssItem> ordered = items.OrderByDescending(item => item.PubDate);
            if (feed.itemCount > 0)
            {
                ordered = ordered.Take(feed.itemCount);
            }

            string link = string.IsNullOrEmpty(feed.channelLink) ? context.Request.Url.AbsoluteUri : feed.channelLink;
            context.Response.ContentEncoding = Encoding.UTF8;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(context.Response.Output, settings))
            {
                if (feed.syndicationType == SyndicationType.Atom)
                {
                    context.Response.ContentType = "application/atom+xml";
                    WriteAtom(writer, feed, link, ordered.ToList());
                }
                else
                {
                    context.Response.ContentType = "application/rss+xml";
                    WriteRss(writer, feed, link, ordered);
                }
            }
        }

        private static IList<RssItem> GetChannelItems(RssChannel channel, RssFeedSettings feed, NameValueCollection query)
        {
            Type type = TypeResolutionService.ResolveType(channel.ProviderType, true);
            IRssProvider rssProvider = (IRssProvider)Activator.CreateInstance(type);
            Dictionary<string, string> settings = channel.Settings == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(channel.Settings);
            if (feed.itemCount > 0)
            {
                settings["ItemCount"] = feed.itemCount.ToString(CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(feed.sortExpression))
            {
                settings["SortExpr"] = feed.sortExpression;
            }
            if (!string.IsNullOrEmpty(feed.singleItemPage))
            {
                settings["ItemUrl"] = feed.singleItemPage;
            }
            settings["SyndicationType"] = feed.syndicationType.ToString();
            rssProvider.Initialize(settings);
            return rssProvider.GetRssItems(query) ?? new List<RssItem>();
        }

        private static void WriteRss(XmlWriter writer, RssFeedSettings feed, string link, IEnumerable<RssItem> items)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("rss");
            writer.WriteAttributeString("version", "2.0");
            writer.WriteStartElement("channel");
            writer.WriteElementString("title", feed.channelTitle ?? string.Empty);
            writer.WriteElementString("link", link);
            writer.WriteElementString("description", feed.channelDescription ?? string.Empty);
            foreach (RssItem item in items)
            {
                writer.WriteStartElement("item");
                WriteOptional(writer, "title", item.Title);
                WriteOptional(writer, "link", item.Link == null ? null : item.Link.AbsoluteUri);
                WriteOptional(writer, "description", item.Description);
                WriteOptional(writer, "author", item.Author);
                WriteOptional(writer, "comments", item.Comments);
                if (item.Guid != null)
                {
                    writer.WriteStartElement("guid");
                    if (!item.Guid.IsPermaLink.IsNull)
                    {
                        writer.WriteAttributeString("isPermaLink", item.Guid.IsPermaLink.ToString());
                    }
                    writer.WriteString(item.Guid.Value);
                    writer.WriteEndElement();
                }
                if (item.PubDate != DateTime.MinValue)
                {
                    writer.WriteElementString("pubDate", item.PubDate.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        private static void WriteAtom(XmlWriter writer, RssFeedSettings feed, string link, IList<RssItem> items)
        {
            DateTime updated = items.Count > 0 ? items[0].PubDate : DateTime.UtcNow;
            writer.WriteStartDocument();
            writer.WriteStartElement("feed", AtomNamespace);
            writer.WriteElementString("title", AtomNamespace, feed.channelTitle ?? string.Empty);
            WriteOptional(writer, "subtitle", feed.channelDescription, AtomNamespace);
            WriteAtomLink(writer, link);
            writer.WriteElementString("id", AtomNamespace, link);
            writer.WriteElementString("updated", AtomNamespace, XmlConvert.ToString(updated, XmlDateTimeSerializationMode.Utc));
            foreach (RssItem item in items)
            {
                writer.WriteStartElement("entry", AtomNamespace);
                writer.WriteElementString("title", AtomNamespace, item.Title ?? string.Empty);
                string itemLink = item.Link == null ? null : item.Link.AbsoluteUri;
                if (itemLink != null)
                {
                    WriteAtomLink(writer, itemLink);
                }
                writer.WriteElementString("id", AtomNamespace, GetAtomId(item, itemLink));
                writer.WriteElementString("updated", AtomNamespace, XmlConvert.ToString(item.PubDate, XmlDateTimeSerializationMode.Utc));
                if (!string.IsNullOrEmpty(item.Author))
                {
                    writer.WriteStartElement("author", AtomNamespace);
                    writer.WriteElementString("name", AtomNamespace, item.Author);
                    writer.WriteEndElement();
                }
                if (item.Description != null)
                {
                    writer.WriteStartElement("summary", AtomNamespace);
                    writer.WriteAttributeString("type", "html");
                    writer.WriteString(item.Description);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        private static string GetAtomId(RssItem item, string itemLink)
        {
            if (item.Guid == null || string.IsNullOrEmpty(item.Guid.Value))
            {
                return itemLink ?? string.Empty;
            }
            Guid id;
            if (!item.Guid.IsPermaLink.IsTrue && Guid.TryParse(item.Guid.Value, out id))
            {
                return "urn:uuid:" + id.ToString();
            }
            return item.Guid.Value;
        }

        private static void WriteAtomLink(XmlWriter writer, string href)
        {
            writer.WriteStartElement("link", AtomNamespace);
            writer.WriteAttributeString("href", href);
            writer.WriteEndElement();
        }

        private static void WriteOptional(XmlWriter writer, string name, string value)
        {
            if (value != null)
            {
                writer.WriteElementString(name, value);
            }
        }

        private static void WriteOptional(XmlWriter writer, string name, string value, string ns)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(name, ns, value);
            }
        }
    }
}
