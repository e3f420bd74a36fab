using Telerik.Caching;

namespace Telerik.Cms.Engine.Caching
{
	#region GC CacheDependency

	/// <summary>
	/// Cache dependency used to dependent cahched content on all changes from this provider
	/// </summary>
	public class GCCacheDependency : CacheDependencyBase
	{
		#region constructors

		/// <summary>
		/// Runs once, before first use, and tells the dependency handler to key IContent provider
		/// events by provider name so they match the keys built by the constructors below.
		/// </summary>
		static GCCacheDependency()
		{
			CacheDependencyHandler.Current.RegisterCacheDependacy(typeof(IContent), new EventHashDelegate(GetDependencyKey));
		}

		static int GetDependencyKey(System.Configuration.Provider.ProviderBase sender, Telerik.ExecutedEventArgs args)
		{
			// Must hash the same way as providerName.GetHashCode() in the constructor, otherwise
			// events never reach the subscribed dependencies.
			return sender.Name.GetHashCode();
		}

		/// <summary>
		/// Empty on purpose: calling it forces the static constructor to run, which performs the
		/// registration.
		/// </summary>
		internal static void Register()
		{
		}

		/// <summary>
		/// Initializes a new GCCacheDependency for the specified provider
		/// </summary>
		/// <param name="providerName">The providerName which changes should be cared for. </param>
		public GCCacheDependency(string providerName)
			: this(providerName, null)
		{
		}

        
		/// <summary>
		/// Initializes a new GCCacheDependency for the specified provider with the commands specified
		/// </summary>
		/// <param name="providerName">The providerName which changes should be cared for. </param>
		/// <param name="commands">
		/// The commands which changes should be cared for such as OnContentAdded, OnContentDeleting, OnContentUpdated, OnFolderAdded, OnFolderDeleted, OnFolderMoved, OnFolderUpdated, OnContentOrderSaved or All
		/// </param>
		/// <seealso cref="ContentProviderBase"/>
		public GCCacheDependency(string providerName, string[] commands)
			: base(providerName.GetHashCode(), commands)
		{
		}
		#endregion
	}
	#endregion
}
