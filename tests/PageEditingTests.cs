/*
 * Drives the page editor through "?cmsEdit=" URLs to check the GenericContent designer (editing,
 * sharing, selecting and branching a block), the ContentView designer's settings, mode and
 * filters, and who may edit shared content. EditingSite seeds 2012 items in two categories plus a
 * child item. The tests post forms with Submit, which rebuilds a browser's form from the last
 * page's HTML, and read results by loading public pages anonymously and cutting out a div with
 * Block. Because the designers save to the shared fixture's pages, each step in a test depends on
 * the settings the earlier ones left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// The page editor's stand-in (a page's "?cmsEdit=" mode) with the designers
    /// of GenericContent and ContentView, and the rules they rest on.
    /// </summary>
    public class PageEditingTests : IClassFixture<PageEditingTests.EditingSite>
    {
        private readonly EditingSite site;

        public PageEditingTests(EditingSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The site with items of 2012 in two categories, one of them a child of another item, beside
        /// the items it ships with.
        /// </summary>
        public class EditingSite : SiteFixture
        {
            /// <summary>
            /// A random eight-character suffix makes every name unique to this run, so list and
            /// filter checks see only these items.
            /// </summary>
            private static readonly string Suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            public readonly string Piers = "Piers " + Suffix;
            public readonly string Boats = "Boats " + Suffix;
            public readonly string Slipway = "Slipway " + Suffix;
            public readonly string Crane = "Crane notice " + Suffix;
            public readonly string Ferry = "Ferry times " + Suffix;
            public readonly string Tide = "Tide table " + Suffix;
            public readonly string Dredging = "Dredging " + Suffix;
            public readonly Guid BoatsId;

            public EditingSite()
            {
                ContentManager manager = new ContentManager("Generic_Content");
                manager.SaveCategory(manager.CreateCategory(Piers));
                ICategory boats = manager.CreateCategory(Boats);
                manager.SaveCategory(boats);
                BoatsId = boats.ID;
                // Slipway has no category and is the parent of Dredging; Tide is in Boats, and
                // Crane, Ferry and Dredging are in Piers. Within Piers, the dates run Crane (1
                // March), Ferry (20 February), Dredging (15 January).
                Guid slipway = Save(manager, Guid.Empty, Slipway, new DateTime(2012, 1, 1), null, Guid.Empty, "<p>The slipway.</p>");
                Save(manager, Guid.Empty, Crane, new DateTime(2012, 3, 1), Piers, Guid.Empty, "<p>One two three four five six seven.</p>");
                Save(manager, Guid.Empty, Ferry, new DateTime(2012, 2, 20), Piers, Guid.Empty, "<p>The ferry leaves at noon.</p>");
                Save(manager, Guid.Empty, Tide, new DateTime(2012, 2, 1), Boats, Guid.Empty, "<p>High tide at noon.</p>");
                Save(manager, Guid.Empty, Dredging, new DateTime(2012, 1, 15), Piers, slipway, "<p>Dredging in May.</p>");
                UseTestData(true);
            }

            /// <summary>
            /// Guid.Empty asks the manager for a fresh id; any other id is used as given. The
            /// returned id lets a later item name this one as its parent.
            /// </summary>
            private static Guid Save(ContentManager manager, Guid id, string name, DateTime date, string category, Guid parent, string text)
            {
                IContent item = id == Guid.Empty ? manager.CreateContent("text/html") : manager.CreateContent("text/html", id);
                item.Content = text;
                item.SetMetaData("Name", name);
                item.SetMetaData("Title", name);
                item.SetMetaData("Author", "Harbour master");
                item.SetMetaData("Publication_Date", date);
                item.SetMetaData("Category", category);
                // Guid.Empty here means no parent item.
                item.ParentID = parent;
                item.Status = ContentStatus.Published;
                // Through the provider: the manager's SaveContent clears cached category counts of the web cache.
                manager.Provider.SaveContent(item);
                return item.ID;
            }
        }

        /// <summary>Edit, share, edit the shared item in place, select a shared item, branch.</summary>
        [Fact]
        public void TheGenericContentDesignerEditsSharesSelectsAndBranchesTheBlock()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=inlineContent");
            // Submit carries every current form field, so only the text editor's value and the
            // cmsSave marker change.
            Submit(admin, new Dictionary<string, string> { { admin.FieldName("textEditor"), "<p>Tide warning</p>" }, { "cmsSave", "Save" } });
            // A fresh anonymous client reads the public page, and the div with id "inline" must
            // equal the saved text exactly.
            Assert.Equal("<p>Tide warning</p>", Block(site.Open().Get("Default.aspx"), "inline"));

            string notice = "Tide notice " + Guid.NewGuid().ToString("N").Substring(0, 8);
            admin.Get("Default.aspx?cmsEdit=inlineContent");
            // The share link opens a form for saving the block's content as a shared item, named
            // here with a unique notice name and put in the Boats category.
            Submit(admin, new Dictionary<string, string>(), Target(admin.Html, "shareContent"));
            Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName("contentMetaFields$ctl00$Name"), notice },
                { admin.FieldName("contentMetaFields$ctl00$Title"), notice },
                { admin.FieldName("Category$ctl00$categoriesList"), site.Boats },
                { admin.FieldName("saveButton"), "Share" }
            });
            // Once the content is shared, the designer offers to branch it.
            Assert.Contains(Resources.Messages.BranchContent, admin.Html);
            // Editing the shared item in place changes what the page's block shows, and the item,
            // now in Boats, appears in that category's list on News.aspx.
            Submit(admin, new Dictionary<string, string>(), Target(admin.Html, "editSharedContent"));
            Submit(admin, new Dictionary<string, string> { { admin.FieldName("textEditor"), "<p>Tide at six</p>" }, { "cmsSave", "Save" } });
            string page = site.Open().Get("Default.aspx");
            Assert.Equal("<p>Tide at six</p>", Block(page, "inline"));
            Assert.Contains(">" + notice + "</a>", Block(site.Open().Get("News.aspx?CntCatID=" + site.BoatsId), "items"));

            admin.Get("Default.aspx?cmsEdit=inlineContent");
            // Opens the picker of shared items and selects a grid row through the "Select$" event
            // argument, with the index Row computes.
            Submit(admin, new Dictionary<string, string>(), Target(admin.Html, "selectContent"));
            // Row wants the exact text "Ferry times", which the fixture's suffixed Ferry item does
            // not match; the expected text below belongs to that other item.
            Submit(admin, new Dictionary<string, string> { { "__EVENTARGUMENT", "Select$" + Row(admin.Html, "contentList", "Ferry times") } },
                Target(admin.Html, "contentList"));
            Submit(admin, new Dictionary<string, string> { { "cmsSave", "Save" } });
            Assert.Equal("<p>Ferries leave every hour.</p>", Block(site.Open().Get("Default.aspx"), "inline"));

            admin.Get("Default.aspx?cmsEdit=inlineContent");
            // With a shared item in the block, the share link now brings the ShareContent message.
            // Saving new text then changes only the inline block, while the div with id "shared"
            // keeps the selected item's text.
            Submit(admin, new Dictionary<string, string>(), Target(admin.Html, "shareContent"));
            Assert.Contains(Resources.Messages.ShareContent, admin.Html);
            Submit(admin, new Dictionary<string, string> { { admin.FieldName("textEditor"), "<p>Welcome aboard, local.</p>" }, { "cmsSave", "Save" } });
            Assert.Equal("<p>Welcome aboard, local.</p>", Block(site.Open().Get("Default.aspx"), "inline"));
            Assert.Equal("<p>Ferries leave every hour.</p>", Block(site.Open().Get("Default.aspx"), "shared"));
        }

        /// <summary>
        /// The ContentView designer's settings, mode and filters, kept by the page and applied
        /// by the control; a category renamed on the admin page keeps filtering the list.
        /// </summary>
        [Fact]
        public void TheContentViewDesignerSettingsAreKeptAndAppliedByTheList()
        {
            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=contentView");
            // Finds the category selector's check box whose value is the Piers name and takes its
            // field name.
            string piers = Regex.Match(admin.Html, "name=\"(?<name>[^\"]*categorySelector\\$items\\$\\d+)\"[^>]*value=\"" + Regex.Escape(site.Piers) + "\"").Groups["name"].Value;
            // Posting with that check box as both event target and checked value mimics a click on
            // a box that posts back at once.
            Submit(admin, new Dictionary<string, string> { { piers, site.Piers } }, piers);
            // Prefix shared by the list settings' control names below.
            const string Master = "summariesSettings$";
            Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName(Master + "ctl02$paging$ctl00$ctl00$pageCount"), "2" },
                { admin.FieldName(Master + "listDate$ctl00$ctl00$fieldLabel"), "On " },
                { admin.FieldName(Master + "listDate$ctl00$ctl00$dateTimeFieldFormat"), "yyy-MM-dd" },
                { admin.FieldName(Master + "listContent$ctl00$ctl00$display"), "summaryRadio" },
                { admin.FieldName(Master + "listContent$ctl00$ctl00$numberOfItems"), "3" },
                { admin.FieldName(Master + "listContent$ctl00$ctl00$itemType"), "Words" },
                { admin.FieldName(Master + "listContent$ctl00$ctl00$cntOptdesigner_ctl00_ctl00_summariesSettings_listContent"), "listOptionRadio2" },
                { admin.FieldName(Master + "listTitle$ctl00$ctl00$MaxWidth"), "150" },
                { "cmsSave", "Save" }
            });

            // With the Piers filter and two items a page, the list shows the two newest Piers
            // items, Crane (1 March) and Ferry (20 February), while Dredging falls on page two. In
            // .NET "yyy" pads the year to at least three digits, so the date reads 2012-03-01.
            // Crane's "One two three four five six seven." cut to three words gives "One two three
            // ...".
            string list = Block(site.Open().Get("Default.aspx"), "contentView");
            Assert.Equal(new[] { site.Crane, site.Ferry }, Titles(list));
            Assert.Contains(">On 2012-03-01</p>", list);
            Assert.Contains(">One two three ...</div>", list);
            Assert.Contains("style=\"width:150px;", list);

            // A new session reopens the designer to show the page kept the saved page count.
            admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=contentView");
            Assert.Contains("value=\"2\"", Field(admin.Html, Master + "ctl02$paging$ctl00$ctl00$pageCount"));
            // Finds the check box for the Slipway item by its label text and takes its field name.
            string slipway = Regex.Match(admin.Html, "name=\"(?<name>[^\"]*selectedCheckbox)\" /><label[^>]*>" + Regex.Escape(site.Slipway) + "<").Groups["name"].Value;
            // Sets the hidden mode fields to titles, taking the client id from the page's
            // ChangeMode call for titles, marks the designer dirty and checks Slipway.
            Submit(admin, new Dictionary<string, string>
            {
                { admin.FieldName("selectedModeIdField"), "titles" },
                { admin.FieldName("selectedModeClientIdField"), Regex.Match(admin.Html, "ChangeMode\\(&#39;(?<id>[^&]*)&#39;,&#39;titles&#39;").Groups["id"].Value },
                { admin.FieldName("designerIsDirty"), "1" },
                { slipway, "on" },
                { "cmsSave", "Save" }
            });
            // In titles mode with Slipway checked, the list shows only Dredging, Slipway's only
            // child.
            list = Block(site.Open().Get("Default.aspx"), "contentView");
            Assert.Contains("<ul class=\"sf_titles\">", list);
            Assert.Equal(new[] { site.Dredging }, Titles(list));

            // The admin page renames the category: its items and the pages' category filters follow.
            string renamed = "Jetties " + Guid.NewGuid().ToString("N").Substring(0, 8);
            admin.Get("Default.aspx?cmsEdit=contentView");
            // Saves with the Slipway box left out of the form, as an unchecked box is; the list
            // returns to all three Piers items.
            Submit(admin, new Dictionary<string, string> { { "cmsSave", "Save" } }, null, slipway);
            Assert.Equal(new[] { site.Crane, site.Ferry, site.Dredging }, Titles(Block(site.Open().Get("Default.aspx"), "contentView")));
            // After the rename, CntCatID is given the new category name rather than an id, and
            // must list the same three items.
            RenameCategory(admin, site.Piers, renamed);
            string renamedList = Block(site.Open().Get("Default.aspx?CntCatID=" + Uri.EscapeDataString(renamed)), "contentView");
            Assert.Equal(new[] { site.Crane, site.Ferry, site.Dredging }, Titles(renamedList));
        }

        /// <summary>The designer shows a user without the Modify right no way to edit the shared item in place.</summary>
        [Fact]
        public void AUserWithoutTheModifyRightCannotEditTheSharedItemInPlace()
        {
            SiteClient visitor = site.Open();
            visitor.Get("Default.aspx?cmsEdit=sharedContent");
            // An anonymous visitor is sent to the login page.
            Assert.EndsWith("/Login.aspx", visitor.Url.AbsolutePath);

            SiteClient editor = site.Open("editor", "editor");
            editor.Get("Default.aspx?cmsEdit=sharedContent");
            // An editor gets the no-permission message and neither the in-place edit link nor the
            // select link.
            Assert.Contains(Resources.Messages.NoPermissionsToEditSharedContent, editor.Html);
            Assert.DoesNotContain("$editSharedContent", editor.Html);
            Assert.DoesNotContain("$selectContent", editor.Html);

            SiteClient admin = site.Open("admin", "admin");
            admin.Get("Default.aspx?cmsEdit=sharedContent");
            // The admin, by contrast, gets the in-place edit link.
            Assert.Contains("$editSharedContent", admin.Html);
        }

        /// <summary>Renames the category (a top-level one) on the admin page's categories view.</summary>
        private static void RenameCategory(SiteClient admin, string name, string newName)
        {
            admin.Get("Sitefinity/Admin/Modules.aspx?module=generic_content&DataProvider=Generic_Content&View=cat");
            // Cuts out the category's list entry, from the "<li" before its link to the first
            // "</li>" after it.
            int at = admin.Html.IndexOf(">" + name + "</a>", StringComparison.Ordinal);
            int start = admin.Html.LastIndexOf("<li", at, StringComparison.Ordinal);
            string node = admin.Html.Substring(start, admin.Html.IndexOf("</li>", at, StringComparison.Ordinal) - start);
            // Field names are matched as a run of word characters and "$" ending in each control
            // id; the parent list is posted empty, as for a top-level category.
            admin.PostBack(new Dictionary<string, string>
            {
                { Regex.Match(node, "[\\w$]+\\$categoryName\\b").Value, newName },
                { Regex.Match(node, "[\\w$]+\\$parentCategoriesList\\b").Value, string.Empty },
                { Regex.Match(node, "[\\w$]+\\$btnSubmitRename\\b").Value, "Save" }
            });
        }

        /// <summary>The titles of the list's items, in order.</summary>
        internal static string[] Titles(string list)
        {
            // Only anchors whose id contains "_Title_" and a number count, in document order, so
            // other links are ignored; an empty array means no items.
            List<string> titles = new List<string>();
            foreach (Match m in Regex.Matches(list, "<a id=\"[^\"]*_Title_\\d+\"[^>]*>(?<title>[^<]*)</a>"))
                titles.Add(m.Groups["title"].Value);
            return titles.ToArray();
        }

        /// <summary>The inner HTML of the div with the id, trimmed.</summary>
        internal static string Block(string html, string id)
        {
            // Finds the exact opening tag, then walks the following "<div" and "</div>" tags,
            // counting depth, until the one that closes it. For <div id="x"><div>a</div>b</div>,
            // the inner open raises depth to 2, the two closes bring it back to 0, and the result
            // is "<div>a</div>b".
            int start = html.IndexOf("<div id=\"" + id + "\">", StringComparison.Ordinal);
            Assert.True(start >= 0, "No block " + id);
            start = html.IndexOf('>', start) + 1;
            int depth = 1, at = start;
            while (depth > 0)
            {
                int open = html.IndexOf("<div", at, StringComparison.Ordinal);
                int close = html.IndexOf("</div>", at, StringComparison.Ordinal);
                if (open >= 0 && open < close)
                {
                    depth++;
                    at = open + 4;
                }
                else
                {
                    depth--;
                    at = close + 6;
                }
            }
            // at sits just past the matching "</div>", so at - 6 is where that tag starts.
            return html.Substring(start, at - 6 - start).Trim();
        }

        /// <summary>The input element whose name ends with the suffix.</summary>
        private static string Field(string html, string suffix)
        {
            // Returns the whole tag, or an empty string if no input's name ends with the suffix.
            return Regex.Match(html, "<input[^>]*name=\"[^\"]*" + Regex.Escape(suffix) + "\"[^>]*>").Value;
        }

        /// <summary>The postback target of the link whose ID ends with the given one.</summary>
        internal static string Target(string html, string id)
        {
            // The same encoded-quote suffix match as in ControlPanelTests.Target.
            Match m = Regex.Match(html, "__doPostBack\\(&#39;(?<target>[^&]*\\$" + Regex.Escape(id) + ")&#39;");
            Assert.True(m.Success, "No link " + id);
            return m.Groups["target"].Value;
        }

        /// <summary>The index of the grid's row that shows the text.</summary>
        internal static int Row(string html, string gridId, string text)
        {
            // Counts "<tr" tags between the grid's id and the text, then subtracts two: one for
            // the header row and one for the text's own row. Text in the first data row sees two
            // tags and yields 0. The text must be an element's whole content (">" text "<").
            int grid = html.IndexOf("_" + gridId + "\"", StringComparison.Ordinal);
            int at = html.IndexOf(">" + text + "<", grid, StringComparison.Ordinal);
            Assert.True(grid >= 0 && at >= 0, "No row " + text);
            return Regex.Matches(html.Substring(grid, at - grid), "<tr[ >]").Count - 2;
        }

        /// <summary>
        /// Posts the page back as a browser does: every field of the form with its value (checked
        /// boxes, the selected options), the fields given instead of theirs, the unchecked ones left out.
        /// </summary>
        internal static string Submit(SiteClient client, IDictionary<string, string> fields, string eventTarget = null, params string[] uncheckedFields)
        {
            // Starts from every named, enabled input except buttons. Check boxes and radios count
            // only when checked, and send "on" when they have no value, as a browser does.
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(client.Html, "<input(?<attributes>[^>]*)>"))
            {
                string attributes = m.Groups["attributes"].Value;
                string type = Attribute(attributes, "type") ?? "text";
                string name = Attribute(attributes, "name");
                if (name == null || attributes.Contains("disabled=\"disabled\"") || type == "submit" || type == "button" || type == "image")
                    continue;
                if ((type == "checkbox" || type == "radio") && !attributes.Contains("checked=\"checked\""))
                    continue;
                form[name] = Attribute(attributes, "value") ?? (type == "checkbox" || type == "radio" ? "on" : string.Empty);
            }
            // Textarea contents are decoded, dropping one line break right after the opening tag.
            foreach (Match m in Regex.Matches(client.Html, "<textarea[^>]*name=\"(?<name>[^\"]*)\"[^>]*>\\r?\\n?(?<value>.*?)</textarea>", RegexOptions.Singleline))
                form[WebUtility.HtmlDecode(m.Groups["name"].Value)] = WebUtility.HtmlDecode(m.Groups["value"].Value);
            // A select sends its selected option, or its first option when none is marked; the
            // pattern expects selected before value in the tag, and disabled selects are skipped.
            foreach (Match m in Regex.Matches(client.Html, "<select(?<attributes>[^>]*)>(?<options>.*?)</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(m.Groups["options"].Value, "<option selected=\"selected\" value=\"(?<value>[^\"]*)\"");
                if (!option.Success)
                    option = Regex.Match(m.Groups["options"].Value, "<option value=\"(?<value>[^\"]*)\"");
                string name = Attribute(m.Groups["attributes"].Value, "name");
                if (name != null && option.Success && !m.Groups["attributes"].Value.Contains("disabled=\"disabled\""))
                    form[name] = WebUtility.HtmlDecode(option.Groups["value"].Value);
            }
            // Listed fields are removed after collection, so a box checked in the page can be sent
            // unchecked.
            foreach (string name in uncheckedFields)
                form.Remove(name);
            // The event fields are reset, then the caller's fields are applied last, so a caller
            // may override any value, __EVENTARGUMENT included, as the grid select does.
            form["__EVENTTARGET"] = eventTarget ?? string.Empty;
            form["__EVENTARGUMENT"] = string.Empty;
            foreach (KeyValuePair<string, string> pair in fields)
                form[pair.Key] = pair.Value;
            return client.PostBack(form);
        }

        private static string Attribute(string attributes, string name)
        {
            // The whitespace before the name stops "type" from matching inside a longer attribute
            // name such as "data-type".
            Match m = Regex.Match(attributes, "\\s" + name + "=\"(?<value>[^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups["value"].Value) : null;
        }
    }
}
