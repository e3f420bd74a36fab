using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;

namespace Telerik.Cms.Engine.SpamProtector.ThirdParty
{
    /// <summary>
    /// Client of the Akismet spam-check service: verifies the API key, checks a comment and
    /// reports spam. The service's address is the application setting "AkismetServiceUrl"
    /// (for example "http://127.0.0.1:8091/1.1/").
    /// </summary>
    class Akismet
    {
        public const string ServiceUrlSetting = "AkismetServiceUrl";

        private readonly string key;
        private readonly string siteUrl;
        private readonly string userAgent;

        public Akismet(string key, string siteUrl, string userAgent)
        {
            this.key = key;
            this.siteUrl = siteUrl;
            this.userAgent = string.IsNullOrEmpty(userAgent) ? "Telerik.Cms.Engine/1.0" : userAgent;
        }

        /// <summary>
        /// True when the service accepts the key for the site.
        /// </summary>
        public bool VerifyKey()
        {
            NameValueCollection values = new NameValueCollection();
            values["key"] = this.key;
            values["blog"] = this.siteUrl;
            return Post("verify-key", values) == "valid";
        }

        /// <summary>
        /// True when the service judges the comment to be spam.
        /// </summary>
        public bool CommentCheck(AkismetComment comment)
        {
            return Post("comment-check", GetValues(comment)) == "true";
        }

        /// <summary>
        /// Reports a comment as spam.
        /// </summary>
        public void SubmitSpam(AkismetComment comment)
        {
            Post("submit-spam", GetValues(comment));
        }

        private NameValueCollection GetValues(AkismetComment comment)
        {
            NameValueCollection values = new NameValueCollection();
            values["api_key"] = this.key;
            values["blog"] = string.IsNullOrEmpty(comment.Blog) ? this.siteUrl : comment.Blog;
            values["user_ip"] = comment.UserIp;
            values["user_agent"] = comment.UserAgent;
            values["referrer"] = comment.Referrer;
            values["permalink"] = comment.Permalink;
            values["comment_type"] = comment.CommentType;
            values["comment_author"] = comment.CommentAuthor;
            values["comment_author_email"] = comment.CommentAuthorEmail;
            values["comment_author_url"] = comment.CommentAuthorUrl;
            values["comment_content"] = comment.CommentContent;
            return values;
        }

        private string Post(string method, NameValueCollection values)
        {
            string serviceUrl = ConfigurationManager.AppSettings[ServiceUrlSetting];
            if (string.IsNullOrEmpty(serviceUrl))
                throw new ConfigurationErrorsException("The application setting " + ServiceUrlSetting + " is not set.");
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = this.userAgent;
                byte[] response = client.UploadValues(serviceUrl.TrimEnd('/') + "/" + method, "POST", values);
                return Encoding.UTF8.GetString(response).Trim();
            }
        }
    }
}
