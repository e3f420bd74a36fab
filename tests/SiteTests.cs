using System;
using System.IO;
using System.Net;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>The site started the README's way: the public page and the admin page.</summary>
    public class SiteTests : IClassFixture<SiteTests.SeededSite>
    {
        // The id of the shared item that the public page's second GenericContent shows.
        private static readonly Guid SharedId = new Guid("2f7a9d5c-3b1e-4c8a-9f00-5d6e7a8b9c01");
        private readonly SiteFixture site;

        public SiteTests(SeededSite site)
        {
            this.site = site;
        }

        /// <summary>The site, with the shared item saved through ContentManager into its data.</summary>
        public class SeededSite : SiteFixture
        {
            public SeededSite()
            {
                ContentManager manager = new ContentManager();
                IContent shared = manager.CreateContent("text/html", SharedId);
                shared.Content = "<p>Ferries leave every hour.</p>";
                shared.SetMetaData("Name", "Ferry times");
                manager.SaveContent(shared);
                UseTestData();
            }
        }

        [Fact]
        public void ThePublicPageShowsInlineAndSharedContent()
        {
            SiteClient visitor = site.Open();
            visitor.Get("Default.aspx");

            Assert.Equal(HttpStatusCode.OK, visitor.Status);
            Assert.Contains("<p>Welcome to the <strong>harbour</strong> site.</p>", visitor.Html);
            Assert.Contains("<p>Ferries leave every hour.</p>", visitor.Html);
        }

        [Fact]
        public void TheAdminPageShowsTheControlPanelToSignedInUsersOnly()
        {
            SiteClient visitor = site.Open();
            visitor.Get("Sitefinity/Admin/Modules.aspx?module=generic_content");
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
