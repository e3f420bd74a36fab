// Stand-in for the host: Telerik.Versioning.
// Versions are kept in memory, per versioning provider name, item id and culture, and in a web site
// also in App_Data/Versions.bin, so that the items keep their versions when the site restarts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;

namespace Telerik.Versioning
{
    /// <summary>One named value stored in a version.</summary>
    public interface IVersionData
    {
        string Key { get; }

        object Data { get; }

        /// <summary>Returns a copy of this entry.</summary>
        IVersionData Copy();
    }

    /// <summary>One version of an item in one culture.</summary>
    public interface IVersionItem
    {
        Guid ID { get; set; }

        CultureInfo Culture { get; }

        /// <summary>True while the version is a working copy being edited by its Modifier.</summary>
        bool Locked { get; set; }

        /// <summary>The user who created the version.</summary>
        string Modifier { get; }

        IVersionData[] Data { get; set; }

        /// <summary>The entries whose value is not binary (not a byte array or a stream).</summary>
        IVersionData[] NonBinaryData { get; }
    }

    /// <summary>A named value stored in a version; a value that cannot be serialized is kept in memory only.</summary>
    [Serializable]
    public class VersionData : IVersionData, ISerializable
    {
        private readonly string key;
        private readonly object data;

        public VersionData(string key, object data)
        {
            this.key = key;
            this.data = data;
        }

        private VersionData(SerializationInfo info, StreamingContext context)
        {
            this.key = info.GetString("key");
            this.data = info.GetValue("data", typeof(object));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("key", this.key);
            info.AddValue("data", this.data != null && this.data.GetType().IsSerializable ? this.data : null, typeof(object));
        }

        public string Key
        {
            get { return this.key; }
        }

        public object Data
        {
            get { return this.data; }
        }

        public IVersionData Copy()
        {
            byte[] bytes = this.data as byte[];
            return new VersionData(this.key, bytes != null ? bytes.Clone() : this.data);
        }
    }

    /// <summary>The version item kept by the VersionManager.</summary>
    [Serializable]
    internal sealed class VersionItem : IVersionItem
    {
        private IVersionData[] data = new IVersionData[0];

        public VersionItem(Guid id, CultureInfo culture, int version, IVersionData[] data, bool locked, string modifier)
        {
            this.ID = id;
            this.Culture = culture;
            this.Version = version;
            this.Data = data;
            this.Locked = locked;
            this.Modifier = modifier;
            this.DateCreated = DateTime.Now;
        }

        public Guid ID { get; set; }

        public CultureInfo Culture { get; private set; }

        public int Version { get; private set; }

        public DateTime DateCreated { get; private set; }

        public bool Locked { get; set; }

        public string Modifier { get; private set; }

        /// <summary>Null entries of an assigned array are left out.</summary>
        public IVersionData[] Data
        {
            get { return this.data; }
            set
            {
                List<IVersionData> list = new List<IVersionData>();
                if (value != null)
                {
                    foreach (IVersionData entry in value)
                    {
                        if (entry != null)
                            list.Add(entry);
                    }
                }
                this.data = list.ToArray();
            }
        }

        public IVersionData[] NonBinaryData
        {
            get
            {
                List<IVersionData> list = new List<IVersionData>();
                foreach (IVersionData entry in this.data)
                {
                    if (!(entry.Data is byte[]) && !(entry.Data is Stream))
                        list.Add(entry);
                }
                return list.ToArray();
            }
        }

        public VersionItem Clone()
        {
            VersionItem clone = (VersionItem)this.MemberwiseClone();
            clone.data = (IVersionData[])this.data.Clone();
            return clone;
        }
    }

    /// <summary>
    /// Keeps the versions of items, numbered from 1 per item and culture, in memory. Managers
    /// created with the same provider name share the same versions. Items handed out are copies:
    /// changes are stored with SaveItem.
    /// </summary>
    public class VersionManager
    {
        private static readonly Dictionary<string, Dictionary<Guid, Dictionary<string, List<VersionItem>>>> providers = Load();

