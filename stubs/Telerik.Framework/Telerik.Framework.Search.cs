// Stand-in for the host: Telerik.Framework.Search (the contracts between the search service and the
// modules that feed it).
using System;
using System.Collections.Generic;
using System.Text;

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
}
