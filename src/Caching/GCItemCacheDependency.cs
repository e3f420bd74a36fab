using System;
using Telerik.Caching;

namespace Telerik.Cms.Engine.Caching
{
	#region GC CacheDependency

	/// <summary>
	/// Cache dependency used to dependent cahched content on all changes from this provider
	/// </summary>
	public class GCItemCacheDependency : CacheDependencyBase
	{
		#region constructors
		/// <summary>
		/// Registers item-level keys for IContent events; the key is derived from the item id
		/// rather than the provider name.
		/// </summary>
		static GCItemCacheDependency()
		{
			CacheDependencyHandler.Current.RegisterCacheDependacy(typeof(IContent), new EventHashDelegate(GetDependencyKey));
		}

		static int GetDependencyKey(System.Configuration.Provider.ProviderBase sender, Telerik.ExecutedEventArgs args)
		{
			// Must match contentId.GetHashCode() in the constructor so a change to one item
			// invalidates only dependencies on that item.
			return args.ItemID.GetHashCode();
		}

		/// <summary>
		/// Initializes a new GCCacheDependency for the specified provider
		/// </summary>
		/// <param name="contentId">The content id of the item which should be monitored.</param>
		public GCItemCacheDependency(Guid contentId)
			: this(contentId, null)
		{
		}

		/// <summary>
		/// Initializes a new GCCacheDependency for the item with the specified id with the commands specified
		/// </summary>
		/// <param name="contentId">The id of the cotnent item which should be monitored.</param>
		/// <param name="commands">
		/// The commands which changes should be cared for such as OnContentAdded, OnContentDeleting, OnContentUpdated, OnFolderAdded, OnFolderDeleted, OnFolderMoved, OnFolderUpdated, OnContentOrderSaved or All
		/// </param>
		/// <seealso cref="ContentProviderBase"/>
		public GCItemCacheDependency(Guid contentId, string[] commands)
			: base(contentId.GetHashCode(), commands)
		{
		}
		#endregion
	}
	#endregion
}
