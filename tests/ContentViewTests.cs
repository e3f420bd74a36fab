/*
 * Drives the public site of a shared QuaySite fixture to check several things: the content list
 * with its year, month, tag and category filters; item detail pages reached by URL; the file
 * handler's image responses; and how archive and category counts react to items posted on the
 * admin page. QuaySite saves its items under fixed ids before the tests of the class run. Each
 * test then reads pages and asserts on fragments of their HTML, or on response headers and bytes.
 * AssertTitles, Fetch, Disposition and ImageSize turn responses into checks, and Fetch bypasses
 * SiteClient by opening a fresh HttpClient for each request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The public page's ContentView (list, filters, detail), item URLs, items over HTTP
    /// (ContentHttpHandler) and the links to items.
    /// </summary>
    public class ContentViewTests : IClassFixture<ContentViewTests.QuaySite>
    {
        /// <summary>
        /// xUnit builds this fixture once for the class and hands it to every test, so all tests
        /// share its data, including the two items the admin test adds.
        /// </summary>
        private readonly QuaySite site;

        public ContentViewTests(QuaySite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The site with items of 2011 (a year no other test uses), a tag, a category, an image
        /// with a thumbnail, a draft, and an item whose stored URL is of an older URL format.
        /// </summary>
        public class QuaySite : SiteFixture
        {
            /// <summary>
            /// Fixed ids let a later run find and update the same items rather than add copies; the
            /// lookup in Save depends on this.
            /// </summary>
            public static readonly Guid HoursId = Id(1);
            public static readonly Guid PhotoId = Id(2);
            /// <summary>
            /// Filled in by the constructor so tests can put the draft, tag and category ids into
            /// query strings.
            /// </summary>
            public readonly Guid DraftId;
            public readonly Guid TagId;
            public readonly Guid CategoryId;
            /// <summary>
            /// The two images differ in size (16 by 8 and 4 by 2 pixels), so a test can tell the
            /// full image, the thumbnail and a resized copy apart by their bytes or dimensions.
            /// </summary>
            public readonly byte[] Photo = Png(16, 8);
            public readonly byte[] Thumbnail = Png(4, 2);

            public QuaySite()
            {
                ContentManager news = new ContentManager("Generic_Content");
                // Reuses the category if an earlier run created it, so a rerun does not create a
                // second one.
                ICategory category = news.GetCategory("Quay ferries") ?? news.CreateCategory("Quay ferries");
                news.SaveCategory(category);
                CategoryId = category.ID;

                // The dates and statuses decide the list checks. Five of the six 2011 items are
                // published, and newest first they are the boat parade (1 July), ferry fares (20
                // March), opening hours (10 March), lighthouse tour (2 February) and winter market
                // (15 January). Only opening hours and ferry fares are in the category.
                Save(news, HoursId, "Quay opening hours", new DateTime(2011, 3, 10), "Quay ferries",
                    "<p>The quay opens at six every morning and closes at ten in the evening, all year round.</p>");
                Save(news, Id(3), "Quay ferry fares", new DateTime(2011, 3, 20), "Quay ferries", "<p>Fares are listed at the kiosk.</p>");
                Save(news, Id(4), "Quay winter market", new DateTime(2011, 1, 15), null, "<p>Stalls along the pier.</p>");
                Save(news, Id(5), "Quay boat parade", new DateTime(2011, 7, 1), null, "<p>Boats with lights.</p>");
                Save(news, Id(6), "Quay lighthouse tour", new DateTime(2011, 2, 2), null, "<p>Climb the lighthouse.</p>");
                // The draft falls on 15 March, inside the month filter the first test uses, so
                // that filter would show it if drafts were not left out.
                DraftId = Save(news, Id(7), "Quay secret plans", new DateTime(2011, 3, 15), null, "<p>Not yet to be read.</p>", ContentStatus.Draft);
                // Two items get the tag, so the tag filter expects opening hours and winter market
                // but not ferry fares.
                news.SaveTags(HoursId, new List<string> { "quay-timetable" });
                news.SaveTags(Id(4), new List<string> { "quay-timetable" });
                TagId = news.GetTag("quay-timetable").ID;

                ContentManager files = new ContentManager("Files");
                // The same reuse as in Save, here for the image in the Files provider, so the file
                // keeps its id across runs.
                IContent photo = files.GetContent(PhotoId) ?? files.CreateContent("image/png", PhotoId);
                photo.Content = Photo;
                photo.SetMetaData("Name", "Quay photo");
                photo.SetMetaData("Extension", ".png");
                photo.Status = ContentStatus.Published;
                files.Provider.SaveContent(photo);
                // The 4 by 2 thumbnail is what the handler is expected to serve under the ".tmb"
                // name.
                files.AddThumbnail(photo, Thumbnail, "image/png", ".png", "Quay photo", true);

                // The site's URL format differs from the one recorded in the data, so the site
                // saves the items again at its start and the lighthouse tour gets its URL back.
                string format = news.Provider.GetVariable("UrlRewriteFromat");
                // The stale format is in force only while the test data file is copied; the saved
                // format is put back right after, so the site runs with its usual format.
                news.Provider.SetVariable("UrlRewriteFromat", "~/stale/[Name].aspx");
                string data = Path.Combine(DataFolder, "GenericContent.xml");
                File.Copy(Path.Combine("TestData", "GenericContent.xml"), data, true);
                news.Provider.SetVariable("UrlRewriteFromat", format);
                // Gives the lighthouse tour a URL under "stale/" in the copied data; the detail
                // test then expects the plain URL to work and the stale one to give 404.
                File.WriteAllText(data, File.ReadAllText(data).Replace("<Url>~/Quay-lighthouse-tour</Url>", "<Url>~/stale/Quay-lighthouse-tour</Url>"));
            }

            /// <summary>
            /// The prefix's last group is two hex digits short, and n formatted as "00" supplies
            /// them, so Id(3) ends in "5f03". An n above 99 adds a third digit, and the Guid
            /// constructor throws on the string.
            /// </summary>
            private static Guid Id(int n)
            {
                return new Guid("6b1f4c2e-8d3a-4e5b-9c70-1a2b3c4d5f" + n.ToString("00"));
            }

            /// <summary>Saves the item with the id (kept from an earlier run, so that its URL stays).</summary>
            private static Guid Save(ContentManager manager, Guid id, string title, DateTime date, string category, string text,
                ContentStatus status = ContentStatus.Published)
            {
                // Looks the id up first, so a rerun updates the item already stored under it
                // instead of creating one.
                IContent item = manager.GetContent(id) ?? manager.CreateContent("text/html", id);
                item.Content = text;
                item.SetMetaData("Name", title);
                item.SetMetaData("Title", title);
                // The publication date drives both the newest-first order and the year and month
                // filters the tests check.
                item.SetMetaData("Publication_Date", date);
                // Items given null here are not expected in the category filter's results.
                item.SetMetaData("Category", category);
                item.Status = status;
                // Through the provider: the manager's SaveContent clears cached category counts of the web cache.
                manager.Provider.SaveContent(item);
                return id;
            }

            private static byte[] Png(int width, int height)
            {
                // Sets one red pixel at the corner of a new bitmap and encodes it as PNG, giving a
                // small image of the requested size.
                using (Bitmap bitmap = new Bitmap(width, height))
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.SetPixel(0, 0, Color.Red);
                    bitmap.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }

        [Fact]
        public void ThePageListsPublishedItemsWithPagingAndFiltersAndLinksToTheirDetail()
        {
            SiteClient visitor = site.Open();

            // Three items a page, newest first; the draft is never listed.
            visitor.Get("Default.aspx?Year=2011");
            // Page one holds the three newest published items; the lighthouse tour and winter
            // market wait for page two, and the draft appears on neither.
            AssertTitles(visitor.Html, new[] { "Quay boat parade", "Quay ferry fares", "Quay opening hours" },
                new[] { "Quay lighthouse tour", "Quay winter market", "Quay secret plans" });
            // The settings of <contentViewSettings>: the date formatted with its label, the content cut to a summary.
            Assert.Contains("Posted " + new DateTime(2011, 3, 10).ToString("d MMMM yyyy"), visitor.Html);
            // The summary ends in " ...", and "all year round" is checked absent to prove the tail
            // was cut, not merely that the start is present.
            Assert.Contains("The quay opens at six every morning and closes at ten in ...", visitor.Html);
            Assert.DoesNotContain("all year round", visitor.Html);

            // Follows the pager link labelled 2. Its href is HTML-encoded in the markup (for
            // example &amp; between query parameters), so it is decoded before being requested.
            visitor.Get(WebUtility.HtmlDecode(Regex.Match(visitor.Html, "<a href=\"([^\"]*)\">2</a>").Groups[1].Value));
            // Page two holds the remaining two of the five published items.
            AssertTitles(visitor.Html, new[] { "Quay lighthouse tour", "Quay winter market" }, new[] { "Quay boat parade" });

            // March 2011 holds ferry fares, opening hours and the draft; only the two published
            // ones may show.
            visitor.Get("Default.aspx?Year=2011&Month=3");
            AssertTitles(visitor.Html, new[] { "Quay ferry fares", "Quay opening hours" }, new[] { "Quay boat parade", "Quay lighthouse tour" });
            visitor.Get("Default.aspx?CntTagID=" + site.TagId);
            AssertTitles(visitor.Html, new[] { "Quay opening hours", "Quay winter market" }, new[] { "Quay ferry fares" });
            visitor.Get("Default.aspx?CntCatID=" + site.CategoryId);
            AssertTitles(visitor.Html, new[] { "Quay ferry fares", "Quay opening hours" }, new[] { "Quay winter market" });

            // Clicks the title link from the category list, so the detail page is reached through
            // the URL the list renders rather than one the test builds.
            visitor.Get(Regex.Match(visitor.Html, "<a[^>]* href=\"([^\"]*)\">Quay opening hours</a>").Groups[1].Value);
            // The URL is the item name with its spaces turned to hyphens, plus ".aspx".
            Assert.EndsWith("/Quay-opening-hours.aspx", visitor.Url.AbsolutePath);
            Assert.Contains("<h2>Quay opening hours</h2>", visitor.Html);
            // The detail view shows the whole text, including the part the summary cut off.
            Assert.Contains("all year round.</p>", visitor.Html);
        }

        [Fact]
        public void AnItemNotYetPublishedIsNotShown()
        {
            SiteClient visitor = site.Open();
            // Tries the draft both through the list page's CntItem parameter and through its own
            // item URL.
            foreach (string page in new[] { "Default.aspx?Year=2011&CntItem=" + site.DraftId, "Quay-secret-plans.aspx?Year=2011" })
            {
                // The page shows the list of published items instead.
                visitor.Get(page);
                // Neither way gives an error status; what is checked is that the draft's text is
                // absent and the list shows instead.
                Assert.Equal(HttpStatusCode.OK, visitor.Status);
                Assert.DoesNotContain("Not yet to be read.", visitor.Html);
                Assert.Contains(">Quay boat parade</a>", visitor.Html);
            }
        }

        [Fact]
        public void AnItemsUrlShowsTheItemUnderItsBreadcrumbNode()
        {
            SiteClient visitor = site.Open();
            visitor.Get("Quay-opening-hours.aspx");

            Assert.Equal(HttpStatusCode.OK, visitor.Status);
            Assert.Contains("<h2>Quay opening hours</h2>", visitor.Html);
            // Assert.Matches uses a default Regex, in which "." does not cross a newline, so the
            // Home link and the item's breadcrumb text must share one line of output.
            Assert.Matches("<a href=\"/Default.aspx\">Home</a>.*<span>Quay opening hours</span>", visitor.Html);

            // The data recorded an older URL format: the site saved the items again at its start.
            visitor.Get("Quay-lighthouse-tour.aspx");
            Assert.Contains("Climb the lighthouse.", visitor.Html);
            // The stale URL recorded in the data no longer resolves.
            visitor.Get("stale/Quay-lighthouse-tour.aspx");
            Assert.Equal(HttpStatusCode.NotFound, visitor.Status);
        }

        [Fact]
        public void AnUnknownUrlGivesNotFound()
        {
            SiteClient visitor = site.Open();
            // Checks both an unknown item page and an unknown file name on the handler.
            visitor.Get("Quay-no-such-item.aspx");
            Assert.Equal(HttpStatusCode.NotFound, visitor.Status);
            Assert.Equal(HttpStatusCode.NotFound, Fetch("Files/Quay-no-such-file.ashx").StatusCode);
        }

        [Fact]
        public void TheHandlerServesTheImageItsThumbnailResizedCopiesAndDownloads()
        {
            // Fetch is used here instead of SiteClient, so headers such as Cache-Control and
            // Content-Disposition can be read from the raw response.
            HttpResponseMessage image = Fetch("Files/Quay-photo.ashx");
            Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
            // With no resize parameters, the handler returns the stored bytes unchanged.
            Assert.Equal(site.Photo, image.Content.ReadAsByteArrayAsync().Result);
            Assert.StartsWith("inline;", Disposition(image));
            // <browserCacheSettings>: the last modification date and an expiration after an hour.
            Assert.True(image.Content.Headers.LastModified.HasValue);
            Assert.Equal(TimeSpan.FromHours(1), image.Headers.CacheControl.MaxAge);
            Assert.True(image.Headers.CacheControl.Public);

            // Sending the Last-Modified date back as If-Modified-Since yields 304.
            Assert.Equal(HttpStatusCode.NotModified, Fetch("Files/Quay-photo.ashx", image.Content.Headers.LastModified).StatusCode);
            Assert.StartsWith("attachment;", Disposition(Fetch("Files/Quay-photo.ashx?download=true")));
            // The ".tmb" name serves the stored thumbnail, not a resized copy of the photo.
            Assert.Equal(site.Thumbnail, Fetch("Files/Quay-photo.tmb.ashx").Content.ReadAsByteArrayAsync().Result);

            // Fitting the 16 by 8 image into an 8 by 8 box keeps its 2:1 ratio with a factor of
            // 8/16 = 0.5, giving 8 by 4. With proportional=false the box is filled exactly, giving
            // 8 by 8. With decreaseOnly=true a 32 by 32 box would enlarge the image, so it stays
            // 16 by 8.
            Assert.Equal(new Size(8, 4), ImageSize("Files/Quay-photo.ashx?width=8&height=8"));
            Assert.Equal(new Size(8, 8), ImageSize("Files/Quay-photo.ashx?width=8&height=8&proportional=false"));
            Assert.Equal(new Size(16, 8), ImageSize("Files/Quay-photo.ashx?width=32&height=32&decreaseOnly=true"));
        }

        [Fact]
        public void ABadWidthServesTheImageAsItIs()
        {
            // A width that is not a number makes the handler return the original bytes instead of
            // an error.
            Assert.Equal(site.Photo, Fetch("Files/Quay-photo.ashx?width=wide&height=8").Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void ItemsPublishedOnTheAdminPageCountAtOnceInTheNewsArchivesAndCategories()
        {
            // The category starts with its two published 2011 items.
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("News.aspx");
            Assert.Contains(">Quay ferries</a> (2)", admin.Html);
            // Posts two new items, one dated June 2010 and one with no date; the empty date leaves
            // the second name ending in a space.
            foreach (string date in new[] { "2010-06-01", "" })
            {
                admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content&View1=ContentItemNew");
                // Submits the new-item form with its save button named, as a click on it would
                // send.
                admin.PostBack(new Dictionary<string, string>
                {
                    { admin.FieldName("Name"), "Quay pier extension " + date }, { admin.FieldName("Publication_Date"), date },
                    { admin.FieldName("categoriesList"), "Quay ferries" }, { admin.FieldName("SaveButton1"), "Save" }
                });
            }

            admin.Get("News.aspx");
            Assert.Equal(HttpStatusCode.OK, admin.Status);
            // Only the dated item lands in the 2010 archive and the June 2010 entry, while both
            // new items count in the category at once, raising it from 2 to 4.
            Assert.Contains("class=\"rtIn\">2010 (1)</a>", admin.Html);
            Assert.Contains(">June 2010 (1)</option>", admin.Html);
            Assert.Contains(">Quay ferries</a> (4)", admin.Html);
        }

        /// <summary>
        /// Looks for each title as link text ("&gt;" title "&lt;/a&gt;"), so a title appearing
        /// elsewhere, such as in a heading, does not count.
        /// </summary>
        private static void AssertTitles(string html, string[] shown, string[] hidden)
        {
            foreach (string title in shown)
                Assert.Contains(">" + title + "</a>", html);
            foreach (string title in hidden)
                Assert.DoesNotContain(">" + title + "</a>", html);
        }

        /// <summary>
        /// Starts the site, then sends one GET through a fresh HttpClient, so no cookies or login
        /// from a SiteClient go along. The body is buffered before the client is disposed, so
        /// callers can still read it from the returned response.
        /// </summary>
        private HttpResponseMessage Fetch(string path, DateTimeOffset? ifModifiedSince = null)
        {
            site.Start();
            using (HttpClient http = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, site.BaseUrl + path);
                request.Headers.IfModifiedSince = ifModifiedSince;
                HttpResponseMessage response = http.SendAsync(request).Result;
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }

        /// <summary>The raw header: its file name is not quoted, which the typed header refuses.</summary>
        private static string Disposition(HttpResponseMessage response)
        {
            return string.Join(",", response.Content.Headers.GetValues("Content-Disposition"));
        }

        /// <summary>
        /// Decodes the returned bytes with System.Drawing and returns the image's pixel size; a
        /// body that is not an image makes Image.FromStream throw.
        /// </summary>
        private Size ImageSize(string path)
        {
            using (Image image = Image.FromStream(new MemoryStream(Fetch(path).Content.ReadAsByteArrayAsync().Result)))
                return image.Size;
        }
    }
}
