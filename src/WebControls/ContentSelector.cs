using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Type editor that chooses a content item by ID from a paged grid, with a list for switching
    /// the storage provider.
    /// </summary>
    public class ContentSelector : WebUITypeEditor<Guid>, IControlPropertyEditor
    {
        const string ContentSelectorTemplateName =
        "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.ContentSelector.ascx";

        Guid itemId;
        string providerName;
        Dictionary<string, object> dependentProps;
        ContentManager manager;
        GenericContainer container;
        ITemplate template;
        string layoutTemplatePath;


        public override Guid Value
        {
            get { return itemId; }
            set { itemId = value; }
        }

        public string ProviderName
        {
            get { return providerName; }
            set { providerName = value; }
        }

        
        [WebSysTemplate(ContentSelectorTemplateName, "ContentSelector_Desc", "/Generic_Content", false, "2009-01-31")]
        public string TemplatePath
        {
            get { return layoutTemplatePath; }
            set { layoutTemplatePath = value; }
        }

        protected virtual string LayoutTemplateName
        {
            get
            {
                return ContentSelectorTemplateName;
            }
        }

        public ITemplate Template
        {
            get
            {
                if (template == null)
                {
                    template = ControlUtils.GetTemplate(
                        this.TemplatePath, this.LayoutTemplateName, this.GetType(), this.GetType(), this.GetType(),
                        this.ProviderName);
                }

                return template;
            }
            set
            {
                template = value;
            }
        }

        #region IControlPropertyEditor Members

        public IDictionary<string, object> DependentProperties
        {
            get
            {
                if (dependentProps == null)
                {
                    dependentProps = new Dictionary<string, object>();
                    // Filled once with the provider name at first access; CreateChildControls
                    // updates the entry later.
                    dependentProps.Add("ProviderName", providerName);
                }
                return dependentProps;
            }
        }
        #endregion

        public override bool AutoSelect
        {
            get { return true; }
        }

        protected virtual GenericContainer Container
        {
            get
            {
                if (container == null)
                {
                    container = new GenericContainer();
                    // Template is instantiated on first use, so the named controls below are
                    // always looked up in that one instance.
                    Template.InstantiateIn(container);
                }

                return container;
            }
        }

        protected virtual GridView ItemsGrid
        {
            // The template must contain controls with these IDs; a required lookup fails when one
            // is missing.
            get { return Container.GetControl<GridView>("itemsGrid", true); }
        }

        protected virtual ListControl ProvidersList
        {
            get { return Container.GetControl<ListControl>("providersList", true); }
        }

        protected virtual IButtonControl CancelButton
        {
            get { return Container.GetControl<IButtonControl>("cancelButton", true); }
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            return;
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            return;
        }

        #region State management

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Element 0 is the provider name and element 1 is the selected item ID, matching
        /// SaveControlState.
        /// </summary>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] statePair = (object[])savedState;
                providerName = (string)statePair[0];
                itemId = (Guid)statePair[1];
            }
        }

        protected override object SaveControlState()
        {
            object[] statePair = new object[2];
            statePair[0] = providerName;
            statePair[1] = itemId;
            return statePair;
        }

        #endregion

        protected override void CreateChildControls()
        {
            // If no provider is set, the one from the hosting container is used.
            if (String.IsNullOrEmpty(providerName) && this.TypeContainer != null && this.TypeContainer is IProviderName)
            {
                providerName = (this.TypeContainer as IProviderName).ProviderName;
            }

            this.DependentProperties["ProviderName"] = providerName;
            

            // A new manager is created only if the provider changed, so the grid always queries
            // the provider that is selected.
            if ((this.manager == null) || (manager.Provider.Name != providerName))
            {
                this.manager = new ContentManager(this.providerName);
            }

            ListControl listControl = this.ProvidersList;
            listControl.AutoPostBack = true;

            ICollection<string> providerNames = null;
            if (this.TypeContainer != null && TypeContainer is IProviderName)
            {
                providerNames = (this.TypeContainer as IProviderName).ModuleProviderNames;
            }

            if (providerNames == null)
            {
                providerNames = this.manager.GetProviders().Keys;
            }

            if (providerNames.Count > 0)
            {
                foreach (string provider in providerNames)
                {
                    if (!String.IsNullOrEmpty(provider))
                    {
                        ListItem item = new ListItem();
                        // Underscores are shown as spaces, so "My_Blog" appears as "My Blog",
                        // while the value keeps the real name.
                        item.Text = provider.Replace('_', ' ');
                        item.Value = provider;

                        if (provider == this.providerName)
                        {
                            item.Selected = true;
                        }

                        listControl.Items.Add(item);
                    }
                }

                listControl.SelectedIndexChanged += new EventHandler(list_SelectedIndexChanged);
            }

            // With only one provider, the list is hidden.
            listControl.Visible = listControl.Items.Count > 1;

            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "BlogsDataSource";
            // Paging calls GetContent(from, max, sortExp) and ContentCount on the manager;
            // ObjectCreating supplies the current manager instead of a new instance.
            dataSource.TypeName = typeof(Telerik.Cms.Engine.ContentManager).ToString();
            dataSource.SelectMethod = "GetContent";
            dataSource.MaximumRowsParameterName = "max";
            dataSource.StartRowIndexParameterName = "from";
            dataSource.SortParameterName = "sortExp";
            dataSource.SelectCountMethod = "ContentCount";
            dataSource.EnablePaging = true;
            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(dataSource_ObjectCreating);

            Container.Controls.Add(dataSource);
            this.ItemsGrid.DataSourceID = dataSource.ID;
            this.ItemsGrid.DataKeyNames = new string[] { "ID" };
            this.ItemsGrid.RowDataBound += new GridViewRowEventHandler(ItemsGrid_RowDataBound);
            this.ItemsGrid.RowCommand += new GridViewCommandEventHandler(ItemsGrid_RowCommand);

            this.CancelButton.Command += new CommandEventHandler(CancelButton_Command);

            this.Controls.Add(Container);
        }

        private void CancelButton_Command(object sender, CommandEventArgs e)
        {
            // Cancel re-raises the current value, so the selection is unchanged.
            this.OnValueChanged(new ValueChangedEventArgs(itemId));
        }

        private void ItemsGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow && e.Row.Cells.Count > 1)
            {
                // Column 1 shows the provider's default meta field in place of its bound value;
                // rows without that value keep the original text.
                object data = ((IContent)e.Row.DataItem).GetMetaData(manager.Provider.DefaultMetaField);

                if (data != null)
                {
                    e.Row.Cells[1].Text = data.ToString();
                }
            }

            // The row of the selected item gets the "selected" CSS class.
            if (e.Row.DataItem != null && ((IContent)e.Row.DataItem).ID == itemId)
            {
                e.Row.CssClass = "selected";
            }
        }

        private void ItemsGrid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Select":
                    // For Select the argument is the row index, used to read the row's ID data
                    // key.
                    itemId = (Guid)(sender as GridView).DataKeys[Convert.ToInt32(e.CommandArgument)].Value;
                    OnValueChanged(new ValueChangedEventArgs(itemId));
                    break;
            }
        }

        private void dataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = this.manager;
        }

        private void list_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the provider clears the selection and rebuilds the grid for that provider.
            this.itemId = Guid.Empty;
            ListControl listControl = sender as ListControl;
            this.providerName = listControl.SelectedValue;
            this.Controls.Clear();
            this.container = null;
            this.RecreateChildControls();
        }
    }
}
