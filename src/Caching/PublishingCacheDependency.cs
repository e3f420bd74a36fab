using System;
using System.Web.Caching;
using Telerik.Caching;

namespace Telerik.Cms.Engine.Caching
{
	/// <summary>
	/// Cache dependency used to dependent cahched content on all changes to the cotent provider
	/// </summary>
	public class PublishingCacheDependency : CacheDependency, IPublishingCacheDependency
	{
		#region constructors

		static PublishingCacheDependency()
		{
			// Ensures provider-name keys are registered before any instance subscribes; without
			// it, events could arrive unhashed and the cache would never be invalidated.
			GCCacheDependency.Register();
		}

		/// <summary>
		/// Initializes a new PublishingCacheDependency for the specified provider
		/// </summary>
		/// <param name="providerName">The providerName which changes should be cared for. </param>
		public PublishingCacheDependency(string providerName)
		{
			this.providerName = providerName;
			// Same hash as GCCacheDependency uses, so both react to the same provider events. A
			// null providerName throws here.
			key = this.providerName.GetHashCode();
			// The subscription holds this instance until DependencyDispose unsubscribes it.
			CacheDependencyHandler.Current.Subscribe(key, new EventHandler(OnChanged), this);
			FinishInit();
		}
		#endregion

		#region methods
		public IPublishingProvider GetProvider()
		{
			// Returns null when the provider is not configured or does not implement
			// IPublishingProvider.
			ContentProviderBase provider = ContentManager.Providers[providerName];
			return provider as IPublishingProvider;
		}

		protected virtual void OnChanged(object sender, EventArgs e)
		{
			// Signals ASP.NET that the cached entry depending on this object must be removed.
			NotifyDependencyChanged(sender, e);
		}
		#endregion

		#region Destructor
		protected override void DependencyDispose()
		{
			// Unsubscribes with the same key and owner used in the constructor, so the handler can
			// release this instance.
			CacheDependencyHandler.Current.Unsubscribe(key, new EventHandler(OnChanged), this);
			base.DependencyDispose();
		}
		#endregion
		public override string GetUniqueID()
		{
			// Dependencies on the same provider share an id, so the cache treats them as
			// equivalent.
			return key.ToString();
		}

		#region fields
		/// <summary>
		/// The providerName which changes should be cared for.
		/// </summary>
		private string providerName = string.Empty;
		
		/// <summary>
		/// The key used to distinguis dependencies based on types and commands
		/// </summary>
		private int key;
		#endregion
	}
}
