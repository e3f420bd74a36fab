using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using Telerik.Cms.Engine.Importers.Feed;

namespace Telerik.Cms.Engine.Importers.Feed
{
    /// <summary>
    /// Parses RSS, RDF, or Atom feeds, generic enough that it can support any future version of these specs.
    /// </summary>
    public class FeedProcessor
    {
        #region Fields (2) 
        /// <summary>
        /// Shared by every item that lacks a guid, so one instance should not be used from several
        /// threads at once.
        /// </summary>
        private readonly System.Security.Cryptography.MD5CryptoServiceProvider _md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

        public enum ContentTypeEnum
        {
            Invalid = -1,
            Unknown = 0,
            RSS = 1,
            Atom = 2,
            Pageflake = 3,
        };

        private const string NODE_MEDIA_GROUP = "media:group";
        private const string NODE_MEDIA_CONTENT = "media:content";
        private const string NODE_IMAGE_URL = "url";
        private const string NODE_IMAGE = "image";
        private const string NODE_IMAGE_THUMBNAIL = "media:thumbnail";

        /// <summary>
        /// String array of commonly used image extensions.
        /// </summary>
        private readonly string[] STANDARD_IMAGE_EXTENSIONS = {".jpg", ".gif", ".bmp", ".tif", ".tiff", ".jpeg", ".png", ".ico", ".jtn" };

        /// <summary>
        /// Buffer for the stream reader.
        /// </summary>
        private readonly System.Text.StringBuilder buffer = new System.Text.StringBuilder(100);

        /// <summary>
        /// The default number of times the system will retry a search to find an image.
        /// </summary>
        private const int DEFAULT_PREVIEW_IMAGESEARCH_RETRYCOUNT = 3;

        #endregion Fields 

        #region Methods (17) 

        // Public Methods (1) 

        /// <summary>
        /// Reads the xml from the XmlReader and parses it into FeedChannels.
        /// </summary>
        /// <param name="reader">The XmlReader instance containing the data feed(s).</param>
        /// <returns>An IList containing one or more FeedChannels instances.</returns>
        public IList Parse(XmlReader reader)
        {
            // One channel is added for each recognised root element found, so a document holding
            // two feeds yields two entries.
            IList schemaList = new System.Collections.ArrayList();

            while (reader.Read())
                if (reader.NodeType == XmlNodeType.Element)
                    switch (reader.Name.ToLower())
                    {
                        case "rss":                         // rss version 0.91-0.99
                        case "rssreader":                   // rss version 0.90   
                        case "rss:rss":                     // RSSBus syndicated feeds                    
                            schemaList.Add(ProcessRssFeed(reader));
                            break;
                        case "rdf":                         // rdf version 1.0
                        case "rdf:rdf":                     // RSSBus syndicated feeds                    
                            schemaList.Add(ProcessRdfFeed(reader));
                            break;
                        case "feed":                        // atom version 1.0
                        case "atom:feed":                   // RSSBus syndicated feeds                    
                            schemaList.Add(ProcessAtomFeed(reader));
                            break;
                    }

            return schemaList;
        }

        // Private Methods (14) 

