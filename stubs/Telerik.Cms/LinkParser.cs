// Stand-in for the host: dynamic links in HTML. Content keeps a link to an item or page as
// "[provider]id" in href and src attributes; pages show the item's URL in its place.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Web
{
    /// <summary>Gives the URL of the item with the id in the provider (or of a page when the provider is not a content provider).</summary>
    public delegate string GetItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl);

    /// <summary>Resolves the dynamic links of HTML and turns resolved ones back into dynamic links.</summary>
    public static class LinkParser
    {
        /// <summary>The attribute in which a resolved link keeps its dynamic form while it is edited.</summary>
        public const string LinkAttribute = "data-dynamic-link";

        private static readonly Regex dynamicLink = new Regex(
            @"\b(?<attr>href|src)\s*=\s*(?<q>[""'])\[(?<provider>[^\]""']+)\](?<id>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\k<q>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex resolvedLink = new Regex(
            @"\b(?<attr>href|src)\s*=\s*(?<q>[""'])[^""']*\k<q>(?<between>[^<>]*?)\s" + LinkAttribute + @"\s*=\s*(?<q2>[""'])(?<link>[^""']*)\k<q2>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static bool ContainsDynamicLinks(string html)
        {
            return !string.IsNullOrEmpty(html) && dynamicLink.IsMatch(html);
        }

        public static string ResolveLinks(string html, GetItemUrl resolver)
        {
            return ResolveLinks(html, resolver, null, false, false);
        }

        /// <summary>
        /// Puts the URL of each linked item in place of its dynamic link. In design mode the dynamic
        /// link is kept in an attribute so that <see cref="UnresolveLinks"/> can restore it.
        /// </summary>
        /// <param name="linkedIds">When given, collects the ids of the linked items.</param>
        public static string ResolveLinks(string html, GetItemUrl resolver, ICollection<Guid> linkedIds, bool designMode, bool resolveAsAbsoluteUrl)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return dynamicLink.Replace(html, delegate(Match m)
            {
                Guid id = new Guid(m.Groups["id"].Value);
                if (linkedIds != null)
                    linkedIds.Add(id);
                string url = resolver(m.Groups["provider"].Value, id, resolveAsAbsoluteUrl);
                string q = m.Groups["q"].Value;
                string result = m.Groups["attr"].Value + "=" + q + url + q;
                if (designMode)
                    result += " " + LinkAttribute + "=" + q + "[" + m.Groups["provider"].Value + "]" + m.Groups["id"].Value + q;
                return result;
            });
        }

        /// <summary>Turns the links resolved in design mode back into dynamic links.</summary>
        public static string UnresolveLinks(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return resolvedLink.Replace(html, delegate(Match m)
            {
                string q = m.Groups["q"].Value;
                return m.Groups["attr"].Value + "=" + q + m.Groups["link"].Value + q + m.Groups["between"].Value;
            });
        }
    }
}
