/*
 * Checks that the site's search finds published items by words in their text and name, and stops
 * finding them once they are changed or deleted. SearchSite saves one item in the test process's
 * content before the site starts. UseTestData then copies that data into the site, so the site's
 * first search sees the item. The first test works through Search.aspx over HTTP. The second
 * builds a SearchIndex in the test process over the Generic_Content provider and never starts the
 * site. The first test deletes the fixture's item, so no other test in the class may rely on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telerik.Cms.Engine.WebControls;
using Telerik.Framework.Search;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// Search indexing: the host's search service makes its index of the module's items
    /// with ContentIndexProvider and answers word queries on the site's page Search.aspx.
    /// </summary>
    public class SearchTests : IClassFixture<SearchTests.SearchSite>
    {
        private readonly SearchSite site;

        public SearchTests(SearchSite site)
        {
            this.site = site;
        }

        /// <summary>The site, with an item whose text and name have words of their own.</summary>
        public class SearchSite : SiteFixture
        {
            /// <summary>
            /// A GUID in format "N" is 32 hex digits with no hyphens, so each word is unique to
            /// this run and is one unbroken word.
            /// </summary>
            public readonly string Word = "quay" + Guid.NewGuid().ToString("N");
            public readonly string NameWord = "berth" + Guid.NewGuid().ToString("N");
            public readonly IContent Item;

            public SearchSite()
            {
                // This must come before UseTestData, which copies the test process's data file
                // into the site's App_Data; an item saved afterwards would not reach the site.
                Item = Save(null, "<p>The " + Word + " is open.</p>", "Pier " + NameWord);
                UseTestData();
            }
        }

        /// <summary>Saves an item (a new one when none is given) and reads it back.</summary>
        private static IContent Save(IContent item, string text, string name, ContentStatus status = ContentStatus.Published)
        {
            ContentManager manager = new ContentManager();
            item = item ?? manager.CreateContent("text/html");
            item.Content = text;
            item.SetMetaData("Name", name);
            manager.SaveContent(item, status);
            return manager.GetContent(item.ID);
        }

        [Fact]
        public void TheSearchPageFindsItemsByTheirWordsUntilTheyAreDeleted()
        {
            SiteClient visitor = site.Open();
            // Drops the first two characters of the item's URL and adds a leading slash and
            // ".aspx", giving the root-relative link the results page must contain.
            string link = "<a href=\"/" + site.Item.Url.Substring(2) + ".aspx\">";

            // Upper-casing the word checks that matching ignores case.
            visitor.Get("Search.aspx?q=" + site.Word.ToUpperInvariant());
            Assert.Contains(link, visitor.Html);
            visitor.Get("Search.aspx?q=pier+" + site.NameWord);
            Assert.Contains(link, visitor.Html);
            // The item does not contain "closed", so this query must not find it: every word in
            // the query has to match.
            visitor.Get("Search.aspx?q=closed+" + site.Word);
            Assert.DoesNotContain(link, visitor.Html);

            ContentServiceTests.Call(site, site.Open("admin", "admin"), "DeleteContent", new { contentId = site.Item.ID, providerName = "Generic_Content" });
            visitor.Get("Search.aspx?q=" + site.Word);
            Assert.DoesNotContain(link, visitor.Html);
        }

        [Fact]
        public void TheIndexFollowsSavesAndDeletesOfPublishedItems()
        {
            string before = "moor" + Guid.NewGuid().ToString("N"), after = "dock" + Guid.NewGuid().ToString("N");
            string name = "Index item " + Guid.NewGuid().ToString("N");
            IContent item = Save(null, "<p>" + before + "</p>", name);
            SearchIndex index = new SearchIndex("Content", new ContentIndexProvider(), new ContentIndexSettings(),
                new Dictionary<string, string> { { "DataProviderName", "Generic_Content" } }, typeof(ContentIndexView));

            IndexedItem found = Assert.Single(index.Search(before));
            Assert.Equal(item.ID, found.ItemID);
            Assert.Equal(item.Url + ".aspx", found.Path);

            // Saving the same item again with new text must remove the old word from the index and
            // add the new one.
            Save(item, "<p>" + after + "</p>", name);
            Assert.Empty(index.Search(before));
            Assert.Single(index.Search(after));

            // A draft holding the same words must not be found; only published items are indexed.
            Save(null, "<p>" + after + " draft</p>", "Index draft " + Guid.NewGuid().ToString("N"), ContentStatus.Draft);
            Assert.Empty(index.Search(after + " draft"));

            new ContentManager().DeleteContent(item.ID);
            Assert.Empty(index.Search(after));
        }
    }
}
