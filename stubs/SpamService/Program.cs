// Stand-in for the outside spam-check service that the module's client
// (src/SpamProtector/ThirdParty/Akismet.cs) talks to: HTTP POST of form fields to
// <address>/verify-key, /comment-check and /submit-spam, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace SpamService
{
    /// <summary>
    /// Verifies the one key it is started with, judges comments and takes spam reports (kept in
    /// memory while it runs). A comment is spam when it has three links or more, when its author
    /// or text has one of a few words that only spam uses, or when a comment with the same text or
    /// the same author site was reported as spam.
    /// Usage: SpamService --key KEY [--port PORT] [--url-file FILE]; port 0 (the default) takes a
    /// free port; the service's address is written to FILE once it listens.
    /// </summary>
    public static class Program
    {
        private static readonly string[] SpamWords = { "casino", "viagra", "lottery" };
        private static readonly Regex Link = new Regex(@"https?://|www\.", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> reportedTexts = new HashSet<string>();
        private static readonly HashSet<string> reportedSites = new HashSet<string>();
        private static string key;

        public static int Main(string[] args)
        {
            int port = 0;
            string urlFile = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--key")
                    key = args[i + 1];
                else if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--url-file")
                    urlFile = args[i + 1];
            }
            if (string.IsNullOrEmpty(key))
            {
                Console.Error.WriteLine("usage: SpamService --key KEY [--port PORT] [--url-file FILE]");
                return 2;
            }

            HttpListener listener = Listen(port);
            string address = null;
            foreach (string prefix in listener.Prefixes)
                address = prefix;
            if (urlFile != null)
                File.WriteAllText(urlFile, address);
            Console.WriteLine("Listening at " + address);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private static HttpListener Listen(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                int chosen = port != 0 ? port : FreePort();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + chosen + "/1.1/");
                try
                {
                    listener.Start();
                    return listener;
                }
                catch (HttpListenerException)
                {
                    if (port != 0 || attempt == 5)
                        throw;
                }
            }
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void Answer(HttpListenerContext context)
        {
            NameValueCollection form;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            string method = context.Request.Url.AbsolutePath.TrimEnd('/');
            method = method.Substring(method.LastIndexOf('/') + 1);

            string answer;
            if (context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 405;
                answer = "POST only";
            }
            else if (method == "verify-key")
                answer = form["key"] == key ? "valid" : "invalid";
            else if (form["api_key"] != key)
                answer = "invalid";
            else if (method == "comment-check")
                answer = IsSpam(form) ? "true" : "false";
            else if (method == "submit-spam")
            {
                lock (reportedTexts)
                {
                    reportedTexts.Add(Normalize(form["comment_content"]));
                    if (!string.IsNullOrEmpty(form["comment_author_url"]))
                        reportedSites.Add(Normalize(form["comment_author_url"]));
                }
                answer = "Thanks for making the web a better place.";
            }
            else
            {
                context.Response.StatusCode = 404;
                answer = "No method " + method;
            }
            Console.WriteLine("{0} {1}: {2}", method, form["comment_author"], answer);

            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static bool IsSpam(NameValueCollection form)
        {
            string text = form["comment_content"] ?? string.Empty;
            string author = form["comment_author"] ?? string.Empty;
            if (Link.Matches(text).Count >= 3)
                return true;
            foreach (string word in SpamWords)
            {
                if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    author.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            lock (reportedTexts)
            {
                return reportedTexts.Contains(Normalize(text)) ||
                    (!string.IsNullOrEmpty(form["comment_author_url"]) && reportedSites.Contains(Normalize(form["comment_author_url"])));
            }
        }

        /// <summary>Lower case, with runs of white space made one space.</summary>
        private static string Normalize(string value)
        {
            return Regex.Replace((value ?? string.Empty).Trim().ToLowerInvariant(), @"\s+", " ");
        }
    }
}
