/*
 * Acts as the content module: it reports its identity and toolbox controls, and it hands security
 * roots and import/export over to ContentManager and every registered content provider. The
 * dashboard panel and the recent-items list share one path. HasRecentItemPermission decides
 * whether anything is offered at all. GetRecentContents then gathers snapshots through
 * FillRecentContents from the visible providers, or from the default provider alone, and orders
 * them newest first. DashboardItems trims that list to a page size. GetRecentItems keeps only the
 * items owned by a given user.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Data;
using System.Collections;
using System.Globalization;
using Telerik.Framework;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Web;
using Telerik.Personalization;
using Telerik.Utilities;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine
{
	public class GenericContentModule : SecuredModule, IExporterModule, IPersonalizedModule, IPersonalizedDashboard, IPersonalizationRecentItemProvider
	{
		/// <summary>
		/// Serves as Name. It also names the exported DataSet and fills the module parameter of the
		/// admin URLs built in GetRecentItems.
		/// </summary>
		internal const string ModuleName = "generic_content";

		public override string Name
		{
			get
			{
				return ModuleName;
			}
		}

		public override string Title
		{
			get
			{
				return Messages.ModuleTitle;
			}
		}

		public override string Description
		{
			get
			{
				return Messages.ModuleDescription;
			}
		}

		public override IList<IToolboxItem> Controls
		{
			get
			{
				List<IToolboxItem> items = new List<IToolboxItem>();
				items.Add(new WebControls.GenericContentToolboxItem());
				items.Add(new WebControls.ContentViewToolboxItem());
				items.Add(new WebControls.Tags.TagsListToolboxItem());
				items.Add(new WebControls.Categories.CategoriesListToolboxItem());
				items.Add(new WebControls.Categories.CategoriesTreeToolboxItem());
				return items;
			}
		}

		public override Control CreateControlPanel(TemplateControl parent)
		{
			return new WebControls.Admin.GenericControlPanel();
		}

		public override IControlPanelCommand[] CreateToolBoxControls(TemplateControl parent)
		{
			return new IControlPanelCommand[0];
		}

		public override ISecured SecurityRoot
		{
			get
			{
				// Picks the root stored under the configured default provider name in the same
				// dictionary that SecurityRoots exposes.
				return SecurityRoots[ConfigHelper.Handler.DefaultProvider];
			}
		}

		public override IDictionary<string, ISecured> SecurityRoots
		{
			get
			{
				return ContentManager.SecurityRoots;
			}
		}

		public void Import(DataSet source)
		{
			ContentManager manager = new ContentManager();
			// Every registered provider gets the same DataSet in turn, so each one reads whatever
			// it recognises from the shared source.
			foreach (ContentProviderBase provider in ContentManager.Providers.Values)
			{
				provider.Import(source);
			}
		}

		public DataSet Export()
		{
			// The set is named after the module, and each provider adds its own data into this
			// single instance before it is returned.
			DataSet ds = new DataSet(this.Name);
			ContentManager manager = new ContentManager();
			foreach (ContentProviderBase provider in ContentManager.Providers.Values)
			{
				provider.Export(ds);
			}
			return ds;
		}


		#region IPersonalizedModule Members

		public IPersonalizationSetting CreateSettingPanel()
		{
			WebControls.Admin.GenericModulePersonalizationSetting settings = new WebControls.Admin.GenericModulePersonalizationSetting();
			settings.ModuleName = this.Name;
			SectionHandler configuration = ConfigHelper.Handler;
			settings.SettingOrder = configuration.SettingOrder;
			settings.TemplatePath = configuration.SettingTemplate;
			return settings;
		}

		#endregion

		#region IPersonalizedDashboard Members
		public IDictionary<string, string> DashboardSettings
		{
			get
			{
				Dictionary<string, string> settings = new Dictionary<string, string>();
				// The setting is listed only when the user can view at least one security root,
				// the same test that gates the dashboard item and GetRecentItems.
				if (HasRecentItemPermission)
				{
					settings.Add("showLastModifiedContents", Messages.ShowLastModifiedContents);
				}
				return settings;
			}
		}

		public IList<IPersonalizedDashboardItem> DashboardItems
		{
			get
			{
				using (CodeBenchmark.Start())
				{
					List<IPersonalizedDashboardItem> items = new List<IPersonalizedDashboardItem>();
					// The item appears only if the user has permission and the stored global flag
					// is true. When no flag is stored, the default comes from the dashboard
					// visibility configuration.
					if (HasRecentItemPermission
						&& PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showLastModifiedContents", Telerik.Personalization.Configuration.ConfigHelper.Handler.DashboardVisibilitySettings.IsVisible("showLastModifiedContents")))
					{
						PersonalizedDashboardItem modifiedItem = new PersonalizedDashboardItem();
						modifiedItem.ModuleName = this.Name;
						modifiedItem.Title = Messages.ShowLastModifiedContents;
						modifiedItem.CloseSettingKey = "showLastModifiedContents";
						modifiedItem.RowPerPageSettingKey = "modifiedContentsRowPerPage";
						modifiedItem.TemplatePath = ConfigHelper.Handler.DashboardModifiedContentTemplate;
						modifiedItem.ProviderColumnIndex = 1;
						modifiedItem.ShowProviderName = HasMultipleProvider;
						// The page size falls back to 5 when the user has not stored a value.
						int rowPerPage = PersonalizationManager.DefaultInstance.GetModuleValue<int>("modifiedContentsRowPerPage", this.Name, 5);
						modifiedItem.DataSource = GetRecentContents(rowPerPage);
						// Saving new settings rebuilds the data source with the saved row count,
						// so the list matches the new page size right away.
						modifiedItem.Saved +=
							delegate(object sender, PersonalizedDashboardItemSettingSaveEventArgs e)
							{
								((PersonalizedDashboardItem)sender).DataSource = GetRecentContents(e.RowPerPage);
							};
						items.Add(modifiedItem);
					}
					return items;
				}
			}
		}

		/// <summary>
		/// Roots whose rights collection has no keys are skipped. The first root that passes a View
		/// demand returns true, and with no roots, or none passing, the result is false.
		/// </summary>
		private bool HasRecentItemPermission
		{
			get
			{
				foreach (ISecured root in this.SecurityRoots.Values)
				{
					Rights rights = root.GetRights();
					if (rights.Keys.Count > 0)
					{
						ApplicationPermission demand = new ApplicationPermission(root, CrudRights.View);
						if (demand.CheckDemand())
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Counting runs only when more than one provider is registered, and it stops at the second
		/// visible one. With three providers of which one is visible, the result is false.
		/// </summary>
		private static bool HasMultipleProvider
		{
			get
			{
				int visibleProvidersCount = 0;
				if (ContentManager.Providers.Count > 1)
				{
					foreach (KeyValuePair<string, ContentProviderBase> entry in ContentManager.Providers)
					{
						if (entry.Value.Visible)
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
		}

		/// <summary>
		/// A rowPerPage of -1 returns the whole list. Any other value is clamped to the list size
		/// and used as the count for GetRange starting at 0.
		/// </summary>
		private static List<RecentGenericContent> GetRecentContents(int rowPerPage)
		{
			List<RecentGenericContent> recentContents = new List<RecentGenericContent>();
			if (HasMultipleProvider)
			{
				foreach (KeyValuePair<string, ContentProviderBase> entry in ContentManager.Providers)
				{
					if (entry.Value.Visible)
					{
						FillRecentContents(entry.Key, recentContents);
					}
				}
			}
			else
			{
				// With zero or one visible providers, only the default provider is read, whatever
				// its Visible flag is.
				FillRecentContents(ContentManager.DefaultProviderName, recentContents);
			}

			//100% optimization. We will not fetch the related pages but just sort the list.
			recentContents.Sort(
				delegate(RecentGenericContent g1, RecentGenericContent g2)
				{
					return g1.DateModified.CompareTo(g2.DateModified);
				});
			// The ascending sort on DateModified followed by Reverse leaves the newest item first,
			// which both the paging below and the early exit in GetRecentItems depend on.
			recentContents.Reverse();

			if (rowPerPage > -1)
			{
				// For example, 8 items with rowPerPage 5 return the first 5, while 3 items with
				// rowPerPage 5 return all 3.
				if (recentContents.Count < rowPerPage)
				{
					rowPerPage = recentContents.Count;
				}
				return recentContents.GetRange(0, rowPerPage);
			}
			else
			{
				return recentContents;
			}
		}

		/// <summary>
		/// An immutable snapshot of one content item, holding just the fields the dashboard and the
		/// recent-items list display, plus the provider it came from.
		/// </summary>
		private sealed class RecentGenericContent
		{
			private readonly Guid _id;
			public Guid ID
			{
				get { return _id; }
			}

			private readonly string _name;
			public string Name
			{
				get { return _name; }
			}

			private readonly string _author;
			public string Author
			{
				get { return _author; }
			}

			private readonly string _owner;
			public string Owner
			{
				get { return _owner; }
			}

			private readonly DateTime _dateModified;
			public DateTime DateModified
			{
				get { return _dateModified; }
			}

			private readonly string _provider;
			public string Provider
			{
				get { return _provider; }
			}

			public RecentGenericContent(Guid id, string name, string author, string owner, DateTime dateModified, string provider)
			{
				this._id = id;
				this._name = name;
				this._author = author;
				this._owner = owner;
				this._dateModified = dateModified;
				this._provider = provider;
			}
		}

		/// <summary>
		/// Appends one snapshot per item returned by the named provider's GetContent(0, -1). Each
		/// item is cast to both IContent and IOwnership, so every item must implement both.
		/// </summary>
		private static void FillRecentContents(string providerName, ICollection<RecentGenericContent> recentContents)
		{
			ContentManager manager = new ContentManager(providerName);
			IList contents = manager.GetContent(0, -1);
			if (contents != null && contents.Count > 0)
			{
				for (int i = 0; i < contents.Count; i++)
				{
					IContent content = (IContent)contents[i];
					IOwnership ownership = (IOwnership)contents[i];

					// Name and Author are read as metadata and cast to string. A missing value
					// gives null, but a value of another type fails the cast.
					RecentGenericContent item = new RecentGenericContent(
						content.ID,
						(string)content.GetMetaData("Name"),
						(string)content.GetMetaData("Author"),
						ownership.Owner,
						content.DateModified,
						providerName);

					recentContents.Add(item);
				}
			}
		}
		#endregion

		#region IPersonalizationRecentItemProvider Members

		/// <summary>
		/// Walks the newest-first list and keeps the items whose owner matches userName, ignoring
		/// case, until count items are collected. The check runs after each add, so a count of 0 or
		/// less never stops the loop and every owned item is returned.
		/// </summary>
		public IList<PersonalizationRecentItem> GetRecentItems(string userName, int count)
		{
			using (CodeBenchmark.Start())
			{
				List<PersonalizationRecentItem> items = new List<PersonalizationRecentItem>();
				if (HasRecentItemPermission)
				{
					List<RecentGenericContent> recentContents = GetRecentContents(-1);
					if (recentContents != null && recentContents.Count > 0)
					{
						bool multipleProvider = HasMultipleProvider;
						for (int i = 0; i < recentContents.Count; i++)
						{
							if (String.Compare(recentContents[i].Owner, userName, StringComparison.OrdinalIgnoreCase) == 0)
							{
								PersonalizationRecentItem item = new PersonalizationRecentItem();
								item.Type = "Generic Content";
								if (multipleProvider)
								{
									// The provider name is added in parentheses only when several
									// visible providers exist, so items with the same name can be
									// told apart.
									item.Title = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", recentContents[i].Name, recentContents[i].Provider);
								}
								else
								{
									item.Title = recentContents[i].Name;
								}
								item.LastModified = recentContents[i].DateModified;
								// Links to the admin modules page with the module name, the item
								// ID and its provider, which reopens that item in this module.
								item.Url = string.Format(CultureInfo.CurrentCulture, "~/Sitefinity/Admin/Modules.aspx?module={0}&Param={1}&DataProvider={2}", this.Name, recentContents[i].ID, recentContents[i].Provider);
								items.Add(item);

								//optimization: no need to loop all contents for a "ME view", we already have sorted contents by date modified
								if (items.Count == count)
								{
									break;
								}
							}
						}
					}
				}
				return items;
			}
		}

		public IList<PersonalizationRecentItem> GetRecentItems(int count)
		{
			// Delegates to the overload with the name of the current user.
			return GetRecentItems(UserManager.GetCurrentUserName(), count);
		}
		#endregion


	}
}
