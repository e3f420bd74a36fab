using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Script.Services;
using System.Threading;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Web.UI;
using Telerik.Security.Permissions;
using Telerik.Web.UI;

namespace Telerik.Cms.Engine.Services
{
    /// <summary>
    /// Provides an Ajax Auto-generated WebService that supplies Content data to
    /// the UI. 
    /// </summary>
    /// <Description>
    /// This WebService is used by the Page Manager, but it could be user by other UI
    /// to implement content related functionality.
    /// </Description>
    [ScriptService]
    public class ContentService : IFilterableContentControl
    {
        /// <summary>
        /// Per-instance state that ContentFilterBuilder reads back through
        /// IFilterableContentControl.
        /// </summary>
        private string filterExpression;
        /// <summary>
        /// Gets the filter expression.
        /// </summary>
        /// <value>The filter expression.</value>
        public string FilterExpression
        {
            get { return this.filterExpression; }
            set { this.filterExpression = value; }
        }

        private string providerName;
        /// <summary>
        /// Gets the name of the current provider to work with
        /// </summary>
        public string ProviderName
        {
            get { return this.providerName; }
        }

        /// <summary>
        /// Gets the content items.
        /// </summary>
        /// <param name="startRowIndex">Start index of the row.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        /// <param name="sortExpression">The sort expression.</param>
        /// <param name="filterExpression">The filter expression.</param>
        /// <param name="requiredMetaFields">The meta fields to return.</param>
        /// <param name="currentCulture">The current culture ID to set.</param>
        /// <param name="provider">The provider.</param>
        /// <returns></returns>
        [WebMethod]
        public GridBindingData GetContentItems(int startRowIndex, int maximumRows, string sortExpression, string filterExpression, string[] requiredMetaFields, string currentCulture, string provider)
        {
            // The filter builder reads FilterExpression and ProviderName from this instance, so
            // both must be stored before the overload builds it.
            this.filterExpression = filterExpression;
            this.providerName = provider;
            return GetContentItems(startRowIndex, maximumRows, sortExpression, filterExpression, requiredMetaFields, currentCulture, new ContentManager(provider));
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <param name="startRowIndex">Start index of the row.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        /// <param name="sortExpression">The order.</param>
        /// <param name="filterExpression">The filter expression.</param>
        /// <param name="requiredMetaFields">The meta fields to return.</param>
        /// <param name="currentCulture">The current culture.</param>
        /// <param name="manager">The manager.</param>
        /// <returns></returns>
        public GridBindingData GetContentItems(int startRowIndex, int maximumRows, string sortExpression, string filterExpression, string[] requiredMetaFields, string currentCulture, ContentManager manager)
        {
            //Make sure is logged in
            manager.GetPermission(CrudRights.View).Demand();

            // Tag, parent and meta-field filters are parsed from this instance's FilterExpression,
            // not from the filterExpression argument, so callers of this overload must set the
            // property first.
            ContentFilterBuilder filter = new ContentFilterBuilder(this);

            // currentCulture is a numeric culture identifier such as "1033", and a non-numeric
            // value throws FormatException. It is set before the query so later work on this
            // thread runs under that UI culture.
            if (!String.IsNullOrEmpty(currentCulture))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(int.Parse(currentCulture));

            IList content = manager.GetContent(
                startRowIndex,
                maximumRows,
                sortExpression,
                filter.ParseTagFilter(),
                null,
                null,
                filter.ParseParentsFilter(),
                filter.ParseMetaFieldsFilter());

            // count is the total of the whole filtered set, not the page size, so the grid can
            // page. With startRowIndex 20 and maximumRows 10 the list holds at most 10 items while
            // count may be far larger.
            int count;
            // With a tag filter, the count comes from the tagged-content query, which takes only
            // the parent and tag filters.
            if (!string.IsNullOrEmpty(filter.ParseTagFilter()))
            {
                count = manager.TaggedContentCount(filter.ParseParentsFilter(), filter.ParseTagFilter());
            }
            else
            {
                count = manager.ContentCount(null, filter.ParseParentsFilter(), filter.ParseMetaFieldsFilter());
            }

            List<object> contentItems = new List<object>(content.Count);
            foreach (IContent item in content)
                contentItems.Add(new SimpleContentItem(item, requiredMetaFields));

            return new GridBindingData(contentItems, count);
        }

        /// <summary>
        /// Moves the content.
        /// </summary>
        /// <param name="contentIDs">The content IDs.</param>
        /// <param name="newParentID">The parent ID.</param>
        /// <param name="currentCulture">The current culture ID.</param>
        /// <param name="providerName">Name of the provider.</param>
        [WebMethod]
        public void MoveContent(Guid[] contentIDs, Guid newParentID, string currentCulture, string providerName)
        {
            ContentManager manager = new ContentManager(providerName);

            if (!String.IsNullOrEmpty(currentCulture))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(int.Parse(currentCulture));

            // Permission is demanded for each item right before it changes. If a demand or save
            // fails, items earlier in the array stay moved. An empty array changes nothing.
            foreach (Guid contentID in contentIDs)
            {
                manager.GetPermission(contentID, CrudRights.Modify).Demand();

                IContent content = manager.GetContent(contentID);
                content.ParentID = newParentID;
                manager.SaveContent(content);
            }
        }

        /// <summary>
        /// Deletes the content.
        /// </summary>
        /// <param name="contentId">The content id.</param>
        /// <param name="providerName">Name of the provider.</param>
        [WebMethod]
        public void DeleteContent(Guid contentId, string providerName)
        {
            ContentManager manager = new ContentManager(providerName);
            // Demand throws when the right is missing, so the delete runs only after it succeeds.
            manager.GetPermission(contentId, CrudRights.Delete).Demand();
            manager.DeleteContent(contentId);
        }

        /// <summary>
        /// Deletes the specifed content.
        /// </summary>
        /// <param name="contentIDCollection">An array of item ids.</param>
        /// <param name="providerName">Name of the provider.</param>
        [WebMethod]
        public void GroupDeleteContent(Guid[] contentIDCollection, string providerName)
        {
            ContentManager manager = new ContentManager(providerName);

            // Items are checked and deleted one at a time. A failed demand stops the loop, and
            // earlier items stay deleted.
            foreach (Guid contentID in contentIDCollection)
            {
                manager.GetPermission(contentID, CrudRights.Delete).Demand();
                manager.DeleteContent(contentID);
            }
        }

        #region Selector

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="selectorTarget">The selector target.</param>
        /// <param name="startIndex">Start index of the row.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        /// <param name="sortExpression">Name of the sort.</param>
        /// <returns></returns>
        [WebMethod]
        public List<SelectorValueItem> GetItems(string providerName, string selectorTarget, int startIndex, int maximumRows, string sortExpression)
        {
            List<SelectorValueItem> collection = new List<SelectorValueItem>();

            // Only the exact, case-sensitive targets "Categories" and "Tags" are supported;
            // anything else throws ArgumentException.
            switch (selectorTarget)
            {
                case "Categories":
                    collection = this.GetCategories(providerName, startIndex, maximumRows, sortExpression);
                    break;
                case "Tags":
                    collection = this.GetTags(providerName, startIndex, maximumRows, sortExpression);
                    break;
                default:
                    throw new ArgumentException("Invalid selectorTarget argument. This service supports following selectorTargets: 'Categories' and 'Tags'.");
            }

            return collection;
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="selectorTarget">The selector target.</param>
        /// <param name="selectedValues">The selected values.</param>
        /// <returns></returns>
        [WebMethod]
        public List<SelectorValueItem> GetSelectedItems(string providerName, string selectorTarget, object[] selectedValues)
        {
            List<SelectorValueItem> selectedItems = new List<SelectorValueItem>();

            switch (selectorTarget)
            {
                // Category selections are identified by name, which is the value GetCategories
                // hands out.
                case "Categories":
                    foreach (object selectedValue in selectedValues)
                        selectedItems.Add(this.GetCategory(providerName, selectedValue.ToString()));
                    break;
                case "Tags":
                    // Tag selections carry the tag id, and a value that is not a Guid string
                    // throws FormatException.
                    foreach (object selectedValue in selectedValues)
                        selectedItems.Add(this.GetTag(providerName, new Guid(selectedValue.ToString())));
                    break;
                default:
                    throw new ArgumentException("Invalid selectorTarget argument. This service supports following selectorTargets: 'Categories' and 'Tags'.");
            }

            return selectedItems;
        }

        /// <summary>
        /// Gets the items count.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="selectorTarget">The selector target.</param>
        /// <returns></returns>
        [WebMethod]
        public string GetItemsCount(string providerName, string selectorTarget)
        {
            // The count is returned to the script caller as a string, not a number.
            switch (selectorTarget)
            {
                case "Categories":
                    return this.GetCategoriesCount(providerName).ToString();
                case "Tags":
                    return this.GetTagsCount(providerName).ToString();
                default:
                    throw new ArgumentException("Invalid selectorTarget argument. This service supported following selectorTargers : 'Categories' and 'Tags'.");
            }
        }

        #region Categories

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="startIndex">Start index of the row.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        /// <param name="sortExpression">Name of the sort.</param>
        /// <returns></returns>
        private List<SelectorValueItem> GetCategories(string providerName, int startIndex, int maximumRows, string sortExpression)
        {
            List<SelectorValueItem> collection = new List<SelectorValueItem>();

            ContentManager manager = new ContentManager(providerName);
            // Each helper creates its own manager and demands View on its own, so GetSelectedItems
            // checks once per selected value.
            manager.GetPermission(CrudRights.View).Demand();

            // Categories are always ordered by name here.
            IList allCategories = manager.GetCategories(startIndex, maximumRows, "CategoryName");

            foreach (ICategory category in allCategories)
                collection.Add(new SelectorValueItem(category.CategoryName, category.CategoryName));

            return collection;
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <returns>Category</returns>
        private SelectorValueItem GetCategory(string providerName, string categoryName)
        {
            ContentManager manager = new ContentManager(providerName);
            manager.GetPermission(CrudRights.View).Demand();

            string text = string.Empty;
            string value = string.Empty;

            ICategory category = manager.GetCategory(categoryName);

            // An unknown name yields an item with empty text and value instead of an exception.
            if (category != null)
            {
                text = category.CategoryName;
                value = category.CategoryName;
            }

            return new SelectorValueItem(text, value);
        }

        /// <summary>
        /// Gets the categories count.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns></returns>
        private int GetCategoriesCount(string providerName)
        {
            ContentManager manager = new ContentManager(providerName);
            manager.GetPermission(CrudRights.View).Demand();
            // Counts every category, independent of any paging used by GetCategories.
            return manager.GetCategories().Count;
        }

        #endregion 

        #region Tags

        /// <summary>
        /// Gets the Tags.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="startIndex">Start index of the row.</param>
        /// <param name="maximumRows">The maximum rows.</param>
        /// <param name="sortExpression">Name of the sort.</param>
        /// <returns></returns>
        private List<SelectorValueItem> GetTags(string providerName, int startIndex, int maximumRows, string sortExpression)
        {
            List<SelectorValueItem> collection = new List<SelectorValueItem>();

            ContentManager manager = new ContentManager(providerName);
            manager.GetPermission(CrudRights.View).Demand();

            IList allTags = manager.GetTags(startIndex, maximumRows, sortExpression);

            foreach (ITag tag in allTags)
                collection.Add(new SelectorValueItem(tag.TagName, tag.ID.ToString()));

            return collection;
        }

        /// <summary>
        /// Gets the Tag.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="tagId">The Tag id.</param>
        /// <returns>Tag</returns>
        private SelectorValueItem GetTag(string providerName, Guid tagId)
        {
            ContentManager manager = new ContentManager(providerName);
            manager.GetPermission(CrudRights.View).Demand();

            ITag tag = manager.GetTag(tagId);

            return new SelectorValueItem(tag.TagName, tag.ID.ToString());
        }

        /// <summary>
        /// Gets the Tags count.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns></returns>
        private int GetTagsCount(string providerName)
        {
            ContentManager manager = new ContentManager(providerName);
            manager.GetPermission(CrudRights.View).Demand();
            return manager.GetTags().Count;
        }

        #endregion 

        #endregion 
    }
}
