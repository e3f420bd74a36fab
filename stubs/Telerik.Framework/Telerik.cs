// Stand-in for the host: the root namespace of the host framework (events raised by data providers).
using System;

namespace Telerik
{
    /// <summary>Data of an operation that a provider or manager has executed.</summary>
    public class ExecutedEventArgs : EventArgs
    {
        public ExecutedEventArgs(string commandName, Guid itemID, Type itemType)
            : this(commandName, itemID, itemType, null)
        {
        }

        public ExecutedEventArgs(string commandName, Guid itemID, Type itemType, object data)
        {
            this.CommandName = commandName;
            this.ItemID = itemID;
            this.ItemType = itemType;
            this.Data = data;
        }

        public string CommandName { get; private set; }
        public Guid ItemID { get; private set; }
        public Type ItemType { get; private set; }
        public object Data { get; private set; }
    }

    /// <summary>Implemented by providers that report the operations they execute.</summary>
    public interface IEventExecute
    {
        event EventHandler<ExecutedEventArgs> Executed;
    }
}

namespace Telerik
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.Configuration.Provider;
    using System.Web.Configuration;

    /// <summary>
    /// Base of the host's managers: creates the providers of a module from its configuration section
    /// once (lazily, shared by every instance), calls <see cref="OnInitialized"/> once they exist, and
    /// relays the providers' <see cref="IEventExecute.Executed"/> events through <see cref="Executed"/>.
    /// </summary>
    public abstract class ManagerBase<T> where T : ProviderBase
    {
        private static Dictionary<string, T> providers;
        private static bool initializing;
        private static volatile bool initialized;
        private static readonly object syncRoot = new object();
        private readonly string providerName;
        private T provider;

        /// <summary>Raised when a provider of this manager type has executed an operation.</summary>
        public static event EventHandler<ExecutedEventArgs> Executed;

        protected ManagerBase()
            : this(null)
        {
        }

        protected ManagerBase(string providerName)
        {
            this.providerName = providerName;
        }

        /// <summary>The name of the provider used when none is given.</summary>
        public abstract string DefaultProvider { get; }

        public abstract string ModuleName { get; }

        protected abstract ProviderSettingsCollection ProvidersSettings { get; }

        /// <summary>Called once, after the providers have been created.</summary>
        protected virtual void OnInitialized()
        {
        }

        /// <summary>The provider this manager works on: the one named at construction, else the default.</summary>
        public virtual T Provider
        {
            get
            {
                if (provider == null)
                {
                    string name = string.IsNullOrEmpty(providerName) ? DefaultProvider : providerName;
                    if (!GetProviders().TryGetValue(name ?? string.Empty, out provider))
                        throw new ProviderException("The provider \"" + name + "\" of the module \"" + ModuleName + "\" is not configured.");
                }
                return provider;
            }
        }

        /// <summary>All providers of the module, by name.</summary>
        public IDictionary<string, T> GetProviders()
        {
            if (!initialized)
            {
                // Other threads wait here until the providers are created and initialized; the
                // thread that initializes them gets them back while it does.
                lock (syncRoot)
                {
                    if (providers == null)
                    {
                        Dictionary<string, T> list = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
                        foreach (ProviderSettings settings in ProvidersSettings)
                        {
                            T item = (T)ProvidersHelper.InstantiateProvider(settings, typeof(T));
                            IEventExecute source = item as IEventExecute;
                            if (source != null)
                                source.Executed += OnProviderExecuted;
                            list.Add(item.Name, item);
                        }
                        providers = list;
                    }
                    if (!initializing)
                    {
                        initializing = true;
                        OnInitialized();
                        initialized = true;
                    }
                }
            }
            return providers;
        }

        private static void OnProviderExecuted(object sender, ExecutedEventArgs e)
        {
            EventHandler<ExecutedEventArgs> handler = Executed;
            if (handler != null)
                handler(sender, e);
        }
    }
}
