// Stand-in for the host: caching services (Telerik.Caching).
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Caching;

namespace Telerik.Caching
{
    /// <summary>Computes the key that an executed operation touches.</summary>
    public delegate int EventHashDelegate(ProviderBase sender, ExecutedEventArgs args);

    /// <summary>
    /// Relays the operations that providers execute to the cache dependencies subscribed to the keys
    /// that each registered key function computes for them.
    /// </summary>
    public class CacheDependencyHandler
    {
        private static readonly CacheDependencyHandler current = new CacheDependencyHandler();
        private readonly Dictionary<Type, List<EventHashDelegate>> keyFunctions = new Dictionary<Type, List<EventHashDelegate>>();
        private readonly Dictionary<int, List<KeyValuePair<EventHandler, object>>> subscribers = new Dictionary<int, List<KeyValuePair<EventHandler, object>>>();

        public static CacheDependencyHandler Current
        {
            get { return current; }
        }

        public void RegisterCacheDependacy(Type itemType, EventHashDelegate keyFunction)
        {
            lock (this)
            {
                List<EventHashDelegate> list;
                if (!keyFunctions.TryGetValue(itemType, out list))
                    keyFunctions[itemType] = list = new List<EventHashDelegate>();
                list.Add(keyFunction);
            }
        }

        public void Subscribe(int key, EventHandler handler, object subscriber)
        {
            lock (this)
            {
                List<KeyValuePair<EventHandler, object>> list;
                if (!subscribers.TryGetValue(key, out list))
                    subscribers[key] = list = new List<KeyValuePair<EventHandler, object>>();
                list.Add(new KeyValuePair<EventHandler, object>(handler, subscriber));
            }
        }

        public void Unsubscribe(int key, EventHandler handler, object subscriber)
        {
            lock (this)
            {
                List<KeyValuePair<EventHandler, object>> list;
                if (subscribers.TryGetValue(key, out list))
                    list.RemoveAll(delegate(KeyValuePair<EventHandler, object> p) { return p.Value == subscriber && p.Key == handler; });
            }
        }

        public void Notify(ProviderBase sender, ExecutedEventArgs args)
        {
            List<KeyValuePair<EventHandler, object>> toCall = new List<KeyValuePair<EventHandler, object>>();
            lock (this)
            {
                foreach (KeyValuePair<Type, List<EventHashDelegate>> entry in keyFunctions)
                {
                    if (args.ItemType != null && !entry.Key.IsAssignableFrom(args.ItemType))
                        continue;
                    foreach (EventHashDelegate keyFunction in entry.Value)
                    {
                        List<KeyValuePair<EventHandler, object>> list;
                        if (subscribers.TryGetValue(keyFunction(sender, args), out list))
                            toCall.AddRange(list);
                    }
                }
            }
            foreach (KeyValuePair<EventHandler, object> pair in toCall)
                pair.Key(sender, args);
        }
    }

    /// <summary>A cache dependency that changes when an operation touches its key.</summary>
    public class CacheDependencyBase : CacheDependency
    {
        private readonly int key;
        private readonly string[] commands;

        public CacheDependencyBase(int key, string[] commands)
        {
            this.key = key;
            this.commands = commands;
            CacheDependencyHandler.Current.Subscribe(key, new EventHandler(OnExecuted), this);
            FinishInit();
        }

        private void OnExecuted(object sender, EventArgs e)
        {
            ExecutedEventArgs args = e as ExecutedEventArgs;
            if (commands != null && commands.Length > 0 && args != null
                && Array.IndexOf(commands, args.CommandName) < 0 && Array.IndexOf(commands, "All") < 0)
                return;
            NotifyDependencyChanged(sender, e);
        }

        protected override void DependencyDispose()
        {
            CacheDependencyHandler.Current.Unsubscribe(key, new EventHandler(OnExecuted), this);
            base.DependencyDispose();
        }

        public override string GetUniqueID()
        {
            return key.ToString();
        }
    }

    /// <summary>A dependency that can hand on the provider that publishes its data.</summary>
    public interface IPublishingCacheDependency
    {
        IPublishingProvider GetProvider();
    }

    /// <summary>A provider whose data is published through cache dependencies.</summary>
    public interface IPublishingProvider
    {
    }

    /// <summary>An object whose cached output depends on the given dependencies.</summary>
    public interface ICacheableObject
    {
        CacheDependency[] GetDependencies();
    }

    /// <summary>How the output of an item is cached.</summary>
    public interface ICacheSettings
    {
    }

    /// <summary>What an HTTP handler sends with the data of an item.</summary>
    public class ResponseSettings
    {
    }

    /// <summary>A named cache store; the host keeps it in the ASP.NET cache.</summary>
    public class CachingManager
    {
        public const string NoCache = "NoCache";

        private readonly string providerName;

        public CachingManager(string providerName)
        {
            this.providerName = providerName;
        }
    }
}
