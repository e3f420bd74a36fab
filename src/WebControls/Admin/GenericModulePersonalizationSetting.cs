namespace Telerik.Cms.Engine.WebControls.Admin
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Engine.Configuration;
	using Telerik.Cms.Engine.Resources;
	using Telerik.Cms.Engine.Security;
	using Telerik.Cms.Web.UI;
	using Telerik.Framework.Web;
	using Telerik.Personalization;
	using Telerik.Security.Permissions;
	using Telerik.Utilities;

	/// <summary>
	/// Represents a Personalization control that lets the user choose the default provider of the generic content module.
	/// </summary>
	public class GenericModulePersonalizationSetting : PersonalizationSettingPanel
    {
		#region Private Fields

		private ITemplate _layoutTemplate = null;
        private GenericModulePersonalizationSettingContainer _container = null;
        private string _moduleName = string.Empty;
		#endregion

		#region Public Properties

		/// <summary>
		/// Determines wheter this instance can be made visible
		/// </summary>
		public override bool CanBecomeVisible
        {
            get
            {
				// Roots whose rights collection is empty are skipped; access needs View on at
				// least one root that has rights.
				Boolean accessGranted = false;
				foreach (ISecured content in new GenericContentModule().SecurityRoots.Values)
				{
					Rights contentRights = content.GetRights();
					// allow access if there is any right collection that is not dynamically added by the current module (the base.GetRights was called)
					if (contentRights.Keys.Count > 0)
					{
						ApplicationPermission permission = new ApplicationPermission(content, CrudRights.View);
						if (permission.CheckDemand())
						{
							accessGranted = true;
							break;
						}
					}
				}

		        if(accessGranted)
				{
					// allow personalizing only if there are at least two providers available
					// there is no point of having the personalization setting if you cannot choose which
					// provider you can make default
					int visibleProvidersCount = 0;
					// The setting is shown only when at least two providers are visible, since
					// choosing a default among one is pointless; counting stops at two.
					if (ContentManager.Providers.Count > 1)
					{
						foreach (KeyValuePair<String, ContentProviderBase> p in ContentManager.Providers)
						{
							if (p.Value.Visible)
							{
								visibleProvidersCount++;
								if (visibleProvidersCount > 1)
								{
									break;
								}
							}
						}
					}
					return visibleProvidersCount > 1;
				}
				return false;
			}
		}

		/// <summary>
		///  Gets or sets the <see cref="ITemplate" /> object that represents the structure within the <see cref="GenericModulePersonalizationSetting" />.
		/// </summary>
		/// <Value>An instance of <see cref="ITemplate" />. The default is null. </Value>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GenericModulePersonalizationSetting))]
		[DefaultValue(null)]
		[Browsable(false)]
        public virtual ITemplate LayoutTemplate
        {
            get
            {
                // Without an assigned template the one at TemplatePath is loaded, with an empty
                // DefaultTemplate as the fallback type.
                if (this._layoutTemplate == null)
                {
					this._layoutTemplate = ControlUtils.GetTemplate<DefaultTemplate>(TemplatePath);
                }

                return this._layoutTemplate;
            }
            set
            {
                this._layoutTemplate = value;
            }
        }

        /// <summary>
        /// Returns an instance of <see cref="System.Web.UI.HtmlTextWriterTag"/>
        /// </summary>
		/// <Value>A <see cref="System.Web.UI.HtmlTextWriterTag"/> object.</Value>
		protected override HtmlTextWriterTag TagKey
		{
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

		#endregion

		#region Internal Properties

		/// <summary>
		/// Gets or sets the name of the module
		/// </summary>
		/// <value>The name of the module.</value>
		internal String ModuleName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GenericModulePersonalizationSetting" />.
		/// </summary>
		public GenericModulePersonalizationSetting()
            : base()
        {
			this.SettingText = Messages.GenericContentSettingsTitle;
        }

        #endregion

        #region Overrides

		/// <summary>
		/// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first keeps repeated calls from adding a second container.
			this.Controls.Clear();
			using (CodeBenchmark.Start())
			{
				this._container = new GenericModulePersonalizationSettingContainer(this);
				this.LayoutTemplate.InstantiateIn(this._container);
				this.Controls.Add(this._container);

				// ingore the method if there is nothing to be done yet
				if (this.Page == null)
				{
					return;
				}

				LoadProviders(this._container.ProviderDropDownList);

				// A saved value that is empty or names a provider not in the list leaves the
				// list's own default selection.
				string defaultProvider = this.SettingManager.GetModuleValue<string>("defaultProvider", this.ModuleName);

				// change only if value is not null or empty
				if (!string.IsNullOrEmpty(defaultProvider))
				{
					SelectListByValue(this._container.ProviderDropDownList, defaultProvider);
				}

				// attach event handlers
				this._container.SaveButton.Click += new EventHandler(SaveClicked);
			}
		}

		#region Private Events

		private void SaveSettings()
		{
			using (CodeBenchmark.Start())
			{
				// SelectedItem is assumed non-null; an empty provider list would make this save
				// fail.
				this.SettingManager.SaveModuleValue<string>("defaultProvider", this.ModuleName, this._container.ProviderDropDownList.SelectedItem.Value);
			}

			this.RaiseSaveClicked(false, Messages.GenericContentSettingsSaved);
		}

		private void SaveClicked(object sender, EventArgs e)
		{
			this.SaveSettings();
		}

		#endregion

		#region Private helpers

		private static void LoadProviders(ListControl list)
		{
			list.Items.Clear();
			foreach (KeyValuePair<String, ContentProviderBase> provider in ContentManager.Providers)
			{
				if (provider.Value.Visible)
				{
					// Provider names serve as both text and value, so the saved default matches
					// ContentManager.Providers keys.
					list.Items.Add(new ListItem(provider.Value.Name, provider.Value.Name));
				}
			}
		}

		private static void SelectListByValue(ListControl list, String value)
		{
			ListItem item = list.Items.FindByValue(value);
			if (item != null)
			{
				list.SelectedIndex = list.Items.IndexOf(item);
			}
		}


		#endregion

		#endregion

		#region DefaultTemplate

		private class DefaultTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
			}
		}

		#endregion

		#region GenericModulePersonalizationSettingContainer

		private class GenericModulePersonalizationSettingContainer : GenericContainer<GenericModulePersonalizationSetting>
		{
			#region Private Fields
			private ListControl _ddlProvider;
			private IButtonControl _btnSave;
			#endregion

			#region Public Properties

			public ListControl ProviderDropDownList
			{
				get
				{
					if (this._ddlProvider == null)
					{
						// The template must contain a ListControl with this ID and a WebControl
						// with ID "SaveForumButton" that implements IButtonControl, or lookup
						// fails.
						this._ddlProvider = this.FindRequiredControl<ListControl>("ProviderDropDownList");
					}
					return this._ddlProvider;
				}
			}

			public IButtonControl SaveButton
			{
				get
				{
					if (this._btnSave == null)
					{
						this._btnSave = (IButtonControl)this.FindRequiredControl<WebControl>("SaveForumButton");
					}
					return this._btnSave;
				}
			}

			#endregion

			#region Constructors

			public GenericModulePersonalizationSettingContainer(GenericModulePersonalizationSetting owner)
				: base(owner)
            {
            }
			#endregion
		}
		#endregion
	}
}
