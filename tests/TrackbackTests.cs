/*
 * Tests for trackbacks, run against a live site fixture. Ping posts form fields to Trackback.ashx
 * and Error reduces the XML reply to its error code and message. Comments reads the stored
 * comments back from the site's GenericContent.xml, filtered by item. Each test class gets its own
 * TrackbackSite instance from xUnit, so the two classes never see each other's comments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Telerik.Cms.Engine.Trackback;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// Trackbacks: the site's handler at Trackback.ashx takes pings for an item, and
    /// TrackbackHelper sends them to the address that the item's page names in its RDF.
    /// </summary>
    public class TrackbackTests : IClassFixture<TrackbackTests.TrackbackSite>
    {
        /// <summary>
        /// The one TrackbackSite that xUnit builds for this class and hands to every test in it.
        /// </summary>
        private readonly TrackbackSite site;

        public TrackbackTests(TrackbackSite site)
        {
            this.site = site;
        }

        /// <summary>The site, with an item to post a ping to and three that a post links to.</summary>
        public class TrackbackSite : SiteFixture
        {
            /// <summary>
            /// Within one class, each item receives pings from only one test, which is why the
            /// tests can use Assert.Single on its comments.
            /// </summary>
            public readonly IContent Posted;
            public readonly IContent[] Linked;

            public TrackbackSite()
            {
                Posted = CreateItem("Trackback post");
                Linked = new IContent[] { CreateItem("Timetable one"), CreateItem("Timetable two"), CreateItem("Timetable three") };
                UseTestData();
            }

            /// <summary>
            /// The GUID suffix keeps names unique between fixtures. The item is returned as read
            /// back by ID, so its ID and Url are the stored ones.
            /// </summary>
            private static IContent CreateItem(string name)
            {
                ContentManager manager = new ContentManager();
                IContent item = manager.CreateContent("text/html");
                item.Content = "<p>" + name + "</p>";
                item.SetMetaData("Name", name + " " + Guid.NewGuid().ToString("N"));
                manager.SaveContent(item);
                return manager.GetContent(item.ID);
            }

            /// <summary>The comments of the item stored in the site's data, waiting for one when asked.</summary>
            public List<XElement> Comments(Guid itemId, bool wait = false)
            {
                // With wait set, this reads up to 101 times, 100 ms apart (about ten seconds),
                // before giving up and returning an empty list.
                for (int i = 0; ; i++)
                {
                    List<XElement> comments;
                    try
                    {
                        // ContentID is compared as text with itemId.ToString(), the lowercase
                        // hyphenated form of the GUID.
                        comments = XDocument.Load(Path.Combine(DataFolder, "GenericContent.xml")).Root.Elements("Comments")
                            .Where(c => (string)c.Element("ContentID") == itemId.ToString()).ToList();
                    }
                    catch (IOException)
                    {
                        // An unreadable or missing data file counts as no comments yet, so a read
                        // that happens during a write is simply retried.
                        comments = new List<XElement>();
                    }
                    // Without wait this returns after the first read, even if that read found
                    // nothing.
                    if (comments.Count > 0 || !wait || i == 100)
                        return comments;
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// fields holds name/value pairs in order. For example, "url","a","excerpt","b" gives url=a
        /// and excerpt=b. A repeated name keeps its last value, and an odd count throws at fields[i
        /// + 1].
        /// </summary>
        internal static string Ping(SiteFixture site, string query, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            // query is appended as given, so it must include the leading "?".
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, site.BaseUrl + "Trackback.ashx" + query);
            request.Content = new FormUrlEncodedContent(form);
            return site.Open().Send(request);
        }

        internal static string Error(string response)
        {
            XElement answer = XDocument.Parse(response).Root;
            // A missing element casts to null and concatenates as an empty string, so a success
            // reply reads "0 ".
            return (string)answer.Element("error") + " " + (string)answer.Element("message");
        }

        [Fact]
        public void APingForAnItemAddsAComment()
        {
            string response = Ping(site, "?appId=Generic_Content&itemId=" + site.Posted.ID,
                "title", "Ferry review", "url", "blog.example/ferry", "excerpt", "The ferries run on time.", "blog_name", "Harbour Blog");

            Assert.Equal("0 ", Error(response));
            XElement comment = Assert.Single(site.Comments(site.Posted.ID));
            Assert.Equal("The ferries run on time.", (string)comment.Element("Text"));
            Assert.Equal("Harbour Blog", (string)comment.Element("Author"));
            Assert.Equal("true", (string)comment.Element("Visible"));
        }

        [Fact]
        public void PingBackContentPingsEveryItemThatAPostLinksTo()
        {
            site.Start();
            // Substring(2) drops the first two characters of the item's Url so it can be joined to
            // BaseUrl. Each link also carries a query, and the surrounding HTML includes an entity
            // and an unclosed br tag.
            string links = string.Concat(site.Linked.Select(item => "<a href=\"" + site.BaseUrl + item.Url.Substring(2) + ".aspx?from=post\">timetable</a> "));
            TrackbackHelper.PingBackContent("<p>Tides &amp; fares<br>Read " + links + "</p>", "Timetable notes", "http://127.0.0.1/notes", "The timetables changed.", "Notes");

            foreach (IContent item in site.Linked)
            {
                // Here Comments waits, polling until the comment appears in the data file.
                XElement comment = Assert.Single(site.Comments(item.ID, true));
                Assert.Equal("The timetables changed.", (string)comment.Element("Text"));
                Assert.Equal("Notes", (string)comment.Element("Author"));
            }
        }

        [Fact]
        public void APingWithoutAKnownItemAddsNoComment()
        {
            Guid unknown = Guid.NewGuid();
            // A well-formed GUID that matches no item stores nothing.
            Ping(site, "?appId=Generic_Content&itemId=" + unknown, "url", "blog.example/a", "excerpt", "Lost");
            Assert.Empty(site.Comments(unknown));

            // An itemId that is not a GUID and a request with no appId get different error
            // messages.
            Assert.Equal("1 Invalid itemId", Error(Ping(site, "?appId=Generic_Content&itemId=ferry", "url", "blog.example/a")));
            Assert.Equal("1 Must have a valid itemId and appId", Error(Ping(site, "?itemId=" + site.Posted.ID, "url", "blog.example/a")));
        }
    }
}

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// A trackback that the spam check calls spam is kept hidden: the site checks with the spam
    /// service that site.sh starts, which calls every text with "casino" in it spam.
    /// </summary>
    public class TrackbackSpamTests : IClassFixture<TrackbackTests.TrackbackSite>
    {
        /// <summary>
        /// This is a separate fixture instance from the one TrackbackTests uses, so Posted here
        /// holds only the spam ping.
        /// </summary>
        private readonly TrackbackTests.TrackbackSite site;

        public TrackbackSpamTests(TrackbackTests.TrackbackSite site)
        {
            this.site = site;
        }

        [Fact]
        public void APingThatTheSpamCheckCallsSpamIsHidden()
        {
            // The spam ping is still accepted with error 0. Spam shows only in the stored Visible
            // flag.
            Assert.Equal("0 ", TrackbackTests.Error(TrackbackTests.Ping(site, "?appId=Generic_Content&itemId=" + site.Posted.ID,
                "url", "spam.example", "excerpt", "Win at the casino", "blog_name", "Spam")));
            Assert.Equal("0 ", TrackbackTests.Error(TrackbackTests.Ping(site, "?appId=Generic_Content&itemId=" + site.Linked[0].ID,
                "url", "blog.example", "excerpt", "The pier reopened", "blog_name", "Friend")));

            Assert.Equal("false", (string)Assert.Single(site.Comments(site.Posted.ID)).Element("Visible"));
            Assert.Equal("true", (string)Assert.Single(site.Comments(site.Linked[0].ID)).Element("Visible"));
        }
    }
}
