/*
 * Drives the running site over HTTP the way a browser would. Each Open, PostBack or Resend stores
 * the final Url and Html of the response, and Options, Selected and Text read values back from
 * that Html with regular expressions. PostBack gathers the current page's inputs and lists,
 * applies the caller's changes and remembers the post so that Resend can repeat it. Static helpers
 * reset and query the site's database and read its log files. The assembly attribute stops tests
 * from running in parallel, because they share one database and one site.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySqlConnector;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PaymentGateway.Tests
{
    /// <summary>Uses the running site as a browser does: its own cookies, the page's form posted back with its hidden fields.</summary>
    public class SiteBrowser
    {
        public const string SiteUrl = "http://127.0.0.1:8087/";
        public const string ConnectionString = "Server=127.0.0.1;Port=3307;Database=PaymentGateway;User ID=root;SslMode=None";

        /// <summary>
        /// The cookie container carries the session cookie between requests, so each SiteBrowser is
        /// its own session: two instances signed in as one user are two separate logins.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        public string Html { get; private set; }
        public Uri Url { get; private set; }
        /// <summary>
        /// Set only by PostBack; Resend needs a PostBack first.
        /// </summary>
        private (Uri Action, Dictionary<string, string> Fields) lastPost;

        public SiteBrowser(string userAgent = "Mozilla/5.0 (X11; Linux x86_64)")
        {
            client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
        }

        public SiteBrowser SignIn(string userId, string product)
        {
            // The group is always G1, and userId and product go into the query string as given.
            return Open("SignIn.ashx?UserId=" + userId + "&GroupId=G1&Product=" + product);
        }

        public SiteBrowser Open(string path)
        {
            return Show(client.GetAsync(new Uri(new Uri(SiteUrl), path)).Result);
        }

        /// <summary>Posts the form back as the browser would, with __EVENTTARGET set to target and the given fields changed.</summary>
        public SiteBrowser PostBack(string target, params (string Name, string Value)[] changes)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
            {
                string name = Attribute(input.Value, "name");
                // Submit buttons are left out, so a button is posted only when the caller names it
                // in changes, as a browser posts just the clicked button.
                if (name != null && Attribute(input.Value, "type") != "submit")
                {
                    // An input with no value attribute is posted as an empty string.
                    fields[name] = Attribute(input.Value, "value") ?? "";
                }
            }
            foreach (Match select in Regex.Matches(Html, "<select name=\"(\\w+)\".*?</select>", RegexOptions.Singleline))
            {
                // A list posts the same value Selected reports: the selected option, otherwise the
                // first.
                fields[select.Groups[1].Value] = Selected(select.Groups[1].Value) ?? "";
            }
            // This is set after the hidden fields are gathered so that it replaces the page's own
            // __EVENTTARGET; an empty target is used for button submits.
            fields["__EVENTTARGET"] = target;
            foreach ((string name, string value) in changes)
            {
                // Changes are applied last, so they override gathered values and can add fields
                // the page lacks.
                fields[name] = value;
            }
            // The form's action is resolved against the current page's Url.
            lastPost = (new Uri(Url, Attribute(Regex.Match(Html, "<form [^>]*>").Value, "action")), fields);
            return Resend();
        }

        /// <summary>Posts the last form again, as the browser's refresh does.</summary>
        public SiteBrowser Resend()
        {
            return Show(client.PostAsync(lastPost.Action, new FormUrlEncodedContent(lastPost.Fields)).Result);
        }

        /// <summary>The texts of a list's options.</summary>
        public List<string> Options(string selectName)
        {
            return OptionMatches(selectName).Select(o => WebUtility.HtmlDecode(o.Groups[3].Value)).ToList();
        }

        /// <summary>The value the browser posts for a list: the selected option's, else the first.</summary>
        public string Selected(string selectName)
        {
            List<Match> options = OptionMatches(selectName);
            // With options A, B (selected), C, this gives B's value; with none marked selected, it
            // gives A's.
            Match selected = options.FirstOrDefault(o => o.Groups[1].Success) ?? options.FirstOrDefault();
            return selected == null ? null : WebUtility.HtmlDecode(selected.Groups[2].Value);
        }

        public string Text(string id)
        {
            // Takes the text of the first element with that id, up to the next "</"; when the id
            // is not found, the result is "".
            return WebUtility.HtmlDecode(Regex.Match(Html, "id=\"" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline).Groups[1].Value).Trim();
        }

        private List<Match> OptionMatches(string selectName)
        {
            string select = Regex.Match(Html, "<select name=\"" + selectName + "\".*?</select>", RegexOptions.Singleline).Value;
            // Matches only options written exactly as selected="selected" value="..." followed by
            // plain text: group 2 is the value and group 3 is the text.
            return Regex.Matches(select, "<option( selected=\"selected\")? value=\"([^\"]*)\">([^<]*)</option>").ToList();
        }

        private SiteBrowser Show(HttpResponseMessage response)
        {
            // HttpClient follows redirects, so this is the final address; tests use it to tell
            // whether they ended on an error page.
            Url = response.RequestMessage.RequestUri;
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }

        private static string Attribute(string tag, string name)
        {
            // The leading whitespace keeps a search for "value" from matching inside a longer
            // attribute name.
            Match match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>Runs SQL on the site's database and returns the first result set.</summary>
        public static DataTable Sql(string sql)
        {
            using MySqlConnection connection = new MySqlConnection(ConnectionString);
            DataTable table = new DataTable();
            // The adapter opens and closes the connection itself.
            new MySqlDataAdapter(sql, connection).Fill(table);
            return table;
        }

        public static void ResetData()
        {
            // TestData.sql is read from the test output folder and run as one script.
            Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData.sql")));
        }

        /// <summary>All that the site logged (its folder Logs/) today.</summary>
        public static string Log()
        {
            // Goes four levels up from the test output folder to src/Trading, then takes the first
            // folder there and the first folder inside it.
            string site = Directory.GetDirectories(Path.Combine(AppContext.BaseDirectory, "../../../../src/Trading"))[0];
            string logs = Path.Combine(Directory.GetDirectories(site)[0], "Logs");
            // Concatenates every file in Logs, or returns "" when the folder does not exist.
            return Directory.Exists(logs) ? string.Concat(Directory.GetFiles(logs).Select(File.ReadAllText)) : "";
        }
    }
}
