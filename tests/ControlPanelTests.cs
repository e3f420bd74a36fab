/*
 * Exercises the older control panel admin page through a logged-in SiteClient: creating, editing
 * and versioning an item, searching, viewing permissions, hiding and editing a comment, and
 * managing categories and tags. PanelSite seeds one uniquely named item with a category, a tag and
 * a visible comment. The tests navigate by posting back to controls they locate in the returned
 * HTML with Target, Name and Row. Each step reads control names from the HTML the previous request
 * returned, so the steps in a test must run in their written order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>The older control panel (ControlPanel with CommandPanel) on its admin page.</summary>
    public class ControlPanelTests : IClassFixture<ControlPanelTests.PanelSite>
    {
        /// <summary>
        /// The panel page bound to the Generic_Content provider, which each test loads first.
        /// </summary>
        private const string PanelPage = "Sitefinity/Admin/ControlPanel.aspx?provider=Generic_Content";
        private readonly PanelSite site;

        public ControlPanelTests(PanelSite site)
        {
            this.site = site;
        }

        /// <summary>The site, with an item saved through ContentManager in a category, tagged and commented.</summary>
        public class PanelSite : SiteFixture
        {
            /// <summary>
            /// Eight hex characters of a new Guid, drawn once per run, make the names unique, so
            /// text searches such as Row find only this run's entries.
            /// </summary>
            private static readonly string Suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            public readonly string ItemName = "Pier lights " + Suffix;
            public readonly string Category = "Piers " + Suffix;
            public readonly string Tag = "lighthouse" + Suffix;
            public readonly string Comment = "Lit in winter? " + Suffix;

            public PanelSite()
            {
                ContentManager manager = new ContentManager();
                IContent item = manager.CreateContent("text/html");
                item.Content = "<p>The pier lights are lit at dusk.</p>";
                item.SetMetaData("Name", ItemName);
                item.SetMetaData("Category", Category);
                manager.SaveContent(item);
                manager.SaveCategory(manager.CreateCategory(Category));
                manager.SaveTags(item.ID, new List<string> { Tag });
                IComment comment = manager.CreateComment(manager.GetContent(item.ID));
                comment.Text = Comment;
                comment.Author = "Visitor";
                comment.Visible = true;
                manager.SaveComment(comment);
                UseTestData();
            }
        }

        [Fact]
        public void AnEditorCreatesEditsViewsAndSeesTheHistoryOfAnItem()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(PanelPage);
            // Clicks the create-new button by posting with its event target and no form fields.
            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "createNewButton"));
            string name = "Harbour notice " + Guid.NewGuid().ToString("N");
            // Fills the editor and the name and names the save button in the post, as a click
            // would send; the name carries a Guid so that the later search finds only this item.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("contentEditor"), "<p>The harbour closes at ten.</p>" },
                { admin.FieldName("Name"), name },
                { admin.FieldName("saveButton1"), "Save" }
            });
            // After saving, the panel shows the item with its name as heading and its text.
            Assert.Contains("<h2>" + name + "</h2>", admin.Html);
            Assert.Contains("<p>The harbour closes at ten.</p>", admin.Html);

            // Opens the same item for editing; only the text changes, and the name is kept.
            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "editCommand1"));
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("contentEditor"), "<p>The harbour closes at eleven.</p>" },
                { admin.FieldName("saveButton1"), "Save" }
            });
            Assert.Contains("<p>The harbour closes at eleven.</p>", admin.Html);

            // Switches the tab strip to the tab given as event argument "2"; two Rollback links
            // are expected, one for each save.
            admin.PostBack(new Dictionary<string, string> { { "__EVENTARGUMENT", "2" } }, Target(admin.Html, "tabStrip"));
            Assert.Equal(2, Regex.Matches(admin.Html, ">Rollback</a>").Count);

            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "backButton"));
            // Searches the Name field for the unique name.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("searchField"), "Name" },
                { admin.FieldName("searchWords"), name },
                { admin.FieldName("searchButton"), "Search" }
            });
            Assert.Contains(">" + name + "</a>", admin.Html);

            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "permissionViewButton"));
            Assert.Contains("_PermissionSet1_g_editors_Modify", admin.Html);
        }

        [Fact]
        public void AnEditorHidesAndEditsAComment()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(PanelPage);
            // Opens the comments list, then the edit link in the row holding the fixture's
            // comment.
            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "commentsLink"));
            admin.PostBack(new Dictionary<string, string>(), Target(Row(admin.Html, "<tr", site.Comment), "editComment"));
            // The edit form is filled with the stored author.
            Assert.Contains("value=\"Visitor\"", admin.Html);

            // Changes the author, sets visibility to Hidden and saves.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("authorTxt"), "Harbour master" },
                { admin.FieldName("visibleComment"), "Hidden" },
                { admin.FieldName("saveBtn"), "Save" }
            });
            // The same row, found again by the comment text, now shows the new author and the
            // Hidden label.
            string row = Row(admin.Html, "<tr", site.Comment);
            Assert.Contains("Harbour master", row);
            Assert.Contains(Resources.Messages.Hidden, row);
        }

        [Fact]
        public void CategoriesAreAddedRenamedAndOpenTheirItemsAndTagsOpenTheirItems()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(PanelPage);
            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "categoriesView"));
            // The fixture's category shows its one item.
            Assert.Contains(">" + site.Category + "</a> (1)", admin.Html);

            // Adding a name that already exists is answered with the CategoryExists message.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("newCategoryName"), site.Category },
                { admin.FieldName("addCategory"), "Add" }
            });
            Assert.Contains(Resources.Messages.CategoryExists, admin.Html);

            string renamed = "Jetties " + Guid.NewGuid().ToString("N");
            // Row with "<li" cuts out the category's list entry, and Name takes the rename fields
            // from inside it, so the post targets only this category's controls.
            string row = Row(admin.Html, "<li", ">" + site.Category + "</a>");
            admin.PostBack(new Dictionary<string, string>
            {
                { Name(row, "categoryName"), renamed },
                { Name(row, "saveCategory"), "Rename / move" }
            });
            // After the rename, the entry under the new name still counts its one item.
            row = Row(admin.Html, "<li", ">" + renamed + "</a>");
            Assert.Contains("(1)", row);

            // Opening the category lists its items under a heading with its new name.
            admin.PostBack(new Dictionary<string, string>(), Target(row, "category"));
            Assert.Contains(Resources.Messages.Category + " : " + renamed, admin.Html);
            Assert.Contains(">" + site.ItemName + "</a>", admin.Html);

            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "tagsView"));
            // Opens the fixture's tag from its list entry; the tag view lists the tagged item.
            admin.PostBack(new Dictionary<string, string>(), Target(Row(admin.Html, "<li", ">" + site.Tag + "</a>"), "tag"));
            Assert.Contains(Resources.Messages.Tag + " : " + site.Tag, admin.Html);
            Assert.Contains(">" + site.ItemName + "</a>", admin.Html);
        }

        /// <summary>The postback target of the link whose ID ends with the given one.</summary>
        private static string Target(string html, string id)
        {
            // The href calls __doPostBack with HTML-encoded quotes (&#39;). The capture must end
            // in "$" plus the id right before the closing quote, so "editCommand1" matches
            // "...$editCommand1" but not "...$editCommand12". The first match wins.
            Match m = Regex.Match(html, "__doPostBack\\(&#39;(?<target>[^&]*\\$" + Regex.Escape(id) + ")&#39;");
            Assert.True(m.Success, "No link " + id);
            return m.Groups["target"].Value;
        }

        /// <summary>The form field name of the control whose ID ends with the given one.</summary>
        private static string Name(string html, string id)
        {
            // The same suffix match on the name attribute; the first control whose name ends in
            // "$" plus the id wins.
            Match m = Regex.Match(html, "name=\"(?<name>[^\"]*\\$" + Regex.Escape(id) + ")\"");
            Assert.True(m.Success, "No field " + id);
            return m.Groups["name"].Value;
        }

        /// <summary>The HTML from the row start before the text to the next row start.</summary>
        private static string Row(string html, string rowStart, string text)
        {
            // Takes the first occurrence of the text, then the last rowStart before it and the
            // first rowStart after it; with no later rowStart the slice runs to the end. For
            // "<li>a</li><li>b</li>" and text "b", the result is "<li>b</li>".
            int at = html.IndexOf(text, StringComparison.Ordinal);
            Assert.True(at >= 0, "No row with " + text);
            int start = html.LastIndexOf(rowStart, at, StringComparison.Ordinal);
            int end = html.IndexOf(rowStart, at, StringComparison.Ordinal);
            return html.Substring(start, (end < 0 ? html.Length : end) - start);
        }
    }
}
