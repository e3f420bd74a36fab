/*
 * Drives the site over HTTP, both as a visitor and as the admin user, on the data it ships with.
 * All three tests share one SiteFixture, and so one running site and one data folder; the first
 * call to Open starts the site. The first test exports the generic_content module and imports that
 * export back before checking the public page, so its checks also cover the round trip. The
 * guestbook test stops the site halfway, and the next Open starts it again, to show that saved
 * data survives a restart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The site started the README's way, on the data it ships with (site/App_Data): the public
    /// page with the items it names, the guestbook and the admin page.
    /// </summary>
    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture site;

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void ThePublicPageShowsInlineAndSharedContentAndLinksToTheItemAndImageItNames()
        {
            // The shipped items are exported whole, and an import of that export leaves them as they were.
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Sitefinity/Admin/Export.aspx");
            // Posting the form with Download makes the response body the export itself, which is
            // then read from Html as the XML text.
            admin.PostBack(new Dictionary<string, string> { { "Modules", "generic_content" }, { "Download", "Download" } });
            string export = admin.Html;
            Assert.Contains("<Name>Ferry times</Name>", export);
            admin.Get("Sitefinity/Admin/Export.aspx");
            // The export goes back as a multipart upload in the File field, so the shipped items
            // pass through an import before the visitor's checks.
            admin.PostBackFile(new Dictionary<string, string> { { "Modules", "generic_content" }, { "Upload", "Import" } },
                "File", "generic_content.xml", Encoding.UTF8.GetBytes(export));

            SiteClient visitor = site.Open();
            visitor.Get("Default.aspx");

            Assert.Equal(HttpStatusCode.OK, visitor.Status);
            Assert.Contains("<p>Welcome to the <strong>harbour</strong> site.</p>", visitor.Html);
            Assert.Contains("<p>Ferries leave every hour.</p>", visitor.Html);
            // Both links point at the same item's page; the first shows the item's name and the
            // second shows different text.
            Assert.Contains("<a id=\"dynamicItemLink\" href=\"/Harbour-opening-hours.aspx\">Harbour opening hours</a>", visitor.Html);
            Assert.Contains("<a id=\"itemLink\" href=\"/Harbour-opening-hours.aspx\">Opening hours</a>", visitor.Html);
            Assert.Contains("<img id=\"itemImage\" src=\"/Files/Harbour-photo.ashx\"", visitor.Html);

            visitor.Get("Harbour-opening-hours.aspx");
            Assert.Contains("The harbour office opens at nine", visitor.Html);
            // Fetches the image with a plain client and decodes it, so the check fails unless the
            // bytes are an image 24 by 16 pixels in size.
            using (HttpClient http = new HttpClient())
            using (Image image = Image.FromStream(new MemoryStream(http.GetByteArrayAsync(site.BaseUrl + "Files/Harbour-photo.ashx").Result)))
                Assert.Equal(new Size(24, 16), image.Size);
        }

        [Fact]
        public void AGuestbookEntryWaitsUntilShownOnTheCommentsViewAndIsKeptAtTheNextStart()
        {
            SiteClient visitor = site.Open();
            visitor.Get("Guestbook.aspx");
            PublicControlsTests.PostComment(visitor, "Ida", "ida@example.org", "", "A fine harbour to visit.");
            // A new entry only produces the moderation message; its text stays hidden until an
            // admin makes it visible.
            Assert.Contains(Resources.Messages.CommentMessageModeration, visitor.Html);
            Assert.DoesNotContain("A fine harbour to visit.", visitor.Html);

            // The next start keeps the data that users saved.
            site.Stop();
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content&View=comments");
            // The event target for the post back is the control that BackEndTests.Control picks
            // from the comments table row holding the entry's text.
            admin.PostBack(new Dictionary<string, string>(), BackEndTests.Control(admin.Html, "tr", "A fine harbour to visit.", "makeVisible"));

            visitor.Get("Guestbook.aspx");
            Assert.Contains("A fine harbour to visit.", visitor.Html);
        }

        [Fact]
        public void TheAdminPageShowsTheControlPanelToSignedInUsersOnly()
        {
            SiteClient visitor = site.Open();
            visitor.Get("Sitefinity/Admin/Modules.aspx?module=generic_content");
            // Redirects are followed, so Url is the final page: an anonymous visitor ends up on
            // Login.aspx.
            Assert.EndsWith("/Login.aspx", visitor.Url.AbsolutePath);

            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content");

            Assert.Equal(HttpStatusCode.OK, admin.Status);
            Assert.Contains("<h1>" + Resources.Messages.ModuleTitle + "</h1>", admin.Html);
            Assert.Contains("class=\"sf_contentItemsList\"", admin.Html);
            Assert.Contains(Resources.Messages.CreateNewItem, admin.Html);
        }
    }
}
