/*
 * Checks the news site's public controls from a visitor's side. The NewsSite fixture saves a fixed
 * set of items, categories, tags and a comment, and each test fetches pages with SiteClient and
 * compares the HTML or feed with counts and orders that follow from that set. Block cuts one div
 * out of a page, Texts and Items pull link texts from it, and PostComment fills the comment form,
 * including its sum question. SavedCommentVisible reads a comment's stored state from the site's
 * data file rather than from the page. Some tests change shared state: one switches the content
 * view to list mode and one stops the spam service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The site's public controls on the news page (News.aspx):
    /// GenericContent, the archives, comments with the spam check, tags, categories, letters,
    /// header links and the RSS feed.
    /// </summary>
    public class PublicControlsTests : IClassFixture<PublicControlsTests.NewsSite>
    {
        private readonly NewsSite site;

        public PublicControlsTests(NewsSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The site with published news items of March and January 2024 and December 2023, a draft,
        /// tags, two categories (one with an empty sub-category and one with a sub-category of two
        /// levels) and a comment.
        /// </summary>
        public class NewsSite : SiteFixture
        {
            /// <summary>
            /// One manager serves both the fixture's setup and the lookups that tests make later
            /// through Url, Tag and CategoryId.
            /// </summary>
            private readonly ContentManager manager = new ContentManager();

            /// <summary>
            /// Parents are created before children because Category finds a parent by name. Boat
            /// show is saved before Anchor bay because Anchor bay's HTML links to it by id. Among
            /// published items, March has two, January one and December three. The draft and the
            /// item without a category show that drafts are left out of the counts.
            /// </summary>
            public NewsSite()
            {
                Category("Quayside", null);
                Category("Berths", "Quayside");
                Category("Freight yard", "Quayside");
                Category("Cranes", "Freight yard");
                Category("Harbour events", null);
                BoatShow = Item("Boat show", new DateTime(2024, 3, 20), "Harbour events", ContentStatus.Published, "<p>Boats of every size on the quay.</p>", "regatta");
                AnchorBay = Item("Anchor bay reopens", new DateTime(2024, 3, 10), "Quayside", ContentStatus.Published,
                    "<p>The bay is open again; see <a href=\"[Generic_Content]" + BoatShow + "\">the boat show</a>.</p>", "regatta", "tugboats");
                CargoRecord = Item("Cargo record", new DateTime(2024, 1, 5), "Cranes", ContentStatus.Published, "<p>More freight than ever.</p>", "freight");
                Item("Winter storm", new DateTime(2023, 12, 2), "Quayside", ContentStatus.Published, "<p>The pier held.</p>");
                Item("Year end fireworks", new DateTime(2023, 12, 28), "Harbour events", ContentStatus.Published, "<p>Lights over the water.</p>", "pyrotechnics");
                Draft = Item("Dredging plan", new DateTime(2024, 3, 15), "Quayside", ContentStatus.Draft, "<p>Not decided yet.</p>", "regatta");
                Item("Guest moorings", new DateTime(2023, 12, 15), null, ContentStatus.Published, "<p>Moorings for visiting boats.</p>");

                // The comment goes on Anchor bay, so the comments test expects that item to start
                // with one comment.
                IComment comment = manager.CreateComment(manager.GetContent(AnchorBay));
                comment.Author = "Greta Lind";
                comment.Text = "Good to have the bay back.";
                comment.Visible = true;
                manager.SaveComment(comment);

                UseTestData();
            }

            public Guid AnchorBay { get; private set; }
            public Guid BoatShow { get; private set; }
            public Guid CargoRecord { get; private set; }
            public Guid Draft { get; private set; }

            /// <summary>The path at which the site shows the item.</summary>
            public string Url(Guid id)
            {
                // The stored URL is application-relative. Trimming '~' leaves the root-relative
                // path that links on the pages use.
                return manager.GetContent(id).UrlWithExtension.TrimStart('~');
            }

            public Guid Tag(string name)
            {
                return manager.GetTag(name).ID;
            }

            public Guid CategoryId(string name)
            {
                return manager.GetCategory(name).ID;
            }

            /// <summary>
            /// The parent must already be saved, since it is looked up by name.
            /// </summary>
            private void Category(string name, string parent)
            {
                ICategory category = manager.CreateCategory(name);
                if (parent != null)
                    category.ParentCategoryID = manager.GetCategory(parent).ID;
                manager.SaveCategory(category);
            }

            private Guid Item(string name, DateTime published, string category, ContentStatus status, string html, params string[] tags)
            {
                IContent content = manager.CreateContent("text/html");
                content.Content = html;
                content.SetMetaData("Name", name);
                content.SetMetaData("Title", name);
                content.SetMetaData("Publication_Date", published);
                if (category != null)
                    content.SetMetaData("Category", category);
                content.Status = status;
                // Straight to the provider: outside a request the manager cannot clear the
                // category counts that the site caches.
                manager.Provider.SaveContent(content);
                // Tags are saved under the item's ID once the item is stored. With no tags, an
                // empty list is passed.
                manager.SaveTags(content.ID, new List<string>(tags));
                return content.ID;
            }
        }

        [Fact]
        public void GenericContentShowsAPublishedSharedItemWithItsLinksResolvedAndNoUnpublishedOne()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx?CntItem=" + site.AnchorBay);
            string boatShowUrl = site.Url(site.BoatShow);

            // The [Generic_Content] link in Anchor bay's HTML is rendered as Boat show's page
            // path.
            Assert.Contains("<div id=\"item\"><p>The bay is open again; see <a href=\"" + boatShowUrl + "\">the boat show</a>.</p></div>", visitor.Html);

            visitor.Get("News.aspx?CntItem=" + site.Draft);
            // Requesting the draft by id renders an empty item div rather than its text.
            Assert.Contains("<div id=\"item\"></div>", visitor.Html);
        }

        [Fact]
        public void ContentViewShowsAnItemWithItsLinksResolvedAndInMasterModeLinksToTheSingleItemPage()
        {
            SiteClient visitor = site.Open();
            // Url starts with '/', which is trimmed because Get takes paths relative to the site.
            visitor.Get(site.Url(site.AnchorBay).TrimStart('/'));
            Assert.Contains("see <a href=\"" + site.Url(site.BoatShow) + "\">the boat show</a>", visitor.Html);

            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=contentView");
            // Common prefix of the generated field names of the content view's behavior settings
            // in the designer.
            const string Behavior = "summariesSettings$ctl02$behavior$ctl00$ctl00$";
            // Switches the content view to list mode with News.aspx as the single-item page. The
            // setting stays on the shared site for the tests that follow.
            PageEditingTests.Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName(Behavior + "behaviorModedesigner_ctl00_ctl00_summariesSettings_ctl02_behavior"), "listModeRadio" },
                { admin.FieldName(Behavior + "singleItemUrl"), "~/News.aspx" }, { "cmsSave", "Save" }
            });
            visitor.Get("Default.aspx");
            // The title link's href is HTML-encoded in the markup, so it is decoded before being
            // fetched. Following it shows Boat show on News.aspx.
            visitor.Get(WebUtility.HtmlDecode(Regex.Match(visitor.Html, "_Title_\\d+\" href=\"/(?<url>[^\"]*)\">Boat show</a>").Groups["url"].Value));
            Assert.Contains("<div id=\"item\"><p>Boats of every size on the quay.</p></div>", visitor.Html);
        }

        [Fact]
        public void TheArchiveTreeCountsMonthsAndYearsAndAMonthLinkNarrowsTheList()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");
            string tree = Block(visitor.Html, "archiveTree");

            // The counts leave out the draft. March holds Boat show and Anchor bay, January holds
            // Cargo record, and December holds Winter storm, Guest moorings and Year end
            // fireworks, so each year sums to 3.
            Assert.Equal(new[] { "2024 (3)", "March 2024 (2)", "January 2024 (1)", "2023 (3)", "December 2023 (3)" },
                Texts(tree, "<a href=\"[^\"]*\" class=\"rtIn\">(?<text>[^<]*)</a>"));
            Assert.Contains("<a href=\"/News.aspx?Year=2024&amp;Month=3\" class=\"rtIn\">March 2024 (2)</a>", tree);
            // The tree is shown collapsed by its script.
            string script = Regex.Match(visitor.Html, "<script src=\"/(?<url>WebResource.axd[^\"]*)\"").Groups["url"].Value;
            Assert.Contains("treeCollapseAllNodes(document.getElementById('archiveTree_ctl_ctl00_archiveTreeView'))", visitor.Html);

            // The script URL was read from the news page before this Get replaced the HTML. It is
            // decoded because the src attribute holds &amp; in its query.
            visitor.Get(WebUtility.HtmlDecode(script));
            Assert.Contains("function treeCollapseAllNodes(tree)", visitor.Html);

            visitor.Get("News.aspx?Year=2024&Month=3");
            // Only March's published items are listed, newest first, and the month's tree node is
            // marked selected.
            Assert.Equal(new[] { "Boat show", "Anchor bay reopens" }, Items(visitor));
            Assert.Contains("<li class=\"rtLI rtSelected\"><a href=\"/News.aspx?Year=2024&amp;Month=3\"", visitor.Html);
        }

        [Fact]
        public void TheArchiveDropDownGoesToTheMonthChosen()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");
            Assert.Contains("<optgroup label=\"2024\"><option value=\"/News.aspx?Year=2024&amp;Month=3\">March 2024 (2)</option>", visitor.Html);

            string list = visitor.FieldName("dropDownList");
            // Posting the list back with a month's URL sends the visitor there, so the client ends
            // on January's query.
            visitor.PostBack(new Dictionary<string, string> { { list, "/News.aspx?Year=2024&Month=1" } }, list);

            Assert.Equal("?Year=2024&Month=1", visitor.Url.Query);
            Assert.Equal(new[] { "Cargo record" }, Items(visitor));
        }

        [Fact]
        public void AMonthWithoutItemsHasNoArchiveEntryAndAnEmptyList()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx?Year=2024&Month=2");

            Assert.Empty(Items(visitor));
            Assert.DoesNotContain("February 2024", visitor.Html);
        }

        [Fact]
        public void TheOlderArchiveCountsThePublishedItemsOfEveryMonth()
        {
            SiteClient visitor = site.Open();
            foreach (string page in new[] { "News.aspx", "News.aspx?Year=2024&Month=3" })
            {
                visitor.Get(page);
                // The older archive lists every month both on the full page and on a month's page,
                // so choosing a month does not narrow it. Its links carry an empty Provider
                // parameter.
                Assert.Equal(new[] { "March 2024 (2)", "January 2024 (1)", "December 2023 (3)" },
                    Texts(Block(visitor.Html, "oldArchive"), "<li><a href=\"/News.aspx\\?Year=\\d+&amp;Month=\\d+&amp;Provider=\">(?<text>[^<]*)</a></li>"));
            }
        }

        [Fact]
        public void AVisitorReadsAnItemsCommentsAndPostsOne()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx?CntItem=" + site.AnchorBay);
            Assert.Contains("Comments (1)", visitor.Html);
            Assert.Contains("Good to have the bay back.", visitor.Html);

            PostComment(visitor, "Olaf Berg", "olaf@example.org", "www.example.org", "Lovely to sail in again.");

            Assert.Contains("Comments (2)", visitor.Html);
            Assert.Matches("<a id=\"[^\"]*webSiteLink[^\"]*\" rel=\"nofollow\" href=\"http://www.example.org\">Olaf Berg</a>", visitor.Html);
            Assert.Contains("<p class=\"sf_commentText\">Lovely to sail in again.</p>", visitor.Html);
            // The stored flag is read from the data file, not from the page.
            Assert.True(SavedCommentVisible("Lovely to sail in again."));
        }

        [Fact]
        public void ACommentWithoutAuthorOrTextIsRefusedWithItsMessage()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx?CntItem=" + site.CargoRecord);

            // A post with an empty author gets the name message. The next post, with a name but
            // empty text, gets the comment message.
            PostComment(visitor, "", "nobody@example.org", "", "Who wrote this?");
            Assert.Matches("<span id=\"[^\"]*authorVal\" style=\"color:Red;\">" + Resources.Messages.NameCommentsEmpty + "</span>", visitor.Html);

            PostComment(visitor, "Nils", "", "", "");
            Assert.Matches("<span id=\"[^\"]*contentVal\" style=\"color:Red;\">" + Resources.Messages.CommentEmpty + "</span>", visitor.Html);

            // Cargo record has no comments and neither post was saved, so no count heading appears
            // and no stored comment exists.
            Assert.DoesNotContain("Comments (", visitor.Html);
            Assert.Null(SavedCommentVisible("Who wrote this?"));
        }

        [Fact]
        public void ACommentTheSpamServiceJudgesSpamIsSavedHidden()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx?CntItem=" + site.BoatShow);

            // The spam service judges this text spam, so the comment is saved but hidden.
            PostComment(visitor, "Lucky Win", "", "", "Win big at the casino tonight");

            Assert.DoesNotContain("Win big at the casino", visitor.Html);
            Assert.False(SavedCommentVisible("Win big at the casino tonight"));

            // With the spam service down the comment is taken.
            string pidFile = Path.Combine(site.RunFolder, "spam-service.pid");
            // Stops the spam service process whose id is in the run folder's pid file. The comment
            // posted afterwards is saved visible, and the service stays stopped for the fixture's
            // remaining tests.
            using (Process service = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile))))
            {
                service.Kill();
                service.WaitForExit();
            }
            File.Delete(pidFile);
            PostComment(visitor, "Ada", "", "", "Seen while the checker sleeps.");
            Assert.True(SavedCommentVisible("Seen while the checker sleeps."));
        }

        [Fact]
        public void TagsListAndCloudLinkEachTagToItsItems()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");
            // Tag links carry the tag's id under ContentManager.TagKey.
            string regatta = "/News.aspx?" + ContentManager.TagKey + "=" + site.Tag("regatta");

            Assert.Contains("href=\"" + regatta + "\">regatta</a>", Block(visitor.Html, "tagsList"));
            // tugboats is on Anchor bay alone, so its count is 1. This pattern spells the key out
            // as CntTagID.
            Assert.Matches("href=\"/News.aspx\\?CntTagID=" + site.Tag("tugboats") + "\">tugboats</a> \\(1\\)", Block(visitor.Html, "tagsList"));
            // The cloud sizes each tag by its use, relative to the most used one.
            Assert.Contains("href=\"" + regatta + "\" style=\"font-size:300%;\">regatta</a>", Block(visitor.Html, "tagsCloud"));
            // regatta is the most used tag and gets the top size of 300%. tugboats, used once,
            // lands somewhere from 100% to 199%.
            Assert.Matches("style=\"font-size:1\\d\\d%;\">tugboats</a>", Block(visitor.Html, "tagsCloud"));

            // The tags list's display-cloud link switches the list to the cloud layout on
            // postback.
            visitor.PostBack(new Dictionary<string, string>(), "tagsList$ctl$ctl00$displayCloudLink");
            Assert.Contains("<p class=\"sf_tagsCloud\">", Block(visitor.Html, "tagsList"));

            // The draft also carries regatta but is left out of the list.
            visitor.Get(regatta.Substring(1));
            Assert.Equal(new[] { "Boat show", "Anchor bay reopens" }, Items(visitor));
        }

        [Fact]
        public void CategoriesTreeAndListCountTheirItemsAndLinkToThem()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");
            string quayside = "/News.aspx?" + ContentManager.CategoryKey + "=" + site.CategoryId("Quayside");

            // Quayside counts Anchor bay and Winter storm, plus Cargo record from Cranes two
            // levels down, but not the draft. The empty Berths does not appear.
            Assert.Equal(new[] { "Harbour events (2)", "Quayside (3)", "Freight yard (1)", "Cranes (1)" },
                Texts(Block(visitor.Html, "categoriesTree"), "class=\"rtIn\">(?<text>[^<]*)</a>"));
            Assert.Contains("<a href=\"" + quayside + "\" class=\"rtIn\">Quayside (3)</a>", visitor.Html);
            // The flat list holds only Cranes, Harbour events and Quayside, in name order, with
            // the same counts as the tree.
            Assert.Equal(new[] { "Cranes (1)", "Harbour events (2)", "Quayside (3)" },
                Regex.Matches(Block(visitor.Html, "categoriesList"), ">(?<name>[^<]*)</a> (?<count>\\(\\d+\\))").Cast<Match>()
                    .Select(m => m.Groups["name"].Value + " " + m.Groups["count"].Value));

            visitor.Get(quayside.Substring(1));
            // The Quayside link lists items of its sub-categories too, newest first.
            Assert.Equal(new[] { "Anchor bay reopens", "Cargo record", "Winter storm" }, Items(visitor));
        }

        [Fact]
        public void ALetterNarrowsTheListToTheItemsItStarts()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");

            // Each letter is a postback link. Only Boat show starts with B.
            visitor.PostBack(new Dictionary<string, string>(), Letter(visitor, "B"));
            Assert.Equal(new[] { "Boat show" }, Items(visitor));

            visitor.PostBack(new Dictionary<string, string>(), Letter(visitor, Resources.Messages.ShowAllLetters));
            // Show all brings back the six published items, and the draft stays out.
            Assert.Equal(6, Items(visitor).Count);
        }

        [Fact]
        public void HeaderLinksPutTheStyleSheetsIntoTheHead()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");
            // The head is everything before the first </head>. If that tag were missing, IndexOf
            // would give -1 and Substring would throw.
            string head = visitor.Html.Substring(0, visitor.Html.IndexOf("</head>"));

            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"/Sitefinity/ControlTemplates/Generic_Content/Content.css\" />", head);
            Assert.Contains("<link rel=\"stylesheet\" media=\"print\" type=\"text/css\" href=\"/Sitefinity/ControlTemplates/Generic_Content/ContentPrint.css\" />", head);
            // The stylesheet link appears in the head alone and not again in the body.
            Assert.DoesNotContain("Content.css", visitor.Html.Substring(head.Length));
        }

        [Fact]
        public void TheFeedOfTheNewsPageListsTheLatestPublishedItems()
        {
            SiteClient visitor = site.Open();
            visitor.Get("News.aspx");
            Assert.Contains("<link rel=\"alternate\" type=\"application/rss+xml\" title=\"newsFeed\" href=\"/News/newsFeed.rss\"></link>", visitor.Html);
            // A query string on the page leaves the feed link unchanged.
            visitor.Get("News.aspx?from=www.example.org");
            Assert.Contains("title=\"newsFeed\" href=\"/News/newsFeed.rss\"", visitor.Html);

            visitor.Get("News/newsFeed.rss");
            XElement channel = XDocument.Parse(visitor.Html).Root.Element("channel");

            Assert.Equal("Harbour news", (string)channel.Element("title"));
            // All published items appear, newest first, with the draft left out. Guest moorings
            // appears even though it has no category.
            Assert.Equal(new[] { "Boat show", "Anchor bay reopens", "Cargo record", "Year end fireworks", "Guest moorings", "Winter storm" },
                channel.Elements("item").Select(item => (string)item.Element("title")));
            XElement boatShow = channel.Element("item");
            // The item link is absolute: the site's base URL without its trailing slash, followed
            // by the item's path.
            Assert.Equal(site.BaseUrl.TrimEnd('/') + site.Url(site.BoatShow), (string)boatShow.Element("link"));
            // The description holds the item's text without its paragraph tags.
            Assert.Equal("Boats of every size on the quay.", (string)boatShow.Element("description"));
        }

        /// <summary>Answers the spam protector's sum, waits as a person would, and posts the comment form.</summary>
        internal static void PostComment(SiteClient visitor, string author, string email, string webSite, string text)
        {
            // Each addend is a single digit. If the question is missing, the empty groups make
            // int.Parse throw a FormatException.
            Match sum = Regex.Match(visitor.Html, "What is (?<a>\\d) plus (?<b>\\d)\\?");
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { visitor.FieldName("authorTxt"), author },
                { visitor.FieldName("emailTxt"), email },
                { visitor.FieldName("webSiteTxt"), webSite },
                { visitor.FieldName("commentTxt"), text },
                { visitor.FieldName("spamProtector$answer"), (int.Parse(sum.Groups["a"].Value) + int.Parse(sum.Groups["b"].Value)).ToString() },
                { visitor.FieldName("submitBtn"), "Post this comment" },
            };
            // Waits just over two seconds between loading the form and posting it.
            Thread.Sleep(2100);
            visitor.PostBack(fields);
        }

        /// <summary>Whether the comment with the text is saved visible in the site's data; null when it is not saved.</summary>
        private bool? SavedCommentVisible(string text)
        {
            // Takes the first Comments element of GenericContent.xml whose Text equals the given
            // text exactly.
            XElement comment = XDocument.Load(Path.Combine(site.DataFolder, "GenericContent.xml")).Root
                .Elements("Comments").FirstOrDefault(c => (string)c.Element("Text") == text);
            return comment == null ? (bool?)null : (bool)comment.Element("Visible");
        }

        /// <summary>The names of the items in the page's list.</summary>
        private static List<string> Items(SiteClient visitor)
        {
            // Item links are relative, with no leading slash, and carry CntItem. The link texts
            // come back decoded and in page order.
            return Texts(Block(visitor.Html, "items"), "<li><a href=\"News.aspx\\?CntItem=[^\"]*\">(?<text>[^<]*)</a>");
        }

        /// <summary>The event target of the letter's link.</summary>
        private static string Letter(SiteClient visitor, string letter)
        {
            // Returns the letters$ctlN target of the link whose text is the letter, or an empty
            // string when no link matches.
            return Regex.Match(visitor.Html, "__doPostBack\\(&#39;(?<target>letters\\$ctl\\d+)&#39;,&#39;&#39;\\)\">" + letter + "</a>").Groups["target"].Value;
        }

        /// <summary>The HTML of the page's block (div) with the id, up to the next block.</summary>
        private static string Block(string html, string id)
        {
            // The block ends at the first later div whose id is letters only. Searching from start
            // + 1 skips the block's own tag, and a div whose id has digits, underscores or hyphens
            // does not end it. If the id is absent, start is -1 and Substring throws.
            int start = html.IndexOf("<div id=\"" + id + "\">");
            Match next = new Regex("<div id=\"[a-zA-Z]+\">").Match(html, start + 1);
            return next.Success ? html.Substring(start, next.Index - start) : html.Substring(start);
        }

        private static List<string> Texts(string html, string pattern)
        {
            // Collects the "text" group of each match, HTML-decoded, in page order. With no match
            // the list is empty.
            List<string> texts = new List<string>();
            foreach (Match m in Regex.Matches(html, pattern))
                texts.Add(WebUtility.HtmlDecode(m.Groups["text"].Value));
            return texts;
        }
    }
}
