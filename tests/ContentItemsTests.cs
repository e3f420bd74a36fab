/*
 * Drives the content items admin panel end to end through signed-in and anonymous site clients,
 * checking the rendered HTML, the URL each postback lands on and the JSON the content service
 * returns. xUnit builds one Site fixture for the whole class, so every test shares its data. Items
 * made by one test stay visible to the others, which is why each test uses its own names and
 * filters the service with LIKE on them. The private helpers at the end do the repeated steps:
 * Create fills in the new item view and returns the id from the preview URL, Items calls the
 * service, and Target, Commands and Run find postback links in the markup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The content items of the admin page (GenericControlPanel's content view), as an editor uses
    /// them: list, create, edit, preview, workflow, history and delete.
    /// </summary>
    public class ContentItemsTests : IClassFixture<ContentItemsTests.Site>
    {
        /// <summary>
        /// Relative to the site root, without a leading slash; the page writes its own URLs with
        /// one, hence "'/" + Panel in the list test. The provider constants below are appended to
        /// it as query string parameters.
        /// </summary>
        private const string Panel = "Sitefinity/Admin/Modules.aspx?module=generic_content";
        private const string Workflow = "&DataProvider=Workflow_Content";
        private const string News = "&DataProvider=News";
        /// <summary>
        /// Base path of the content service's JSON methods; the method name is appended, as in
        /// Service + "DeleteContent".
        /// </summary>
        private const string Service = "Sitefinity/Admin/Services/ContentService.asmx/";
        /// <summary>
        /// Created by the fixture in the default provider. The News test relies on this category
        /// not being offered there.
        /// </summary>
        private const string Category = "Quay repairs";
        private readonly SiteFixture site;

        public ContentItemsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>The site, with a category saved through ContentManager into its data.</summary>
        public class Site : SiteFixture
        {
            public Site()
            {
                // The category is saved only when missing, so building the fixture over data that
                // already holds it adds no duplicate.
                ContentManager manager = new ContentManager();
                if (manager.GetCategory(Category) == null)
                    manager.SaveCategory(manager.CreateCategory(Category));
                UseTestData();
            }
        }

        [Fact]
        public void TheListDrawsItsRowsFromTheContentService()
        {
            SiteClient admin = site.Open("admin", "admin");
            Create(admin, "", "Pier list A", "<p>a</p>");
            Create(admin, "", "Pier list B", "<p>b</p>");

            admin.Get(Panel);
            // The list rows are not in the markup. The page carries the service method its script
            // calls and per-row URL templates with an {#ID#} placeholder.
            Assert.Contains("Telerik.Cms.Engine.Services.ContentService.GetContentItems", admin.Html);
            Assert.Contains("viewUrl: '/" + Panel + "&View1=ContentItemPreview&Param={#ID#}'", admin.Html);
            Assert.Contains("editUrl: '/" + Panel + "&View1=ContentItemEdit&Param={#ID#}'", admin.Html);

            // Searching posts back, and the page writes the resulting filter expression into a
            // hidden FilterExpressionField. The next line reads that expression back and
            // HTML-decodes it, because its quotes are encoded in the attribute, then sends it to
            // the service.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("searchField"), "Name" }, { admin.FieldName("searchWords"), "Pier list B" }, { admin.FieldName("searchButton"), "Search" }
            });
            string filter = WebUtility.HtmlDecode(Regex.Match(admin.Html, "value=\"(?<v>[^\"]*)\" name=\"[^\"]*FilterExpressionField\"").Groups["v"].Value);
            Assert.Equal(new[] { "Pier list B" }, Names(Items(admin, "Generic_Content", filter)));

            // Paging, traced: both items match and are sorted Name DESC. Start 0 with max 1
            // returns only "Pier list B", while Count still reports 2, the total of matches. Start
            // 1 returns "Pier list A".
            string firstPage = Items(admin, "Generic_Content", "Name LIKE \"Pier list\"", "Name DESC", 0, 1);
            Assert.Contains("\"Count\":2", firstPage);
            Assert.Equal(new[] { "Pier list B" }, Names(firstPage));
            Assert.Equal(new[] { "Pier list A" }, Names(Items(admin, "Generic_Content", "Name LIKE \"Pier list\"", "Name DESC", 1, 1)));
        }

        [Fact]
        public void AnItemIsCreatedWithItsMetaFieldsContentTagsAndCategory()
        {
            SiteClient admin = site.Open("admin", "admin");
            // The extra field pairs go into the same form as Name and Editor; tags are a
            // semicolon-terminated list.
            string id = Create(admin, "", "Quay works", "<p>The <b>quay</b> is closed.</p>",
                ("Author", "Harbour office"), ("selectedTags", "quay;works;"), ("categoriesList", Category));

            Assert.Contains("<h2>Quay works</h2>", admin.Html);
            Assert.Contains("<p>The <b>quay</b> is closed.</p>", admin.Html);
            Assert.Contains("<dt>Author</dt><dd>Harbour office</dd>", admin.Html);
            Assert.Contains("<dt>Category</dt><dd>" + Category + "</dd>", admin.Html);

            // The edit view must show the saved tags and the category as selected. Cancelling
            // afterwards leaves the edit view without saving, and the lock test shows it also
            // releases the item.
            admin.Get(Panel + "&View1=ContentItemEdit&Param=" + id);
            Assert.Contains("selectedTags\" value=\"quay;works;\"", admin.Html);
            Assert.Contains("<option value=\"" + Category + "\" selected=\"selected\">", admin.Html);
            admin.PostBack(new Dictionary<string, string>(), Target(admin, "CancelButton1"));

            // A name with letters that are encoded in the URL.
            Create(admin, "", "Café on the quay", "<p>Coffee by the water.</p>");
            // An anonymous client finds the item at its name with spaces turned to hyphens plus
            // ".aspx"; the accented letter stays in the path.
            Assert.Contains("Coffee by the water.", site.Open().Get("Café-on-the-quay.aspx"));
        }

        [Fact]
        public void AnItemOfAnotherProviderGetsThatProvidersCategoriesTagsAndMetaFields()
        {
            SiteClient admin = site.Open("admin", "admin");
            // Adds a category through the News provider's category view, so the item can be filed
            // under a category that belongs only to that provider.
            admin.Get(Panel + News + "&View=cat");
            admin.PostBack(new Dictionary<string, string> { { admin.FieldName("categoryName"), "Ferry services" }, { admin.FieldName("addCategory"), "Add" } });
            string id = Create(admin, News, "Ferry strike", "<p>No ferries.</p>", ("selectedTags", "ferry;"), ("categoriesList", "Ferry services"));
            Assert.Contains("<dt>Category</dt><dd>Ferry services</dd>", admin.Html);

            admin.Get(Panel + News + "&View1=ContentItemEdit&Param=" + id);
            Assert.Contains("selectedTags\" value=\"ferry;\"", admin.Html);
            // The default provider's category must not be offered here, and the meta fields
            // differ: Publication_Date is present, Expiration_Date is not.
            Assert.DoesNotContain(Category, admin.Html);
            Assert.Contains("Publication_Date", admin.Html);
            Assert.DoesNotContain("Expiration_Date", admin.Html);
            admin.PostBack(new Dictionary<string, string>(), Target(admin, "CancelButton1"));

            // Published, the item is shown at its URL.
            admin.Get(Panel + News + "&View1=ContentItemPreview&Param=" + id);
            // The item is only shown publicly once it has gone through all three steps; its URL
            // then carries the "News/" prefix.
            foreach (string command in new[] { "SendForApproval", "Approve", "Publish" })
                Run(admin, command);
            Assert.Contains("No ferries.", site.Open().Get("News/Ferry-strike.aspx"));
        }

        [Fact]
        public void AnItemWithoutItsMandatoryNameIsRefusedWithTheMessage()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get(Panel + "&View1=ContentItemNew");
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("Name"), "" }, { admin.FieldName("Title"), "Nameless item" }, { admin.FieldName("SaveButton1"), "Save" }
            });

            // A refused save stays on the new item view with the message. The service query by
            // Title then proves that nothing was stored.
            Assert.Contains("View1=ContentItemNew", admin.Url.Query);
            Assert.Contains("The name is required.", admin.Html);
            Assert.Contains("\"Count\":0", Items(admin, "Generic_Content", "Title LIKE \"Nameless item\""));
        }

        [Fact]
        public void EditingLocksTheItemForOthersUntilItIsSavedOrCancelled()
        {
            SiteClient admin = site.Open("admin", "admin");
            SiteClient editor = site.Open("editor", "editor");
            string id = Create(admin, "", "Tide table", "<p>High tide at noon.</p>");
            string edit = Panel + "&View1=ContentItemEdit&Param=" + id;
            string preview = Panel + "&View1=ContentItemPreview&Param=" + id;

            // With only the View right, the editor can open the preview but still sees the lock
            // message while admin holds the edit view.
            BackEndTests.SetEditorRights(admin, Panel, "g_editors_View");
            admin.Get(edit);
            editor.Get(preview);
            Assert.Contains("This item is being edited by admin.", editor.Html);

            // Saving releases the lock. The renamed title confirms that the editor sees the saved
            // version.
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("Name"), "Tide table for May" }, { admin.FieldName("SaveButton1"), "Save" }
            });
            editor.Get(preview);
            Assert.DoesNotContain("is being edited", editor.Html);
            Assert.Contains("<h2>Tide table for May</h2>", editor.Html);

            // Opening the edit view again takes the lock once more. Cancelling must release it
            // too, and return admin to the preview.
            admin.Get(edit);
            admin.PostBack(new Dictionary<string, string>(), Target(admin, "CancelButton1"));
            Assert.Contains("View1=ContentItemPreview", admin.Url.Query);
            editor.Get(preview);
            Assert.DoesNotContain("is being edited", editor.Html);
        }

        [Fact]
        public void ThePreviewOfALocalizedProvidersItemShowsTheLanguageBar()
        {
            SiteClient admin = site.Open("admin", "admin");
            Create(admin, Workflow, "Storm warning", "<p>Gale tonight.</p>");

            // A new item of the localized provider opens on its preview with the first language
            // marked both selected and current.
            Assert.Contains("languageBar_language0\" class=\"selected current\"", admin.Html);
        }

        [Fact]
        public void AnItemIsSentForApprovalApprovedAndPublished()
        {
            SiteClient admin = site.Open("admin", "admin");
            Create(admin, Workflow, "Regatta", "<p>Sunday.</p>");

            // The menu offers only the next step each time: SendForApproval, then Approve or
            // Decline, then Publish, and nothing once published.
            Assert.Equal(new[] { "SendForApproval" }, Commands(admin));
            Run(admin, "SendForApproval");
            Assert.Equal(new[] { "Approve", "Decline" }, Commands(admin));
            Run(admin, "Approve");
            Assert.Equal(new[] { "Publish" }, Commands(admin));
            Run(admin, "Publish");

            Assert.Empty(Commands(admin));
            Assert.Contains("\"Status\":\"Published\"", Items(admin, "Workflow_Content", "Name LIKE \"Regatta\""));
        }

        [Fact]
        public void ADeclinedItemIsNotPublishedAndStartsOverWhenEdited()
        {
            SiteClient admin = site.Open("admin", "admin");
            string id = Create(admin, Workflow, "Fish market", "<p>Closed.</p>");
            Run(admin, "SendForApproval");
            Run(admin, "Decline");

            Assert.Empty(Commands(admin));
            Assert.Contains("\"Status\":\"Declined\"", Items(admin, "Workflow_Content", "Name LIKE \"Fish market\""));

            admin.Get(Panel + Workflow + "&View1=ContentItemEdit&Param=" + id);
            // Saving without any change is enough to restart the workflow, so SendForApproval is
            // offered again.
            admin.PostBack(new Dictionary<string, string> { { admin.FieldName("SaveButton1"), "Save" } });
            Assert.Equal(new[] { "SendForApproval" }, Commands(admin));
        }

        [Fact]
        public void TheWorkflowMenuIsLiveOnlyWithTheRightOfTheNextStep()
        {
            SiteClient admin = site.Open("admin", "admin");
            SiteClient editor = site.Open("editor", "editor");
            BackEndTests.SetEditorRights(admin, Panel + Workflow, "g_editors_View", "g_editors_Create", "g_editors_Modify");
            Create(editor, Workflow, "Harbour dues", "<p>Raised.</p>");
            Run(editor, "SendForApproval");
            // The editor can send for approval, but without the Approve right the menu then offers
            // no command.
            Assert.Empty(Commands(editor));

            BackEndTests.SetEditorRights(admin, Panel + Workflow, "g_editors_View", "g_editors_Create", "g_editors_Modify", "g_editors_Approve");
            // Reloads the current page; Substring(1) drops the leading slash that Get does not
            // take. Even with Approve granted, Publish stays hidden because the publish right is
            // not granted.
            editor.Get(editor.Url.PathAndQuery.Substring(1));
            Run(editor, "Approve");
            Assert.Empty(Commands(editor));
            Assert.Contains("\"Status\":\"Approved\"", Items(admin, "Workflow_Content", "Name LIKE \"Harbour dues\""));
        }

        [Fact]
        public void PublishingThroughTheWorkflowNeedsThePublishRight()
        {
            ContentManager manager = new ContentManager();
            IContent item = manager.CreateContent("text/html");
            // A Guid in the name keeps it unique across runs over the shared data.
            item.SetMetaData("Name", "Unapproved " + Guid.NewGuid());
            manager.SaveContent(item, ContentStatus.Draft);

            // Calling the workflow service directly must throw, and the item must stay a draft.
            Assert.Throws<SecurityException>(() => ContentWorkflowService.Instance.PublishContent("Generic_Content", item.ID));
            Assert.Equal(ContentStatus.Draft, manager.GetContent(item.ID).Status);
        }

        [Fact]
        public void TheHistoryListsTheVersionsAndRollsBackToOne()
        {
            SiteClient admin = site.Open("admin", "admin");
            string id = Create(admin, "", "Ferry times", "<p>Every hour.</p>");
            admin.Get(Panel + "&View1=ContentItemEdit&Param=" + id);
            admin.PostBack(new Dictionary<string, string>
            {
                { admin.FieldName("Name"), "Ferry timetable" }, { admin.FieldName("Editor"), "<p>Every half hour.</p>" }, { admin.FieldName("SaveButton1"), "Save" }
            });
            Assert.Contains("<p>Every half hour.</p>", admin.Html);

            admin.Get(Panel + "&View1=ContentItemHistory&Param=" + id);
            // One edit after creation gives two versions, each with a Rollback link.
            Assert.Equal(2, Regex.Matches(admin.Html, ">Rollback</a>").Count);
            string history = admin.Url.PathAndQuery;
            // Follows the view link of version 1. The href is HTML-encoded, so it is decoded
            // before Get, and its leading slash is left outside the capture.
            admin.Get(WebUtility.HtmlDecode(Regex.Match(admin.Html, "href=\"/(?<url>[^\"]*ContentVersionView.aspx[^\"]*version=1)\"").Groups["url"].Value));
            Assert.Contains("<p>Every hour.</p>", admin.Html);
            admin.Get(history.Substring(1));
            // Posting the argument "1|" to the version list rolls back to version 1. The rollback
            // adds a version of its own, so three links follow.
            admin.PostBack(new Dictionary<string, string> { { "__EVENTARGUMENT", "1|" } }, Target(admin, "versionListControl"));
            Assert.Equal(3, Regex.Matches(admin.Html, ">Rollback</a>").Count);

            admin.Get(Panel + "&View1=ContentItemPreview&Param=" + id);
            Assert.Contains("<h2>Ferry times</h2>", admin.Html);
            Assert.Contains("<p>Every hour.</p>", admin.Html);
        }

        [Fact]
        public void OneItemOrSeveralAreDeleted()
        {
            SiteClient admin = site.Open("admin", "admin");
            string one = Create(admin, "", "Pier notice 1", "<p>1</p>");
            string two = Create(admin, "", "Pier notice 2", "<p>2</p>");
            string three = Create(admin, "", "Pier notice 3", "<p>3</p>");

            admin.PostJson(Service + "DeleteContent", "{\"contentId\":\"" + one + "\",\"providerName\":\"Generic_Content\"}");
            Assert.Equal(HttpStatusCode.OK, admin.Status);
            // Sorting by Name gives a fixed order for comparing the remaining two.
            Assert.Equal(new[] { "Pier notice 2", "Pier notice 3" }, Names(Items(admin, "Generic_Content", "Name LIKE \"Pier notice\"", "Name")));

            // The group delete takes an array of ids in one call.
            admin.PostJson(Service + "GroupDeleteContent", "{\"contentIDCollection\":[\"" + two + "\",\"" + three + "\"],\"providerName\":\"Generic_Content\"}");
            Assert.Equal(HttpStatusCode.OK, admin.Status);
            Assert.Contains("\"Count\":0", Items(admin, "Generic_Content", "Name LIKE \"Pier notice\""));
        }

        [Fact]
        public void DeletingNeedsTheDeleteRight()
        {
            SiteClient admin = site.Open("admin", "admin");
            SiteClient editor = site.Open("editor", "editor");
            string id = Create(admin, "", "Pier kept", "<p>kept</p>");

            editor.PostJson(Service + "DeleteContent", "{\"contentId\":\"" + id + "\",\"providerName\":\"Generic_Content\"}");

            // The service answers a refused delete with a server error whose body names the
            // SecurityException. The item is still there afterwards.
            Assert.Equal(HttpStatusCode.InternalServerError, editor.Status);
            Assert.Contains("SecurityException", editor.Html);
            Assert.Contains("\"Count\":1", Items(admin, "Generic_Content", "Name LIKE \"Pier kept\""));
        }

        /// <summary>Creates an item on the new item view; the client is then on its preview. Returns its id.</summary>
        private static string Create(SiteClient client, string provider, string name, string content, params (string Field, string Value)[] fields)
        {
            // The provider suffix is empty for the default provider, or one of the DataProvider
            // constants.
            client.Get(Panel + provider + "&View1=ContentItemNew");
            Dictionary<string, string> form = new Dictionary<string, string>
            {
                { client.FieldName("Name"), name }, { client.FieldName("Editor"), content }, { client.FieldName("SaveButton1"), "Save" }
            };
            // Each extra pair is added, or replaces the default value when it names the same
            // field.
            foreach ((string field, string value) in fields)
                form[client.FieldName(field)] = value;
            client.PostBack(form);
            Assert.Contains("View1=ContentItemPreview", client.Url.Query);
            // A successful save redirects to the preview, whose Param is the item's 36-character
            // id.
            return Regex.Match(client.Url.Query, "Param=(?<id>[0-9a-f-]{36})").Groups["id"].Value;
        }

        /// <summary>The items the list's script would get from the content service: its JSON answer.</summary>
        private static string Items(SiteClient client, string provider, string filter, string sort = "", int start = 0, int max = 0)
        {
            // The JSON is built by hand, and only the filter has its quotes escaped. For example,
            // Name LIKE "Pier kept" is sent as "Name LIKE \"Pier kept\"", so sort and provider
            // must contain no quotes. Asking for the Name meta field is what lets Names read the
            // answer.
            return client.PostJson(Service + "GetContentItems", "{\"startRowIndex\":" + start + ",\"maximumRows\":" + max
                + ",\"sortExpression\":\"" + sort + "\",\"filterExpression\":\"" + filter.Replace("\"", "\\\"")
                + "\",\"requiredMetaFields\":[\"Name\"],\"currentCulture\":\"\",\"provider\":\"" + provider + "\"}");
        }

        private static string[] Names(string items)
        {
            List<string> names = new List<string>();
            // Returns the names in the order the service listed them, which is its sort order.
            foreach (Match m in Regex.Matches(items, "\"Name\":\"(?<name>[^\"]*)\""))
                names.Add(m.Groups["name"].Value);
            return names.ToArray();
        }

        /// <summary>The control that a link posts back, by the end of its name.</summary>
        private static string Target(SiteClient client, string id)
        {
            // The markup HTML-encodes the quotes around __doPostBack arguments as &#39;. The
            // pattern therefore captures the full target name that ends in "$" plus the id, and
            // stops at the encoded closing quote.
            Match m = Regex.Match(client.Html, "__doPostBack\\(&#39;(?<target>[^&]*\\$" + id + ")&#39;");
            Assert.True(m.Success, "No link of " + id);
            return m.Groups["target"].Value;
        }

        /// <summary>The commands that the preview's workflow menu offers.</summary>
        private static string[] Commands(SiteClient client)
        {
            List<string> commands = new List<string>();
            // Each menu command is a postback to the workflow menu whose argument is the item id,
            // a bar and the command name.
            foreach (Match m in Regex.Matches(client.Html, "workflowMenu&#39;,&#39;[0-9a-f-]{36}\\|(?<command>\\w+)&#39;"))
                commands.Add(m.Groups["command"].Value);
            return commands.ToArray();
        }

        /// <summary>Runs a command of the preview's workflow menu.</summary>
        private static void Run(SiteClient client, string command)
        {
            // Posts back the menu target with the exact argument found in the page. The client
            // then holds the page the postback returns, which the next Commands call reads.
            Match m = Regex.Match(client.Html, "__doPostBack\\(&#39;(?<target>[^&]*\\$workflowMenu)&#39;,&#39;(?<argument>[0-9a-f-]{36}\\|" + command + ")&#39;");
            Assert.True(m.Success, "No command " + command);
            client.PostBack(new Dictionary<string, string> { { "__EVENTARGUMENT", m.Groups["argument"].Value } }, m.Groups["target"].Value);
        }
    }
}
