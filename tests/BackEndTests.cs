/*
 * Drives the content admin page and the dashboard and export pages through a SiteClient, as admin
 * or editor, against items seeded once by the AdminSite fixture. Each test loads a page with Get,
 * finds the UniqueID of the control it needs by searching the returned HTML with the Part, Row,
 * Node, Control and Target helpers, and posts back form fields, then asserts on the new page's
 * HTML, URL or status. Every seeded name carries the fixture's Key, so these text searches only
 * hit this fixture's data. One AdminSite instance is shared by all tests in the class, and several
 * tests change it by deleting comments, categories and tags or by saving settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Telerik.Security;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The admin page's comments, categories, tags, permissions and providers, and the host's
    /// dashboard and export/import pages, used as an editor or administrator uses them.
    /// </summary>
    public class BackEndTests : IClassFixture<BackEndTests.AdminSite>
    {
        /// <summary>
        /// Generic_Content provider's panel; tests append "&amp;View=comments", "&amp;View=cat",
        /// "&amp;View=tags" or "&amp;View=globalPerm" to pick the view.
        /// </summary>
        internal const string Panel = "Sitefinity/Admin/Modules.aspx?module=generic_content&DataProvider=Generic_Content";
        private readonly AdminSite site;

        public BackEndTests(AdminSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The site, with two items of the key's names saved through ContentManager: the quay
        /// (category Piers, tags quay and pier, owned by admin) and the ferry (category Harbour, tags
        /// pier and net put on by the editor), a comment of each of three readers on the quay, and the categories Harbour and Piers
        /// under it.
        /// </summary>
        public class AdminSite : SiteFixture
        {
            /// <summary>
            /// First 8 hex digits of a new GUID, e.g. "3f9a0c12", appended to every name so "Quay
            /// 3f9a0c12" can be found with IndexOf even when the database holds items from earlier
            /// runs.
            /// </summary>
            public readonly string Key = Guid.NewGuid().ToString("N").Substring(0, 8);
            public readonly Guid QuayId;
            public readonly Guid HarbourId;

            public AdminSite()
            {
                ContentManager manager = new ContentManager();
                // The quay is owned by admin, so it is the item that appears in admin's own list
                // on the dashboard.
                IContent quay = Item(manager, "Quay " + Key, "Piers" + Key, "admin");
                QuayId = quay.ID;
                // Admin tags the quay with quay and pier, and the editor tags the ferry with pier
                // and net. That gives the tag counts pier 2, quay 1 and net 1, and gives admin
                // quay but not net under My tags.
                manager.SaveTags(quay.ID, new List<string> { "quay" + Key, "pier" + Key }, "admin");
                // No owner, so the ferry appears among the last modified items but not among the
                // admin's own items.
                IContent ferry = Item(manager, "Ferry " + Key, "Harbour" + Key, null);
                manager.SaveTags(ferry.ID, new List<string> { "pier" + Key, "net" + Key }, "editor");
                foreach (string reader in new[] { "Ann" + Key, "Bob" + Key, "Cy" + Key })
                {
                    // Three comments go on the quay. The spam test uses Cy's, and the moderation
                    // test edits and deletes Ann's and hides Bob's, so the tests do not act on
                    // each other's comments.
                    IComment comment = manager.CreateComment(quay);
                    comment.Author = reader;
                    comment.Text = "Nice quay, says " + reader;
                    manager.SaveComment(comment);
                }
                // The categories come after the items: saving an item of an existing category
                // needs a web request.
                ICategory harbour = manager.CreateCategory("Harbour" + Key);
                manager.SaveCategory(harbour);
                HarbourId = harbour.ID;
                ICategory piers = manager.CreateCategory("Piers" + Key);
                // Piers becomes a child of Harbour. The category test relies on this nesting when
                // it looks inside Harbour's tree node.
                piers.ParentCategoryID = harbour.ID;
                manager.SaveCategory(piers);
                UseTestData();
            }

            private static IContent Item(ContentManager manager, string name, string category, string owner)
            {
                // The category is stored as a name string in the Category metadata. The ICategory
                // objects are created later, in the constructor.
                IContent item = manager.CreateContent("text/html");
                item.Content = "<p>" + name + "</p>";
                item.SetMetaData("Name", name);
                item.SetMetaData("Category", category);
                ((IOwnership)item).Owner = owner;
                item.Status = ContentStatus.Published;
                manager.SaveContent(item);
                return item;
            }
        }

        /// <summary>
        /// Reports Cy's comment as spam from the list's bulk action, then checks that a fresh
        /// visitor comment with the identical text is hidden too.
        /// </summary>
        [Fact]
        public void ACommentReportedAsSpamIsHidden()
        {
            string cy = "Cy" + site.Key;
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(Panel + "&View=comments");
            // Checks Cy's row box and names the reportAsSpam control, found with Target, as the
            // postback's second argument.
            admin.PostBack(new Dictionary<string, string> { { Control(admin.Html, "tr", cy, "rowCheck"), "on" } },
                Target(admin.Html, "reportAsSpam"));

            // Row class "hidden unread" means the comment is hidden and still not marked as read.
            Assert.Contains("<tr class=\"hidden unread\">", Row(admin.Html, cy));

            // The spam service took the report: a later comment with the same text is held.
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx?CntItem=" + site.QuayId);
            // Dee posts a copy of Cy's text, so only the text links this comment to the reported
            // one.
            PublicControlsTests.PostComment(visitor, "Dee" + site.Key, "", "", "Nice quay, says " + cy);
            admin.Get(Panel + "&View=comments");
            Assert.Contains("<tr class=\"hidden unread\">", Row(admin.Html, "Dee" + site.Key));
        }

        /// <summary>
        /// Walks one comment list through search, hide, read, bulk show, edit, preview and delete,
        /// reading each comment's state from its row's class.
        /// </summary>
        [Fact]
        public void CommentsAreSearchedHiddenReadEditedAndDeleted()
        {
            string ann = "Ann" + site.Key, bob = "Bob" + site.Key;
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(Panel + "&View=comments");
            Assert.Contains("Nice quay, says " + ann, admin.Html);
            // New comments start unread and visible.
            Assert.Contains("<tr class=\"unread\">", Row(admin.Html, bob));

            // An author search leaves Ann's row and removes Bob's.
            Search(admin, "Author", ann);
            Assert.Contains(ann, admin.Html);
            Assert.DoesNotContain(bob, admin.Html);
            // The comments of one item are searched the same way.
            admin.Get(Panel + "&View=comments&Param=" + site.QuayId);
            Search(admin, "Author", ann);
            Assert.Contains(ann, admin.Html);
            Assert.DoesNotContain(bob, admin.Html);

            admin.Get(Panel + "&View=comments");
            // Hiding Bob gives "hidden unread". Reading him then drops "unread" but keeps a
            // trailing space, "hidden ", which the exact string match depends on.
            admin.PostBack(new Dictionary<string, string>(), Control(admin.Html, "tr", bob, "hide"));
            Assert.Contains("<tr class=\"hidden unread\">", Row(admin.Html, bob));
            admin.PostBack(new Dictionary<string, string>(), Control(admin.Html, "tr", bob, "readComment"));
            Assert.Contains("<tr class=\"hidden \">", Row(admin.Html, bob));
            // Bulk show with both rows checked. Ann was never read, so her row ends as "unread".
            // Bob was read, so his row is a bare "<tr>".
            admin.PostBack(new Dictionary<string, string>
            {
                { Control(admin.Html, "tr", ann, "rowCheck"), "on" },
                { Control(admin.Html, "tr", bob, "rowCheck"), "on" }
            }, Target(admin.Html, "makeVisibleBulk"));
            Assert.Contains("<tr class=\"unread\">", Row(admin.Html, ann));
            Assert.Contains("<tr>", Row(admin.Html, bob));

            // Takes the edit link from Ann's row. HtmlDecode turns the page's &amp; back into &
            // before the link is requested.
            admin.Get(WebUtility.HtmlDecode(Regex.Match(Row(admin.Html, ann), "href=\"([^\"]*View1=CommentsEdit[^\"]*)\"").Groups[1].Value));
            Assert.Contains("Nice quay, says " + ann, admin.Html);
            // Saves every field of the edit form and sets visibility to Hidden. The asserts then
            // expect a redirect back to the list with the save message, the new text and the
            // Hidden status in Ann's row.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("commentTxt"), "<p>Edited by the moderator</p>" },
                { admin.FieldName("authorTxt"), ann },
                { admin.FieldName("emailTxt"), "ann@example.org" },
                { admin.FieldName("webSiteTxt"), "ann.example.org" },
                { admin.FieldName("visibleComment"), "Hidden" },
                { admin.FieldName("saveBtn"), "Save" }
            });
            Assert.Contains("View1=CommentsList", admin.Url.Query);
            Assert.Contains(Resources.Messages.CommentSave_Message, admin.Html);
            Assert.Contains("Edited by the moderator", Row(admin.Html, ann));
            Assert.Contains(Resources.Messages.Hidden, Row(admin.Html, ann));

            admin.Get(WebUtility.HtmlDecode(Regex.Match(Row(admin.Html, ann), "href=\"([^\"]*View1=CommentsPreview[^\"]*)\"").Groups[1].Value));
            Assert.Contains("<p>Edited by the moderator</p>", admin.Html);
            Assert.Contains("http://ann.example.org", admin.Html);

            admin.Get(Panel + "&View=comments");
            // Deletes Ann's comment from her own row. Bob's comment must survive.
            admin.PostBack(new Dictionary<string, string>(), Control(admin.Html, "tr", ann, "deleteComment"));
            Assert.DoesNotContain(ann, admin.Html);
            Assert.Contains(bob, admin.Html);
        }

        /// <summary>
        /// Edits the category tree: add at top level and as sub-category, refuse empty and
        /// duplicate names, rename and move, delete, and open a category's items.
        /// </summary>
        [Fact]
        public void CategoriesAreAddedRenamedMovedDeletedAndOpened()
        {
            string harbour = "Harbour" + site.Key, piers = "Piers" + site.Key, boats = "Boats" + site.Key, nets = "Nets" + site.Key;
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(Panel + "&View=cat");
            Assert.Contains("(2)", Node(admin.Html, harbour));

            // Adds Boats with Harbour picked as parent in the top form.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("categoryName"), boats },
                { admin.FieldName("parentCategoriesList"), site.HarbourId.ToString() },
                { admin.FieldName("addCategory"), "Add" }
            });
            Assert.Contains(Resources.Messages.SuccessfullCategorySave_Message, admin.Html);
            Assert.Contains(">" + boats + "</a>", Node(admin.Html, harbour));

            // Harbour's own sub-category box is posted empty first, which must fail with
            // SubcategoryEmpty, then posted with Nets.
            admin.PostBack(new Dictionary<string, string>
            {
                { Control(admin.Html, "li", ">" + harbour + "</a>", "subcategoryName"), "" },
                { Control(admin.Html, "li", ">" + harbour + "</a>", "btnSubmitSubcategory"), "Add" }
            });
            Assert.Contains(Resources.Messages.SubcategoryEmpty, admin.Html);
            admin.PostBack(new Dictionary<string, string>
            {
                { Control(admin.Html, "li", ">" + harbour + "</a>", "subcategoryName"), nets },
                { Control(admin.Html, "li", ">" + harbour + "</a>", "btnSubmitSubcategory"), "Add" }
            });
            Assert.Contains(">" + nets + "</a>", Node(admin.Html, harbour));

            // Renamed to a name in use: refused. Renamed and moved to the top: done.
            Rename(admin, boats, piers, site.HarbourId.ToString());
            Assert.Contains(Resources.Messages.CategoryExists, admin.Html);
            Assert.Contains(">" + boats + "</a>", Node(admin.Html, harbour));
            // An empty parent id moves the category to the top level. Ships is then on the page
            // but outside Harbour's node.
            Rename(admin, boats, "Ships" + site.Key, "");
            Assert.DoesNotContain(">Ships" + site.Key + "</a>", Node(admin.Html, harbour));
            Assert.Contains(">Ships" + site.Key + "</a>", admin.Html);

            // Deleting a category clears it from its items: a new one of the same name has none.
            admin.PostBack(new Dictionary<string, string>(), Control(admin.Html, "li", ">" + piers + "</a>", "deleteCategoryButton"));
            Assert.Contains(string.Format(Resources.Messages.SuccessfullCategoryDelete_Message, piers), admin.Html);
            Assert.Contains("(1)", Node(admin.Html, harbour));
            admin.PostBack(new Dictionary<string, string> { { admin.FieldName("categoryName"), piers }, { admin.FieldName("addCategory"), "Add" } });
            Assert.Contains("(0)", Part(admin.Html, "li", ">" + piers + "</a>"));

            // Clicking Harbour's name opens View=all filtered on Harbour and its sub-categories at
            // this point. That is only Nets: Boats became Ships and moved to the top, and Piers
            // was deleted.
            admin.PostBack(new Dictionary<string, string>(), Control(admin.Html, "li", ">" + harbour + "</a>", "categoryNameButton"));
            Assert.Contains("View=all", admin.Url.Query);
            Assert.Contains("Category IN (\"" + harbour + "\",\"" + nets + "\")", WebUtility.UrlDecode(admin.Url.Query));
        }

        [Fact]
        public void TagsAreListedAddedRenamedDeletedAndOpened()
        {
            string pier = "pier" + site.Key, quay = "quay" + site.Key, net = "net" + site.Key, rope = "rope" + site.Key;
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(Panel + "&View=tags");
            // TagItem takes the tag's li, whose count reflects the fixture's tags.
            Assert.Contains("(2)", TagItem(admin.Html, pier));
            Assert.Contains("(1)", TagItem(admin.Html, quay));
            Assert.Contains("(1)", TagItem(admin.Html, net));

            // The popularity list must put pier (2 items) ahead of quay (1), and the cloud must
            // draw pier in a larger font.
            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "showPopularityList"));
            Assert.True(admin.Html.IndexOf(">" + pier + "</a>") < admin.Html.IndexOf(">" + quay + "</a>"));
            admin.PostBack(new Dictionary<string, string>(), Target(admin.Html, "showTagCloud"));
            Assert.True(FontSize(admin.Html, pier) > FontSize(admin.Html, quay));

            // My tags: those the user put on items; the ferry's net tag is the editor's.
            admin.Get(Panel + "&View=tags");
            // Event argument "1" on the tab strip switches to My tags. That tab lists only the
            // admin's tags and has no add box.
            admin.PostBack(new Dictionary<string, string> { { "__EVENTARGUMENT", "1" } }, Target(admin.Html, "tagsTabStrip"));
            Assert.Contains(">" + quay + "</a>", admin.Html);
            Assert.DoesNotContain(">" + net + "</a>", admin.Html);
            Assert.DoesNotContain("newTagName", admin.Html);

            // Reloading the view returns to the all-tags tab, where the add form is.
            admin.Get(Panel + "&View=tags");
            admin.PostBack(new Dictionary<string, string> { { admin.FieldName("newTagName"), rope }, { admin.FieldName("addTag"), "Add" } });
            Assert.Contains(string.Format(Resources.Messages.SuccessfullNewTag_Message, rope), admin.Html);
            Assert.Contains("(0)", TagItem(admin.Html, rope));
            // QUAY in upper case is refused as an existing tag, so the duplicate check ignores
            // case.
            admin.PostBack(new Dictionary<string, string> { { admin.FieldName("newTagName"), quay.ToUpperInvariant() }, { admin.FieldName("addTag"), "Add" } });
            Assert.Contains(string.Format(Resources.Messages.TagAlreadyExists, quay.ToUpperInvariant()), admin.Html);

            // Renaming onto pier is refused. Renaming to line succeeds, and that tag is then
            // deleted so the fixture's tags are unchanged.
            RenameTag(admin, rope, pier);
            Assert.Contains(string.Format(Resources.Messages.TagAlreadyExists, pier), admin.Html);
            RenameTag(admin, rope, "line" + site.Key);
            Assert.Contains(string.Format(Resources.Messages.SuccessfullTagRename_Message, rope, "line" + site.Key), admin.Html);
            admin.PostBack(new Dictionary<string, string>(), Control(admin.Html, "li", ">line" + site.Key + "</a>", "deleteTag"));
            Assert.DoesNotContain(">line" + site.Key + "</a>", admin.Html);

            // Clicking pier opens View=all filtered on Tag.Name.
            admin.PostBack(new Dictionary<string, string>(), Control(admin.Html, "li", ">" + pier + "</a>", "tag"));
            Assert.Contains("View=all", admin.Url.Query);
            Assert.Contains("Tag.Name = \"" + pier + "\"", WebUtility.UrlDecode(admin.Url.Query));
        }

        [Fact]
        public void RightsSavedOnThePermissionsViewAreEnforced()
        {
            SiteClient admin = site.Open("admin", "admin");
            // Grants the editors View and Modify only. The second call below also posts
            // d_editors_Modify, and after that the editor loses the hide and show links and gets
            // 403 on save.
            SetEditorRights(admin, Panel, "g_editors_View", "g_editors_Modify");
            Assert.Contains(Resources.Messages.PermissionsChanged_Message, admin.Html);

            // View and Modify without Delete: the comments can be hidden, not deleted.
            SiteClient editor = site.Open("editor", "editor");
            editor.Get(Panel + "&View=comments");
            // The row shows either hide or makeVisible depending on the comment's current state,
            // so either name ending passes.
            Assert.Matches("\\$(hide|makeVisible)\\b", Row(editor.Html, "Bob" + site.Key));
            Assert.DoesNotContain("deleteComment", editor.Html);
            Assert.DoesNotContain("deleteBulk", editor.Html);

            // Without Modify, saving an edited comment is refused.
            SetEditorRights(admin, Panel, "g_editors_View", "g_editors_Modify", "d_editors_Modify");
            editor.Get(Panel + "&View=comments");
            Assert.DoesNotMatch("\\$(hide|makeVisible)\\b", editor.Html);
            editor.Get(WebUtility.HtmlDecode(Regex.Match(Row(editor.Html, "Bob" + site.Key), "href=\"([^\"]*View1=CommentsEdit[^\"]*)\"").Groups[1].Value));
            editor.PostBack(new Dictionary<string, string>
            {
                { editor.FieldName("commentTxt"), "Changed by the editor" },
                { editor.FieldName("saveBtn"), "Save" }
            });
            // The admin's view afterwards confirms the refused save changed nothing.
            Assert.Equal(HttpStatusCode.Forbidden, editor.Status);
            admin.Get(Panel + "&View=comments");
            Assert.DoesNotContain("Changed by the editor", admin.Html);

            // A workflow provider's rights include Approve and Publish.
            admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content&DataProvider=News&View=globalPerm");
            Assert.Contains("g_editors_Approve", admin.Html);
            Assert.Contains("g_editors_Publish", admin.Html);
        }

        [Fact]
        public void TheProviderIsChosenOnThePanelAndByThePersonalSetting()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content");
            // Posts the provider selector with itself as the event source. The page answers on a
            // URL with DataProvider=News.
            admin.PostBack(new Dictionary<string, string> { { admin.FieldName("providerSelector"), "News" } }, admin.FieldName("providerSelector"));
            Assert.Contains("DataProvider=News", admin.Url.Query);
            Assert.Contains("<option selected=\"selected\" value=\"News\">", admin.Html);

            // The default provider is a saved setting of the admin user, so finally puts
            // Generic_Content back even when an assert fails, and the last Get confirms it.
            try
            {
                SaveDefaultProvider(admin, "News");
                Assert.Contains(Resources.Messages.GenericContentSettingsSaved, admin.Html);
                admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content");
                Assert.Contains("<option selected=\"selected\" value=\"News\">", admin.Html);
            }
            finally
            {
                SaveDefaultProvider(admin, "Generic_Content");
            }
            admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content");
            Assert.Contains("<option selected=\"selected\" value=\"Generic_Content\">", admin.Html);
        }

        [Fact]
        public void TheDashboardShowsTheLastModifiedAndTheUsersRecentItems()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Sitefinity/Admin/Dashboard.aspx");
            Assert.Contains(Resources.Messages.ShowLastModifiedContents, admin.Html);
            Assert.Contains(">Ferry " + site.Key + "</a>", admin.Html);
            Assert.Contains(">Quay " + site.Key + "</a>", admin.Html);
            // Of the two, only the quay is the admin's own.
            Assert.Contains("module=generic_content&amp;Param=" + site.QuayId + "&amp;DataProvider=Generic_Content\">Quay " + site.Key + " (Generic_Content)</a>", admin.Html);
            Assert.DoesNotContain(">Ferry " + site.Key + " (Generic_Content)</a>", admin.Html);

            // With one row per page, the modified-content table keeps a single link. Singleline
            // lets .*? cross lines, and being lazy it stops at the first </table>.
            admin.PostBack(new Dictionary<string, string> { { admin.FieldName("rowPerPage"), "1" }, { admin.FieldName("saveButton"), "Save" } });
            Assert.Single(Regex.Matches(Regex.Match(admin.Html, "<table[^>]*sf_modifiedContent.*?</table>", RegexOptions.Singleline).Value, "<a "));
        }

        [Fact]
        public void TheModulesDataIsExportedAndImported()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Sitefinity/Admin/Export.aspx");
            // The Download post answers with the module's data as an XML DataSet with its schema.
            // ReadSchema restores the column types, which KeepQuayAs's Guid cast needs.
            admin.PostBack(new Dictionary<string, string> { { "Modules", "generic_content" }, { "Download", "Download" } });
            DataSet data = new DataSet();
            data.ReadXml(new StringReader(admin.Html), XmlReadMode.ReadSchema);
            DataTable items = data.Tables["Generic_Content_ContentItems"], contents = data.Tables["Generic_Content_Contents"], meta = data.Tables["Generic_Content_MetaData"];
            Assert.Single(meta.Select("Name = 'Quay " + site.Key + "'"));
            Assert.NotNull(data.Tables["News_ContentItems"]);

            // The quay alone, as a new item of another name, is imported.
            Guid id = Guid.NewGuid();
            KeepQuayAs(items, "ID", id);
            KeepQuayAs(contents, "ID", id);
            KeepQuayAs(meta, "ContentID", id);
            meta.Rows[0]["Name"] = "Imported " + site.Key;
            // Permissions rows are dropped, so the file carries the quay's item, content and
            // metadata rows only.
            data.Tables["Generic_Content_Permissions"].Clear();
            StringWriter xml = new StringWriter();
            data.WriteXml(xml, XmlWriteMode.WriteSchema);
            admin.Get("Sitefinity/Admin/Export.aspx");
            admin.PostBackFile(new Dictionary<string, string> { { "Modules", "generic_content" }, { "Upload", "Import" } },
                "File", "generic_content.xml", Encoding.UTF8.GetBytes(xml.ToString()));
            Assert.Contains("The data was imported.", admin.Html);

            admin.Get("Sitefinity/Admin/Dashboard.aspx");
            Assert.Contains("Param=" + id + "&amp;DataProvider=Generic_Content\">Imported " + site.Key + "</a>", admin.Html);
        }

        /// <summary>
        /// Select() returns an array of rows, so rows can be removed from the table while looping
        /// over it. Afterwards only the quay's row is left, and Rows[0], which throws if the quay
        /// was missing, gets the new id.
        /// </summary>
        private void KeepQuayAs(DataTable table, string idColumn, Guid id)
        {
            foreach (DataRow row in table.Select())
                if ((Guid)row[idColumn] != site.QuayId)
                    table.Rows.Remove(row);
            table.Rows[0][idColumn] = id;
        }

        private static int FontSize(string html, string tag)
        {
            // Reads the percentage from the style just before the tag's link, e.g.
            // "font-size:150%;\">pier…</a>" gives 150. With no match the group is empty and
            // int.Parse throws.
            return int.Parse(Regex.Match(html, "font-size:(\\d+)%;\">" + tag + "</a>").Groups[1].Value);
        }

        private static void Search(SiteClient client, string field, string words)
        {
            // Posts the list's search form with the field to search, the words and the Search
            // button.
            client.PostBack(new Dictionary<string, string>
            {
                { client.FieldName("searchField"), field },
                { client.FieldName("searchWords"), words },
                { client.FieldName("searchButton"), "Search" }
            });
        }

        private static void Rename(SiteClient client, string category, string newName, string parentId)
        {
            string node = ">" + category + "</a>";
            // Posts the rename form inside the category's own li. An empty parentId puts the
            // category at the top level.
            client.PostBack(new Dictionary<string, string>
            {
                { Control(client.Html, "li", node, "categoryName"), newName },
                { Control(client.Html, "li", node, "parentCategoriesList"), parentId },
                { Control(client.Html, "li", node, "btnSubmitRename"), "Save" }
            });
        }

        private static void RenameTag(SiteClient client, string tag, string newName)
        {
            string item = ">" + tag + "</a>";
            // Fills in the tag's own rename box and clicks its Rename button.
            client.PostBack(new Dictionary<string, string>
            {
                { Control(client.Html, "li", item, "renameTagText"), newName },
                { Control(client.Html, "li", item, "rename"), "Rename" }
            });
        }

        /// <summary>Gives the editors only the rights of these boxes on the panel's provider.</summary>
        internal static void SetEditorRights(SiteClient admin, string panel, params string[] boxes)
        {
            // Only the listed boxes are posted as "on". Boxes missing from the post arrive
            // unchecked, as a browser would send them, so the saved rights are exactly these.
            admin.Get(panel + "&View=globalPerm");
            Dictionary<string, string> fields = new Dictionary<string, string> { { admin.FieldName("save"), "Save" } };
            foreach (string box in boxes)
                fields[admin.FieldName(box)] = "on";
            admin.PostBack(fields);
        }

        private static void SaveDefaultProvider(SiteClient client, string provider)
        {
            // Saves the default provider from the dashboard's settings box.
            client.Get("Sitefinity/Admin/Dashboard.aspx");
            client.PostBack(new Dictionary<string, string>
            {
                { client.FieldName("ProviderDropDownList"), provider },
                { client.FieldName("SaveForumButton"), "Save" }
            });
        }

        /// <summary>The table row of the page that holds the text.</summary>
        private static string Row(string html, string text)
        {
            return Part(html, "tr", text);
        }

        /// <summary>A category's tree node, up to its first sub-category's end.</summary>
        private static string Node(string html, string category)
        {
            // Cuts from the category's li to the next </ul>. When the category has children this
            // slice includes their nodes, so their names and counts fall inside it. A missing name
            // makes at -1, and LastIndexOf then throws.
            int at = html.IndexOf(">" + category + "</a>", StringComparison.Ordinal);
            int start = html.LastIndexOf("<li", at, StringComparison.Ordinal);
            return html.Substring(start, html.IndexOf("</ul>", at, StringComparison.Ordinal) - start);
        }

        private static string TagItem(string html, string tag)
        {
            return Part(html, "li", ">" + tag + "</a>");
        }

        private static string Part(string html, string tag, string text)
        {
            // Finds the text's first occurrence, backs up to the nearest "<tr" or "<li" before it,
            // and stops just before the first closing tag after it. For example, Row(html, bob)
            // gives "<tr class=\"unread\">…Bob…" without its "</tr>".
            int at = html.IndexOf(text, StringComparison.Ordinal);
            // Asserting here fails with a readable message. Without it, at -1 would make
            // LastIndexOf throw.
            Assert.True(at >= 0, text + " is not on the page.");
            int start = html.LastIndexOf("<" + tag, at, StringComparison.Ordinal);
            return html.Substring(start, html.IndexOf("</" + tag + ">", at, StringComparison.Ordinal) - start);
        }

        /// <summary>The name (UniqueID) of the control with the ID in the part of the page that holds the text.</summary>
        internal static string Control(string html, string tag, string text, string id)
        {
            // UniqueIDs join naming containers with $, so the ID is matched as the last segment.
            // \b keeps "rename" from matching "renameTagText". With no match the result is null.
            Match m = Regex.Match(Part(html, tag, text), "[\\w$]+\\$" + id + "\\b");
            return m.Success ? m.Value : null;
        }

        /// <summary>The name (UniqueID) of the first control of the page with the ID.</summary>
        private static string Target(string html, string id)
        {
            // Searches the whole page and takes the first control with that ID. With no match,
            // Value is an empty string.
            return Regex.Match(html, "[\\w$]+\\$" + id + "\\b").Value;
        }
    }
}
