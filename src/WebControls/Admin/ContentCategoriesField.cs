/*
 * Provides a combo box for choosing a content item's category. The categories for ProviderName are
 * loaded through a lazily created ContentManager and listed as an indented tree after an
 * "Uncategorized" entry whose value is empty. The stored category is read from the content's
 * Category meta field and preselected, and Text reads or selects the chosen category name. Setting
 * ProviderName discards the manager and forces the list to be built again.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web.UI;

using RadComboBox=Telerik.Web.UI.RadComboBox;
using RadComboBoxItem=Telerik.Web.UI.RadComboBoxItem;
using RadComboBoxSelectedIndexChangedEventHandler=Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventHandler;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// Represents a user control used to select the category of a content item.
    /// </summary>
    public class ContentCategoriesField : SimpleControl, IContentCategoriesField
    {
        private const string ContentCategoryFieldName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.CategoriesField.ascx";
        private string text;
        private string providerName;
        private Guid contentId;
        private ContentManager manager;
        private IContent content;
        /// <summary>
        /// Name of the category to preselect, taken from the content's meta data; when it is empty,
        /// the Uncategorized entry is selected instead.
        /// </summary>
        private string selectedCategory;
        /// <summary>
        /// Reading Text returns the selected value, which is the category name or empty for
        /// Uncategorized. Setting it selects the first item with that value, and leaves the
        /// selection unchanged when no item matches.
        /// </summary>
        public string Text
        {
            get
            {
                return this.CategoriesList.SelectedValue;
            }
            set
            {
                string newValue = value;
                foreach (RadComboBoxItem item in this.CategoriesList.Items)
                {
                    if (item.Value == newValue)
                    {
                        item.Selected = true;
                        break;
                    }
                }
            }
        }

        public string ProviderName
        {
            get
            {
                return this.providerName;
            }
            set
            {
                this.providerName = value;
                // Another provider has other categories: the list is built again for it.
                this.manager = null;
                this.ChildControlsCreated = false;
            }
        }

        /// <summary>
        /// Read only when the content has not been loaded yet; Guid.Empty means there is no content
        /// and so no preselection.
        /// </summary>
        public Guid ContentId
        {
            get
            {
                return this.contentId;
            }
            set
            {
                this.contentId = value;
            }
        }

        #region Properties

        public override string LayoutTemplateName
        {
            get { return ContentCategoryFieldName; }
        }

        [WebSysTemplate(ContentCategoryFieldName, "ContentCategoriesField_Desc", "/Generic_Content/", false, "2009-01-18")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        #region Contents

        /// <summary>
        /// Created lazily for ProviderName; setting ProviderName drops it.
        /// </summary>
        protected virtual ContentManager Manager
        {
            get
            {
                if (this.manager == null)
                    this.manager = new ContentManager(this.ProviderName);
                return this.manager;
            }
        }

        #endregion

        #endregion

        #region Helpers

        protected override string AdditionalTemplateKey
        {
            get { return ProviderName; }
        }

        #endregion

        #region Controls

        protected virtual RadComboBox CategoriesList { get { return this.Container.GetControl<RadComboBox>("categoriesList", true); } }

        #endregion

        #region Handlers

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            // The content is loaded once and then kept in the field for later builds.
            if (content == null && contentId != Guid.Empty)
            {
                content = this.Manager.GetContent(contentId);
            }

            if (content != null)
            {
                object category = content.GetMetaData("Category");

                selectedCategory = category != null ? category.ToString() : String.Empty;
            }

            CategoriesList.SelectedIndexChanged += new RadComboBoxSelectedIndexChangedEventHandler(CategoriesList_SelectedIndexChanged);
            CategoriesList.MarkFirstMatch = true;
            CategoriesList.AllowCustomText = false;

            IList categories = Manager.GetCategories(0, 0, "CategoryName");
            RadComboBoxItem allCategoryItem = new RadComboBoxItem();
            allCategoryItem.Text = Messages.Uncategorized;
            allCategoryItem.Value = String.Empty;

            if (String.IsNullOrEmpty(selectedCategory) == true)
            {
                allCategoryItem.Selected = true;
            }
            CategoriesList.Items.Add(allCategoryItem);
            // Building starts from the root categories, which have an empty ParentCategoryID.
            this.AddCategory(Guid.Empty, categories);
        }

        /// <summary>
        /// Adds categories depth-first, each immediately followed by its own children, so every
        /// child appears below its parent. Each item uses the category name as both its text and
        /// its value.
        /// </summary>
        private void AddCategory(Guid parentId, IList categories)
        {
            foreach (ICategory category in categories)
            {
                if (CategoriesList.FindItemByValue(category.ID.ToString()) == null &&
                    category.ParentCategoryID == parentId)
                {
                    RadComboBoxItem comboItem = new RadComboBoxItem(category.CategoryName, category.CategoryName);
                    int categoryLevel = CalculateLevel(category, categories);
                    if (categoryLevel > 0)
                    {
                        // Indent is 10px per level, so a category at depth 2 gets "20px".
                        comboItem.Style.Add("padding-left", (10 * categoryLevel) + "px");
                    }

                    if (category.CategoryName == selectedCategory)
                    {
                        comboItem.Selected = true;
                    }
                    CategoriesList.Items.Add(comboItem);
                    this.AddCategory(category.ID, categories);
                }
            }
        }

        /// <summary>
        /// Counts steps up the parent chain until a root is reached. Example: C under B under root
        /// A gives a depth of 2.
        /// </summary>
        private static int CalculateLevel(ICategory category, IList categories)
        {
            int depth = 0;
            while (category.ParentCategoryID != Guid.Empty)
            {
                depth++;
                foreach (ICategory c in categories)
                {
                    if (category.ParentCategoryID == c.ID)
                    {
                        category = c;
                        break;
                    }
                }
            }
            return depth;
        }

        /// <summary>
        /// Choosing Uncategorized, whose value is empty, leaves selectedCategory at its previous
        /// value.
        /// </summary>
        private void CategoriesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            RadComboBox categoryList = (RadComboBox)sender;
            if (categoryList.SelectedItem.Value != String.Empty)
            {
                selectedCategory = categoryList.SelectedItem.Value;
            }
        }

        #endregion
    }
}