        /// <summary>The file of the versions in a web site, else null.</summary>
        private static string FileName
        {
            get { return HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/App_Data/Versions.bin") : null; }
        }

        private static Dictionary<string, Dictionary<Guid, Dictionary<string, List<VersionItem>>>> Load()
        {
            if (FileName != null && File.Exists(FileName))
            {
                using (Stream stream = File.OpenRead(FileName))
                    return (Dictionary<string, Dictionary<Guid, Dictionary<string, List<VersionItem>>>>)new BinaryFormatter().Deserialize(stream);
            }
            return new Dictionary<string, Dictionary<Guid, Dictionary<string, List<VersionItem>>>>();
        }

        /// <summary>Writes the versions of all providers to the file (in a web site).</summary>
        private static void Persist()
        {
            if (FileName == null)
                return;
            lock (providers)
            {
                using (Stream stream = File.Create(FileName))
                    new BinaryFormatter().Serialize(stream, providers);
            }
        }

        private readonly Dictionary<Guid, Dictionary<string, List<VersionItem>>> items;

        public VersionManager(string providerName)
        {
            string key = providerName ?? string.Empty;
            lock (providers)
            {
                if (!providers.TryGetValue(key, out this.items))
                {
                    this.items = new Dictionary<Guid, Dictionary<string, List<VersionItem>>>();
                    providers.Add(key, this.items);
                }
            }
        }

        /// <summary>Gets the latest version of the item in the culture (null: invariant), or null.</summary>
        public IVersionItem GetItem(Guid id, CultureInfo culture)
        {
            lock (this.items)
            {
                List<VersionItem> versions = this.GetVersionList(id, culture, false);
                return versions == null ? null : versions[versions.Count - 1].Clone();
            }
        }

        /// <summary>Gets the version with the number of the item in the culture, or null.</summary>
        public IVersionItem GetItem(Guid id, CultureInfo culture, int version)
        {
            lock (this.items)
            {
                List<VersionItem> versions = this.GetVersionList(id, culture, false);
                VersionItem found = versions == null ? null : versions.Find(v => v.Version == version);
                return found == null ? null : found.Clone();
            }
        }

        /// <summary>Stores the item, replacing the stored version with its number if there is one.</summary>
        public void SaveItem(IVersionItem item)
        {
            VersionItem source = item as VersionItem;
            if (source == null)
                throw new ArgumentException("The item was not created by a VersionManager.", "item");
            lock (this.items)
            {
                this.Store(source.Clone());
                Persist();
            }
        }

        /// <summary>
        /// Creates a new, unlocked version of the item with the given data after its existing
        /// versions in the culture; it is stored only when save is true.
        /// </summary>
        public IVersionItem CreateItem(Guid id, CultureInfo culture, IVersionData[] data, bool save)
        {
            lock (this.items)
            {
                List<VersionItem> versions = this.GetVersionList(id, culture, false);
                int number = versions == null ? 1 : versions[versions.Count - 1].Version + 1;
                VersionItem created = new VersionItem(id, Normalize(culture), number, data, false, Util.GetCurrentUserName());
                if (save)
                    this.Store(created.Clone());
                if (save)
                    Persist();
                return created;
            }
        }

        /// <summary>
        /// Stores and returns a new locked version (a working copy for the current user) with a
        /// copy of the latest version's data.
        /// </summary>
        public IVersionItem GetNewVersion(Guid id, CultureInfo culture)
        {
            lock (this.items)
            {
                List<VersionItem> versions = this.GetVersionList(id, culture, false);
                if (versions == null)
                    throw new InvalidOperationException("The item has no version to start from: " + id);
                VersionItem last = versions[versions.Count - 1];
                VersionItem created = new VersionItem(id, last.Culture, last.Version + 1, CopyData(last.Data), true, Util.GetCurrentUserName());
                versions.Add(created);
                Persist();
                return created.Clone();
            }
        }

        /// <summary>Removes the latest version of the item in the culture.</summary>
        public void DeleteLastVersion(Guid id, CultureInfo culture)
        {
            lock (this.items)
            {
                List<VersionItem> versions = this.GetVersionList(id, culture, false);
                if (versions == null)
                    return;
                versions.RemoveAt(versions.Count - 1);
                if (versions.Count == 0)
                    this.items[id].Remove(Normalize(culture).Name);
                Persist();
            }
        }

        /// <summary>Removes all versions of the item in all cultures.</summary>
        public void DeleteItem(Guid id)
        {
            lock (this.items)
            {
                this.items.Remove(id);
                Persist();
            }
        }

        /// <summary>Drops the history of the item in the culture, keeping only its latest version.</summary>
        public void CommitChanges(Guid id, CultureInfo culture)
        {
            lock (this.items)
            {
                List<VersionItem> versions = this.GetVersionList(id, culture, false);
                if (versions != null && versions.Count > 1)
                    versions.RemoveRange(0, versions.Count - 1);
                Persist();
            }
        }

        /// <summary>Gets the cultures in which the item has versions.</summary>
        public IList<CultureInfo> GetCultures(Guid id)
        {
            List<CultureInfo> cultures = new List<CultureInfo>();
            lock (this.items)
            {
                Dictionary<string, List<VersionItem>> byCulture;
                if (this.items.TryGetValue(id, out byCulture))
                {
                    foreach (string name in byCulture.Keys)
                        cultures.Add(CultureInfo.GetCultureInfo(name));
                }
            }
            return cultures;
        }

        /// <summary>Gets copies of all versions of the item, of one culture or (null) of all.</summary>
        internal IList<VersionItem> GetVersions(Guid id, CultureInfo culture)
        {
            List<VersionItem> result = new List<VersionItem>();
            lock (this.items)
            {
                Dictionary<string, List<VersionItem>> byCulture;
                if (this.items.TryGetValue(id, out byCulture))
                {
                    foreach (KeyValuePair<string, List<VersionItem>> entry in byCulture)
                    {
                        if (culture != null && entry.Key != culture.Name)
                            continue;
                        foreach (VersionItem version in entry.Value)
                            result.Add(version.Clone());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stores a new unlocked latest version holding a copy of the data of the given version.
        /// Returns false when that version does not exist.
        /// </summary>
        internal bool Rollback(Guid id, CultureInfo culture, int version)
        {
            lock (this.items)
            {
                List<VersionItem> versions = this.GetVersionList(id, culture, false);
                if (versions == null)
                    return false;
                VersionItem source = versions.Find(v => v.Version == version);
                if (source == null)
                    return false;
                VersionItem last = versions[versions.Count - 1];
                versions.Add(new VersionItem(id, last.Culture, last.Version + 1, CopyData(source.Data), false, Util.GetCurrentUserName()));
                Persist();
                return true;
            }
        }

        private void Store(VersionItem item)
        {
            List<VersionItem> versions = this.GetVersionList(item.ID, item.Culture, true);
            int index = versions.FindIndex(v => v.Version == item.Version);
            if (index >= 0)
            {
                versions[index] = item;
                return;
            }
            index = versions.FindIndex(v => v.Version > item.Version);
            if (index < 0)
                versions.Add(item);
            else
                versions.Insert(index, item);
        }

        private List<VersionItem> GetVersionList(Guid id, CultureInfo culture, bool create)
        {
            string name = Normalize(culture).Name;
            Dictionary<string, List<VersionItem>> byCulture;
            if (!this.items.TryGetValue(id, out byCulture))
            {
                if (!create)
                    return null;
                byCulture = new Dictionary<string, List<VersionItem>>();
                this.items.Add(id, byCulture);
            }
            List<VersionItem> versions;
            if (!byCulture.TryGetValue(name, out versions))
            {
                if (!create)
                    return null;
                versions = new List<VersionItem>();
                byCulture.Add(name, versions);
            }
            return versions;
        }

        private static CultureInfo Normalize(CultureInfo culture)
        {
            return culture ?? CultureInfo.InvariantCulture;
        }

        private static IVersionData[] CopyData(IVersionData[] data)
        {
            IVersionData[] copy = new IVersionData[data.Length];
            for (int i = 0; i < data.Length; i++)
                copy[i] = data[i].Copy();
            return copy;
        }
    }

    /// <summary>Helpers of the versioning.</summary>
    public static class Util
    {
        /// <summary>Gets the name of the signed-in user, or an empty string when anonymous.</summary>
        public static string GetCurrentUserName()
        {
            HttpContext context = HttpContext.Current;
            IPrincipal user = context == null ? null : context.User;
            if (user == null || user.Identity == null || !user.Identity.IsAuthenticated)
                return string.Empty;
            return user.Identity.Name ?? string.Empty;
        }
    }
}
