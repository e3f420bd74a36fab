using System;
using System.Web;

using Telerik.Cms.Engine.SpamProtector.ThirdParty;
using Telerik.Utilities;

namespace Telerik.Cms.Engine.SpamProtector
{
    /// <summary>
    /// Spam check backed by the Akismet service. Protector creates it from configuration through
    /// this two-string (key, siteUrl) constructor.
    /// </summary>
    internal class AkismetProvider : IProvider
    {
        readonly Akismet api;
        readonly string siteUrl = string.Empty;
        public AkismetProvider(string key, string siteUrl)
        {
            api = new Akismet(key, siteUrl, null);
            this.siteUrl = siteUrl;
        }

        /// <summary>
        /// Determines whether is spam content the specified text.
        /// </summary>
        /// <param name="text">The submitted text..</param>
        /// <param name="url">URL of the site where the content is submitted.</param>
        /// <param name="author">The author of the comment.</param>
        /// <returns>
        /// 	<c>true</c> if the text is considered a spam content; otherwise, <c>false</c>.
        /// </returns>
        bool IProvider.IsSpamContent(string url, string author, string text)
        {
            try
            {
                // The key is verified on every call, and an unverified key means "not spam".
                if (!api.VerifyKey())
                {
                    return false;
                }
                // GetComment takes its arguments in a different order from this method: text,
                // author, url.
                AkismetComment comment = this.GetComment(text, author, url);

                if (api.CommentCheck(comment))
                {
                    // Content the service flags is also reported back to it as spam.
                    api.SubmitSpam(comment);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the content is treated as not spam.
                Log.Exception(this, "Exception while checking for spam", ex);
                return false;
            }
            return false;
        }

        public bool SubmitSpam(string url, string author, string text)
        {
            try
            {
                if (!api.VerifyKey())
                {
                    return false;
                }
                AkismetComment comment = this.GetComment(text, author, url);
                api.SubmitSpam(comment);
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(this, "Exception while submitting spam", ex);
                return false;
            }
        }

        /// <summary>
        /// Gets an instance of the AkismetComment class.
        /// </summary>
        /// <param name="text">The comment content.</param>
        /// <param name="author">The author of the comment.</param>
        /// <param name="url">The url of the item being commented.</param>
        /// <returns></returns>
        private AkismetComment GetComment(string text, string author, string url)
        {
            AkismetComment comment = new AkismetComment();
            comment.CommentContent = text;
            comment.CommentAuthor = author;
            comment.CommentAuthorUrl = url;
            comment.CommentType = "comment";

            if (HttpContext.Current != null)
            {
                // The forwarded-for header wins over the direct connection address when it is
                // present.
                string ipAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (string.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                }
                comment.UserAgent = HttpContext.Current.Request.UserAgent;
                comment.UserIp = ipAddress;
                comment.Referrer = HttpContext.Current.Request.ServerVariables["HTTP_REFERER"];
            }
            else
            {
                // Outside an HTTP request, a fixed agent and loopback address are sent and
                // Referrer stays unset.
                comment.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1)";
                comment.UserIp = "127.0.0.1";
            }
            return comment;
        }
    }
}
