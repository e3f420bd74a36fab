/*
 * Accepts the spam provider calls but ignores every argument, reporting all text as spam and every
 * submission as accepted.
 */
namespace Telerik.Cms.Engine.SpamProtector
{
    public class DefaultProvider : IProvider
    {
        #region IProvider Members

        public bool IsSpamContent(string url, string author, string text)
        {
            return true;
        }

        public bool SubmitSpam(string url, string author, string text)
        {
            return true;
        }

        #endregion
    }
}
