/*
 * Drives the module's property editors and dialogs through the site's pages as an admin, as an
 * editor with limited rights and as a visitor. Each change is checked by fetching the public page
 * afterwards. One EditorsSite is shared by every test of the class, so the items, categories and
 * block contents that one test leaves behind are what the next one sees. Each step posts a form
 * back through SiteClient. The values that PageEditingTests.Row and Target read from the returned
 * HTML become the grid's Select$ argument and the postback target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The module's property editors and dialogs, opened by the page editor's stand-in
    /// ("?cmsEdit=&lt;control&gt;&amp;cmsProperty=&lt;property&gt;"), and the tag editor of the older panel.
    /// </summary>
    public class PageEditorsTests : IClassFixture<PageEditorsTests.EditorsSite>
    {
        private readonly EditorsSite site;

        public PageEditorsTests(EditorsSite site)
        {
            this.site = site;
        }

        /// <summary>The site with items of 2013 in two categories, beside the items it ships with.</summary>
        public class EditorsSite : SiteFixture
        {
            /// <summary>
            /// An eight-character hex suffix is drawn once for the fixture class. It keeps these
            /// category and item names apart from the ones the site ships with, so regex lookups by
            /// name find only these.
            /// </summary>
            private static readonly string Suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            public readonly string Piers = "Piers " + Suffix;
            public readonly string Boats = "Boats " + Suffix;
            public readonly string Crane = "Crane notice " + Suffix;
            public readonly string Tide = "Tide table " + Suffix;
            /// <summary>
            /// Kept so a test can filter the news page by this category's id through CntCatID.
            /// </summary>
            public readonly Guid PiersId;

            /// <summary>
            /// The categories are saved first, and each item then names its category by title:
            /// Crane goes under Piers and Tide under Boats. Only Tide is in Boats, which the
            /// category selector test relies on.
            /// </summary>
            public EditorsSite()
            {
                ContentManager manager = new ContentManager("Generic_Content");
                ICategory piers = manager.CreateCategory(Piers);
                manager.SaveCategory(piers);
                PiersId = piers.ID;
                ICategory boats = manager.CreateCategory(Boats);
                manager.SaveCategory(boats);
                Save(manager, Guid.NewGuid(), Crane, new DateTime(2013, 3, 1), Piers, "<p>The crane is out of order.</p>");
                Save(manager, Guid.NewGuid(), Tide, new DateTime(2013, 2, 1), Boats, "<p>High tide at noon.</p>");
                UseTestData(true);
            }

            /// <summary>
            /// The given name is stored as both Name and Title, so grids and lists show the item
            /// under that name and Row can find it by it.
            /// </summary>
            private static void Save(ContentManager manager, Guid id, string name, DateTime date, string category, string text)
            {
                IContent item = manager.CreateContent("text/html", id);
                item.Content = text;
                item.SetMetaData("Name", name);
                item.SetMetaData("Title", name);
                item.SetMetaData("Publication_Date", date);
                item.SetMetaData("Category", category);
                item.Status = ContentStatus.Published;
                // Through the provider: the manager's SaveContent clears cached category counts of the web cache.
                manager.Provider.SaveContent(item);
            }
        }

        /// <summary>ContentSelector, CategoriesSelector and RssContentSelector set the properties that the pages then show.</summary>
        [Fact]
        public void TheSelectorsSetTheControlsPropertiesThatThePagesThenShow()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=sharedContent&cmsProperty=ContentID");
            // A provider picked in the list brings its items, under the one list.
            foreach (string provider in new[] { "News", "Generic_Content" })
                admin.PostBack(new Dictionary<string, string> { { admin.FieldName("providersList"), provider } }, admin.FieldName("providersList"));
            // Each provider picked in the loop above posts the list back, and this assert checks
            // that switching providers leaves a single providers list rather than adding one per
            // pick.
            Assert.Single(Regex.Matches(admin.Html, "<select[^>]*providersList\""));
            // The grid's Select$ event argument carries the row that Row finds for the Tide item.
            // That makes Tide the shared block's content, so an anonymous visitor then sees its
            // HTML in the shared block.
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { "__EVENTARGUMENT", "Select$" + PageEditingTests.Row(admin.Html, "itemsGrid", site.Tide) } },
                PageEditingTests.Target(admin.Html, "itemsGrid"));
            Assert.Equal("<p>High tide at noon.</p>", PageEditingTests.Block(site.Open().Get("Default.aspx"), "shared"));

            admin.Get("Default.aspx?cmsEdit=contentView&cmsProperty=SelectedCategories");
            // The checkbox's generated form name is read from the markup just before the Boats
            // label, so the post can tick that category without knowing the name in advance.
            string boats = Regex.Match(admin.Html, "name=\"(?<name>[^\"]*categorySelectedCheckbox)\" /></span></td><td>" + Regex.Escape(site.Boats) + "<").Groups["name"].Value;
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { boats, "on" }, { "propertyEditor$save", "Save" } });
            // Only Tide is in Boats, so after the save the content view lists just its title.
            Assert.Equal(new[] { site.Tide }, PageEditingTests.Titles(PageEditingTests.Block(site.Open().Get("Default.aspx"), "contentView")));

            // The page's feed control gives the feed its channels when the page is shown.
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");
            Assert.Contains("<item>", visitor.Get("News/newsFeed.rss"));
            admin.Get("News.aspx?cmsEdit=newsFeed&cmsProperty=Channels");
            PageEditingTests.Submit(admin, new Dictionary<string, string>(), PageEditingTests.Target(admin.Html, "clearAllChannels"));
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { "propertyEditor$save", "Save" } });
            // The page is shown again after the channels are cleared, so that the feed takes the
            // now empty channel list and carries no item.
            visitor.Get("News.aspx");
            Assert.DoesNotContain("<item>", visitor.Get("News/newsFeed.rss"));
        }

        /// <summary>
        /// HtmlContentEditor edits the block's HTML, shares it as a new item (ShareContentDialog with
        /// the item's meta fields and category), branches it back to local HTML, and selects the
        /// shared item again (SelectContentDialog), and then another item in its place.
        /// </summary>
        [Fact]
        public void TheHtmlEditorEditsSharesBranchesAndSelectsTheBlock()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            // The link uses the provider-prefixed item id form, and on the public page it comes
            // out as the item's page path, as tenWithLink shows.
            PageEditingTests.Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName("RadEditor1"), "<p>The office opens at ten. <a href=\"[Generic_Content]6b1f4c2e-8d3a-4e5b-9c70-1a2b3c4d5e01\">Hours</a></p>" },
                { "propertyEditor$save", "Save" }
            });
            string tenWithLink = "<p>The office opens at ten. <a href=\"/Harbour-opening-hours.aspx\">Hours</a></p>";
            Assert.Equal(tenWithLink, PageEditingTests.Block(site.Open().Get("Default.aspx"), "notice"));

            string name = "Office hours " + Guid.NewGuid().ToString("N").Substring(0, 8);
            admin.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            // ShareContent opens the share dialog. The name gets a fresh suffix, so later lookups
            // by name in the content list and on the news page find only this item.
            PageEditingTests.Submit(admin, new Dictionary<string, string>(), PageEditingTests.Target(admin.Html, "ShareContent"));
            PageEditingTests.Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName("contentMetaFields$ctl00$Name"), name },
                { admin.FieldName("Category$ctl00$categoriesList"), site.Piers },
                { admin.FieldName("saveButton"), "Share" }
            });
            // After sharing, the page offers to branch the content, and the admin sees no
            // permissions warning.
            Assert.Contains(Resources.Messages.BranchContent, admin.Html);
            Assert.DoesNotContain(Resources.Messages.InsufficientPermissions, admin.Html);
            // The shared item keeps the link to the item as a dynamic link.
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { "propertyEditor$save", "Save" } });
            Assert.Equal(tenWithLink, PageEditingTests.Block(site.Open().Get("Default.aspx"), "notice"));
            admin.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            // The block now points at the shared item, so this save changes the shared item's
            // text. The later reselection of the shared item shows this text again.
            PageEditingTests.Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName("RadEditor1"), "<p>The office opens at eleven.</p>" },
                { "propertyEditor$save", "Save" }
            });
            // The item was shared into Piers, so the news page filtered by that category's id
            // lists it as a link with its name.
            Assert.Contains(">" + name + "</a>", PageEditingTests.Block(site.Open().Get("News.aspx?CntCatID=" + site.PiersId), "items"));

            // The editor, with the View right alone, changes the shared text and saves: the block keeps the item, and the
            // item is not left locked by him. He can look at another shared item, one without versions.
            BackEndTests.SetEditorRights(admin, BackEndTests.Panel, "g_editors_View");
            SiteClient editor = site.Open("editor", "editor");
            editor.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            // The editor sees the permissions warning, and the save that follows does not reach
            // the shared item, as the next assert on the public page shows.
            Assert.Contains(Resources.Messages.InsufficientPermissions, editor.Html);
            PageEditingTests.Submit(editor, new Dictionary<string, string>
            {
                { editor.FieldName("RadEditor1"), "<p>The office never opens.</p>" },
                { "propertyEditor$save", "Save" }
            });
            Assert.Equal("<p>The office opens at eleven.</p>", PageEditingTests.Block(site.Open().Get("Default.aspx"), "notice"));
            admin.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            Assert.DoesNotContain("being edited by editor", admin.Html);
            editor.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            PageEditingTests.Submit(editor, new Dictionary<string, string>(), PageEditingTests.Target(editor.Html, "SelectContent"));
            PageEditingTests.Submit(editor, new Dictionary<string, string> { { "__EVENTARGUMENT", "Select$" + PageEditingTests.Row(editor.Html, "contentList", site.Tide) } },
                PageEditingTests.Target(editor.Html, "contentList"));
            // The selected item's HTML appears encoded in the editor's markup. The warning stays
            // because the editor still has only the View right.
            Assert.Contains("&lt;p&gt;High tide at noon.&lt;/p&gt;", editor.Html);
            Assert.Contains(Resources.Messages.InsufficientPermissions, editor.Html);
            // The admin's page is still the editor opened for the lock check. Pressing
            // ShareContent while the block holds a shared item branches the block, and the page
            // then offers sharing again, so the save that follows changes only the block's own
            // HTML.
            PageEditingTests.Submit(admin, new Dictionary<string, string>(), PageEditingTests.Target(admin.Html, "ShareContent"));
            Assert.Contains(Resources.Messages.ShareContent, admin.Html);
            PageEditingTests.Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName("RadEditor1"), "<p>The office is closed today.</p>" },
                { "propertyEditor$save", "Save" }
            });
            Assert.Equal("<p>The office is closed today.</p>", PageEditingTests.Block(site.Open().Get("Default.aspx"), "notice"));

            admin.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            // Selecting the shared item by its name puts it back into the block. It still shows
            // the text saved before branching, so the branched edit did not touch it.
            PageEditingTests.Submit(admin, new Dictionary<string, string>(), PageEditingTests.Target(admin.Html, "SelectContent"));
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { "__EVENTARGUMENT", "Select$" + PageEditingTests.Row(admin.Html, "contentList", name) } },
                PageEditingTests.Target(admin.Html, "contentList"));
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { "propertyEditor$save", "Save" } });
            Assert.Equal("<p>The office opens at eleven.</p>", PageEditingTests.Block(site.Open().Get("Default.aspx"), "notice"));

            // The editor shows the selected item's text as it is, and Save leaves it so.
            admin.Get("Default.aspx?cmsEdit=noticeBlock&cmsProperty=Content");
            PageEditingTests.Submit(admin, new Dictionary<string, string>(), PageEditingTests.Target(admin.Html, "SelectContent"));
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { "__EVENTARGUMENT", "Select$" + PageEditingTests.Row(admin.Html, "contentList", site.Crane) } },
                PageEditingTests.Target(admin.Html, "contentList"));
            // The textarea holds the item's HTML encoded, as stored, after a leading newline that
            // may be CRLF or LF.
            Assert.Matches("<textarea[^>]*>\\r?\\n&lt;p&gt;The crane is out of order.&lt;/p&gt;</textarea>", admin.Html);
            PageEditingTests.Submit(admin, new Dictionary<string, string> { { "propertyEditor$save", "Save" } });
            // Saving without edits leaves the crane item's HTML exactly as it was.
            Assert.Equal("<p>The crane is out of order.</p>", PageEditingTests.Block(site.Open().Get("Default.aspx"), "notice"));
        }

        /// <summary>The designer's editor tools dialog (EditorOptionsDialog) lists the editor's tools and modules, checked while enabled.</summary>
        [Fact]
        public void TheEditorToolsDialogListsTheEditorsToolsAndModules()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=inlineContent");
            // editorOptionsButton opens the tools dialog of the inline content block's editor.
            PageEditingTests.Submit(admin, new Dictionary<string, string>(), PageEditingTests.Target(admin.Html, "editorOptionsButton"));
            List<string> checkedTools = new List<string>();
            // Collects the label of each checkbox rendered as checked, in page order. The pattern
            // needs the label to follow its input directly.
            foreach (Match m in Regex.Matches(admin.Html, "<input[^>]*type=\"checkbox\"[^>]*checked=\"checked\"[^>]*/><label[^>]*>(?<name>[^<]*)</label>"))
                checkedTools.Add(m.Groups["name"].Value);
            // Assert.Equal compares order as well, so the dialog must list exactly these enabled
            // tools and modules in this order.
            Assert.Equal(new[] { "Bold", "Italic", "Underline", "InsertLink", "InsertImage", "StatisticsModule" }, checkedTools);

            // The Cancel link's postback target is read from its HTML-encoded __doPostBack call.
            // Posting it closes the dialog, which the absence of the configEditor markup confirms.
            PageEditingTests.Submit(admin, new Dictionary<string, string>(), Regex.Match(admin.Html, "__doPostBack\\(&#39;(?<target>[^&]*editorOptions\\$ctl\\d+)&#39;[^>]*>Cancel<").Groups["target"].Value);
            Assert.DoesNotContain("class=\"configEditor\"", admin.Html);
        }

        /// <summary>The older panel's new item form tags the item with the tags of its TagEditor.</summary>
        [Fact]
        public void TheOlderPanelsTagEditorTagsANewItem()
        {
            // A fresh suffix keeps both tags apart from any other tag in the site's lists.
            string tag = "lantern" + Guid.NewGuid().ToString("N").Substring(0, 8);
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Sitefinity/Admin/ControlPanel.aspx?provider=Generic_Content");
            admin.PostBack(new Dictionary<string, string>(), PageEditingTests.Target(admin.Html, "createNewButton"));
            // The tag field takes semicolon-separated names, trailing semicolon included, and each
            // name becomes one tag on the new item.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("contentEditor"), "<p>The lantern is lit.</p>" },
                { admin.FieldName("Name"), "Lantern " + tag },
                { admin.FieldName("tagsControl$ctl00$selectedTags"), tag + ";harbour" + tag + ";" },
                { admin.FieldName("saveButton1"), "Save" }
            });
            // The news page's tags list shows both tags once the item is saved.
            string tags = PageEditingTests.Block(site.Open().Get("News.aspx"), "tagsList");
            Assert.Contains(">" + tag + "<", tags);
            Assert.Contains(">harbour" + tag + "<", tags);
        }
    }
}
