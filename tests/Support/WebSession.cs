/*
 * A browser session on the site's pages: keeps the sign-in cookie and posts Web Forms pages back
 * with their hidden fields (view state, event validation).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace Tests.Support
{
    public class WebSession
    {
        private readonly HttpClient _client;

        public WebSession()
        {
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(SiteFixture.BaseUrl),
                Timeout = TimeSpan.FromMinutes(2)
            };
        }

        public string Html { get; private set; }

        public static WebSession SignedIn(string user = Api.Admin, string password = Api.AdminPassword)
        {
            var session = new WebSession();
            session.Get("site/login");
            session.Post("site/login", new Dictionary<string, string> { { "userName", user }, { "password", password }, { "signIn", "Sign in" } });
            return session;
        }

        public string Get(string path)
        {
            return Html = _client.GetStringAsync(path).Result;
        }

        /// <summary>
        /// Posts the fields, with the hidden fields of the page last shown.
        /// </summary>
        public string Post(string path, IDictionary<string, string> fields)
        {
            var form = Regex.Matches(Html ?? string.Empty, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            foreach (var field in fields)
            {
                form[field.Key] = field.Value;
            }
            var response = _client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
            return Html = response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The options (value, text) of the page's select element of that name.
        /// </summary>
        public List<Tuple<string, string>> Options(string name)
        {
            var select = Regex.Match(Html, "<select name=\"" + name + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(select, "<option (?:selected=\"selected\" )?value=\"([^\"]*)\">([^<]*)</option>").Cast<Match>()
                .Select(m => Tuple.Create(HttpUtility.HtmlDecode(m.Groups[1].Value), HttpUtility.HtmlDecode(m.Groups[2].Value))).ToList();
        }

        public string Text
        {
            get { return HttpUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, "<[^>]+>", " "), "\\s+", " ")); }
        }
    }
}
