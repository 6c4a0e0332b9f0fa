/*
 * Fetches pages of a running site and posts their WebForms back over one HttpClient whose cookie
 * store carries the session from request to request. Get and Post both end in Read, which records
 * the final URL and page body, so a Get must come before the first Post. Post rebuilds the form
 * from the last page's HTML through Fields, sets the postback event fields, overlays the changed
 * boxes and posts to the page it last read. Attr pulls quoted attribute values out of the tags
 * that Fields finds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Net;

namespace belverex.DNN.Modules.Form.Tests
{
    /// <summary>Test helper: fetches the example site's pages and posts their forms back as a browser would.</summary>
    internal class Browser
    {
        /// <summary>
        /// Paths are appended to this base without a separator, so a SITE value needs its trailing
        /// slash.
        /// </summary>
        private static readonly string Site = System.Environment.GetEnvironmentVariable("SITE") ?? "http://127.0.0.1:8080/";
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = true });

        public string Url { get; private set; }
        public string Html { get; private set; }

        public Browser Get(string path)
        {
            return Read(client.GetAsync(Site + path).Result);
        }

        private Browser Read(HttpResponseMessage response)
        {
            // This is the URL after any redirects HttpClient followed, so a test can check where a
            // successful Update landed.
            Url = response.RequestMessage.RequestUri.ToString();
            // A non-success status throws here, so a server error fails the test at the request
            // rather than at a later assert.
            Html = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
            return this;
        }

        /// <summary>The value each enabled field of the page's form would post.</summary>
        public Dictionary<string, string> Fields()
        {
            var fields = new Dictionary<string, string>();
            // Image and submit inputs are skipped because a browser posts them only when clicked;
            // unchecked checkboxes are left out and checked ones post "on", as a browser does.
            foreach (Match m in Regex.Matches(Html, "<input [^>]*>"))
            {
                string name = Attr(m.Value, "name"), type = Attr(m.Value, "type");
                if (name != null && type != "image" && type != "submit" && !m.Value.Contains("disabled") && (type != "checkbox" || m.Value.Contains("checked")))
                    fields[name] = type == "checkbox" ? "on" : Attr(m.Value, "value") ?? "";
            }
            // The optional newline right after the opening tag is dropped, as HTML parsing drops
            // it, so "<textarea name=\"a\">\nhi</textarea>" gives a = "hi".
            foreach (Match m in Regex.Matches(Html, "<textarea [^>]*name=\"([^\"]*)\"[^>]*>\r?\n?([^<]*)</textarea>"))
                fields[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(m.Groups[2].Value);
            // (?s) lets the options span several lines; the option marked selected wins, else the
            // first one, which is what a browser posts for a list with nothing selected.
            foreach (Match m in Regex.Matches(Html, "(?s)<select [^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>"))
            {
                var options = Regex.Matches(m.Groups[2].Value, "<option[^>]*>").Cast<Match>().ToList();
                var chosen = options.FirstOrDefault(o => o.Value.Contains("selected")) ?? options.FirstOrDefault();
                if (chosen != null)
                    fields[WebUtility.HtmlDecode(m.Groups[1].Value)] = Attr(chosen.Value, "value");
            }
            return fields;
        }

        /// <summary>Posts the form as a click on target (a control's UniqueID), with the module's boxes changed.</summary>
        public Browser Post(string target, params (string Box, string Value)[] changes)
        {
            var fields = Fields();
            // ASP.NET raises the postback event of the control named here, as a click on a
            // LinkButton or a change of an auto-posting list would.
            fields["__EVENTTARGET"] = target;
            fields["__EVENTARGUMENT"] = "";
            foreach (var (box, value) in changes)
                fields["FormEdit$" + box] = value;
            return Read(client.PostAsync(Url, new FormUrlEncodedContent(fields)).Result);
        }

        private static string Attr(string tag, string name)
        {
            // Only double-quoted attributes preceded by a space match, so " name=" is not found
            // inside "data-name="; a missing attribute gives null.
            var m = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }
    }
}
