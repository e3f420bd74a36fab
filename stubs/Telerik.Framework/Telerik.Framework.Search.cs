// Stand-in for the host: Telerik.Framework.Search (the contracts between the search service and the
// modules that feed it, and the search service: indexes kept in memory that answer word queries).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Xml;

namespace Telerik.Framework.Search
{
    /// <summary>One item handed to the search index: its path, type, culture and raw data.</summary>
    public interface IIndexerInfo
    {
        /// <summary>Identifies the item in the index; used to remove it.</summary>
        string Path { get; }
        string MimeType { get; }
        /// <summary>The encoding of the bytes that <see cref="GetData"/> returns.</summary>
        Encoding Encoding { get; }
        /// <summary>The name of the culture of the data; empty when it has none.</summary>
        string Culture { get; }
        Guid ItemID { get; }
        byte[] GetData();
    }

    /// <summary>A module's source of content for the search index.</summary>
    public interface IIndexingServiceClient
    {
        /// <summary>Raised when items are to be added to or removed from the index.</summary>
        event EventHandler<IndexEventArgs> Index;

        string Name { get; }
        string Description { get; }

        /// <summary>Reads the settings that an index was configured with.</summary>
        void Initialize(IDictionary<string, string> settings);

        /// <summary>The items to index, read from their source.</summary>
        IIndexerInfo[] GetContentToIndex();

        /// <summary>The URLs to crawl, when the items are read over the web.</summary>
        string[] GetUrlsToIndex();
    }

    /// <summary>
    /// What a client asks the index to do: add the given items, or run a command (such as
    /// "DeleteIndex") on the items with the given IDs.
    /// </summary>
    public class IndexEventArgs : EventArgs
    {
        private readonly IIndexerInfo[] indexerInfos;
        private readonly string command;
        private readonly Guid[] itemIds;

        public IndexEventArgs(IIndexerInfo[] indexerInfos)
        {
            this.indexerInfos = indexerInfos;
        }

        public IndexEventArgs(string command, Guid[] itemIds)
        {
            this.command = command;
            this.itemIds = itemIds;
        }

        public IIndexerInfo[] IndexerInfos
        {
            get { return indexerInfos; }
        }

        public string Command
        {
            get { return command; }
        }

        public Guid[] ItemIds
        {
            get { return itemIds; }
        }
    }

    /// <summary>Where a client reads the items to index from.</summary>
    public enum RetrievalMethod
    {
        /// <summary>From the module's own data.</summary>
        NativeSource,
        /// <summary>By crawling the item URLs.</summary>
        Web
    }

    /// <summary>A control that edits the settings of an index.</summary>
    public interface ISettingsControl
    {
        void InitSettings(IDictionary<string, string> indexSettings);
        IDictionary<string, string> GetSettings();
    }

    /// <summary>A control that shows an index, given its settings.</summary>
    public interface ISearchViewControl
    {
        void InitializeSettings(IDictionary<string, string> indexSettings);
    }

    /// <summary>
    /// The search service of the site: the indexes of the section "telerik/search", each made the
    /// first time it is asked for and kept while the application runs.
    /// </summary>
    public static class SearchService
    {
        private static readonly Dictionary<string, SearchIndex> indexes = new Dictionary<string, SearchIndex>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The index with the name, or null when the configuration has none.</summary>
        public static SearchIndex GetIndex(string name)
        {
            lock (indexes)
            {
                SearchIndex index;
                if (!indexes.TryGetValue(name, out index))
                {
                    IDictionary<string, XmlElement> section = (IDictionary<string, XmlElement>)ConfigurationManager.GetSection("telerik/search");
                    XmlElement element;
                    if (section == null || !section.TryGetValue(name, out element))
                        return null;
                    Dictionary<string, string> settings = new Dictionary<string, string>();
                    foreach (XmlElement add in element.SelectNodes("add"))
                        settings[add.GetAttribute("key")] = add.GetAttribute("value");
                    index = new SearchIndex(name, (IIndexingServiceClient)Create(element, "client"),
                        (ISettingsControl)Create(element, "settingsControl"), settings, Type.GetType(element.GetAttribute("viewControl"), true));
                    indexes.Add(name, index);
                }
                return index;
            }
        }

        private static object Create(XmlElement element, string attribute)
        {
            return Activator.CreateInstance(Type.GetType(element.GetAttribute(attribute), true));
        }
    }

