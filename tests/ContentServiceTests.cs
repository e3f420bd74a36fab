/*
 * Calls the content web service the way the admin script proxy does, posting JSON as a signed-in
 * user. ServiceSite seeds five items (four in Folder, one in KeptFolder), a category and a tag on
 * the first item; every test shares this fixture, so state left by one test is seen by the others.
 * Call serializes an anonymous argument object, posts it and returns the answer's "d" member, or
 * throws with the server's exception type and message. ItemsIn and Selector build the argument
 * sets for the listing and selector methods on top of Call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The content web service, called the way the admin page's script proxy calls it:
    /// JSON posted to ContentService.asmx/&lt;method&gt; in the signed-in user's session.
    /// </summary>
    public class ContentServiceTests : IClassFixture<ContentServiceTests.ServiceSite>
    {
        /// <summary>
        /// One serializer writes the requests and reads the answers.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private readonly ServiceSite site;

        public ContentServiceTests(ServiceSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The site, with four items in a folder of their own, one in another (which nobody may
        /// delete but the administrator), a category and a tag.
        /// </summary>
        public class ServiceSite : SiteFixture
        {
            public readonly Guid Folder = Guid.NewGuid();
            public readonly Guid OtherFolder = Guid.NewGuid();
            public readonly Guid KeptFolder = Guid.NewGuid();
            /// <summary>
            /// Filled by the constructor with the ids of the five seeded items.
            /// </summary>
            public readonly Guid[] Items = new Guid[5];
            public readonly string Category = "Quay " + Guid.NewGuid().ToString("N");
            /// <summary>
            /// The GUID suffix keeps the tag unique and adds no space.
            /// </summary>
            public readonly string Tag = "tide" + Guid.NewGuid().ToString("N");
            public readonly Guid TagId;

            public ServiceSite()
            {
                ContentManager manager = new ContentManager();
                for (int i = 0; i < Items.Length; i++)
                {
                    IContent item = manager.CreateContent("text/html");
                    // Items 0 to 3 go in Folder and item 4 in KeptFolder.
                    item.ParentID = i < 4 ? Folder : KeptFolder;
                    item.Content = "<p>Service item " + i + "</p>";
                    item.SetMetaData("Name", "Service item " + i + " " + Folder);
                    manager.SaveContent(item);
                    Items[i] = item.ID;
                }
                manager.SaveCategory(manager.CreateCategory(Category));
                manager.SaveTags(Items[0], new List<string> { Tag });
                // The tag's id is read back, since SaveTags creates it.
                TagId = manager.GetTag(Tag).ID;
                UseTestData();
            }
        }

        private object Call(SiteClient client, string method, object arguments)
        {
            return Call(site, client, method, arguments);
        }

        /// <summary>Calls a web method; returns the "d" of the answer, or throws with the error.</summary>
        internal static object Call(SiteFixture site, SiteClient client, string method, object arguments)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, site.BaseUrl + "Sitefinity/Admin/Services/ContentService.asmx/" + method);
            // The anonymous object's property names become the JSON parameter names of the web
            // method.
            request.Content = new StringContent(Json.Serialize(arguments), Encoding.UTF8, "application/json");
            string answer = client.Send(request);
            // The answer is parsed before the status check because an error answer is JSON too,
            // with ExceptionType and Message.
            IDictionary<string, object> result = (IDictionary<string, object>)Json.DeserializeObject(answer);
            if (client.Status != HttpStatusCode.OK)
                throw new InvalidOperationException((string)result["ExceptionType"] + ": " + result["Message"]);
            // A successful answer wraps the method's return value in a "d" member.
            return result["d"];
        }

        private object[] ItemsIn(SiteClient client, Guid folder)
        {
            // Lists at most 10 items whose ParentID is the given folder.
            IDictionary<string, object> data = (IDictionary<string, object>)Call(client, "GetContentItems", new
            {
                startRowIndex = 0, maximumRows = 10, sortExpression = "", filterExpression = "ParentID = " + folder,
                requiredMetaFields = new[] { "Name" }, currentCulture = "", provider = "Generic_Content"
            });
            object[] items = (object[])data["Data"];
            // The total Count has to equal the rows returned, so this holds only for folders of up
            // to 10 items.
            Assert.Equal(items.Length, (int)data["Count"]);
            // Returns only the ids, as strings.
            return Array.ConvertAll(items, delegate(object item) { return ((IDictionary<string, object>)item)["ID"]; });
        }

        /// <summary>
        /// GetItems asks for every row (a count of 0), GetSelectedItems also sends the chosen
        /// values, and any other method gets only the provider and target.
        /// </summary>
        private object Selector(SiteClient client, string method, string target, object values = null)
        {
            if (method == "GetItems")
                return Call(client, method, new { providerName = "Generic_Content", selectorTarget = target, startIndex = 0, maximumRows = 0, sortExpression = "" });
            if (method == "GetSelectedItems")
                return Call(client, method, new { providerName = "Generic_Content", selectorTarget = target, selectedValues = values });
            return Call(client, method, new { providerName = "Generic_Content", selectorTarget = target });
        }

        private static string Id(Guid id)
        {
            return id.ToString();
        }

        [Fact]
        public void TheContentMethodsListMoveAndDeleteItems()
        {
            SiteClient admin = site.Open("admin", "admin");

            // Both sides are sorted because the empty sort expression fixes no order.
            Assert.Equal(Sorted(Id(site.Items[0]), Id(site.Items[1]), Id(site.Items[2]), Id(site.Items[3])), Sorted(ItemsIn(admin, site.Folder)));

            Call(admin, "MoveContent", new { contentIDs = new[] { site.Items[0], site.Items[1] }, newParentID = site.OtherFolder, currentCulture = "", providerName = "Generic_Content" });
            Assert.Equal(2, ItemsIn(admin, site.OtherFolder).Length);

            // Deleting item 0 leaves only item 1 in OtherFolder.
            Call(admin, "DeleteContent", new { contentId = site.Items[0], providerName = "Generic_Content" });
            Assert.Equal(new object[] { Id(site.Items[1]) }, ItemsIn(admin, site.OtherFolder));

            // Deleting items 2 and 3 together empties Folder.
            Call(admin, "GroupDeleteContent", new { contentIDCollection = new[] { site.Items[2], site.Items[3] }, providerName = "Generic_Content" });
            Assert.Empty(ItemsIn(admin, site.Folder));
        }

        [Fact]
        public void TheSelectorMethodsListCategoriesAndTags()
        {
            SiteClient admin = site.Open("admin", "admin");

            object[] categories = (object[])Selector(admin, "GetItems", "Categories");
            Assert.Contains(categories, delegate(object c) { return (string)((IDictionary<string, object>)c)["Value"] == site.Category; });
            // GetItemsCount answers with the count as a string.
            Assert.Equal(categories.Length.ToString(), Selector(admin, "GetItemsCount", "Categories"));
            // Categories are selected by name, while tags below are selected by their id string.
            IDictionary<string, object> category = (IDictionary<string, object>)Assert.Single((object[])Selector(admin, "GetSelectedItems", "Categories", new[] { site.Category }));
            Assert.Equal(site.Category, category["Text"]);

            object[] tags = (object[])Selector(admin, "GetItems", "Tags");
            Assert.Contains(tags, delegate(object t) { return (string)((IDictionary<string, object>)t)["Value"] == Id(site.TagId); });
            Assert.Equal(tags.Length.ToString(), Selector(admin, "GetItemsCount", "Tags"));
            IDictionary<string, object> tag = (IDictionary<string, object>)Assert.Single((object[])Selector(admin, "GetSelectedItems", "Tags", new[] { Id(site.TagId) }));
            Assert.Equal(site.Tag, tag["Text"]);
        }

        [Fact]
        public void AUserWithoutTheRightIsRefusedByEveryMethod()
        {
            // The editor lacks the right these methods need; item 4 is in KeptFolder, which only
            // the administrator may delete.
            SiteClient editor = site.Open("editor", "editor");
            Guid item = site.Items[4];
            Action[] calls =
            {
                () => ItemsIn(editor, site.KeptFolder),
                () => Call(editor, "MoveContent", new { contentIDs = new[] { item }, newParentID = site.OtherFolder, currentCulture = "", providerName = "Generic_Content" }),
                () => Call(editor, "DeleteContent", new { contentId = item, providerName = "Generic_Content" }),
                () => Call(editor, "GroupDeleteContent", new { contentIDCollection = new[] { item }, providerName = "Generic_Content" }),
                () => Selector(editor, "GetItems", "Tags"),
                () => Selector(editor, "GetSelectedItems", "Categories", new[] { site.Category }),
                () => Selector(editor, "GetItemsCount", "Categories"),
            };
            foreach (Action call in calls)
                Assert.StartsWith("System.Security.SecurityException:", Assert.Throws<InvalidOperationException>(call).Message);

            // The administrator still finds item 4 in place, so the refused calls changed nothing.
            Assert.Equal(new object[] { Id(item) }, ItemsIn(site.Open("admin", "admin"), site.KeptFolder));
        }

        private static object[] Sorted(params object[] ids)
        {
            // Ordinal comparison keeps the order independent of culture.
            Array.Sort(ids, StringComparer.Ordinal);
            return ids;
        }
    }
}