        /// <summary>
        /// Parses an atom feed into a FeedChannel instance.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private FeedChannel ProcessAtomFeed(XmlReader reader)
        {
            FeedChannel channel = new FeedChannel();
            channel.Type = ContentTypeEnum.Atom;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string name = reader.Name;

                    switch (name)
                    {
                        // A human readable name of the feed.  ie: "foo"
                        case "title":
                            // Only the first title is kept. Entry titles are read inside
                            // ProcessAtomEntry, so they never reach this line.
                            if (!string.IsNullOrEmpty(channel.Title))
                                continue;

                            channel.Title = ReadString(reader);
                            break;
                        case "link":
                            // The first link's href is taken whatever its rel value. Later links
                            // replace it only when rel is "alternate".
                            if (string.IsNullOrEmpty(channel.Link))
                            {
                                reader.MoveToAttribute("href");
                                if (reader.ReadAttributeValue())
                                    channel.Link = reader.Value;
                                // Inside the switch, continue goes on to the next node of the
                                // outer while loop.
                                continue;
                            }

                            reader.MoveToAttribute("rel");
                            if (reader.ReadAttributeValue())
                            {
                                string val = reader.Value;
                                if (val == "alternate")
                                {
                                    reader.MoveToAttribute("href");
                                    if (reader.ReadAttributeValue())
                                        channel.Link = reader.Value;
                                }

                            }

                            break;
                        // A human readable description of the feed.
                        case "tagline":
                            if (!string.IsNullOrEmpty(channel.Description))
                                continue;

                            channel.Description = ReadString(reader);
                            break;
                        case "description":
                        case "content":
                        case "summary":
                            if (!string.IsNullOrEmpty(channel.Description))
                                continue;

                            channel.Description = ReadString(reader);
                            break;
                        // The language for this channel.  ie: en-US
                        case "language":
                            if (!string.IsNullOrEmpty(channel.Language))
                                continue;

                            channel.Language = ReadString(reader);
                            break;
                        // A child that contains feed information
                        case "entry":
                            channel.Feeds.Add(ProcessAtomEntry(reader));
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // Stops at the feed's end tag, so elements after it are left for the outer
                    // Parse loop.
                    if (reader.Name == "feed")
                        break;
                }
            }

            return channel;
        }

