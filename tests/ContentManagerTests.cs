/*
 * Tests ContentManager end to end against the shared data file: saving and reading items, filtered
 * and paged listing, staging, comments, categories, tags, ratings, thumbnails, variables and
 * export/import. Save, Names and InRequest are the shared helpers, and every name carries the run
 * suffix so tests sharing the file can't see each other's items. A second class,
 * ContentProviderSiteTests, seeds one item into a SiteFixture, moves it through the admin web
 * service, stops and reopens the site, then lists it again to check the move was kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Telerik.Security;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// ContentManager's jobs through the provider configured in App.config (DefaultContentProvider),
    /// then the rules they rest on. The data file is shared: every test names its items uniquely.
    /// </summary>
    public class ContentManagerTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own manager.
        /// </summary>
        private readonly ContentManager manager = new ContentManager();
        /// <summary>
        /// The first 8 hex digits of a GUID, for example "3f2a9c01", appended to names so they stay
        /// unique.
        /// </summary>
        private readonly string run = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>Saves a new item with its content, a Name and the meta values given as pairs.</summary>
        private IContent Save(string name, params object[] meta)
        {
            IContent item = manager.CreateContent("text/html");
            item.Content = "<p>" + name + "</p>";
            item.SetMetaData("Name", name);
            // meta is read as key/value pairs: meta[i] is cast to a string key and meta[i + 1] is
            // its value. An odd count throws IndexOutOfRangeException on the last key.
            for (int i = 0; i < meta.Length; i += 2)
                item.SetMetaData((string)meta[i], meta[i + 1]);
            manager.SaveContent(item);
            // Returns a fresh read, not the object that was saved.
            return manager.GetContent(item.ID);
        }

        private static string[] Names(IList items)
        {
            // Keeps list order, so assertions on the result also check sorting.
            return items.Cast<IContent>().Select(c => (string)c.GetMetaData("Name")).ToArray();
        }

        /// <summary>Runs the action inside a request context, as the site does.</summary>
        private static void InRequest(Action action)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            try
            {
                action();
            }
            finally
            {
                // Cleared in finally so no context leaks into later tests, even when the action
                // throws.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SavedItemReadsBackWithItsMetaFieldsAndUrl()
        {
            List<ExecutedEventArgs> events = new List<ExecutedEventArgs>();
            EventHandler<ExecutedEventArgs> handler = (sender, e) => events.Add(e);
            // Executed is static, so the handler would see events from every manager. Assertions
            // use Contains, which tolerates extra events.
            ContentManager.Executed += handler;
            IContent item;
            try
            {
                item = Save("Pier " + run, "Author", "Ann", "Publication_Date", new DateTime(2020, 5, 1));
                // The Dock item is saved only so it can be deleted, which produces a DeleteContent
                // event for an id other than item's.
                manager.DeleteContent(Save("Dock " + run).ID);
            }
            finally
            {
                ContentManager.Executed -= handler;
            }

            Assert.Equal("<p>Pier " + run + "</p>", item.Content);
            Assert.Equal("Ann", item.GetMetaData("Author"));
            Assert.Equal(new DateTime(2020, 5, 1), item.GetMetaData("Publication_Date"));
            // A meta field that was never set reads back as null.
            Assert.Null(item.GetMetaData("Title"));
            Assert.Equal(ContentStatus.Published, item.Status);
            Assert.IsAssignableFrom<IOwnership>(item);
            // The Url is "~/" plus the Name with its space turned into a hyphen: "Pier 3f2a9c01"
            // becomes "~/Pier-3f2a9c01".
            Assert.Equal("~/Pier-" + run, item.Url);
            Assert.Equal("~/Pier-" + run + ".aspx", item.UrlWithExtension);
            // The upper-case path still finds the item, so URL lookup is expected to ignore case.
            Assert.Equal(item.ID, manager.Provider.GetContent("~/PIER-" + run).ID);
            Assert.Contains(events, e => e.CommandName == "CreateContent" && e.ItemID == item.ID && e.Data is IContent);
            Assert.Contains(events, e => e.CommandName == "DeleteContent" && e.ItemID != item.ID);
        }

        [Fact]
        public void ListByFilterExpressionIsSortedAndPaged()
        {
            // Saved out of order so the sort is really tested. Echo has a different author, so the
            // filter must leave it out.
            foreach (string name in new[] { "Bravo", "Delta", "Alpha", "Charlie" })
                Save(name, "Author", "Sorter " + run);
            Save("Echo", "Author", "Other " + run);

            string filter = "Author=Sorter " + run;
            // The first argument is a start row and the second a row count. Name DESC gives Delta,
            // Charlie, Bravo, Alpha; starting at row 1 and taking 2 gives Charlie, Bravo.
            IList page = manager.GetContent(1, 2, "Name DESC", (ContentStatus?)null, (Guid[])null, filter);

            Assert.Equal(new[] { "Charlie", "Bravo" }, Names(page));
            // The count ignores paging and covers all four items that match.
            Assert.Equal(4, manager.ContentCount(filter));
            // A count of 0 means no limit. Ascending order Alpha, Bravo, Charlie, Delta, started
            // at row 3, leaves only Delta.
            Assert.Equal(new[] { "Delta" }, Names(manager.GetContent(3, 0, "Name", (ContentStatus?)null, (Guid[])null, filter)));
        }

        [Fact]
        public void StagedContentIsPublishedOrCancelled()
        {
            IContent draft = manager.CreateContent("text/html");
            draft.Content = "v1";
            draft.SetMetaData("Name", "Staged " + run);
            manager.SaveContent(draft, ContentStatus.Draft);
            Assert.Equal(ContentStatus.Draft, manager.GetContent(draft.ID).Status);

            // Publishing moves the draft from Draft to Published.
            manager.PublishContent(draft.ID);
            Assert.Equal(ContentStatus.Published, manager.GetContent(draft.ID).Status);

            IContent staged = manager.GetStagedContent(draft.ID);
            staged.Content = "v2";
            // Saving the staged copy with the default status makes v2 the live content.
            manager.SaveContent(staged);
            Assert.Equal("v2", manager.GetContent(draft.ID).Content);

            staged = manager.GetStagedContent(draft.ID);
            staged.Content = "v3";
            // The v3 edit is never saved; CancelChanges must discard it and leave the item
            // unlocked.
            manager.CancelChanges(draft.ID);
            Assert.Equal("v2", manager.GetContent(draft.ID).Content);
            Assert.Equal("v2", manager.GetCurrentState(draft.ID).Content);
            Assert.False(manager.GetCurrentState(draft.ID).Locked);
        }

        [Fact]
        public void CommentsAreFoundByFilterString()
        {
            Guid group = Guid.NewGuid();
            IContent first = Save("Ferry " + run);
            IContent second = Save("Bus " + run);
            foreach (IContent item in new[] { first, second })
            {
                // Both items share one ParentID, which the GroupID filter below matches.
                item.ParentID = group;
                manager.SaveContent(item);
            }
            Func<IContent, string, string, IComment> comment = (item, author, text) =>
            {
                IComment c = manager.CreateComment(item);
                c.Author = author;
                c.Text = text;
                manager.SaveComment(c);
                return c;
            };
            IComment praise = comment(first, "Ann", "A calm crossing");
            IComment moan = comment(first, "Bob", "Late again, a rough crossing");
            IComment other = comment(second, "Ann", "On time");

            // The first argument is empty and the filter is "Key:value;" pairs separated by
            // semicolons. Results are compared in the order the comments were created.
            Func<string, Guid[]> ids = filter => manager.GetComments("", filter).Cast<IComment>().Select(c => c.ID).ToArray();
            Assert.Equal(new[] { praise.ID, moan.ID }, ids("ParentID:" + first.ID + ";"));
            // Text matches a substring without regard to case: "rough CROSSING" finds only Bob's
            // comment, not "A calm crossing".
            Assert.Equal(new[] { moan.ID }, ids("ParentID:" + first.ID + ";Text:rough CROSSING"));
            // GroupID reaches comments through their items' ParentID, and "ann" matches Ann on
            // both items while Bob is left out.
            Assert.Equal(new[] { praise.ID, other.ID }, ids("GroupID:" + group + ";Author:ann"));
            Assert.Equal(2, manager.GetComments(first.ID).Count);
        }

        [Fact]
        public void CategoryFilterTakesTheCategoryTree()
        {
            // Boats is the parent, Sailboats its child, and Cars is unrelated.
            ICategory boats = manager.CreateCategory("Boats " + run);
            manager.SaveCategory(boats);
            ICategory sailboats = manager.CreateCategory("Sailboats " + run);
            sailboats.ParentCategoryID = boats.ID;
            manager.SaveCategory(sailboats);
            manager.SaveCategory(manager.CreateCategory("Cars " + run));
            InRequest(() =>
            {
                Save("Tug " + run, "Category", boats.CategoryName);
                Save("Yacht " + run, "Category", sailboats.CategoryName);
                Save("Van " + run, "Category", "Cars " + run);
            });

            // The tree lists the root and then its descendants; the reverse tree lists from the
            // child up to the root.
            Assert.Equal(new[] { boats.ID, sailboats.ID }, manager.GetCategoriesTree(boats).Cast<ICategory>().Select(c => c.ID));
            Assert.Equal(new[] { sailboats.ID, boats.ID }, manager.Provider.GetCategoriesTreeReverse(sailboats).Cast<ICategory>().Select(c => c.ID));
            string filter = "Category=" + boats.CategoryName;
            // A category filter also takes items in subcategories, so Yacht comes in through
            // Sailboats and Van stays out.
            Assert.Equal(new[] { "Tug " + run, "Yacht " + run }, Names(manager.GetContent(0, 0, "Name", (ContentStatus?)null, (Guid[])null, filter)));
            Assert.Equal(2, manager.ContentCount(filter));
        }

        [Fact]
        public void TaggedItemsAreListedByTag()
        {
            IContent ferry = Save("Night ferry " + run);
            IContent bus = Save("Night bus " + run);
            manager.SaveTags(ferry.ID, new List<string> { "night " + run, "sea " + run });
            // The bus tag differs from the ferry's "night" tag only in case.
            manager.SaveTags(bus.ID, new List<string> { "Night " + run });

            // The tag name keeps the case it was first saved with.
            Assert.Equal(new[] { "night " + run, "sea " + run }, manager.GetTags(ferry.ID).Cast<ITag>().Select(t => t.TagName));
            // The tag search ignores case and finds both items under one tag. ContentsTagged of 2
            // below shows the bus reused the existing tag.
            Assert.Equal(new[] { "Night bus " + run, "Night ferry " + run }, Names(manager.GetContent(0, 0, "Name", "NIGHT " + run)));
            Assert.Equal(2, manager.TaggedContentCount("night " + run));
            Assert.Equal(2, manager.GetTag("night " + run).ContentsTagged);

            manager.DeleteTag(manager.GetTag("sea " + run).ID);
            // Deleting a tag removes it from every item, so no item is listed under it any more.
            Assert.Empty(manager.GetContent(0, 0, "", "sea " + run));
            Assert.Single(manager.GetTags(ferry.ID));
        }

        [Fact]
        public void RatingsAreSavedReadAndDeleted()
        {
            IContent item = Save("Rated " + run);
            IRating rating = manager.CreateRating(item.ID);
            // Votes are stored as given: 9 points over 2 votes.
            rating.VotesCount = 2;
            rating.VotesSum = 9;
            manager.SaveRating(rating);

            IRating stored = manager.GetRating(item.ID);
            Assert.Equal(2, stored.VotesCount);
            Assert.Equal(9, stored.VotesSum);
            manager.DeleteRating(item.ID);
            Assert.Null(manager.GetRating(item.ID));
        }

        [Fact]
        public void ThumbnailsAreAddedReplacedAndSaved()
        {
            IContent item = Save("Pictured " + run);
            manager.AddThumbnail(item, new byte[] { 1 }, "image/png", ".png", "small", false);
            // With the last argument false, the new thumbnail is appended and the existing one
            // kept.
            IThumbnail large = manager.AddThumbnail(item, new byte[] { 1, 2 }, "image/png", ".png", "large", false);
            large.Width = 40;
            manager.SaveThumbnail(large);

            IList thumbnails = manager.GetContent(item.ID).Thumbnails;
            Assert.Equal(new[] { "small", "large" }, thumbnails.Cast<IThumbnail>().Select(t => t.Title));
            Assert.Equal(40, ((IThumbnail)thumbnails[1]).Width);
            // A thumbnail's Url is its item's Url plus ".tmb.ashx".
            Assert.Equal(item.Url + ".tmb.ashx", ((IThumbnail)thumbnails[1]).Url);

            // With the last argument true, all existing thumbnails are replaced, leaving only
            // "only".
            manager.AddThumbnail(item, new byte[] { 3 }, "image/gif", ".gif", "only", true);
            Assert.Equal(new[] { "only" }, manager.GetContent(item.ID).Thumbnails.Cast<IThumbnail>().Select(t => t.Title));
        }

        [Fact]
        public void VariablesAreKeptPerProviderOrGlobally()
        {
            string root = manager.GetVariable(Variables.SecurityRootID);
            Assert.NotNull(root);
            // The global SecurityRootID holds the string form of Permissions.ID.
            Assert.Equal(root, manager.Permissions.ID.ToString());

            // The true flag sets the provider-level value; the global value stays root, and
            // setting null removes the provider value.
            manager.SetVariable(Variables.SecurityRootID, run, true);
            Assert.Equal(run, manager.GetVariable(Variables.SecurityRootID, true));
            Assert.Equal(root, manager.GetVariable(Variables.SecurityRootID));
            manager.SetVariable(Variables.SecurityRootID, null, true);
            Assert.Null(manager.GetVariable(Variables.SecurityRootID, true));
        }

        [Fact]
        public void ExportedItemsComeBackOnImport()
        {
            IContent item = Save("Exported " + run, "Author", "Ann", "Publication_Date", new DateTime(2021, 3, 4));
            manager.AddThumbnail(item, new byte[] { 1 }, "image/png", ".png", "first", false);
            manager.AddThumbnail(item, new byte[] { 2 }, "image/png", ".png", "second", false);
            GenericContentModule module = new GenericContentModule();

            // The whole module is exported before the delete; Import must recreate the item under
            // its old id.
            DataSet data = module.Export();
            manager.DeleteContent(item.ID);
            Assert.Null(manager.GetContent(item.ID));
            module.Import(data);

            IContent imported = manager.GetContent(item.ID);
            Assert.Equal(item.Content, imported.Content);
            Assert.Equal("Ann", imported.GetMetaData("Author"));
            Assert.Equal(new DateTime(2021, 3, 4), imported.GetMetaData("Publication_Date"));
            Assert.Equal(item.Languages, imported.Languages);
            // Thumbnails come back in the order they were added.
            Assert.Equal(new[] { "first", "second" }, imported.Thumbnails.Cast<IThumbnail>().Select(t => t.Title));
        }

        [Fact]
        public void ConditionsJoinAsTheyAreGiven()
        {
            string author = "Joiner " + run;
            Save("Ada", "Author", author, "Publication_Date", new DateTime(2020, 1, 1));
            Save("Bea", "Author", author, "Publication_Date", new DateTime(2021, 1, 1));
            Save("Cy", "Author", author, "Publication_Date", new DateTime(2022, 1, 1));
            MetaSearchInfo byAuthor = new MetaSearchInfo(MetaValueTypes.ShortText, "Author", author);
            // Lists all matching rows, sorted by Name.
            Func<IMetaSearchInfo[], string[]> names = filter => Names(manager.GetContent(0, 0, "Name", filter));

            // Several Equal entries on one key: any of them.
            Assert.Equal(new[] { "Ada", "Cy" }, names(new IMetaSearchInfo[] { byAuthor,
                new MetaSearchInfo(MetaValueTypes.ShortText, "Name", "Ada"), new MetaSearchInfo(MetaValueTypes.ShortText, "Name", "Cy") }));
            // A raw string is converted by the key's value type; And then Or, left to right.
            Assert.Equal(new[] { "Bea", "Cy" }, names(new IMetaSearchInfo[] {
                new MetaSearchInfo(MetaValueTypes.DateTime, "Publication_Date", "2021-06-01", SearchCondition.GreaterThen),
                new MetaSearchInfo(MetaValueTypes.ShortText, "Name", "Bea", SearchCondition.Equal, JoinType.Or), byAuthor }));
            // Like uses % as a wildcard, and "c%" matches "Cy" despite the case.
            Assert.Equal(new[] { "Cy" }, names(new IMetaSearchInfo[] { byAuthor,
                new MetaSearchInfo(MetaValueTypes.ShortText, "Name", "c%", SearchCondition.Like) }));
            // NotEqual keeps the author's items whose Name isn't Cy.
            Assert.Equal(new[] { "Ada", "Bea" }, names(new IMetaSearchInfo[] { byAuthor,
                new MetaSearchInfo(MetaValueTypes.ShortText, "Name", "Cy", SearchCondition.NotEqual) }));
            // Sort on the item's own property.
            Assert.Equal(new[] { "Cy", "Bea", "Ada" }, Names(manager.GetContent(0, 0, "DateCreated DESC", byAuthor)));
        }

        [Fact]
        public void AnEmptyFieldIsNullAndSortsFirst()
        {
            string author = "Blank " + run;
            Save("Full", "Author", author, "Title", "Harbour");
            // Full has a Title, Empty an empty Title, and Missing none at all.
            Save("Empty", "Author", author, "Title", "");
            Save("Missing", "Author", author);
            MetaSearchInfo byAuthor = new MetaSearchInfo(MetaValueTypes.ShortText, "Author", author);

            // SearchCondition.Null matches both the empty and the missing Title, so an empty value
            // is stored as null.
            Assert.Equal(new[] { "Empty", "Missing" }, Names(manager.GetContent(0, 0, "Name", byAuthor,
                new MetaSearchInfo(MetaValueTypes.ShortText, "Title", null, SearchCondition.Null))));
            Assert.Equal("Full", Names(manager.GetContent(0, 0, "Title DESC", byAuthor))[0]);
            // Nulls sort first under Title ASC, and the tie between Empty and Missing is broken by
            // Name DESC, putting Missing first.
            Assert.Equal("Missing", Names(manager.GetContent(0, 0, "Title ASC, Name DESC", byAuthor))[0]);
        }

        [Fact]
        public void AMissingItemIsNullOrEmptyOrZero()
        {
            Guid missing = Guid.NewGuid();

            Assert.Null(manager.GetContent(missing));
            Assert.Null(manager.Provider.GetContent("~/Nowhere-" + run));
            Assert.Null(manager.GetCurrentState(missing));
            // Unlike the other lookups, GetStagedContent throws for an unknown id.
            Assert.Throws<ArgumentException>(() => manager.GetStagedContent(missing));
            Assert.Null(manager.GetCategory(missing));
            // DeleteCategory returns null when there is no such category.
            Assert.Null(manager.DeleteCategory(missing));
            Assert.Empty(manager.GetCategoriesTree(null));
            Assert.Empty(manager.GetComments(missing));
            Assert.Empty(manager.GetContent(0, 0, "", "no tag " + run));
            Assert.Equal(0, manager.TaggedContentCount("no tag " + run));
            // The same zero is expected with a null first argument.
            Assert.Equal(0, manager.TaggedContentCount(null, "no tag " + run));
        }
    }
}

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>The provider in the site: what the site saves is in its data file after a restart.</summary>
    public class ContentProviderSiteTests : IClassFixture<ContentProviderSiteTests.SeededSite>
    {
        /// <summary>
        /// Relative path of the content web service, appended to the site's address.
        /// </summary>
        private const string Service = "Sitefinity/Admin/Services/ContentService.asmx/";
        private readonly SeededSite site;

        public ContentProviderSiteTests(SeededSite site)
        {
            this.site = site;
        }

        /// <summary>The site, with one item saved through ContentManager into its data.</summary>
        public class SeededSite : SiteFixture
        {
            /// <summary>
            /// A fixed id so the test can find the item after the restart.
            /// </summary>
            public readonly Guid ItemId = Guid.NewGuid();

            public SeededSite()
            {
                ContentManager manager = new ContentManager();
                // Creates the item under the chosen id rather than a generated one.
                IContent item = manager.CreateContent("text/html", ItemId);
                item.Content = "<p>Timetable</p>";
                item.SetMetaData("Name", "Timetable " + ItemId);
                manager.SaveContent(item);
                UseTestData();
            }
        }

        [Fact]
        public void DataSavedByTheSiteSurvivesARestart()
        {
            Guid parent = Guid.NewGuid();
            SiteClient admin = site.Open("admin", "admin");
            // The JSON moves the seeded item under a new random parent.
            admin.PostJson(Service + "MoveContent", "{\"contentIDs\":[\"" + site.ItemId + "\"],\"newParentID\":\"" + parent +
                "\",\"currentCulture\":\"\",\"providerName\":\"Generic_Content\"}");
            Assert.Equal(System.Net.HttpStatusCode.OK, admin.Status);

            // Stopping and reopening the site means the listing must come from what was stored.
            site.Stop();
            admin = site.Open("admin", "admin");
            admin.PostJson(Service + "GetContentItems", "{\"startRowIndex\":0,\"maximumRows\":10,\"sortExpression\":\"\",\"filterExpression\":\"ParentID = " +
                parent + "\",\"requiredMetaFields\":[\"Name\"],\"currentCulture\":\"\",\"provider\":\"Generic_Content\"}");

            // Only the moved item can be under that fresh parent, so the count is 1.
            Assert.Contains("\"Count\":1}", admin.Html);
            Assert.Contains("\"ID\":\"" + site.ItemId + "\",\"MetaFields\":{\"Name\":\"Timetable " + site.ItemId + "\"}", admin.Html);
        }
    }
}
