using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Engine.Tests
{
    /// <summary>
    /// Starts the web site the README's way (site.sh) in a run folder of its own and on free ports,
    /// and stops it at the end. Data put in <see cref="DataFolder"/> before <see cref="Start"/> is
    /// the site's App_Data.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        private static readonly string Root = FindRoot();
        private readonly Dictionary<string, string> environment = new Dictionary<string, string>();
        private bool started;

        public SiteFixture()
        {
            ClearTestData();
            RunFolder = Path.Combine(Path.GetTempPath(), "cms-site-" + Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(RunFolder, "site", "App_Data");
            Directory.CreateDirectory(DataFolder);
            int port = FreePort();
            environment["SITE_RUN"] = RunFolder;
            environment["SITE_PORT"] = port.ToString();
            environment["FASTCGI_PORT"] = FreePort().ToString();
            BaseUrl = "http://127.0.0.1:" + port + "/";
        }

        public string RunFolder { get; private set; }
        public string DataFolder { get; private set; }
        public string BaseUrl { get; private set; }

        public void Start()
        {
            if (started)
                return;
            string output = SiteScript("start");
            if (!output.Contains("The site runs at " + BaseUrl))
                throw new InvalidOperationException("The site did not start:\n" + output);
            started = true;
        }

        /// <summary>Stops the site the README's way; <see cref="Start"/> starts it again on the same data.</summary>
        public void Stop()
        {
            if (started)
                SiteScript("stop");
            started = false;
        }

        /// <summary>A browser with its own cookies, signed in as the user when one is given.</summary>
        public SiteClient Open(string user = null, string password = null)
        {
            Start();
            SiteClient client = new SiteClient(BaseUrl);
            if (user != null)
                client.SignIn(user, password);
            return client;
        }

        public void Dispose()
        {
            if (started)
                SiteScript("stop");
            try
            {
                Directory.Delete(RunFolder, true);
            }
            catch (IOException)
            {
            }
        }

        private string SiteScript(string command)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "site.sh") + "\" " + command);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            foreach (KeyValuePair<string, string> pair in environment)
                info.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error;
            }
        }

        /// <summary>
        /// The test process's content (what the fixture saved) becomes the site's data, with the
        /// items that the site ships with (site/App_Data) when asked.
        /// </summary>
        protected void UseTestData(bool withShippedItems = false)
        {
            string data = Path.Combine(DataFolder, "GenericContent.xml");
            File.Copy(Path.Combine("TestData", "GenericContent.xml"), data, true);
            if (!withShippedItems)
                return;
            DataSet records = new DataSet();
            records.ReadXml(data);
            records.ReadXml(Path.Combine(Root, "site", "App_Data", "GenericContent.xml"), XmlReadMode.IgnoreSchema);
            records.WriteXml(data, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Empties the test process's content (tests/App.config's data file), so that what a test
        /// class saves before its site starts is the site's whole content.
        /// </summary>
        public static void ClearTestData()
        {
            foreach (ContentProviderBase provider in ContentManager.Providers.Values)
            {
                foreach (IContent item in provider.GetContent(0, 0, null, null, null, (Guid[])null))
                    provider.DeleteContent(item, false);
                foreach (ICategory category in provider.GetCategories(0, 0, null))
                    provider.DeleteCategory(category);
                foreach (ITag tag in provider.GetTags())
                    provider.DeleteTag(tag);
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "site.sh")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return folder;
        }
    }

    /// <summary>
    /// A browser for the site: keeps its cookies, and posts WebForms pages back with their hidden
    /// fields (view state, event validation) and the fields given.
    /// </summary>
    public class SiteClient
    {
        private static readonly Regex HiddenField = new Regex(
            "<input type=\"hidden\" name=\"(?<name>[^\"]+)\" id=\"[^\"]*\" value=\"(?<value>[^\"]*)\"", RegexOptions.Compiled);
        private readonly HttpClient http;
        private readonly Uri baseUri;

        public SiteClient(string baseUrl)
        {
            baseUri = new Uri(baseUrl);
            HttpClientHandler handler = new HttpClientHandler();
            handler.CookieContainer = new CookieContainer();
            handler.AllowAutoRedirect = true;
            http = new HttpClient(handler);
        }

        /// <summary>The URL of the last page, after redirects, and its HTML.</summary>
        public Uri Url { get; private set; }
        public string Html { get; private set; }
        public HttpStatusCode Status { get; private set; }

        public string Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, new Uri(baseUri, path)));
        }

        /// <summary>Posts the last page back: its hidden fields, then the fields given (by name).</summary>
        public string PostBack(IDictionary<string, string> fields, string eventTarget = null)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match m in HiddenField.Matches(Html))
                form[m.Groups["name"].Value] = WebUtility.HtmlDecode(m.Groups["value"].Value);
            if (eventTarget != null)
                form["__EVENTTARGET"] = eventTarget;
            foreach (KeyValuePair<string, string> pair in fields)
                form[pair.Key] = pair.Value;
            Match action = Regex.Match(Html, "<form[^>]* action=\"(?<action>[^\"]*)\"");
            Uri target = new Uri(Url, WebUtility.HtmlDecode(action.Groups["action"].Value));
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, target);
            request.Content = new FormUrlEncodedContent(form);
            return Send(request);
        }

        /// <summary>Calls a web service method: posts the JSON to the path.</summary>
        public string PostJson(string path, string json)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(baseUri, path));
            request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            return Send(request);
        }

        public void SignIn(string user, string password)
        {
            Get("Login.aspx");
            PostBack(new Dictionary<string, string> { { "UserName", user }, { "Password", password }, { "SignIn", "Sign in" } });
        }

        /// <summary>The name of the form field of the control whose ID ends with the given one.</summary>
        public string FieldName(string id)
        {
            Match m = Regex.Match(Html, "name=\"(?<name>[^\"]*\\$" + Regex.Escape(id) + ")\"");
            if (!m.Success)
                throw new InvalidOperationException("No field " + id + " on " + Url);
            return m.Groups["name"].Value;
        }

        /// <summary>Sends the browser's User-Agent header from now on (pages render for the browser named).</summary>
        public void SetUserAgent(string userAgent)
        {
            http.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
        }

        /// <summary>Posts the last page back as a multipart form with a file in the file field.</summary>
        public string PostBackFile(IDictionary<string, string> fields, string fileField, string fileName, byte[] content)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            foreach (Match m in HiddenField.Matches(Html))
                form.Add(new StringContent(WebUtility.HtmlDecode(m.Groups["value"].Value)), m.Groups["name"].Value);
            foreach (KeyValuePair<string, string> pair in fields)
                form.Add(new StringContent(pair.Value), pair.Key);
            form.Add(new ByteArrayContent(content), fileField, fileName);
            Match action = Regex.Match(Html, "<form[^>]* action=\"(?<action>[^\"]*)\"");
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(Url, WebUtility.HtmlDecode(action.Groups["action"].Value)));
            request.Content = form;
            return Send(request);
        }

        public string Send(HttpRequestMessage request)
        {
            using (HttpResponseMessage response = http.SendAsync(request).Result)
            {
                Status = response.StatusCode;
                Url = response.RequestMessage.RequestUri;
                Html = response.Content.ReadAsStringAsync().Result;
                return Html;
            }
        }
    }
}
