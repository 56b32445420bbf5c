/*
 * The site's routes: the add-on version and the main site of the configuration.
 */
using System.Net.Http;
using Tests.Support;
using Xunit;

namespace Tests
{
    [Collection("Site")]
    public class SiteTests
    {
        [Fact]
        public void AddonVersionAndMainSiteAnswerTheConfiguredValues()
        {
            var client = Api.Client(null);
            Assert.Equal("\"1.0.0\"", Api.Text(Api.Send(client, HttpMethod.Get, "site/addonversion")));
            Assert.Equal("\"DemoSite\"", Api.Text(Api.Send(client, HttpMethod.Get, "site/mainsiteconfig")));
        }
    }
}
