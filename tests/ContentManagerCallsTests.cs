/*
 * Exercises three ContentManager calls: ratings for an id that was never saved, view counting, and
 * renaming a category across items. SaveItem creates an HTML item, saves it and returns a fresh
 * read, so assertions compare against stored values.
 */
using System;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>ContentManager's calls that no page uses, through the configured provider.</summary>
    public class ContentManagerCallsTests
    {
        private readonly ContentManager manager = new ContentManager();

        /// <summary>
        /// Passing null as the category stores a null Category meta value.
        /// </summary>
        private IContent SaveItem(string category)
        {
            IContent item = manager.CreateContent("text/html");
            item.Content = "<p>Tide tables</p>";
            item.SetMetaData("Name", "Calls " + item.ID);
            item.SetMetaData("Category", category);
            manager.SaveContent(item);
            return manager.GetContent(item.ID);
        }

        [Fact]
        public void AnUnknownItemHasNoRatingAndDeletingItsRatingDoesNothing()
        {
            // A random id that was never saved, so it has no rating; DeleteRating on it must
            // neither throw nor create one.
            Guid unknown = Guid.NewGuid();
            Assert.Null(manager.GetRating(unknown));
            manager.DeleteRating(unknown);
            Assert.Null(manager.GetRating(unknown));
        }

        [Fact]
        public void ViewsAreCountedWithoutChangingTheItemsModificationDate()
        {
            IContent item = SaveItem(null);
            Assert.Equal(0, manager.GetViewCount(item));

            manager.IncreaseViewCount(item);
            // The second increment goes through a freshly read copy, so the count has to
            // accumulate in storage, not on the object.
            manager.IncreaseViewCount(manager.GetContent(item.ID));

            IContent stored = manager.GetContent(item.ID);
            Assert.Equal(2, manager.GetViewCount(stored));
            // DateModified from the first read must be unchanged after two views.
            Assert.Equal(item.DateModified, stored.DateModified);
        }

        [Fact]
        public void UpdateContentCategoryRenamesTheCategoryOnItsItemsOnly()
        {
            // GUID suffixes keep both category names unique in the shared data file.
            string oldName = "Harbours " + Guid.NewGuid();
            string newName = "Ports " + Guid.NewGuid();
            IContent inCategory = SaveItem(oldName);
            IContent other = SaveItem("Lighthouses " + Guid.NewGuid());

            manager.UpdateContentCategory(oldName, newName);

            Assert.Equal(newName, manager.GetContent(inCategory.ID).GetMetaData("Category"));
            // The other item's category is compared with its value read before the rename.
            Assert.Equal(other.GetMetaData("Category"), manager.GetContent(other.ID).GetMetaData("Category"));
        }
    }
}
