/*
 * Renders a drop-down for choosing the category of a content item. CreateChildControls creates a
 * ContentManager for the provider and instantiates the template into a container, which must hold
 * a RadComboBox with ID "categoriesList". It then reads the current category from the content's
 * "Category" metadata and fills the list with an "Uncategorized" entry followed by the provider's
 * categories in tree order. The provider name and the selected category name are kept in control
 * state across postbacks. The SelectedIndexChanged handler writes the user's pick back into the
 * selected category, and Text reads or sets the selection through the combo box.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Cms;
using Telerik.Web;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Web.UI;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Categories
{
    [Obsolete("This class is obsolete. Please use ContentCategoriesField instead.")]
    public class CategoriesField : CompositeControl, ITextControl, IMetaFieldControl
    {
        #region Fields

        private string providerName;
        private ITemplate template;
        private CategoriesFieldContainer container;
        private ContentManager manager;
        /// <summary>
        /// When this is set and no content is loaded yet, CreateChildControls fetches the item with
        /// this ID to read its "Category" metadata.
        /// </summary>
        private Guid contentId;
        private IContent content;
        /// <summary>
        /// Category name to preselect. It survives postbacks in control state, but
        /// CreateChildControls overwrites it from the content's metadata whenever content is
        /// available.
        /// </summary>
        private string selectedCategory;

        #endregion

        #region Properties

        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }

        /// <summary>
        /// Item values are category names, with an empty string for "Uncategorized", so Text holds
        /// a name rather than an ID. Before the child controls exist, the getter returns an empty
        /// string.
        /// </summary>
        public string Text
        {
            get
            {
                if (container != null)
                {
                    return container.CategoriesList.SelectedValue;
                }
                return String.Empty;
            }
            set
            {
                // Selects the first item whose value matches. Nothing changes if the container has
                // not been built yet or if no item matches.
                string selectedValue = value;
                if (container != null)
                {
                    foreach (RadComboBoxItem item in container.CategoriesList.Items)
                    {
                        if (item.Value == selectedValue)
                        {
                            item.Selected = true;
                            break;
                        }
                    }
                }
            }
        }

        public Guid ContentId
        {
            get { return contentId; }
            set { contentId = value; }
        }

        public string SelectedCategory
        {
            get { return selectedCategory; }
            set { selectedCategory = value; }
        }

        public string TemplatePath
        {
            // Without a ViewState value this falls back to the provider's CategoriesFieldTemplate,
            // which needs manager to be set. CreateChildControls creates manager before it reads
            // Template.
            get { return (this.ViewState["TemplatePath"] ?? manager.Provider.CategoriesFieldTemplate).ToString(); }
            set { this.ViewState["TemplatePath"] = value; }
        }

        public ITemplate Template
        {
            get
            {
                // Loaded from TemplatePath only on first access and kept afterwards, so changing
                // TemplatePath later has no effect on an already loaded template.
                this.template = this.template ?? ControlUtils.GetTemplate<DefaultTemplate>(this.TemplatePath);
                return this.template;
            }
            set { this.template = value; }
        }

        #endregion

        #region Protected Members

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Only the id attribute is written, so the outer div carries ClientID and no CSS class or
        /// style.
        /// </summary>
        protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
        }

        /// <summary>
        /// The wrapper div is emitted only when there are child controls; RenderEndTag applies the
        /// same check so the tags stay paired.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            if (Controls.Count > 0)
            {
                base.RenderBeginTag(writer);
            }
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (Controls.Count > 0)
            {
                base.RenderEndTag(writer);
            }
        }

        /// <summary>
        /// Registering is required for SaveControlState and LoadControlState to be called on this
        /// control.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override object SaveControlState()
        {
            // The order here must match the indexes LoadControlState reads: provider name at 0,
            // selected category at 1.
            return new object[] { this.providerName, selectedCategory };
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] states = (object[])savedState;
                this.providerName = (string)states[0];
                this.selectedCategory = (string)states[1];
            }
        }

        protected override void CreateChildControls()
        {
            // A manager is reused unless its provider differs from providerName, for example after
            // control state restored a different provider on postback.
            if ((this.manager == null) || (this.manager.Provider.Name != this.providerName))
            {
                this.manager = new ContentManager(providerName);
            }

            container = new CategoriesFieldContainer(this);
            // The template must create a RadComboBox with ID "categoriesList", because the
            // container's CategoriesList lookup requires it.
            this.Template.InstantiateIn(container);

            // Content is fetched once; a content object that is already assigned is not reloaded.
            if ((this.content == null) && (this.contentId != Guid.Empty))
            {
                this.content = manager.GetContent(this.contentId);
            }

            if (this.content != null)
            {
                object category = content.GetMetaData("Category");
                // Missing metadata yields an empty name, which later selects the "Uncategorized"
                // entry.
                selectedCategory = category != null ? category.ToString() : string.Empty;
            }

            container.CategoriesList.SelectedIndexChanged += this.CategoriesList_SelectedIndexChanged;
            // With custom text disallowed, the user can only pick existing entries; MarkFirstMatch
            // highlights the first entry matching what is typed.
            container.CategoriesList.MarkFirstMatch = true;
            container.CategoriesList.AllowCustomText = false;

            // Sorting by name makes siblings appear alphabetically, because AddCategory keeps the
            // list order within each parent.
            IList categories = manager.GetCategories(0, 0, "CategoryName ASC");

            // This first entry has an empty value, so clearing the category maps to an empty Text.
            RadComboBoxItem item = new RadComboBoxItem();
            item.Text = Messages.Uncategorized;
            item.Value = string.Empty;
            if (string.IsNullOrEmpty(selectedCategory))
            {
                item.Selected = true;
            }
            container.CategoriesList.Items.Add(item);
            // Guid.Empty as the parent starts the walk at root categories.
            AddCategory(Guid.Empty, categories);

            this.Controls.Add(container);
        }

        /// <summary>
        /// Depth-first fill. Each category whose parent is parentId is added, and its children are
        /// added right after it by recursion, so every subtree sits directly under its parent
        /// entry.
        /// </summary>
        private void AddCategory(Guid parentId, IList categories)
        {
            foreach (ICategory category in categories)
            {
                if ((container.CategoriesList.FindItemByValue(category.ID.ToString()) == null) && (category.ParentCategoryID == parentId))
                {
                    // Both text and value are the category name, which is why selection and Text
                    // compare by name.
                    RadComboBoxItem item = new RadComboBoxItem(category.CategoryName, category.CategoryName);
                    int level = CalculateLevel(category, categories);
                    if (level > 0)
                    {
                        // Indent is 10 px per level; for example, a grandchild of a root has level
                        // 2 and gets "padding-left: 20px".
                        item.Style.Add("padding-left", (10 * level).ToString() + "px");
                    }

                    // Preselection matches by name against selectedCategory, which was set from
                    // metadata or control state.
                    if (category.CategoryName == selectedCategory)
                    {
                        item.Selected = true;
                    }

                    container.CategoriesList.Items.Add(item);

                    AddCategory(category.ID, categories);
                }
            }
        }

        /// <summary>
        /// Counts steps up the parent chain. For example, a root (parent Guid.Empty) gives 0, and a
        /// child of a root gives 1 after one pass, where its parent is found in categories.
        /// </summary>
        private static int CalculateLevel(ICategory category, IList categories)
        {
            int level = 0;
            while (category.ParentCategoryID != Guid.Empty)
            {
                level++;
                foreach (ICategory cat in categories)
                {
                    if (category.ParentCategoryID == cat.ID)
                    {
                        category = cat;
                        break;
                    }
                }
            }

            return level;
        }

        #endregion

        #region Events

        private void CategoriesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            RadComboBox categoriesList = (RadComboBox)sender;

            // Picking "Uncategorized", whose value is empty, leaves selectedCategory as it was.
            if (categoriesList.SelectedItem.Value != string.Empty)
            {
                this.selectedCategory = categoriesList.SelectedItem.Value;
            }
        }

        #endregion

        #region DefaultTemplate

        /// <summary>
        /// Used when no template is loaded from the path. It creates only the bare combo box under
        /// the ID the container looks for.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                RadComboBox categoriesList = new RadComboBox();
                categoriesList.ID = "categoriesList";
                container.Controls.Add(categoriesList);
            }
        }

        #endregion

        #region CategoriesFieldContainer

        protected class CategoriesFieldContainer : GenericContainer<CategoriesField>
        {
            private RadComboBox categoriesList;

            public CategoriesFieldContainer(CategoriesField owner)
                : base(owner)
            { }

            public RadComboBox CategoriesList
            {
                get
                {
                    // Found once through FindRequiredControl and then cached in the field.
                    this.categoriesList = this.categoriesList ?? base.FindRequiredControl<RadComboBox>("categoriesList");
                    return this.categoriesList;
                }
            }
        }
        #endregion
    }
}
