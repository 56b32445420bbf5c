/*
 * Calls the add-on's nisapi routes on the running site the way the layout plug-in does: names and
 * passwords encoded as the hexadecimal UTF-32 bytes, Basic credentials on every call.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tests.Support
{
    /// <summary>
    /// The version forms the route prefix. The user, password and site name are the defaults the
    /// clients and combined ids use.
    /// </summary>
    public static class Api
    {
        public const string Version = "1.0.0";
        public const string Admin = "admin";
        public const string AdminPassword = "Admin123!";
        public const string Site = "DemoSite";

        /// <summary>
        /// Encoding.UTF32 is little-endian, so each character gives four bytes written as two
        /// lower-case hex digits each. For example, "A" gives "41000000".
        /// </summary>
        public static string Encode(string value)
        {
            return string.Concat(Encoding.UTF32.GetBytes(value).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// A null user gives a client with no Authorization header. With encoded false, the name
        /// and password go into the Basic value as plain text.
        /// </summary>
        public static HttpClient Client(string user = Admin, string password = AdminPassword, bool encoded = true)
        {
            // The base address ends in a slash, so relative paths such as "projects" are appended
            // under the version.
            var client = new HttpClient { BaseAddress = new Uri(SiteFixture.BaseUrl + "nisapi/" + Version + "/"), Timeout = TimeSpan.FromMinutes(2) };
            if (user != null)
            {
                var pair = encoded ? Encode(user) + ":" + Encode(password) : user + ":" + password;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(pair)));
            }
            return client;
        }

        public static HttpResponseMessage Send(HttpClient client, HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            // Byte arrays go out as raw content. Any other non-null body is serialized to JSON, so
            // a string becomes a quoted JSON string.
            if (body is byte[])
            {
                request.Content = new ByteArrayContent((byte[])body);
            }
            else if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // Blocks on the send and returns the response whatever its status. Callers read the
            // body.
            return client.SendAsync(request).Result;
        }

        public static JObject Json(HttpClient client, HttpMethod method, string path, object body = null)
        {
            return JObject.Parse(Text(Send(client, method, path, body)));
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Builds a combined id. For example, 5 gives "DemoSite_5".
        /// </summary>
        public static string Id(int contentId)
        {
            return Site + "_" + contentId;
        }
    }
}
