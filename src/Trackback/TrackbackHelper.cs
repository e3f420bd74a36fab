/*
 * Sends outgoing trackback pings. Links found in published content are each handed off to be
 * pinged without waiting. Each ping fetches the linked page, reads its trackback ping address from
 * embedded RDF and posts the story's title, url, excerpt and site name there as a form. Also
 * builds the client-side trackback script from an embedded text template.
 */
using System;
using System.IO;
using System.Reflection;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Telerik.Framework;
using System.Diagnostics;

namespace Telerik.Cms.Engine.Trackback
{
	public class TrackbackHelper
	{
		private delegate void SendTrackbackPingDelegate(String resourceUrl, string storyTitle, String storyUrl, String storyExcerpt, String siteName);

		public static void SendTrackbackPing_Begin(String resourceUrl, string storyTitle, String storyUrl, String storyExcerpt, String siteName)
		{
			// Hands the ping to AsyncHelper.FireAndForget with the same arguments instead of
			// calling it directly.
			SendTrackbackPingDelegate sendTrackbackPing = new SendTrackbackPingDelegate(SendTrackbackPing);
			AsyncHelper.FireAndForget(
				sendTrackbackPing,
				resourceUrl, storyTitle, storyUrl, storyExcerpt, siteName);
		}

		public static void PingBackContent(String data, string title, String url, String excerpt, String siteName)
		{
			// Any exception raised while decoding, scanning or starting pings is swallowed here.
			try
			{
				data = HttpUtility.HtmlDecode(data);

				// Captures the quoted href value of each anchor tag; entities are decoded first,
				// so encoded markup also yields links.
				MatchCollection links = Regex.Matches(data, "<a\\s[^>]*?href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);

				foreach (Match link in links)
				{
					String href = link.Groups[1].Value;
					// The query is dropped, so page?x=1 is pinged as page; a value starting with ?
					// is kept whole.
					if (href.IndexOf('?') > 0)
					{
						href = href.Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries)[0];
					}
					SendTrackbackPing_Begin(href, title, url, excerpt, siteName);
				}
			}
			catch
			{
			}
		}

		public static String GetTrackbackScript(String about, String url, string title, String pingUrl)
		{
			//Read content from manifest
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Telerik.Cms.Engine.Trackback.Script.txt"))
			{ 
				StreamReader reader = new StreamReader(stream);
			string value = reader.ReadToEnd();
			// The template's placeholders {0} to {3} receive about, url, title and pingUrl in that
			// order.
			value = String.Format(value, about, url, title, pingUrl);
			return value;
			}
		}

		private static void SendTrackbackPing(String resourceUrl, string storyTitle, String storyUrl, String storyExcerpt, String siteName)
		{
			// Finding the ping address runs outside the try below, so a failed page fetch or a
			// missing RDF entry is not caught or traced here.
			String trackUrl = GetTrackbackUrl(resourceUrl);
			String queryString = "title=" + HttpUtility.UrlEncode(storyTitle) + "&url=" + HttpUtility.UrlEncode(storyUrl) +
				"&excerpt=" + HttpUtility.UrlEncode(storyExcerpt) + "&blog_name=" + HttpUtility.UrlEncode(siteName);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(trackUrl);
			request.Method = "POST";
			// UrlEncode output is ASCII, so the character count matches the bytes written.
			request.ContentLength = queryString.Length;
			request.ContentType = "application/x-www-form-urlencoded";
			request.KeepAlive = false;
			StreamWriter requestWriter = null;
			try
			{
				requestWriter = new StreamWriter(request.GetRequestStream());
				requestWriter.AutoFlush = true;
				requestWriter.Write(queryString);
				requestWriter.Close();
				// The response is only opened and closed and its body is ignored; an HTTP error
				// status surfaces as a WebException.
				using (WebResponse response = request.GetResponse())
				{
				}
			}
			catch (Exception e)
			{
				WebException webException = e as WebException;
				// Closing the error response releases its connection.
				if (webException != null && webException.Response != null)
					webException.Response.Close();
				Trace.WriteLine("An exception occured posting a trackback:" + e.ToString());
			}
			finally
			{
				if (requestWriter != null)
					requestWriter.Close();
			}
		}

		private static string MakeHttpGetRequest(String uri)
		{
			WebRequest request = WebRequest.Create(uri);
			String data;
			using (TextReader tr = new StreamReader(request.GetResponse().GetResponseStream()))
			{
				data = tr.ReadToEnd();
			}

			return data;
		}

		public static String GetTrackbackUrl(String resourceUrl)
		{
			String data = MakeHttpGetRequest(resourceUrl);
			// Matches each rdf start tag that has attributes, plus an optional closing rdf:rdf tag
			// directly after it.
			Regex rdfRegex = new Regex("<rdf:\\w+\\s[^>]*?>(</rdf:rdf>)?", RegexOptions.IgnoreCase);
			MatchCollection matches = rdfRegex.Matches(data);
			foreach (Match rdfMatch in matches)
			{
				String element = rdfMatch.Groups[0].ToString();
				Regex idRegex = new Regex("dc:identifier=\"([^\"]+)\"", RegexOptions.IgnoreCase);
				Match idMatch = idRegex.Match(element);
				// Only an element carrying a dc:identifier is considered, and the first such
				// element with a trackback:ping attribute decides the result.
				if (idMatch.Success)
				{
					//Matches the rdf we need
					Regex pingRegex = new Regex("trackback:ping=\"([^\"]+)\"", RegexOptions.IgnoreCase);
					Match pingMatch = pingRegex.Match(element);
					if (pingMatch.Success)
					{
						return pingMatch.Result("$1");
					}
				}
			}
			// Reached when no RDF element on the page has both attributes.
			throw new Exception("Trackback URL was not found for [" + resourceUrl + "]");
		}
	}
}