        /// <summary>
        /// Parses an rss feed into a FeedChannel instance.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private FeedChannel ProcessRssFeed(XmlReader reader)
        {
            FeedChannel channel = new FeedChannel();
            channel.Type = ContentTypeEnum.RSS;

            // The root's name is captured so the loop ends at its matching end tag, whichever root
            // name variant was used.
            string feedNodeName = reader.Name;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string name = reader.Name;

                    switch (name)
                    {
                        // A human readable name of the feed.  ie: "foo"
                        case "title":
                            if (!string.IsNullOrEmpty(channel.Title))
                                continue;

                            channel.Title = ReadString(reader);
                            break;
                        case "link":
                            if (string.IsNullOrEmpty(channel.Link))
                            {
                                // RSS links are element text, not an href attribute as in Atom.
                                channel.Link = ReadString(reader);
                                continue;
                            }

                            reader.MoveToAttribute("rel");
                            if (reader.ReadAttributeValue())
                            {
                                string relAttribute = reader.Value;
                                if (relAttribute == "alternate")
                                {
                                    reader.MoveToAttribute("href");
                                    if (reader.ReadAttributeValue())
                                        channel.Link = reader.Value;
                                }
                            }

                            break;
                        // A human readable description of the feed.
                        case "description":
                            if (!string.IsNullOrEmpty(channel.Description))
                                continue;

                            channel.Description = ReadString(reader);
                            break;
                        // A child that contains feed information
                        case "item":
                            channel.Feeds.Add(ProcessRssItem(reader));
                            break;
                    }
                }

                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == feedNodeName)
                        break;
                }
            }

            return channel;
        }

        /// <summary>
        /// Parses an rdf feed into a FeedChannel instance.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private FeedChannel ProcessRdfFeed(XmlReader reader)
        {
            FeedChannel channel = new FeedChannel();
            channel.Type = ContentTypeEnum.RSS;

            string feedNodeName = reader.Name;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string name = reader.Name;

                    switch (name)
                    {
                        // A human readable name of the feed.  ie: "foo"
                        case "title":
                            if (!string.IsNullOrEmpty(channel.Title))
                                continue;

                            channel.Title = ReadString(reader);
                            break;
                        case "link":
                            if (string.IsNullOrEmpty(channel.Link))
                            {
                                channel.Link = ReadString(reader);
                                continue;
                            }

                            reader.MoveToAttribute("rel");
                            if (reader.ReadAttributeValue())
                            {
                                string relAttribute = reader.Value;
                                if (relAttribute == "alternate")
                                {
                                    reader.MoveToAttribute("href");
                                    if (reader.ReadAttributeValue())
                                        channel.Link = reader.Value;
                                }
                            }

                            break;
                        // A human readable description of the feed.
                        case "description":
                            if (!string.IsNullOrEmpty(channel.Description))
                                continue;

                            channel.Description = ReadString(reader);
                            break;
                        // A child that contains feed information
                        case "item":
                            channel.Feeds.Add(ProcessRdfItem(reader));
                            break;
                    }
                }

                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == feedNodeName)
                        break;
                }
            }

            return channel;
        }

        /// <summary>
        /// Parses an Atom entry that may be contained inside a feed.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private FeedItem ProcessAtomEntry(XmlReader reader)
        {
            // Atom entries take their date from "issued" and their guid from "id", and they read
            // "content" as well as "summary" as the description.
            return ProcessFeedNode(reader, "entry", "title", "category", "id", "link", "issued", "content", "summary", "content:encoded");
        }

        private FeedItem ProcessFeedNode(XmlReader reader, string itemNodeName,
                                                string titleNodeName,
                                                string categoryNodeName,
                                                string guidNodeName,
                                                string linkNodeName,
                                                string pubDateNodeName,
                                                string contentNodeName,
                                                string summaryNodeName,
                                                string encodedContentNodeName)
        {
            FeedItem item = new FeedItem();

            System.Text.StringBuilder result = new System.Text.StringBuilder(1024);
            XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(result));
            xmlWriter.Namespaces = true;
            xmlWriter.Indentation = 1;
            xmlWriter.IndentChar = '\t';
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.WriteStartElement( itemNodeName );

            string itemName = reader.Name;
            // ReadInnerXml can leave the reader already on the next sibling element. In that case
            // the loop handles that element without calling Read, which would otherwise skip it.
            // itemName starts as the item's own name, so the first pass always reads.
            while ((reader.NodeType == XmlNodeType.Element && itemName != reader.Name) || reader.Read()) {

                if (reader.NodeType == XmlNodeType.Element)
                {
                    itemName = reader.Name;
                    xmlWriter.WriteStartElement(reader.Name);
                    xmlWriter.WriteAttributes(reader, true);

                    // There can only ever be one title element in an item.
                    if (reader.Name == titleNodeName)
                    {
                        // A non-standard imageURL attribute on the title gives the preview image
                        // the highest priority. Only thumbnails found later can replace it.
                        string previewImage = reader.GetAttribute("imageURL");
                        if ( !string.IsNullOrEmpty( previewImage ))
                            item.PreviewImage = previewImage;

                        item.Title = ReadString(reader);
                        xmlWriter.WriteString(item.Title);
                    }
                    else if (reader.Name == categoryNodeName)
                    {
                        string cat = ReadString(reader);
                        item.Categories.Add(cat);
                        xmlWriter.WriteString(cat);
                    }
                    // There can only ever be one guid element in an item.
                    else if (reader.Name == guidNodeName)
                    {
                        string isPermaLinkValue = reader.GetAttribute("isPermaLink");

                        item.Guid = ReadString(reader);
                        // A permalink guid fills the link only when no link has been seen yet, so
                        // an earlier link element wins.
                        if (isPermaLinkValue != null && isPermaLinkValue.ToLower() == "true" && string.IsNullOrEmpty(item.Link)) // Don't override the existing one!
                            item.Link = item.Guid;
                        xmlWriter.WriteString(item.Guid);
                    }
                    else if (reader.Name == NODE_IMAGE)
                    {
                        string val = ProcessImageNode(reader);
                        if (string.IsNullOrEmpty(item.PreviewImage) && !string.IsNullOrEmpty(val))
                            item.PreviewImage = val;
                    }
                    else if (reader.Name == NODE_IMAGE_THUMBNAIL)
                    {
                        // A thumbnail overrides any preview image set before it, unlike image and
                        // media:content, which only fill an empty one.
                        string val = reader.GetAttribute(NODE_IMAGE_URL);
                        if (!string.IsNullOrEmpty(val))
                            item.PreviewImage = val;
                    }
                    else if (reader.Name == NODE_MEDIA_CONTENT)
                    {
                        try
                        {
                            string type = reader.GetAttribute("type");
                            string imageUrl = reader.GetAttribute(NODE_IMAGE_URL);

                            // Only the exact type "image/jpeg" is accepted here.
                            if ((type == "image/jpeg") && string.IsNullOrEmpty(item.PreviewImage))
                                item.PreviewImage = imageUrl;
                        }
                        catch { /* There's a malformed value in the media:content element */ }
                    }
                    // There can be multiple <link> elements if the title has changed
                    // since the last feed pull.
                    else if (reader.Name == linkNodeName)
                    {
                        // could be an attribute 'href' if node represents a link
                        string uri = reader.GetAttribute("href", "");

                        if (uri == null)
                        {
                            uri = ReadString(reader);
                            xmlWriter.WriteString(uri);
                        }

                        if (string.IsNullOrEmpty(item.Link))
                            item.Link = uri;
                        else
                        {
                            // alternate links always trump self referencing ones.
                            string relAttr = reader.GetAttribute("rel", "");
                            // Only a rel value of "alternate" (any case) replaces an existing link.
                            if (relAttr != null && relAttr.ToLower() == "alternate")
                                item.Link = uri;
                        }

                        // A missing guid takes the first link's address, so a later guid element
                        // overwrites this value.
                        if (item.Guid == null)
                            item.Guid = uri;
                    }
                    // There can only ever be one pubDate element in an item.
                    else if (reader.Name == pubDateNodeName)
                    {
                        string date = ReadString(reader);
                        item.PublishDate = FormatDate(date);
                        xmlWriter.WriteString(date);
                    }
                    // There can only ever be one content or description element in an item.
                    else if (reader.Name == contentNodeName || reader.Name == summaryNodeName)
                    {
                        // ReadInnerXml keeps the markup and moves the reader past the element.
                        // This is why the loop condition must not read again.
                        item.Description = reader.ReadInnerXml();

                        xmlWriter.WriteRaw(item.Description);
                        // If the item does not have a preview image assigned, try searching the content for an image.
                        if (string.IsNullOrEmpty(item.PreviewImage))
                        {
                            // The preview image is taken from the first matching content or
                            // description that yields an image.
                            string previewImgUrl = FindPreviewImageUrl(item.Description, DEFAULT_PREVIEW_IMAGESEARCH_RETRYCOUNT);
                            if (previewImgUrl.Length > 0)
                            {
                                item.PreviewImage = previewImgUrl;
                            }
                        }
                    }
                    // There can only ever be one content or description element in an item.
                    else if (reader.Name == encodedContentNodeName)
                    {
                        item.EncodedContent = reader.ReadInnerXml();
                        xmlWriter.WriteRaw(item.EncodedContent);
                        // If the item does not have a preview image assigned, try searching the content for an image.
                        if (string.IsNullOrEmpty(item.PreviewImage))
                        {
                            string previewImgUrl = FindPreviewImageUrl(item.EncodedContent, DEFAULT_PREVIEW_IMAGESEARCH_RETRYCOUNT);
                            if (previewImgUrl.Length > 0)
                            {
                                item.PreviewImage = previewImgUrl;
                            }
                        }
                    }
                    // There may be more than one xml element that isn't part of the standard set
                    // Get these for posterity, but don't do anything with them.  
                    else
                    {
                        // Unknown elements are copied raw into the saved XML and otherwise
                        // ignored. The reader is moved past them.
                        xmlWriter.WriteRaw( reader.ReadInnerXml() );
                    }

                    xmlWriter.WriteEndElement();
                }

                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == itemNodeName)
                        break;
                }
            }

            // Closes the wrapper element opened with the item's name, so item.XML is one
            // well-formed element holding the copied children.
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
            item.XML = result.ToString();


            // With no guid, the title's MD5 becomes the guid, so items with equal titles (or none)
            // get equal guids. The 16 hash bytes encode to a 24-character Base64 string.
            if (string.IsNullOrEmpty(item.Guid))
            {
                byte[] hashInput = System.Text.Encoding.UTF8.GetBytes(item.Title ?? string.Empty);
                byte[] hashOutput = _md5.ComputeHash(hashInput);
                item.Guid = System.Convert.ToBase64String(hashOutput);
            }


            return item;
        }

        private string ProcessImageNode(System.Xml.XmlReader reader)
        {
            string retVal = string.Empty;

            string name = reader.Name;
            while ((reader.NodeType == XmlNodeType.Element && name != reader.Name) || reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    name = reader.Name;

                    if (reader.Name == NODE_IMAGE_URL)
                        retVal = ReadString(reader);
                }

                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == NODE_IMAGE)
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses a media:group element and returns a strongly typed version
        /// of it in a MediaGroup instance.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static MediaGroup ProcessMediaGroupNode(System.Xml.XmlReader reader)
        {
            MediaGroup group = new MediaGroup();

            // The loop condition does not read again when the reader is already on a new element,
            // so the element is handled as it stands.
            string name = reader.Name;
            while ((reader.NodeType == XmlNodeType.Element && name != reader.Name) || reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    name = reader.Name;

                    // must parse/verify subelement types to handle them.
                    if (reader.Name == NODE_MEDIA_CONTENT)
                    {
                        MediaContent content = new MediaContent();
                        content.URL = reader.GetAttribute(NODE_IMAGE_URL);
                        string val = reader.GetAttribute("length");
                        if (!string.IsNullOrEmpty(val))
                            content.Length = Int32.Parse(val);

                        val = reader.GetAttribute("width");
                        if (!string.IsNullOrEmpty(val))
                            content.Width = int.Parse(val);

                        val = reader.GetAttribute("height");
                        if (!string.IsNullOrEmpty(val))
                            content.Height = int.Parse(val);

                        content.Type = reader.GetAttribute("type");

                        group.MediaContents.Add(content);
                    }
                }
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == NODE_MEDIA_GROUP)
                        break;
                }
            }

            return group;
        }

        /// <summary>
        /// Finds a preview image url in a string by searching for standard image file extensions.
        /// </summary>
        /// <param name="content">Content to be searched.</param>
        /// <param name="retryCount">The amount of times to retry searching if retries are required.</param>
        /// <returns>Preview image url if one is found.</returns>
        private string FindPreviewImageUrl(string content, int retryCount)
        {
            if (retryCount < 1)
            {
                return string.Empty;
            }

            // The content is decoded first, so escaped markup such as "&lt;img" is found as a real
            // img tag.
            content = HttpUtility.HtmlDecode(content);

            Regex imgRegex = new Regex(@"<img [^>]*>", RegexOptions.IgnoreCase);
            Match imgMatch = imgRegex.Match(content);
            // This is computed before the success check. It is only used when a tag matched, to
            // search the text after that tag.
            int indexOfImgTagEnd = imgMatch.Index + imgMatch.Value.Length;

            if (imgMatch.Success)
            {
                // image tag found

                string imgTag = imgMatch.Value;

                // look for a tiny image (width 0 to 5 pixels); if found - load next image
                Regex widthRegex = new Regex(@"width\s*=\s*['""][012345]['""]",
                    RegexOptions.IgnoreCase);
                Match widthMatch = widthRegex.Match(imgTag);

                if (!widthMatch.Success)
                {
                    // image is not a tiny one

                    Regex regex = new Regex("src\\s*=\\s*[\"']*\\s*[^{\"'\\s}]*", RegexOptions.IgnoreCase);
                    Match match = regex.Match(imgTag);

                    if (match.Success)
                    {
                        // The extension may occur anywhere in the src value, for example in a
                        // query string, and still counts.
                        if (HasValidExtension(match.Value))
                        {
                            // Strips the quotes and the "src=" prefix. A value written with spaces
                            // around "=" keeps them up to this Trim.
                            string trimmedImgSrc = match.Value.Replace("'", "").Replace("\"", "").Replace("src=", "").Trim();
                            return HttpUtility.HtmlDecode(trimmedImgSrc);

                        }
                        else
                        {
                            // Each skipped tag uses up one retry. When the retries reach 0, the
                            // search returns an empty string rather than null.
                            return FindPreviewImageUrl(content.Substring(indexOfImgTagEnd), retryCount - 1);
                        }
                    }
                    else
                    {
                        return FindPreviewImageUrl(content.Substring(indexOfImgTagEnd), retryCount - 1);
                    }
                }
                else
                {
                    return FindPreviewImageUrl(content.Substring(indexOfImgTagEnd), retryCount - 1);
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds whether an url has a valid extensions to qualify as a preview image.
        /// </summary>
        /// <param name="imageUrl">The url of the preview image.</param>
        /// <returns>True if the image has a valid extension.</returns>
        private bool HasValidExtension(string imageUrl)
        {
            foreach (string ext in STANDARD_IMAGE_EXTENSIONS)
            {
                // This is a substring test, not an end-of-name test. For example, "photo.jpg?w=1"
                // and "a.png.html" both pass.
                if (imageUrl.ToLower().IndexOf(ext) > -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses an rss item that may be contained inside a feed.
        /// </summary>
        /// <param name="reader">the XmlReader supplying the xml.</param>
        /// <returns></returns>
        private FeedItem ProcessRssItem(XmlReader reader)
        {
            return ProcessFeedNode(
                    reader, "item", "title", "category", "guid", "link",
                    "pubDate", "description", "summary", "content:encoded");
        }

        /// <summary>
        /// Parses an rdf item that may be contained inside a feed.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private FeedItem ProcessRdfItem(XmlReader reader)
        {
            return ProcessFeedNode(
                    reader, "item", "title", "category", "guid", "link",
                    "dc:date", "description", "summary", "content:encoded");
        }

        /// <summary>
        /// Processes a date string into a valid .NET DateTime instance.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private static DateTime FormatDate(string date)
        {
            // "r", "S" and "U" are the .NET RFC1123, sortable and universal full patterns.
            string[] acceptableFormats = { "r", "S", "U" };

            try
            {
                // use the standard formats.
                return DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture, 
                    System.Globalization.DateTimeStyles.AdjustToUniversal);
            }
            catch
            {
                try
                {
                    // try one of accepted RSS 2.0 formats which DateTime.Parse doesnt support.
                    return DateTime.ParseExact(date, acceptableFormats, 
                        System.Globalization.DateTimeFormatInfo.InvariantInfo, 
                        System.Globalization.DateTimeStyles.AdjustToUniversal);
                }
                catch
                {
                    try {
                        // try this format "ddd, dd MMM yyyy HH:mm:ss zzz";
                        return DateTime.ParseExact(date, "ddd, dd MMM yyyy HH:mm:ss zzz",
                            System.Globalization.DateTimeFormatInfo.InvariantInfo,
                            System.Globalization.DateTimeStyles.AdjustToUniversal);
                    }
                    catch
                    {
                        try
                        {
                            // try this acceptable format
                            return DateTime.ParseExact(date, "yyyyMMddTHHmmss",
                                System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                System.Globalization.DateTimeStyles.AdjustToUniversal);
                        }
                        catch
                        {
                            try
                            {
                                // try this acceptable format
                                return DateTime.ParseExact(date, "yyyy-MM-ddTHH:mm:ssZ",
                                    System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                    System.Globalization.DateTimeStyles.AdjustToUniversal);
                            }
                            catch
                            {
                                try
                                {
                                    // try to parse with 'GMT' string.
                                    string newDate = date.Substring(0, date.Length - 5);
                                    newDate += "GMT";
                                    return Convert.ToDateTime(newDate);
                                }
                                catch
                                {
                                    // give up, and use the current time.
                                    return DateTime.Now;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the string from a CDATA or XML Text element.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private string ReadString(XmlReader reader)
        {
            buffer.Length = 0;
            // A self-closing element has no text, and the reader is left on it.
            if (reader.IsEmptyElement)
                return string.Empty; //no value

            // Moves from the start tag down to its first text or CDATA child.
            while (!reader.EOF && (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Whitespace))
                reader.Read(); //we want to move down into the element if the current element isint empty

            // Adjacent text and CDATA parts are joined. The reader is left on the first node after
            // them, usually the end tag.
            while ((reader.NodeType == XmlNodeType.CDATA || (reader.NodeType == XmlNodeType.Text && reader.NodeType != XmlNodeType.EndElement)))
            {
                buffer.Append(reader.Value);
                reader.Read();
            }

            return buffer.ToString();
        }

        #endregion Methods 

        public class MediaGroup
        {
            public IList<MediaContent> MediaContents = new List<MediaContent>();
            public IList<string> KeyWords = new List<string>();
        }

        public class MediaContent
        {
            public string URL = string.Empty;
            public int Length = 0;
            public int Width = 0;
            public int Height = 0;
            public string Type = string.Empty;
        }

    }
}
