/*
 * Spam check service: one method tests a submission by URL, author and text, and the other reports
 * a submission as spam.
 */
using System.Web.SessionState;
using Telerik.Cms.Engine.Configuration;
using System.Configuration.Provider;

namespace Telerik.Cms.Engine.SpamProtector
{
	#region Unsorted members declarations
	public interface IProvider
	{
		bool IsSpamContent(string url, string author, string text);
		bool SubmitSpam(string url, string author, string text);
	}
	#endregion
}
