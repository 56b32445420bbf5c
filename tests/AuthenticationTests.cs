/*
 * Sign-in: the login action, Basic credentials on the protected routes, and the layout server's
 * user that the site-id route creates.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// In the Site collection, so it never runs in parallel with the other tests that use the same
    /// site.
    /// </summary>
    [Collection("Site")]
    public class AuthenticationTests
    {
        /// <summary>
        /// The login body; the caller passes both values in the form to send, encoded or not.
        /// </summary>
        private static object Credentials(string user, string password)
        {
            return new { UserName = user, PassWord = password };
        }

        [Fact]
        public void LoginWithAnEncodedPairGivesTheEnabledLanguages()
        {
            // Api.Client(null) sends no credentials, as the access check below shows. The user and
            // password go only in the body, each in the form Api.Encode gives.
            var response = Api.Send(Api.Client(null), HttpMethod.Post, "auth/login", Credentials(Api.Encode(Api.Admin), Api.Encode(Api.AdminPassword)));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var languages = (JArray)JObject.Parse(Api.Text(response))["Content"];
            // The enabled languages come in order, English first, and English is marked as the
            // master.
            Assert.Equal(new[] { "en", "sv" }, languages.Select(l => (string)l["LanguageID"]));
            Assert.True((bool)languages[0]["IsMasterLanguage"]);
        }

        [Fact]
        public void LoginFromAnotherAddonVersionIsRefused()
        {
            var client = Api.Client(null);
            // The version segment of the route is what the add-on compares: asking as 0.9 against
            // 1.0.0 is refused. The text may go on after the quoted part.
            client.BaseAddress = new System.Uri(SiteFixture.BaseUrl + "nisapi/0.9/");

            var text = Api.Text(Api.Send(client, HttpMethod.Post, "auth/login", Credentials(Api.Encode(Api.Admin), Api.Encode(Api.AdminPassword))));

            Assert.StartsWith("Invalid Version: requesting add-on version '0.9' and current add-on version '1.0.0'", text);
        }

        [Theory]
        [InlineData("wrong", "Username/Password is invalid")]
        [InlineData(null, "Username/Password is empty")]
        public void LoginWithABadPasswordOrNoneIsUnauthorized(string password, string message)
        {
            // With no password the request has no body at all, and that is reported as an empty
            // pair, not as a wrong one.
            var body = password == null ? null : Credentials(Api.Encode(Api.Admin), Api.Encode(password));

            var response = Api.Send(Api.Client(null), HttpMethod.Post, "auth/login", body);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal(message, (string)JObject.Parse(Api.Text(response))["ErrorMessage"]);
        }

        [Fact]
        public void BasicCredentialsDecideTheUserOfAProtectedRoute()
        {
            var path = "root/en/contents";
            // Reads the AccessLevel of the first root item as the client's user sees it: 63 for
            // the admin, with encoded or plain credentials, and 1 with none.
            var accessLevel = new System.Func<HttpClient, int>(client => (int)Api.Json(client, HttpMethod.Get, path)["Content"]["ContentItems"][0]["AccessLevel"]);

            Assert.Equal(63, accessLevel(Api.Client()));
            Assert.Equal(63, accessLevel(Api.Client(encoded: false)));
            Assert.Equal(1, accessLevel(Api.Client(null)));
            // A wrong password is refused outright with 401 rather than being treated as
            // anonymous, and the reason phrase names the site by its host.
            var refused = Api.Send(Api.Client(password: "wrong"), HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal("Invalid username or password on site 127.0.0.1", refused.ReasonPhrase);
        }

        [Fact]
        public void SiteIdCreatesTheLayoutServerUserOnce()
        {
            var client = Api.Client(null);

            // The site id comes back as a JSON string, quotes included. The second call must
            // answer the same, although by then the layout server's user exists.
            Assert.Equal("\"DemoSite\"", Api.Text(Api.Send(client, HttpMethod.Get, "site/siteid")));
            Assert.Equal("\"DemoSite\"", Api.Text(Api.Send(client, HttpMethod.Get, "site/siteid")));

            // That user can then sign in and sees the root with the same access level, 63, as the
            // admin.
            var serverUser = Api.Client("InDesignServerUser", "<DEFAULT_USER_PASSWORD>");
            Assert.Equal(63, (int)Api.Json(serverUser, HttpMethod.Get, "root/en/contents")["Content"]["ContentItems"][0]["AccessLevel"]);
        }
    }
}
