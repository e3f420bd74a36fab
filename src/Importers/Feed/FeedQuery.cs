using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Engine.Importers.Feed
{
    /// <summary>
    /// Parses a Url for feed content and returns a FeedChannel instance
    /// containing the FeedItem(s) contained within the feed.
    /// </summary>
    public class FeedQuery
    {
        /// <summary>
        /// Regex to find hrefs
        /// </summary>
        private static readonly Regex hrefRegex = new Regex("href=\"([^\"]+)\"", RegexOptions.IgnoreCase);
        /// <summary>
        /// Regex to find src
        /// </summary>
        private static readonly Regex srcRegex = new Regex("src=\"([^\"]+)\"", RegexOptions.IgnoreCase);

        private Stream _stream;                                 // Stream of a retrieved Url.
        private readonly string _feedUrl = string.Empty;        // Url of the feed to be parsed


        /// <summary>
        /// Constructs a new instance, and sets the url of the feed.
        /// </summary>
        /// <param name="url"></param>
        public FeedQuery(string url)
        {
            _feedUrl = url;
        }

        /// <summary>
        /// Constructs a new instance and opens one from a System.IO.Stream.
        /// </summary>
        /// <param name="stream"></param>
        public FeedQuery(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Executes the instance, based on its construction parameters.
        /// </summary>
        /// <returns></returns>
        public FeedChannel Parse()
        {
            // A URL takes precedence when the instance was built from one. Otherwise the stream
            // given to the constructor is parsed.
            if (!string.IsNullOrEmpty(_feedUrl))
                return GetFeedFromUrl();
            else
                return GetFeedFromStream();
        }

        public FeedChannel Parse(string filter)
        {
            // Remove any empty items so that we don't accidently filter everything ("" is contained in "SomeTitle")
            var keywords = filter.Split(new char[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

            // Get all feeds
            var channel = Parse();
            if (channel == null)
                return null;

            // Remove those that don't match our filter
            FeedItem[] items = new FeedItem[channel.Feeds.Count];
           
            // Items are copied to an array first, so removing from channel.Feeds does not change
            // the collection being enumerated.
            channel.Feeds.CopyTo(items, 0);
            foreach (var item in items)
            {
                // Matching string
                string itemToCompare = item.Title + " " + item.Description + " " + GetCategoriesString(item.Categories);

                // Check if it has a match
                if (!HasMatch(keywords, itemToCompare))
                {
                    channel.Feeds.Remove(item);
                }
            }

            return channel;
        }

        /// <summary>
        /// Checks a string if it contains all keywords
        /// </summary>
        /// <param name="keywords">Keywords</param>
        /// <param name="itemToCompare">string in which we should search the keywords</param>
        /// <returns>Whether it has a full match or not</returns>
        private static bool HasMatch(IEnumerable<string> keywords, string itemToCompare)
        {
            bool found = true;
            
            foreach (var key in keywords)
            {
                // Quoted href and src values are replaced with "#", so keywords that appear only
                // inside URLs do not count as matches.
                itemToCompare = hrefRegex.Replace(itemToCompare, "#");
                itemToCompare = srcRegex.Replace(itemToCompare, "#");
                
                // Every keyword must occur, ignoring case. With no keywords, the result is true.
                found = found && (itemToCompare.IndexOf(key, StringComparison.OrdinalIgnoreCase) != -1);
            }

            return found;
        }

        /// <summary>
        /// Gets a string of all the categories from a feed item separated by spaces
        /// </summary>
        /// <param name="list">list of categories</param>
        /// <returns>string of all categories for this item</returns>
        private static string GetCategoriesString(ICollection<string> list)
        {
            string[] categories = new string[list.Count];
            list.CopyTo(categories, 0);

            return String.Join(" ", categories);
        }

        #region private methods
        /// <summary>
        /// Gets the feed from a Url.
        /// </summary>
        /// <returns></returns>
        private FeedChannel GetFeedFromUrl()
        {
            WebRequest request = WebRequest.Create(_feedUrl);
            request.ContentType = "text/xml";
            WebResponse response = request.GetResponse();
            _stream = response.GetResponseStream();
            // The stream is closed only after parsing, which reads it to the end of the feed.
            FeedChannel channel = GetFeedFromStream();
            _stream.Close();
            response.Close();

            return channel;
        }

        /// <summary>
        /// Gets the feed from the set stream (or one retrieved from the set Url).
        /// </summary>
        /// <returns></returns>
        private FeedChannel GetFeedFromStream()
        {
            XmlTextReader reader = new XmlTextReader(_stream);
            // Without a resolver, external DTDs and entities are not fetched while reading.
            reader.XmlResolver = null;
            FeedProcessor proc = new FeedProcessor();
            IList schemaList = proc.Parse(reader);

            reader.Close();

            // A channel is returned only when the document held exactly one recognised feed. No
            // feed or several feeds give null.
            if (schemaList.Count == 1)
                return schemaList[0] as FeedChannel;
            else
                return null;
        }
        #endregion
    }
}
