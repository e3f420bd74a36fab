/*
 * Shows a hidden-by-default dialog for picking one content item from the content providers the
 * current user may view. Show picks a provider and makes the dialog visible. CreateChildControls
 * then builds the provider dropdown, the optional search controls from searchable meta keys, and a
 * paged grid fed by an ObjectDataSource that reuses this control's ContentManager and its filter
 * expression. Choosing a grid row stores the item's ID, raises Changed and hides the dialog again.
 * The provider name, filter and provider list are kept in control state; the selected ID is not.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel;
using System.Security.Principal;
using System.Web.UI.WebControls;
using System.Drawing.Design;

using Telerik.Cms.Engine.Security;
using Telerik.Security.Permissions;
using Telerik.Cms.Engine.Design;
using Telerik.Framework.Web;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Dialog for browsing, searching and selecting a content item.
    /// </summary>
	public class SelectContentDialog : CompositeControl
    {
		private const string SelectContentDialogTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.SelectContentDialog.ascx";

		/// <summary>
		/// Backing delegate for Changed. It is invoked with a null sender.
		/// </summary>
		private EventHandler<EventArgs> changed;

		string providerName;
		string[] providers;
		Guid selectedId;
		ContentManager manager;
		string filterExp;
		string searchErrorMessage = string.Empty;        
		ITemplate layoutTemplate;
		string layoutTemplatePath;

		GenericContainer container;

		public Guid SelectedItemID
		{
			get
			{
				return selectedId;
			}
		}

		public string ProviderName
		{
			get
			{
				return providerName;
			}
			set
			{
				providerName = value;
			}
		}

		[WebSysTemplate(SelectContentDialogTemplateName, "SelectContentDialog_Desc", "/Generic_Content", false, "2009-01-31")]
		public virtual string LayoutTemplatePath
        {
			get
			{
				return layoutTemplatePath;
			}
			set
			{
				layoutTemplatePath = value;
			}
        }

		protected virtual string LayoutTemplateName
		{
			get
			{
				return SelectContentDialogTemplateName;
			}
		}

		public ITemplate LayoutTemplate
		{
			get
			{
				// Resolution order: the provider's own layout template first, then
				// ControlUtils.GetTemplate with LayoutTemplatePath and the embedded template name.
				// The result is cached until a provider change clears it.
				if (layoutTemplate == null)
				{
					layoutTemplate = this.Manager.Provider.SelectContentDialogLayoutTemplate;
				}
				if (layoutTemplate == null)
				{
					layoutTemplate = ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, this.GetType(), this.GetType(), this.GetType(), ProviderName); 
				}
				return layoutTemplate;
			}
			set
			{
				layoutTemplate = value;
			}
		}  

		public GenericContainer Container
		{
			get
			{
				if (container == null)
				{
					container = new GenericContainer();
					// The template is instantiated once per container. CreateChildControls nulls
					// the field so each rebuild gets fresh controls.
					LayoutTemplate.InstantiateIn(container);
				}

				return container;
			}
		}

		protected virtual ContentManager Manager
		{
			get
			{
				if (manager == null)
				{
					manager = new ContentManager(providerName);
				}
				return manager;
			}
		}

		public bool CanSearch
		{
			get
			{
				// Search is offered only when the template contains all three search controls.
				return (this.SearchButton != null) && (this.SearchWords != null) && (this.SearchField != null);
			}
		}

		/// <summary>
		/// Gets the drop-down list that has providerName as selection option.
		/// </summary>
		protected virtual ListControl ProvidersList
		{
			get
			{
				return Container.GetControl<ListControl>("providersList", true);
			}
		}

		/// <summary>
		/// Gets the grid, where all the available Content Items are listing.
		/// </summary>
		protected virtual GridView Grid
		{
			get
			{
				return Container.GetControl<GridView>("contentList", true);
			}
		}

		/// <summary>
		/// Gets the select list that contains the fields, that can be included in the selection query.
		/// </summary>
		protected virtual ListControl SearchField
		{
			get
			{
				return Container.GetControl<ListControl>("searchField");
			}
		}

		/// <summary>
		/// Gets the text box holding the search words.
		/// </summary>
		protected virtual IEditableTextControl SearchWords
		{
			get
			{
				return Container.GetControl<IEditableTextControl>("searchWords");
			}
		}

		/// <summary>
		/// Gets the search button.
		/// </summary>
		protected virtual IButtonControl SearchButton
		{
			get
			{
				return Container.GetControl<IButtonControl>("searchButton");
			}
		}

		/// <summary>
		/// Gets item search's result.
		/// </summary>
		protected virtual ITextControl SearchResult
		{
			get
			{
				return Container.GetControl<ITextControl>("searchResult");
			}
		}

		/// <summary>
		/// Gets cancel.
		/// </summary>
		protected virtual IButtonControl CancelButton
		{
			get
			{
				return Container.GetControl<IButtonControl>("cancelButton", true);
			}
		}

		protected virtual IButtonControl BackButton
		{
			get
			{
				return Container.GetControl<IButtonControl>("backButton");
			}
		}

		public override void RenderBeginTag(HtmlTextWriter writer)
		{}

		public override void RenderEndTag(HtmlTextWriter writer)
		{}

		protected override void OnInit(System.EventArgs e)
		{
			// Hidden from the start, so CreateChildControls builds nothing until Show makes the
			// dialog visible.
			this.Visible = false;
			base.OnInit(e);
			if (this.Page != null)
			{
				this.Page.RegisterRequiresControlState(this);
			}
		}

		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				Object[] state = (Object[])savedState;
				// The slot order (provider, filter, providers) must match SaveControlState.
				this.providerName = (String)state[0];
				this.filterExp = (String)state[1];
				this.providers = (String[])state[2];
			}
		}

		protected override object SaveControlState()
		{
			return new object[] 
                            {
                                this.providerName, 
                                this.filterExp,
                                this.providers
                            };
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Binding in PreRender makes the grid use the filter or provider set by this request's
			// event handlers. The count is read after that bind.
			this.Grid.DataBind();

			if (SearchResult != null)
			{
				int count = this.manager.SelectCount;
				// noFilter is true only when there are no items and no filter. So the message
				// branch below runs only for an empty result of an actual search.
				bool noFilter = count == 0 && string.IsNullOrEmpty(this.filterExp);
				ITextControl result = this.SearchResult;
				Control resultControl = (Control)SearchResult;

				if (count == 0 && !noFilter)
				{
					// The template's text is used as a format string with the filter as {0}. For
					// example, "No match for {0}" with filter "Title ~ news" gives "No match for
					// Title ~ news". View state is turned off so the formatted text is not carried
					// into the next request.
					result.Text = string.IsNullOrEmpty(this.searchErrorMessage) ? string.Format(result.Text, filterExp) : searchErrorMessage;
					resultControl.EnableViewState = false;
					resultControl.Visible = true;
				}
				else
				{
					resultControl.Visible = false;
				}
			}
		}

		protected override void CreateChildControls()
		{
			if (this.Visible)
			{
				this.Controls.Clear();
				this.container = null;

				// A new manager is created when none exists or when the selected provider differs
				// from the one the current manager uses.
				if ( (this.manager == null) || (this.manager.Provider.Name != providerName) )
				{
					this.manager = new ContentManager(providerName);
				}                

				ListControl list = this.ProvidersList;
				list.AutoPostBack = true;
				ListItem item;
				// providers must already be filled by HasAvailableProviders or control state.
				// Underscores become spaces in the display text only.
				foreach (string provider in providers)
				{
					item = new ListItem(provider.Replace('_', ' '), provider);
					if (provider == providerName)
					{
						item.Selected = true;
					}
					list.Items.Add(item);
				}

				list.SelectedIndexChanged += new EventHandler(list_SelectedIndexChanged);

				if (this.CanSearch)
				{
					ListControl searchList = this.SearchField;
					// Only searchable meta keys are offered, and only when the template did not
					// already supply items.
					if (searchList.Items.Count == 0)
					{
						foreach (IMetaInfo metaInfo in this.manager.MetaKeys.Values)
						{
							if (metaInfo.Searchable)
							{
								searchList.Items.Add(new ListItem(metaInfo.Caption, metaInfo.Key));
							}
						}
					}

					this.SearchButton.CommandName = "Search";
					this.SearchButton.Command += new CommandEventHandler(Button_Command);
				}

				// Paging and sorting go through GetContent(from, max, sortExp) and ContentCount.
				// ObjectCreating hands over this control's manager instead of a new instance, so
				// the filter set on it applies.
				ObjectDataSource dataSource = new ObjectDataSource();
				dataSource.ID = "ObjectDataSource1";
				dataSource.TypeName = "Telerik.Cms.Engine.ContentManager";
				dataSource.SelectMethod = "GetContent";
				dataSource.MaximumRowsParameterName = "max";
				dataSource.StartRowIndexParameterName = "from";
				dataSource.SortParameterName = "sortExp";
				dataSource.SelectCountMethod = "ContentCount";
				dataSource.EnablePaging = true;
				dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);
				this.Container.Controls.Add(dataSource);


				this.manager.FilterExpression = filterExp;

				// ID is the data key, so the grid's SelectedValue is the content item's Guid.
				Grid.DataKeyNames = new string[] { "ID" };
				Grid.DataSourceID = dataSource.ID;
				Grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
				Grid.RowDataBound += new GridViewRowEventHandler(Grid_RowDataBound);

				if (BackButton != null)
				{
					BackButton.CommandName = "Cancel";
					BackButton.Command += new CommandEventHandler(Button_Command);					
				}

				if (CancelButton != null)
				{
					CancelButton.CommandName = "Cancel";
					CancelButton.Command += new CommandEventHandler(Button_Command);
				}

				Controls.Add(this.Container);
			}
		}

		private void Grid_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				IContent content = e.Row.DataItem as IContent;
				// Content whose MimeType does not start with "text" has its first cell disabled,
				// so it cannot be picked.
				if(null != content && false == content.MimeType.StartsWith("text"))
				{
					e.Row.Cells[0].Enabled = false;
				}
			}
		}

		public bool HasAvailableProviders
		{
			get
			{
				// Computed once. It keeps the providers whose permissions grant View to the
				// current user, and the list may be restored from control state instead.
				if (providers == null)
				{
					//getting all provider names set for the user
					List<string> availableProviders = new List<string>();
					foreach (Telerik.Cms.Engine.ContentProviderBase providerBase in ContentManager.Providers.Values)
					{
						GlobalPermission gp = new GlobalPermission(providerBase.Permissions, CrudRights.View);
						if (gp.CheckDemand())
							availableProviders.Add(providerBase.Name);
					}
					providers = availableProviders.ToArray();
				}
				return providers.Length > 0;
			}
		}

		/// <summary>
		/// Opens on the requested provider if the user may view it, otherwise on the first allowed
		/// one. With no allowed providers, nothing changes and the dialog stays hidden.
		/// </summary>
		public void Show(string provider)
		{
			if (this.HasAvailableProviders)
			{
				providerName = string.Empty;
				this.Visible = true;

				foreach (string provName in providers)
				{
					if (provName.Equals(provider))
					{
						providerName = provName;
					}
				}

				if (providerName == string.Empty)
				{
					providerName = providers[0];
				}

				this.ChildControlsCreated = false;
			}
		}

		public void Hide()
		{
			this.Visible = false;
			this.ChildControlsCreated = false;
			// Clearing the ID and filter here means a later Show starts with no selection and no
			// search.
			this.selectedId = Guid.Empty;
			this.filterExp = string.Empty;
		}

		protected void list_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A provider switch drops the filter and the cached layout template, because both
			// belong to the previous provider.
			this.providerName = ((ListControl)sender).SelectedValue;
			this.filterExp = string.Empty;
			this.layoutTemplate = null;
			this.ChildControlsCreated = false;
		}

		protected void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			e.ObjectInstance = this.manager;
		}

		protected void grid_SelectedIndexChanged(object sender, EventArgs e)
		{
			GridView grid = (GridView)sender;

			if (grid.Rows.Count > 0)
			{
				// Changed fires before Hide resets selectedId to Guid.Empty, so listeners must
				// read SelectedItemID inside their handler.
				this.selectedId = (Guid)grid.SelectedValue;
				if (this.changed != null)
				{
					this.changed(null, EventArgs.Empty);
				}
			}
			Hide();
		}

		protected void Button_Command(object sender, CommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "Cancel":
				{
					this.Hide();
					break;
				}
				case "Search":
				{
					// Builds "key ~ words" for short and long text fields and "key = words"
					// otherwise. For example, key Title with the words "news" gives "Title ~
					// news". Empty search words clear the filter.
					this.filterExp = string.Empty;
					ITextControl searchWords = this.SearchWords;
					ListControl searchList = this.SearchField;
					if (searchList != null && searchWords != null && searchWords.Text.Length > 0)
					{
						this.filterExp = searchList.SelectedValue;
						switch (this.manager.MetaKeys[searchList.SelectedValue].ValueType)
						{
						  case MetaValueTypes.ShortText:
						  case MetaValueTypes.LongText:
							  this.filterExp += " ~ ";
							  break;
						  default:
							  this.filterExp += " = ";
							  break;
						}
						this.filterExp += searchWords.Text;
					}

					// Set on the manager right away, so the PreRender DataBind and the result
					// message use it.
					this.manager.FilterExpression = this.filterExp;
					break;
				}
			}
		}

        /// <summary>
        /// Event occurs when selections change.
        /// </summary>
		public event EventHandler<EventArgs> Changed
		{
			add { changed += value; }
			remove { changed -= value; }
		}
    }
}