    /// <summary>
    /// Reads the section "telerik/search": an element &lt;index name="..." client="..."
    /// settingsControl="..." viewControl="..."&gt; (type names of the module's client and of its
    /// settings and view controls) with &lt;add key="..." value="..."/&gt; settings, per index.
    /// </summary>
    public class SearchSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            Dictionary<string, XmlElement> indexes = new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlElement index in section.SelectNodes("index"))
                indexes[index.GetAttribute("name")] = index;
            return indexes;
        }
    }

    /// <summary>An item of an index: where it is, and its text without markup.</summary>
    public class IndexedItem
    {
        internal readonly HashSet<string> Words = new HashSet<string>();

        public string Path { get; internal set; }
        public Guid ItemID { get; internal set; }
        public string Culture { get; internal set; }
        public string Text { get; internal set; }
    }

    /// <summary>
    /// An index: the client is given the settings (as its settings control gives them back), then
    /// asked for its items (or for URLs, which are fetched); after that, the client's Index events
    /// add and remove items. Only text items (MIME type text/...) are kept.
    /// </summary>
    public class SearchIndex
    {
        private static readonly Regex Markup = new Regex("<[^>]*>");
        private static readonly Regex Word = new Regex(@"\w+");
        private readonly Dictionary<string, IndexedItem> items = new Dictionary<string, IndexedItem>();
        private readonly Type viewControlType;

        public SearchIndex(string name, IIndexingServiceClient client, ISettingsControl settingsControl, IDictionary<string, string> settings, Type viewControlType)
        {
            Name = name;
            this.viewControlType = viewControlType;
            settingsControl.InitSettings(settings);
            Settings = settingsControl.GetSettings();
            client.Initialize(Settings);
            client.Index += OnIndex;
            foreach (IIndexerInfo info in client.GetContentToIndex())
                Add(info);
            using (WebClient web = new WebClient())
            {
                foreach (string url in client.GetUrlsToIndex())
                    Add(url, Guid.Empty, string.Empty, web.DownloadString(url));
            }
        }

        public string Name { get; private set; }
        public IDictionary<string, string> Settings { get; private set; }

        /// <summary>The module's view control of the index, given the index's settings.</summary>
        public Control CreateView()
        {
            Control view = (Control)Activator.CreateInstance(viewControlType);
            ((ISearchViewControl)view).InitializeSettings(Settings);
            return view;
        }

        /// <summary>The items that contain every word of the query (case ignored), by path.</summary>
        public List<IndexedItem> Search(string query)
        {
            List<string> words = new List<string>();
            foreach (Match word in Word.Matches(query.ToLowerInvariant()))
                words.Add(word.Value);
            List<IndexedItem> found = new List<IndexedItem>();
            lock (items)
            {
                foreach (IndexedItem item in items.Values)
                {
                    if (words.Count > 0 && words.TrueForAll(item.Words.Contains))
                        found.Add(item);
                }
            }
            found.Sort(delegate(IndexedItem a, IndexedItem b) { return string.CompareOrdinal(a.Path, b.Path); });
            return found;
        }

        private void OnIndex(object sender, IndexEventArgs e)
        {
            if (e.Command == "DeleteIndex")
            {
                lock (items)
                {
                    foreach (Guid id in e.ItemIds)
                    {
                        foreach (KeyValuePair<string, IndexedItem> pair in new List<KeyValuePair<string, IndexedItem>>(items))
                        {
                            if (pair.Value.ItemID == id)
                                items.Remove(pair.Key);
                        }
                    }
                }
            }
            else if (e.IndexerInfos != null)
            {
                foreach (IIndexerInfo info in e.IndexerInfos)
                    Add(info);
            }
        }

        private void Add(IIndexerInfo info)
        {
            if (info.MimeType != null && !info.MimeType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
                return;
            Add(info.Path, info.ItemID, info.Culture, info.Encoding.GetString(info.GetData()));
        }

        private void Add(string path, Guid itemId, string culture, string data)
        {
            IndexedItem item = new IndexedItem();
            item.Path = path;
            item.ItemID = itemId;
            item.Culture = culture ?? string.Empty;
            item.Text = Regex.Replace(WebUtility.HtmlDecode(Markup.Replace(data, " ")), @"\s+", " ").Trim();
            foreach (Match word in Word.Matches(item.Text.ToLowerInvariant()))
                item.Words.Add(word.Value);
            lock (items)
                items[item.Culture + "|" + path] = item;
        }
    }
}
