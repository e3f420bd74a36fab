using System;

namespace Telerik.Cms.Engine.SpamProtector.ThirdParty
{
    /// <summary>
    /// An object containing information about an akismet comment
    /// </summary>
    class AkismetComment
    {
        /// <summary>
        /// The front page or home URL of the instance making the request
        /// </summary>
        public String Blog; //required
        /// <summary>
        /// IP address of the comment submitter
        /// </summary>
        public String UserIp; //required
        /// <summary>
        /// User agent string of the web browser submitting the comment - typically the HTTP_USER_AGENT cgi variable
        /// </summary>
        public String UserAgent; //required
        /// <summary>
        /// The content of the HTTP_REFERER header should be sent here
        /// </summary>
        public String Referrer; 
        /// <summary>
        /// The permanent location of the entry the comment was submitted to
        /// </summary>
        public String Permalink; 
        /// <summary>
        /// May be blank, comment, error-checking-tool, contact-form, pingback, referring, trackback or pingback
        /// </summary>
        public String CommentType; 
        /// <summary>
        /// Name submitted by the comment
        /// </summary>
        public String CommentAuthor;
        /// <summary>
        /// Email submitted by the comment
        /// </summary>
        public String CommentAuthorEmail;
        /// <summary>
        /// URL submitted by the comment
        /// </summary>
        public String CommentAuthorUrl;
        /// <summary>
        /// The content that was submitted
        /// </summary>
        public String CommentContent; //required
    }
}
