using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Web.UI;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Resources;
using Telerik.Personalization;
using Telerik.Cms.Engine.ContentViewFiltering;
using System.Web.UI.HtmlControls;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// Represents control, that handles a <see cref="Telerik.Cms.Engine.ContentManager"/> instance and was design to provide
    /// administration functionality to <see cref="Telerik.Cms.Engine.ContentItem"/>.
    /// </summary>
    public class CategoriesView<THost> : ViewModeControl<THost>, IFilterableContentControl
        where THost : Control, IGenericContentHost
    {
        /// <summary>
        /// Template
        /// </summary>
        private const string CategoriesViewTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.CategoriesView.ascx";

        /// <summary>
        /// Message
        /// </summary>
        private string message;

        /// <summary>
        /// MessageMode
        /// </summary>
        private MessageMode messageMode;

        /// <summary>
        /// ParentIDs
        /// </summary>
        private Guid[] parentIds;

        /// <summary>
        /// FilterBuilder
        /// </summary>
        private ContentFilterBuilder filterBuilder;

        private string filterExpression = string.Empty;

        #region Properties

        /// <summary>
        /// Gets/ sets the full name of the layout template.
        /// </summary>
        /// <value></value>
        [WebSysTemplate(CategoriesViewTemplateName,
            "CategoriesView_Template_Desc", "/Generic_Content/", false, "2008-11-25")]
        public override string LayoutTemplatePath
        {
            get
            {
                return base.LayoutTemplatePath;
            }
            set
            {
                base.LayoutTemplatePath = value;
            }
        }

        /// <summary>
        /// Name of the view template.
        /// </summary>
        protected override string LayoutTemplateName
        {
            get { return CategoriesViewTemplateName; }
        }

        /// <summary>
        /// Ids of the categories parent for which childs must be returned
        /// </summary>
        public virtual Guid[] ParentIDs
        {
            get { return parentIds; }
            set { parentIds = value; }
        }

        /// <summary>
        /// Builds filters to be applied on the selected nodes.
        /// </summary>
        protected virtual ContentFilterBuilder FilterBuilder
        {
            get
            {
                if (filterBuilder == null)
                    filterBuilder = new ContentFilterBuilder(this);

                return filterBuilder;
            }
        }

        /// <summary>
        ///  Gets the name of the provider.
        /// </summary>
        /// <value></value>
        public virtual string ProviderName
        {
            get
            {
                // return the provider name as to know which control template to apply
                return Host.Manager.Provider.Name;
            }
        }

        /// <summary>
        /// Property wrapper.
        /// </summary>
        public virtual string FilterExpression
        {
            get { return this.filterExpression; }
            set { this.filterExpression = value; }
        }

        /// <summary>
        /// Gets a <see cref="System.Web.UI.ITextControl"/> instance, which represents the category name of the category
        /// that will be added.
        /// </summary>
        protected virtual ITextControl CategoryName
        {
            get { return (ITextControl)this.Container.GetControl<Control>("categoryName", true); }
        }

        /// <summary>
        /// Gets a LinkButton instance, which represents a button that handles the AddCategory button.
        /// </summary>
        protected virtual IButtonControl AddCategory
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("addCategory", true); }
        }

        /// <summary>
        /// Gets a <see cref="Telerik.Cms.Web.UI.MessageControl"/> instance, which provides information about
        /// operation sucess/ failture.
        /// </summary>
        protected virtual MessageControl Message1
        {
            get { return this.Container.GetControl<MessageControl>("message1", true); }
        }

        /// <summary>
        /// Gets a <see cref="Telerik.Web.UI.RadTreeView"/> instance, which represents a tree to
        /// list all available categories.
        /// </summary>
        protected virtual RadTreeView CategoriesTreeView
        {
            get { return this.Container.GetControl<RadTreeView>("categoriesTreeView", true); }
        }

        /// <summary>
        /// Represents an html div with help information.
        /// </summary>
        protected virtual HtmlGenericControl FaqSection
        {
            get { return this.Container.GetControl<HtmlGenericControl>("divFaq", false); }
        }

        /// <summary>
        /// Represents an html div with the worl area html markup.
        /// </summary>
        protected virtual HtmlGenericControl WorkAreaSection
        {
            get { return this.Container.GetControl<HtmlGenericControl>("divWorkArea", false); }
        }

        /// <summary>
        /// Gets a <see cref="Telerik.Web.UI.RadComboBox"/> instance, which represents a list of all available parent categories
        /// </summary>
        protected virtual RadComboBox ParentCategoriesList
        {
            get { return this.Container.GetControl<RadComboBox>("parentCategoriesList", true); }
        }

        /// <summary>
        /// Gets the control to be shown, when there are no paretn categories available.
        /// </summary>
        protected virtual Control EmptyWindow
        {
            get { return this.Container.GetControl<Control>("emptyWindow", true); }
        }

        /// <summary>
        /// Used to distinguish templates between the type of providers.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get { return this.Host.Manager.Provider.Name; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method is called to register control for prerender activities.
        /// </summary>
        /// <param name="e">Arguments, passed by .NET framework.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // registed the needed client java script file
            if (this.Page != null)
                this.Page.ClientScript.RegisterClientScriptResource(
                    typeof(CategoriesView<THost>),
                    "Telerik.Cms.Engine.Resources.CategoriesManagement.js");

            // check, if message is not null/ empty
            if (!string.IsNullOrEmpty(message))
            {
                // set the control's message/ mode
                this.Message1.Message = message;
                this.Message1.Mode = this.messageMode;
            }
        }

        /// <summary>
        /// This method is called to initialize the control's nested child controls, which are located
        /// in the actual layout.
        /// </summary>
        /// <param name="viewContainer">A <see cref="System.Web.UI.Control"/> instance, representing the
        /// top control of the view.</param>
        protected override void InitializeControls(Control viewContainer)
        {
            // call the base method
            base.InitializeControls(viewContainer);

            // setup the add category button
            this.AddCategory.CommandName = "AddCategoryNode";
            this.AddCategory.Command += this.Button_Command;

            // construct the data source
            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "CategoriesDataSource";
            dataSource.TypeName = typeof(ContentManager).FullName;
            dataSource.SelectMethod = "GetCategories";
            dataSource.MaximumRowsParameterName = "max";
            dataSource.StartRowIndexParameterName = "from";
            dataSource.SortParameterName = "sortExp";
            dataSource.SelectCountMethod = "SelectCount";
            dataSource.EnablePaging = true;
            // A format of "{0}" makes old values use the same parameter names as new ones during
            // updates.
            dataSource.OldValuesParameterFormatString = "{0}";
            dataSource.UpdateMethod = "UpdateCategory";
            dataSource.ObjectCreating += this.dataSource_ObjectCreating;
            dataSource.Selecting += this.dataSource_Selecting;
            // The data source is added to this control's tree so the tree view can find it by
            // DataSourceID.
            this.Controls.Add(dataSource);

            // configure the tree view
            this.CategoriesTreeView.DataSourceID = dataSource.ID;
            this.CategoriesTreeView.DataTextField = "CategoryName";
            this.CategoriesTreeView.DataValueField = "ID";
            this.CategoriesTreeView.DataFieldID = "ID";
            // The tree is built from ParentCategoryID links. Top-level categories carry Guid.Empty
            // as their parent.
            this.CategoriesTreeView.DataFieldParentID = "ParentCategoryID";
            this.CategoriesTreeView.DataBound += this.CategoriesTreeView_DataBound;
            this.CategoriesTreeView.NodeCreated += new RadTreeViewEventHandler(CategoriesTreeView_NodeCreated);
            this.CategoriesTreeView.NodeDataBound += this.CategoriesTreeView_NodeDataBound;

            // configure the Faq display
            if (this.FaqSection != null)
            {
                // get the value
                bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);

                // set the value
                this.FaqSection.Visible = showFaq;

                // The noInfoColumn class is added only when the FAQ is hidden and the provider
                // does not allow localization. The Contains check keeps repeated initialization
                // from adding the class twice.
                if (!showFaq)
                {
                    if (!this.Host.Manager.Provider.AllowLocalization && this.WorkAreaSection != null)
                    {
                        string cssClass = this.WorkAreaSection.Attributes["class"];
                        if (String.IsNullOrEmpty(cssClass)) cssClass = String.Empty;

                        if (!cssClass.Contains("noInfoColumn"))
                            cssClass += " noInfoColumn";

                        this.WorkAreaSection.Attributes["class"] = cssClass;
                    }
                }
            }

            // intialize the parent categories list
            this.BindCategoriesList(this.ParentCategoriesList, null, null);
        }

        /// <summary>
        /// Binds the categories tree
        /// </summary>
        protected virtual void BindCategories()
        {
            // this now would provoke the datasource binding
            this.CategoriesTreeView.DataBind();

            // clear the parentCategoryList rad item collection
            this.ParentCategoriesList.Items.Clear();

            // rebind the list
            this.BindCategoriesList(this.ParentCategoriesList, null, null);
        }

        /// <summary>
        /// Binds a category list.
        /// </summary>
        /// <param name="comboBox">The combo box.</param>
        /// <param name="selectedCategoryId">Category to select</param>
        /// <param name="disabledCategoryId">An identifier of a <see cref="Telerik.Cms.Engine.ICategory"/> instance that will be disabled.</param>
        protected virtual void BindCategoriesList(RadComboBox comboBox, Guid? selectedCategoryId, Guid? disabledCategoryId)
        {
            comboBox.MarkFirstMatch = true;
            comboBox.AllowCustomText = false;

            // The arguments 0, 0 are passed as from and max, the same paging parameters the data
            // source uses. The list is sorted by name, so siblings appear alphabetically.
            IList categories = this.Host.Manager.GetCategories(0, 0, "CategoryName");
            RadComboBoxItem emptyItem = new RadComboBoxItem();
            // Guid.Empty as the selection means the category has no parent, so the "None" item is
            // pre-selected. A null selection leaves nothing marked.
            if (selectedCategoryId != null && selectedCategoryId == Guid.Empty)
            {
                emptyItem.Selected = true;
            }
            emptyItem.Text = Messages.None;
            emptyItem.Value = string.Empty;
            comboBox.Items.Add(emptyItem);

            // Recursion starts from Guid.Empty, the parent ID of top-level categories. A category
            // whose parent is not in the list never gets added.
            AddCategoryNode(comboBox, Guid.Empty, selectedCategoryId, disabledCategoryId, categories);
        }

        /// <summary>
        /// Adds categories nodes. Used recursively.
        /// </summary>
        /// <param name="comboBox">The combo box.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="selectedCategoryId">Category to select</param>
        /// <param name="disabledCategoryId">Category to disable</param>
        /// <param name="categories">The categories.</param>
        protected virtual void AddCategoryNode(RadComboBox comboBox, Guid parentId, Guid? selectedCategoryId, Guid? disabledCategoryId, IList categories)
        {
            foreach (ICategory category in categories)
            {
                // The value check skips categories already listed, so each category shows once no
                // matter how often the recursion revisits the list. Only children of parentId are
                // added at this depth, and each one is followed straight away by its own subtree,
                // so the order is depth-first.
                if (comboBox.FindItemByValue(category.ID.ToString()) == null && category.ParentCategoryID == parentId)
                {
                    RadComboBoxItem item = new RadComboBoxItem(category.CategoryName, category.ID.ToString());
                    if (selectedCategoryId != null && category.ID == selectedCategoryId)
                    {
                        item.Selected = true;
                    }
                    // The category being edited is shown but cannot be picked as its own parent.
                    // Its descendants stay enabled, and EnsureHierarchyIntegrity handles a move
                    // under one of them.
                    if (category.ID == disabledCategoryId)
                    {
                        item.Enabled = false;
                    }
                    int level = this.CalculateLevel(category, categories);
                    if (level > 0)
                    {
                        // Each level indents by 10px. Example: a grandchild has level 2 and gets
                        // padding-left of 20px.
                        item.Style.Add("padding-left", 10 * level + "px");
                    }
                    comboBox.Items.Add(item);
                    AddCategoryNode(comboBox, category.ID, selectedCategoryId, disabledCategoryId, categories);
                }
            }
        }

        /// <summary>
        /// Calculates the level in the category tree
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="categories">The categories list.</param>
        protected virtual int CalculateLevel(ICategory category, IList categories)
        {
            // The level is counted by walking up parent links until a top-level category is
            // reached. Example: C under B under A gives 2. The loop assumes every parent ID is
            // present in the list, since an absent parent would never end the walk.
            int value = 0;
            while (category.ParentCategoryID != Guid.Empty)
            {
                value++;
                foreach (ICategory pCategory in categories)
                {
                    if (category.ParentCategoryID == pCategory.ID)
                    {
                        category = pCategory;
                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Add's a new category, based on user's input.
        /// </summary>
        protected virtual void AddNewCategory()
        {
            // check, if the category exists in the database
            if (this.Host.Manager.GetCategory(CategoryName.Text) == null)
            {
                // create the category
                ICategory category = this.Host.Manager.CreateCategory();

                // set the category name
                category.CategoryName = this.CategoryName.Text;

                // set parent
                if (!String.IsNullOrEmpty(this.ParentCategoriesList.SelectedValue))
                    category.ParentCategoryID = new Guid(this.ParentCategoriesList.SelectedValue);

                // save the category
                this.Host.Manager.SaveCategory(category);

                // refresh the control's child controls
                this.ChildControlsCreated = false;

                // message
                message = Messages.SuccessfullCategorySave_Message;

                // message mode
                messageMode = MessageMode.Standard;
            }
            else
            {
                // show a message box... for now
                message = Messages.CategoryExists;

                // error reporting
                messageMode = MessageMode.Exclamation;

                // refresh the control's child controls
                this.ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// Add's a subcategory to the already existing category
        /// </summary>
        /// <param name="categoryId">The ID of the parent category for which we are adding a subcategory.</param>
        protected virtual void AddSubcategory(Guid categoryId)
        {
            // This assumes the node exists in the current tree. If it does not, the lookup returns
            // null and node.FindControl throws.
            RadTreeNode node = CategoriesTreeView.FindNodeByValue(categoryId.ToString());
            // extract the control, which provides the category name
            ITextControl txtControl = (ITextControl)node.FindControl("subcategoryName");

            // check, if the control exists
            if (txtControl == null)
                throw new Exception(string.Format(Messages.CannotFindControl, "subcategoryName", "gridCategories ItemTemplate"));

            // check, if we have an empty value
            if (string.IsNullOrEmpty(txtControl.Text))
            {
                // raise an erro message
                this.message = Messages.SubcategoryEmpty;

                // error reporting
                messageMode = MessageMode.Exclamation;

                // refresh the control's child controls
                this.ChildControlsCreated = false;

                // break the execution
                return;
            }

            // check, if the category exists in the database
            if (this.Host.Manager.GetCategory(txtControl.Text) != null)
            {
                // it exists -> show error message
                this.message = Messages.CategoryExists;

                // error reporting
                messageMode = MessageMode.Exclamation;

                // refresh the control's child controls
                this.ChildControlsCreated = false;

                // break the execution
                return;
            }

            // otherwise -> add the category
            ICategory category = this.Host.Manager.CreateCategory();

            // set the category name
            category.CategoryName = txtControl.Text;

            // set parent category Id
            category.ParentCategoryID = categoryId;

            // save the category
            this.Host.Manager.SaveCategory(category);

            // message
            message = Messages.SuccessfullCategorySave_Message;

            // message mode
            messageMode = MessageMode.Standard;

            // refresh the control's child controls
            this.ChildControlsCreated = false;

            // rebind the categories
            this.BindCategories();
        }

        /// <summary>
        /// Renames a category.
        /// </summary>
        /// <param name="categoryId">The category id, which category we are renaming.</param>
        protected virtual void RenameCategory(Guid categoryId)
        {
            RadTreeNode node = CategoriesTreeView.FindNodeByValue(categoryId.ToString());

            // extract the control, which provides the category name
            ITextControl txtControl = (ITextControl)node.FindControl("categoryName");

            // extract the parent categories chooser
            RadComboBox parentCategories = node.FindControl("parentCategoriesList") as RadComboBox;

            // check, if the controls exist
            if (txtControl == null)
                throw new Exception(String.Format(Messages.CannotFindControl, "categoryName", "gridCategories ItemTemplate"));

            if (parentCategories == null)
                throw new Exception(string.Format(Messages.CannotFindControl, "parentCategoriesList", "gridCategories ItemTemplate"));

            // load the category
            ICategory category = this.Host.Manager.GetCategory(categoryId);

            // check, if the category exists in the database
            if (this.Host.Manager.GetCategory(txtControl.Text) != null && category.CategoryName != txtControl.Text)
            {
                // show a message box... for now
                this.message = Messages.CategoryExists;

                // error reporting
                messageMode = MessageMode.Exclamation;

                // refresh the control's child controls
                this.ChildControlsCreated = false;

                // break the execution
                return;
            }

            // update all content in category foreach
            this.Host.Manager.UpdateContentCategory(category.CategoryName, txtControl.Text);

            // set the category name
            category.CategoryName = txtControl.Text;

            // set parent category
            if (!string.IsNullOrEmpty(parentCategories.SelectedValue))
            {
                // take care of hierarchy inconsistency
                if (category.ParentCategoryID != new Guid(parentCategories.SelectedValue))
                    EnsureHierarchyIntegrity(category, new Guid(parentCategories.SelectedValue));

                // Every non-empty combo value is a category ID string, because the "None" entry is
                // the only item with an empty value.
                category.ParentCategoryID = new Guid(parentCategories.SelectedValue);
            }
            else
                category.ParentCategoryID = Guid.Empty;

            // save the category
            this.Host.Manager.SaveCategory(category);

            // rebind the categories
            this.BindCategories();
        }

        /// <summary>
        /// Deletes a category.
        /// </summary>
        /// <param name="categoryId">The id of the category we are deleting.</param>
        protected virtual void DeleteCategory(Guid categoryId)
        {
            // load the category
            ICategory category = this.Host.Manager.GetCategory(categoryId);

            // clear the metafields cascading
            this.Host.Manager.ClearCategoryMetafieldsCascading(category);

            // otherwise - delete the category
            this.Host.Manager.DeleteCategory(categoryId);

            // rebind the categories
            this.BindCategories();

            // message mode
            messageMode = MessageMode.Standard;

            // inform the user
            message = string.Format(Messages.SuccessfullCategoryDelete_Message, category.CategoryName);
        }

        /// <summary>
        /// Opens the <see cref="Telerik.Cms.Engine.ContentItem"/> instances, which are associated with this category.
        /// </summary>
        /// <param name="categoryId">The id of the category whose content is opened.</param>
        protected virtual void OpenContent(Guid categoryId)
        {
            // find the category
            ICategory category = this.Host.Manager.GetCategory(categoryId);

            // get the category together with its subcategories
            IList categoriesTree = this.Host.Manager.GetCategoriesTree(category);

            // construct category list
            string cats = string.Empty;

            // build the string
            foreach (ICategory cat in categoriesTree)
            {
                // Each name is quoted and comma-separated, for example "News","Sports", to form
                // the value list of an In filter.
                cats += string.Format("\"{0}\",", cat.CategoryName);
            }

            // strip off trailing comma
            if (cats.IndexOf(",") > -1) cats = cats.Remove(cats.LastIndexOf(","));

            // construct a filter
            this.FilterBuilder.AddFilter(
                new ContentFilterStatement(
                    "Category",
                    cats,
                    ContentFilter.Condition.In,
                    ContentFilter.JoinType.And));

            // perform the redirect
            this.RedirectOnOpenContent(this.filterExpression);
        }

        /// <summary>
        /// Initializes click-eevnt of the delete link and the edit button...
        /// </summary>
        /// <param name="buttonId">The button id.</param>
        /// <param name="parentControl">The parent control.</param>
        protected virtual void WireCategoryCommand(string buttonId, Control parentControl)
        {
            // extract button
            IButtonControl button = (IButtonControl)parentControl.FindControl(buttonId);

            // attach functionality
            if (button != null)
                button.Command += this.Button_Command;
            else
                throw new Exception(String.Format(Messages.CannotFindControl, buttonId, "categoriesTreeView NodeTemplate"));
        }

        /// <summary>
        /// Handles all button click-events.
        /// </summary>
        /// <param name="sender"><see cref="Telerik.Cms.Web.UI.ViewModeControl&lt;THost&gt;"/>.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void Button_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            // just invoke the right method
            switch (e.CommandName)
            {
                case "AddCategoryNode":
                    this.AddNewCategory();
                    // Unknown command names are ignored, which includes commands from any other
                    // buttons wired here.
                    break;

                case "RenameCategory":
                    this.RenameCategory(new Guid(e.CommandArgument.ToString()));
                    break;

                case "DeleteCategory":
                    this.DeleteCategory(new Guid(e.CommandArgument.ToString()));
                    break;

                case "AddSubcategory":
                    this.AddSubcategory(new Guid(e.CommandArgument.ToString()));
                    break;

                case "OpenContent":
                    this.OpenContent(new Guid(e.CommandArgument.ToString()));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the <see cref="System.Web.UI.WebControls.ObjectDataSource.ObjectCreating"/> event. This is used mainly for
        /// DI container integration, because we do not create the datasource ourselves, but pass existing instance back.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void dataSource_ObjectCreating(object sender, System.Web.UI.WebControls.ObjectDataSourceEventArgs e)
        {
            // The manager the host already holds is handed to the data source. This way the data
            // source does not create its own ContentManager with the default constructor.
            e.ObjectInstance = this.Host.Manager;
        }

        /// <summary>
        /// Handles the <see cref="System.Web.UI.WebControls.ObjectDataSource.Selecting"/> event by passing the default sort
        /// expression.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        protected void dataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // always sort by the category name
            e.Arguments.SortExpression = "CategoryName";
        }

        /// <summary>
        /// CategoriesTreeView_NodeCreated
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RadTreeNodeEventArgs</param>
        protected virtual void CategoriesTreeView_NodeCreated(object sender, RadTreeNodeEventArgs e)
	    {
            // wire functionality to the node's buttons
            this.WireCategoryCommand("categoryNameButton", e.Node);
            // Handlers are attached at node creation rather than at data binding. NodeCreated runs
            // again when the tree is rebuilt on postback, so clicks are routed to Button_Command.
            this.WireCategoryCommand("btnSubmitRename", e.Node);
            this.WireCategoryCommand("btnSubmitSubcategory", e.Node);
            this.WireCategoryCommand("deleteCategoryButton", e.Node);
        }

        /// <summary>
        /// CategoriesTreeView_NodeDataBound
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RadTreeNodeEventArgs</param>
        protected virtual void CategoriesTreeView_NodeDataBound(object sender, RadTreeNodeEventArgs e)
        {
            ICategory category = (ICategory)e.Node.DataItem;
            IList categoriesTree = this.Host.Manager.GetCategoriesTree(category);
            List<IMetaSearchInfo> conditionsCollection = new List<IMetaSearchInfo>();
            // One Equal condition is added for the category and for each of its descendants. The
            // count shown on the node is the number of items GetContent returns for these
            // conditions.
            foreach (ICategory cat in categoriesTree)
            {
                conditionsCollection.Add(
                    new MetaSearchInfo(
                        MetaValueTypes.ShortText,
                        "Category",
                        cat.CategoryName,
                        SearchCondition.Equal,
                        JoinType.And));
            }

            // extract the content for the category
            IList content = this.Host.Manager.GetContent(0, 0, conditionsCollection.ToArray(), this.ParentIDs);

            // get the controls of the node template
            IButtonControl lnkButton = (IButtonControl)e.Node.FindControl("categoryNameButton");
            lnkButton.Text = category.CategoryName;
            lnkButton.CommandName = "OpenContent";
            lnkButton.CommandArgument = category.ID.ToString();
            Control renamePopupControl = e.Node.FindControl("popupRenameButton");
            // The popup element IDs are built from the category ID, so the client script toggles
            // only this node's popup. "return false" stops the postback.
            AddClientScriptToButton(renamePopupControl, "popupRenamButton", "ToggleDiv('renamePopup" + category.ID + "'); return false;");
            Control subcategoryPopupControl = e.Node.FindControl("popupSubcategoryButton");
            AddClientScriptToButton(subcategoryPopupControl, "popupSubcategoryButton", "ToggleDiv('subcategoryPopup" + category.ID + "'); return false;");
            ITextControl itemsCountLabel = e.Node.FindControl("itemsCount") as ITextControl;
            if (itemsCountLabel != null)
            {
                itemsCountLabel.Text = content.Count.ToString();
            }
            RadComboBox parentCategoriesList = e.Node.FindControl("parentCategoriesList") as RadComboBox;
            if (parentCategoriesList != null)
            {
                this.BindCategoriesList(parentCategoriesList, category.ParentCategoryID, category.ID);
            }
            IButtonControl submitRenameButton = (IButtonControl)e.Node.FindControl("btnSubmitRename");
            IButtonControl submitSubcategoryButton = (IButtonControl)e.Node.FindControl("btnSubmitSubcategory");
            IButtonControl deleteButton = (IButtonControl)e.Node.FindControl("deleteCategoryButton");
            if (submitRenameButton != null)
            {
                submitRenameButton.CommandName = "RenameCategory";
                submitRenameButton.CommandArgument = category.ID.ToString();
                // Appending the category ID makes each node's validation group unique. Validators
                // in one node's popup then only fire for that node's buttons. The template must
                // give every related control the same base group name.
                submitRenameButton.ValidationGroup += category.ID.ToString();
            }
            else
            {
                throw new Exception(String.Format(Messages.CannotFindControl, "btnSubmitRename", "categoriesTreeView NodeTemplate"));
            }
            if (submitSubcategoryButton != null)
            {
                submitSubcategoryButton.CommandName = "AddSubcategory";
                submitSubcategoryButton.CommandArgument = category.ID.ToString();
                submitSubcategoryButton.ValidationGroup += category.ID.ToString();
            }
            else
            {
                throw new Exception(string.Format(Messages.CannotFindControl, "btnSubmitSubcategory", "categoriesTreeView NodeTemplate"));
            }
            if (deleteButton != null)
            {
                deleteButton.CommandName = "DeleteCategory";
                deleteButton.CommandArgument = category.ID.ToString();
                deleteButton.ValidationGroup += category.ID.ToString();
            }
            else
            {
                throw new Exception(string.Format(Messages.CannotFindControl, "deleteCategoryButton", "categoriesTreeView NodeTemplate"));
            }
            TextBox txtControl = (TextBox)e.Node.FindControl("categoryName");
            if (txtControl != null)
            {
                txtControl.Text = category.CategoryName;
                txtControl.ValidationGroup += category.ID.ToString();
            }
            else
            {
                throw new Exception(string.Format(Messages.CannotFindControl, "categoryName", "girdCategories ItemTemplate"));
            }
            RequiredFieldValidator rfvRename = (RequiredFieldValidator)e.Node.FindControl("rfvRename");
            if (rfvRename != null)
            {
                rfvRename.ValidationGroup += category.ID.ToString();
            }
            RequiredFieldValidator rfvSubcategory = (RequiredFieldValidator)e.Node.FindControl("rfvSubcategory");
            if (rfvSubcategory != null)
            {
                rfvSubcategory.ValidationGroup += category.ID.ToString();
            }
            WebControl deleteCategoryButton = e.Node.FindControl("deleteCategoryButton") as WebControl;
            if (deleteCategoryButton != null)
            {
                // Deletion posts back only when the user confirms in the browser. The message text
                // goes into a single-quoted script literal.
                deleteCategoryButton.Attributes["onclick"] =
                    "return confirm('" + Messages.AreYouSure_Delete + "');";
            }
        }

        /// <summary>
        /// CategoriesTreeView_DataBound
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        protected virtual void CategoriesTreeView_DataBound(object sender, EventArgs e)
        {
            // The empty placeholder is shown only when the tree has no root nodes.
            this.EmptyWindow.Visible = this.CategoriesTreeView.Nodes.Count == 0;
            this.CategoriesTreeView.ExpandAllNodes();
        }

        /// <summary>
        /// Loads the client script to specified button.
        /// </summary>
        /// <param name="button">The button to add the script to.</param>
        /// <param name="buttonId">The button id, used in exception.</param>
        /// <param name="script">The script to add.</param>
        protected virtual void AddClientScriptToButton(Control button, string buttonId, string script)
        {
            if (button != null)
            {
                LinkButton linkButton = button as LinkButton;

                if (linkButton != null)
                    linkButton.OnClientClick = script;
                else
                {
                    Button normalButton = button as Button;
                    if (normalButton != null)
                        normalButton.OnClientClick = script;
                }
            }
            else
                throw new Exception(string.Format(Messages.CannotFindControl, buttonId, "gridCategories ItemTemplate"));
        }

        /// <summary>
        /// Moves subcategories and parent categories away, to keep hierarchy consistency when changing categories hierarchy.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="newParentCategoryId">The new parent category id.</param>
        protected virtual void EnsureHierarchyIntegrity(ICategory category, Guid newParentCategoryId)
        {
            // take child categories
            IList flatCategorySubtree = this.Host.Manager.GetCategoriesTree(category);

            // foreach taken category
            foreach (ICategory cat in flatCategorySubtree)
            {
                // The subtree from GetCategoriesTree holds the category and all its descendants.
                // Only the entry matching the new parent gets saved again, and every other
                // descendant keeps its parent.
                if (cat.ID == newParentCategoryId)
                {
                    // store the parent category of the category to become new parent of the old one
                    ICategory catToMove = this.Host.Manager.GetCategory(cat.ID);

                    // move old parent to new parent
                    catToMove.ParentCategoryID = category.ParentCategoryID;

                    // save the object
                    this.Host.Manager.SaveCategory(catToMove);
                }
            }
        }

        /// <summary>
        /// Redirects to proper control on open content of a category
        /// </summary>
        /// <param name="filterExpr">The filter expression.</param>
        protected virtual void RedirectOnOpenContent(string filterExpr)
        {
            // Navigation uses the field filterExpression, not the filterExpr argument.
            this.NavigateHostCommand<ContentItemsView>(this.filterExpression);
        }

        #endregion
    }
}
