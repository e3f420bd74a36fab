/*
 * Lets an editor pick category names from a paged grid of checkboxes and returns them as a string
 * array. The selection lives in selectedCategories, which is kept across postbacks through control
 * state together with the provider name. CreateChildControls builds the grid inside a container
 * made from the dialog template. It binds the grid to a paging ObjectDataSource that reuses this
 * control's ContentManager. Row binding ticks the boxes of selected names. Changing the page or
 * reading Value copies the visible checkbox states back into the list, so picks made on earlier
 * pages are kept.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;

namespace Telerik.Cms.Engine.WebControls.Categories
{
	/// <summary>
	/// Edits a string[] value through a category checkbox grid loaded from a template.
	/// </summary>
	public class CategoriesSelector : WebUITypeEditor<string[]>
	{
		#region Private members

		/// <summary>
		/// Path of the embedded template that is used when DialogTemplatePath gives no template.
		/// </summary>
		private const string CategoriesSelectorTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.CategoriesSelector.ascx";
		private ITemplate dialogTemplate;
		private string dialogTemplatePath;
		private GenericContainer container;
		private string providerName;
		/// <summary>
		/// Category names picked so far across all grid pages, saved and restored through control
		/// state.
		/// </summary>
		private List<string> selectedCategories;
		/// <summary>
		/// Created in CreateChildControls for providerName and handed to the data source in
		/// dataSource_ObjectCreating.
		/// </summary>
		private ContentManager manager;
		
		#endregion

		#region Public interface

		/// <summary>
		/// The getter first merges the checkbox states of the current page, so the array also
		/// reflects ticks made since the last page change.
		/// </summary>
		public override string[] Value
		{
			get
			{
				this.UpdateSelectedCategories();
				return selectedCategories.ToArray();
			}
			set
			{
				// Copies the incoming array into a new list, so later edits do not touch the
				// caller's array.
				selectedCategories = new List<string>(value);
				// Forces CreateChildControls to run again so the grid rebinds and ticks the new
				// selection.
				ChildControlsCreated = false;
			}
		}

		[WebSysTemplate("Telerik.Cms.Engine.Resources.ControlTemplates.Backend.CategoriesSelector.ascx", "CategoriesSelector_Desc",
			"/Generic_Content", false, "2009-01-31")]
		public string DialogTemplatePath
		{
			get
			{
				return dialogTemplatePath;
			}
			set
			{
				dialogTemplatePath = value;
			}
		}

		#endregion

		#region Protected members

		protected virtual string LayoutTemplateName
		{
			get
			{
				return CategoriesSelectorTemplateName;
			}
		}

		public ITemplate DialogTemplate
		{
			get
			{
				if (dialogTemplate == null)
				{
					// Resolved once from DialogTemplatePath, with LayoutTemplateName and the
					// provider name as the other inputs, then cached until a new template is set.
					dialogTemplate = ControlUtils.GetTemplate(this.DialogTemplatePath, LayoutTemplateName, this.GetType(), this.GetType(), this.GetType(), providerName);
				}
				return dialogTemplate;
			}
			set
			{
				dialogTemplate = value;
			}
		}

		protected virtual GenericContainer Container
		{
			get
			{
				if (container == null)
				{
					container = new GenericContainer();
					// The template is instantiated only once per container instance;
					// CreateChildControls clears the field so that a fresh one is built on each
					// rebuild.
					DialogTemplate.InstantiateIn(container);
				}
				return container;
			}
		}

		protected virtual GridView Grid
		{
			get
			{
				// The template must provide a GridView with ID categoriesList, found by a
				// depth-first search.
				return Container.GetControl<GridView> ("categoriesList", true, TraverseMethod.DepthFirst);
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Left empty so that no wrapper tag is written and only the child controls render.
		/// </summary>
		public override void RenderBeginTag ( System.Web.UI.HtmlTextWriter writer )
		{
		}

		public override void RenderEndTag ( System.Web.UI.HtmlTextWriter writer )
		{
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (Page != null)
			{
				// Needed so that SaveControlState and LoadControlState run and the selection
				// survives postbacks.
				Page.RegisterRequiresControlState(this);
			}
		}

        protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				object[] data = (object[]) savedState;
				providerName = (string) data[0];
				// The order of the items matches the array built in SaveControlState: the provider
				// name first, then the list.
				selectedCategories = (List<string>) data[1];
			}
		}

        protected override object SaveControlState()
		{
			return new object[] {providerName, selectedCategories};
		}

		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			// Dropping the cached container makes Container instantiate the template again, so no
			// handlers or data source from an earlier build remain.
			container = null;

			// A provider restored from control state or set earlier wins; otherwise it is taken
			// from TypeContainer, which must implement ICategorizedControl.
			if (string.IsNullOrEmpty(providerName) && TypeContainer != null)
			{
				ICategorizedControl catContainer = (ICategorizedControl)TypeContainer;
				providerName = catContainer.ProviderName;
			}

			manager = new ContentManager(providerName);

			ObjectDataSource dataSource = new ObjectDataSource();
			dataSource.ID = "ObjectDataSource1";
			dataSource.TypeName = "Telerik.Cms.Engine.ContentManager";
			// GetCategories receives paging and sorting through the parameters named from, max and
			// sortExp, and CategoriesCount gives the total row count for the pager.
			dataSource.SelectMethod = "GetCategories";
			dataSource.MaximumRowsParameterName = "max";
			dataSource.StartRowIndexParameterName = "from";
			dataSource.SortParameterName = "sortExp";
			dataSource.SelectCountMethod = "CategoriesCount";
			dataSource.EnablePaging = true;
			// Without this handler the data source would construct its own ContentManager and
			// ignore providerName.
			dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);

			Container.Controls.Add(dataSource);
			// Rows are keyed by the category ID, while the selection itself is stored by category
			// name.
			Grid.DataKeyNames = new string[] {"ID"};
			Grid.DataSourceID = dataSource.ID;
			Grid.RowDataBound += new GridViewRowEventHandler(Grid_RowDataBound);
			Grid.PageIndexChanging += new GridViewPageEventHandler(Grid_PageIndexChanging);
			this.Controls.Add(Container);
		}

		private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			// Supplies the provider-specific manager as the instance on which GetCategories and
			// CategoriesCount are called.
			e.ObjectInstance = manager;
		}

		private void Grid_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				CheckBox currentCheckbox = (CheckBox) e.Row.FindControl("categorySelectedCheckbox");
				if (currentCheckbox == null)
				{
					throw new Exception(string.Format(Messages.CannotFindControl, "categorySelectedCheckbox",
						"categoriesList ItemTemplate"));
				}
				ICategory category = (ICategory) e.Row.DataItem;
				// The name is kept as a checkbox attribute so that UpdateSelectedCategories can
				// map a checkbox back to its category.
				currentCheckbox.Attributes.Add("CategoryName", category.CategoryName);
				// A checkbox is ticked when its category name is already in the selection, for
				// example on returning to an earlier page.
				currentCheckbox.Checked = selectedCategories.Contains(category.CategoryName);
			}
		}

		private void Grid_PageIndexChanging(object sender, GridViewPageEventArgs e)
		{
			//update the selected categories' list
			UpdateSelectedCategories();
		}

		/// <summary>
		/// Syncs the list with only the rows on the current page; names from other pages are left
		/// untouched. For example, with selection {A, C}, a visible row A that is unticked and a
		/// visible row B that is ticked give {C, B}.
		/// </summary>
		private void UpdateSelectedCategories()
		{
			foreach (GridViewRow row in Grid.Rows)
			{
				if (row.RowType == DataControlRowType.DataRow)
				{
					CheckBox currentCheckbox = (CheckBox) row.FindControl("categorySelectedCheckbox");
					// The grid row template must contain a CheckBox with ID
					// categorySelectedCheckbox.
					if (currentCheckbox == null)
					{
						throw new Exception(string.Format(Messages.CannotFindControl, "categorySelectedCheckbox",
							"categoriesList ItemTemplate"));
					}
					if (currentCheckbox.Checked)
					{
						// The Contains check keeps names unique, so ticking the same category on
						// two visits adds it only once.
						if (!selectedCategories.Contains(currentCheckbox.Attributes["CategoryName"]))
						{
							selectedCategories.Add(currentCheckbox.Attributes["CategoryName"]);
						}
					}
					else if (selectedCategories.Contains(currentCheckbox.Attributes["CategoryName"]))
					{
						selectedCategories.Remove(currentCheckbox.Attributes["CategoryName"]);
					}
				}
			}

			// Drops an empty name from the result; List.Remove removes only the first such entry.
			selectedCategories.Remove(string.Empty);
		}

		#endregion
	}
}
