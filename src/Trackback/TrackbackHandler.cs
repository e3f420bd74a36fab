/*
 * Handles an incoming trackback request by checking for an item id, application id, client address
 * and url, then storing a comment on the addressed content item, with the comment's visibility set
 * by a spam check. Every outcome is answered with a small XML document whose error element is 0 on
 * success, or 1 with a message on failure.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using Telerik.Cms.Engine.SpamProtector;

namespace Telerik.Cms.Engine.Trackback
{
	internal class TrackbackHandler : IHttpHandler
	{
		internal class UrlConstants
		{
			public const string TITLE = "title";
			public const string URL = "url";
			public const string EXCERPT = "excerpt";
			public const string BLOG_NAME = "blog_name";
			public const string APP_ID = "appId";
			public const string ITEM_ID = "itemId";

			private string[] _paramNames = new string[] { TITLE, URL, EXCERPT, BLOG_NAME, ITEM_ID, APP_ID };

			private IDictionary<string, string> _params;
			/// <summary>
			/// Each read rescans the request and adds only non-empty values whose key is not yet
			/// stored, so a value captured once stays fixed for this instance.
			/// </summary>
			public IDictionary<string, string> Params
			{
				get
				{
					HttpRequest request = HttpContext.Current.Request;
					if (_params == null)
						_params = new Dictionary<string, string>();

					foreach (String key in _paramNames)
						if (!String.IsNullOrEmpty(request[key]) && !_params.ContainsKey(key))
							_params.Add(key, request[key]);

					return _params;
				}
			}
		}

		#region IHttpHandler Members
		bool IHttpHandler.IsReusable
		{
			// A new handler instance serves each request.
			get { return false; }
		}

		void IHttpHandler.ProcessRequest(HttpContext context)
		{
			try
			{
				UrlConstants constants = new UrlConstants();

				Guid itemId = Guid.Empty;
				string appName = string.Empty;

				if (!constants.Params.ContainsKey(UrlConstants.ITEM_ID) ||
					!constants.Params.ContainsKey(UrlConstants.APP_ID))
					throw new Exception("Must have a valid itemId and appId");

				// Every exception raised in this block is replaced by one with the message Invalid
				// itemId, including a missing url or an itemId that is not a GUID.
				try
				{
					//This is unlikely to happen, so that's a quick check to have
					if (string.IsNullOrEmpty(HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"]))
						throw new Exception("Invalid User IP");

					appName = constants.Params[UrlConstants.APP_ID];
					itemId = new Guid(constants.Params["itemId"]);
					if (!constants.Params.ContainsKey(UrlConstants.URL))
						throw new Exception("Must have a valid story url");

					string url = constants.Params[UrlConstants.URL];
					if (!url.StartsWith("http://") && !url.StartsWith("https://"))
						url = "http://" + url;

					ContentManager cManager = new ContentManager(appName);
					IContent content = cManager.GetContent(itemId);
					// An unknown item still gets a success response, but no comment is stored.
					if (content != null)
					{
						string title = String.Empty, excerpt = String.Empty;
						// The author falls back to the url when no blog name is sent. The text
						// falls back to Pingback from: plus the title, and stays empty when
						// neither excerpt nor title is present.
						if (constants.Params.ContainsKey(UrlConstants.BLOG_NAME))
							title = constants.Params[UrlConstants.BLOG_NAME];
						else
							title = url;
						if (constants.Params.ContainsKey(UrlConstants.EXCERPT))
							excerpt = constants.Params[UrlConstants.EXCERPT];
						else if (constants.Params.ContainsKey(UrlConstants.TITLE))
							excerpt = "Pingback from: " + constants.Params[UrlConstants.TITLE];


						using (Protector protector = new Protector())
						{
							IComment comment = cManager.CreateComment(content);
							comment.Text = excerpt;
							comment.Visible = true;
							comment.Owner = Telerik.Security.SecurityManager.GetCurrentUserName();
							comment.Author = title;
							// This overrides the visibility set above, so the comment is shown
							// only when the spam check on url, author and text passes.
							comment.Visible = !protector.IsSpamContent(url, title, excerpt);

							// The forwarded address is preferred; the direct client address is
							// used only when that header is missing or empty.
							comment.IpAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
							if (string.IsNullOrEmpty(comment.IpAddress))
							{
								comment.IpAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
							}
							cManager.SaveComment(comment);
						}
					}
					TrackbackResponse(context, string.Empty, false);
				}
				catch
				{
					throw new Exception("Invalid itemId");
				}
			}
			catch (Exception e)
			{
				// The exception's message is written as the response's message element.
				TrackbackResponse(context, e.Message, true);
			}
		}

		private void TrackbackResponse(HttpContext context, string message, bool error)
		{
			context.Response.Clear();
			context.Response.ContentType = "text/xml";

			XmlTextWriter xtw = new XmlTextWriter(context.Response.Output);
			xtw.Formatting = Formatting.Indented;

			xtw.WriteStartDocument();
			xtw.WriteStartElement("response");
			xtw.WriteElementString("error", error ? "1" : "0");
			if (error)
			{
				xtw.WriteElementString("message", message);
			}
			xtw.WriteEndElement();
			xtw.WriteEndDocument();
		}
		#endregion
	}
}
