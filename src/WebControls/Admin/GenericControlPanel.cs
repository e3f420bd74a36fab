namespace Telerik.Cms.Engine.WebControls.Admin
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Engine.Configuration;
	using Telerik.Cms.Engine.Resources;
	using Telerik.Cms.Engine.Security;
	using Telerik.Cms.Web.UI;
	using Telerik.Cms.Web.UI.Backend;
	using Telerik.Framework.Web;
	using Telerik.Localization;
	using Telerik.Personalization;
	using Telerik.Security.Permissions;
	using Telerik.Security.WebControls;
	using Telerik.Utilities;
	using Telerik.Web.UI;

	/// <summary>
	/// Represents a control panel control that implements the base Web-based Cms control panel and that houses the items for the current module.
	/// </summary>
	public class GenericControlPanel : ProviderControlPanel<GenericControlPanel>, IGenericContentHost
    {
		#region Private fields

		private ContentManager manager;

        #endregion

        #region Constructors

        /// <summary>
		/// Initializes a new instance of the <see cref="GenericControlPanel"/> class.
		/// </summary>
		public GenericControlPanel()
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GenericControlPanel"/> class.
		/// </summary>
		/// <param name="autoGenerateViewCommands">if set to <c>true</c> will generate command buttons for each view.</param>
		public GenericControlPanel(bool autoGenerateViewCommands)
            : base(autoGenerateViewCommands)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
		/// Gets or sets the title for the provider selector.
		/// </summary>
		/// <value>The title of the provider selector panel.</value>
		public override string ProviderSelectorPanelTitle
        {
            get
            {
                // An empty title falls back to the localized module caption, so a host page never
                // shows a blank provider selector header.
                if (string.IsNullOrEmpty(base.ProviderSelectorPanelTitle))
                {
                    return Messages.ExploreGenericContent;
                }
                return base.ProviderSelectorPanelTitle;
            }
            set
            {
                base.ProviderSelectorPanelTitle = value;
            }
        }

        /// <summary>
        /// Gets the content manager for all Cms contents.
        /// </summary>
        /// <value>The content manager.</value>
        public virtual ContentManager Manager
        {
            get
            {
                // The manager is created lazily for the current ProviderName and kept until
                // Refresh clears it, so a provider switch only takes effect after a refresh.
                if (manager == null)
                {
					manager = new ContentManager(ProviderName);
                }
                return manager;
            }
        }
		/// <summary>
		/// Gets or sets the title of the control
		/// </summary>
		public override string Title
		{
			get
			{
				// The getter always returns the localized module title and ignores any value
				// stored through the setter.
				return Messages.ModuleTitle;
			}
			set
			{
				base.Title = value;
			}
		}

        #endregion

        #region State Management

        /// <summary>
        /// Loads the control state.
        /// </summary>
        /// <param name="savedState">State of the saved.</param>
		protected override void LoadControlState(object savedState)
        {
            // A null state means nothing was saved, so the base state is not restored at all.
            if (savedState != null)
            {
                // The saved array holds the base state at index 0; SaveControlState and
                // LoadControlState must keep the same layout if entries are added.
                object[] state = (object[])savedState;
				// load the state of the base class
                base.LoadControlState(state[0]);
            }
        }

        /// <summary>
        /// Saves the control state.
        /// </summary>
		protected override object SaveControlState()
        {
            return new object[] 
            { 
				// save the state of the base class
				base.SaveControlState() 
			};
        }

        #endregion

        #region Method Overrides

        #region UI

        /// <summary>
		/// Ensures that the child views are created.
		/// </summary>
		protected override void CreateViews()
        {
			// Views are added in this order, which is the order their commands appear; the last
			// argument pairs each title and description key with the resource manager that
			// resolves it.
			AddView<ContentItemsView>(null, "CommandPanel_ContentItems_Title", "CommandPanel_ContentItems_Desc", "all", Messages.ResourceManager);
			AddView<CategoriesView<GenericControlPanel>>(null, "Categories", "CommandPanel_Categories_Desc", "cat", Messages.ResourceManager);
			AddView<TagsView<GenericControlPanel>>(null, "Tags", "CommandPanel_Tags_Desc", "tags", Messages.ResourceManager);
            // The comments view exists only when the current provider allows comments, so views
            // for other providers must not rely on it.
            if (Manager.Provider.AllowComments)
            {
				AddView<CommentsView<GenericControlPanel>>(null, "Comments", "CommandPanel_Comments_Desc", "comments", Messages.ResourceManager);
            }
			AddView<PermissionsView<GenericControlPanel>>(null, "Permissions", "CommandPanel_Permissions_Desc", "globalPerm", Messages.ResourceManager);
        }

		/// <summary>
		/// Gets the name of the default provider.
		/// </summary>
		protected override string GetDefaultProviderName()
		{
			// A personal choice saved under the "generic_content" module wins over the configured
			// default provider.
			string personalizationProvider = PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", "generic_content");
			string defaultProvider = string.IsNullOrEmpty(personalizationProvider) ? ConfigHelper.Handler.DefaultProvider : personalizationProvider;
			GlobalPermission permission = new GlobalPermission((GlobalPermissions)ContentManager.SecurityRoots[defaultProvider], CrudRights.View);
			// The preferred provider is returned only if the user may view it; otherwise the first
			// visible provider the user can view is used.
			if (permission.CheckDemand())
			{
				return defaultProvider;
			}

			foreach (ContentProviderBase provider in ContentManager.Providers.Values)
			{
				if (provider.Visible)
				{
					GlobalPermission p = new GlobalPermission((GlobalPermissions)ContentManager.SecurityRoots[provider.Name], CrudRights.View);
					if (p.CheckDemand())
					{
						return provider.Name;
					}
				}
			}
			// An empty name means the user may view no visible provider.
			return string.Empty;
		}

		/// <summary>
		/// Gets the names of the available shadow providers.
		/// </summary>
		protected override string[] GetProviderNames()
		{
			// Only visible providers the user may view are listed, so the selector never offers a
			// provider the panel would then refuse.
			List<string> names = new List<string>(ContentManager.Providers.Count);
			foreach (ContentProviderBase provider in ContentManager.Providers.Values)
			{
				if (provider.Visible)
				{
					GlobalPermission p = new GlobalPermission((GlobalPermissions)ContentManager.SecurityRoots[provider.Name], CrudRights.View);
					if (p.CheckDemand())
					{
						names.Add(provider.Name);
					}
				}
			} 
			return names.ToArray();
		}

		/// <summary>
		/// Refreshes this instance.
		/// </summary>
		public override void Refresh()
		{
			// Clearing the cached manager makes the next Manager access build a fresh one for the
			// current ProviderName.
			base.Refresh();
			// reset the manager to reload items
			manager = null;
		}

		#endregion

        #endregion

    }
}
