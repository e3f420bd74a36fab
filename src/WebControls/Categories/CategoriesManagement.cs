/*
 * Builds the category administration UI from the provider's template each time child controls are
 * created: it loads the categories, orders them parent-first into a repeater, fills every parent
 * drop-down and wires the buttons. The add, save and delete handlers change categories through a
 * ContentManager, store a message and set ChildControlsCreated to false. That makes the controls
 * be built again from the changed data before rendering, and OnPreRender then shows the message.
 * The open button only raises CategoryFilter. The provider name and parent IDs are carried between
 * postbacks in control state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Categories
{
    /// <summary>
    /// Manages the categories of a provider in the older control panel: adds, renames, moves and
    /// deletes them, and opens the items of a category through <see cref="CategoryFilter"/>.
    /// The layout is the provider's <see cref="ContentProviderBase.CategoriesManagementTemplate"/>;
    /// <see cref="CategoriesManagementContainer"/> names the controls it must contain.
    /// </summary>
    public class CategoriesManagement : CompositeControl
    {
        /// <summary>
        /// One key is shared by every instance; the handlers live in the control's Events list
        /// rather than in a delegate field of each instance.
        /// </summary>
        private static readonly object EventCategoryFilterKey = new object();
        private string providerName;
        private Guid[] parentIDs;
        private ContentManager manager;
        private ITemplate template;
        private CategoriesManagementContainer container;
        /// <summary>
        /// Set by the command handlers during a postback and shown in OnPreRender; an empty string
        /// means there is no message to show.
        /// </summary>
        private string message = string.Empty;
        private MessageMode messageMode;

        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }

        /// <summary>
        /// Limits the item counts of the categories to the items of these parents.
        /// </summary>
        public Guid[] ParentIDs
        {
            get { return this.parentIDs; }
            set { this.parentIDs = value; }
        }

        /// <summary>
        /// Raised with the name of the category whose items are to be opened.
        /// </summary>
        [Category("Action")]
        public event EventHandler<StringFilterEventArgs> CategoryFilter
        {
            add { this.Events.AddHandler(EventCategoryFilterKey, value); }
            remove { this.Events.RemoveHandler(EventCategoryFilterKey, value); }
        }

        protected void OnCategoryFilter(StringFilterEventArgs e)
        {
            EventHandler<StringFilterEventArgs> handler = (EventHandler<StringFilterEventArgs>)this.Events[EventCategoryFilterKey];
            if (handler != null)
                handler(this, e);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Control state is kept even when view state is turned off, so ProviderName and
            // ParentIDs survive postbacks; only controls registered this way get it saved.
            if (this.Page != null)
                this.Page.RegisterRequiresControlState(this);
        }

        protected override object SaveControlState()
        {
            // The order, name then parents, is the order LoadControlState reads back.
            return new object[] { this.providerName, this.parentIDs };
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] state = (object[])savedState;
                this.providerName = (string)state[0];
                this.parentIDs = (Guid[])state[1];
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The message goes onto the container present at rendering. When a handler has reset
            // ChildControlsCreated, that container is the rebuilt one.
            if (this.message.Length > 0 && this.container != null)
            {
                this.container.Message1.Message = this.message;
                this.container.Message1.Mode = this.messageMode;
            }
        }

        /// <summary>
        /// Lists the categories as a tree: each category follows its parent.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();
            // The manager is kept across rebuilds and created again only when ProviderName now
            // names another provider.
            if (this.manager == null || this.manager.Provider.Name != this.providerName)
                this.manager = new ContentManager(this.providerName);
            if (this.template == null)
                this.template = this.Page.LoadTemplate(this.manager.Provider.CategoriesManagementTemplate);

            this.container = new CategoriesManagementContainer(this);
            this.template.InstantiateIn(this.container);
            this.Controls.Add(this.container);

            IList categories = this.manager.GetCategories(0, 0, "CategoryName");
            this.BindParents(this.container.NewCategoryParent, categories, null);
            this.container.AddCategory.CommandName = "AddCategory";
            this.container.AddCategory.Command += this.Button_Command;
            this.container.EmptyWindow.Visible = categories.Count == 0;

            List<ICategory> tree = new List<ICategory>();
            // Starting from Guid.Empty puts each top-level category first, followed depth-first by
            // its descendants. For A (top level), B (child of A) and C (top level), listed in that
            // order, the repeater gets A, B, C.
            this.AddChildren(tree, Guid.Empty, categories);
            this.container.RptCategories.ItemDataBound += this.RptCategories_ItemDataBound;
            this.container.RptCategories.ItemCommand += this.RptCategories_ItemCommand;
            this.container.RptCategories.DataSource = tree;
            this.container.RptCategories.DataBind();
        }

        private void AddChildren(List<ICategory> tree, Guid parentId, IList categories)
        {
            // The whole list is scanned at each level, so siblings keep the order GetCategories
            // returned them in.
            foreach (ICategory category in categories)
            {
                if (category.ParentCategoryID == parentId)
                {
                    tree.Add(category);
                    this.AddChildren(tree, category.ID, categories);
                }
            }
        }

        /// <summary>
        /// Fills a list of parents: "None" and every category but <paramref name="category"/>
        /// and its subcategories, which cannot become its parents; the category's parent is
        /// selected.
        /// </summary>
        private void BindParents(ListControl list, IList categories, ICategory category)
        {
            List<Guid> excluded = new List<Guid>();
            if (category != null)
            {
                foreach (ICategory child in this.manager.GetCategoriesTree(category))
                    excluded.Add(child.ID);
            }
            list.Items.Clear();
            // The empty value of "None" is what the save and add handlers turn into a category
            // without a parent.
            list.Items.Add(new ListItem(Messages.None, string.Empty));
            foreach (ICategory parent in categories)
            {
                if (!excluded.Contains(parent.ID))
                    list.Items.Add(new ListItem(parent.CategoryName, parent.ID.ToString()));
            }
            // When the category has no parent, the first item, "None", stays selected.
            if (category != null && category.ParentCategoryID != Guid.Empty)
                list.SelectedValue = category.ParentCategoryID.ToString();
        }

        private void RptCategories_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows carry no category and are skipped.
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return;
            ICategory category = (ICategory)e.Item.DataItem;
            string id = category.ID.ToString();

            IButtonControl open = (IButtonControl)this.FindRowControl(e.Item, "category");
            open.Text = category.CategoryName;
            open.CommandName = "OpenContent";
            open.CommandArgument = id;

            // The count control is optional, unlike the other row controls, which FindRowControl
            // requires.
            ITextControl count = e.Item.FindControl("itemsCount") as ITextControl;
            if (count != null)
            {
                // Counts the items whose "Category" meta field equals this category's name,
                // limited to the items of ParentIDs; items are matched to categories by name, not
                // by ID.
                count.Text = this.manager.ContentCount(null, this.parentIDs,
                    new MetaSearchInfo(MetaValueTypes.ShortText, "Category", category.CategoryName)).ToString();
            }

            ((ITextControl)this.FindRowControl(e.Item, "categoryName")).Text = category.CategoryName;
            // The choices come from the repeater's data source, the full ordered category list, so
            // each row filters the same set.
            this.BindParents((ListControl)this.FindRowControl(e.Item, "parentCategory"), (IList)this.container.RptCategories.DataSource, category);

            IButtonControl save = (IButtonControl)this.FindRowControl(e.Item, "saveCategory");
            save.CommandName = "SaveCategory";
            save.CommandArgument = id;
            // Using the category ID as the validation group makes a row's save button check only
            // that row's validators.
            save.ValidationGroup = id;

            IButtonControl delete = (IButtonControl)this.FindRowControl(e.Item, "deleteCategory");
            delete.CommandName = "DeleteCategory";
            delete.CommandArgument = id;
            // Delete skips validation, so an invalid name in some row cannot block it; declining
            // the confirm dialog cancels the postback.
            delete.CausesValidation = false;
            if (delete is WebControl)
                ((WebControl)delete).Attributes["onclick"] = "return confirm('" + Messages.AreYouSure_Delete + "');";
        }

        private Control FindRowControl(RepeaterItem item, string id)
        {
            Control control = item.FindControl(id);
            if (control == null)
                throw new InvalidOperationException(String.Format(Messages.CannotFindControl, id, "rptCategories ItemTemplate"));
            return control;
        }

        private void RptCategories_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // The ID comes from the row's CommandArgument. A category deleted in the meantime is
            // not found, and the command is then ignored without a rebuild.
            ICategory category = this.manager.GetCategory(new Guid((string)e.CommandArgument));
            if (category == null)
                return;
            switch (e.CommandName)
            {
                case "OpenContent":
                    this.OnCategoryFilter(new StringFilterEventArgs(category.CategoryName));
                    return;
                case "SaveCategory":
                    string name = ((ITextControl)e.Item.FindControl("categoryName")).Text;
                    string parent = ((ListControl)e.Item.FindControl("parentCategory")).SelectedValue;
                    // An empty or taken name ends the handler before anything is saved, leaving
                    // only the warning message.
                    if (this.IsNameTaken(name, category))
                        return;
                    // Items refer to their category by name, so UpdateContentCategory is called
                    // with the old and new names before the category itself is renamed and saved.
                    if (name != category.CategoryName)
                        this.manager.UpdateContentCategory(category.CategoryName, name);
                    category.CategoryName = name;
                    category.ParentCategoryID = parent.Length == 0 ? Guid.Empty : new Guid(parent);
                    this.manager.SaveCategory(category);
                    this.SetMessage(Messages.SuccessfullCategorySave_Message, MessageMode.Standard);
                    break;
                case "DeleteCategory":
                    // Runs before DeleteCategory, while the category still exists.
                    this.manager.ClearCategoryMetafieldsCascading(category);
                    this.manager.DeleteCategory(category.ID);
                    this.SetMessage(String.Format(Messages.SuccessfullCategoryDelete_Message, category.CategoryName), MessageMode.Standard);
                    break;
            }
            // Makes CreateChildControls run again so the repeater and parent lists show the
            // change; OpenContent returns before reaching this.
            this.ChildControlsCreated = false;
        }

        private void Button_Command(object sender, CommandEventArgs e)
        {
            string name = this.container.NewCategoryName.Text;
            if (this.IsNameTaken(name, null))
                return;
            ICategory category = this.manager.CreateCategory(name);
            string parent = this.container.NewCategoryParent.SelectedValue;
            // An empty value is "None", which leaves the new category at the top level.
            if (parent.Length > 0)
                category.ParentCategoryID = new Guid(parent);
            this.manager.SaveCategory(category);
            this.SetMessage(Messages.SuccessfullCategorySave_Message, MessageMode.Standard);
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// An empty name, or the name of another category, cannot be given to a category.
        /// </summary>
        private bool IsNameTaken(string name, ICategory category)
        {
            if (String.IsNullOrEmpty(name))
            {
                this.SetMessage(Messages.CategoryNameEmpty, MessageMode.Exclamation);
                return true;
            }
            ICategory named = this.manager.GetCategory(name);
            // A category's own name is not a clash: saving a row with an unchanged name passes,
            // because GetCategory finds that same category and the IDs match.
            if (named != null && (category == null || named.ID != category.ID))
            {
                this.SetMessage(Messages.CategoryExists, MessageMode.Exclamation);
                return true;
            }
            return false;
        }

        private void SetMessage(string text, MessageMode mode)
        {
            this.message = text;
            this.messageMode = mode;
        }

        /// <summary>
        /// Finds the controls of the template by their IDs; all are required.
        /// </summary>
        public class CategoriesManagementContainer : GenericContainer<CategoriesManagement>
        {
            public CategoriesManagementContainer(CategoriesManagement owner)
                : base(owner)
            {
            }

            public ITextControl NewCategoryName
            {
                // The control is looked up as Control and then cast, so any control implementing
                // ITextControl (or IButtonControl, for AddCategory) can be used in the template.
                get { return (ITextControl)this.FindRequiredControl<Control>("newCategoryName"); }
            }

            public ListControl NewCategoryParent
            {
                get { return this.FindRequiredControl<ListControl>("newCategoryParent"); }
            }

            public IButtonControl AddCategory
            {
                get { return (IButtonControl)this.FindRequiredControl<Control>("addCategory"); }
            }

            public Repeater RptCategories
            {
                get { return this.FindRequiredControl<Repeater>("rptCategories"); }
            }

            public MessageControl Message1
            {
                get { return this.FindRequiredControl<MessageControl>("message1"); }
            }

            public Control EmptyWindow
            {
                get { return this.FindRequiredControl<Control>("emptyWindow"); }
            }
        }
    }
}
