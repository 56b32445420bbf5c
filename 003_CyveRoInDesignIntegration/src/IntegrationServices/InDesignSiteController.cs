/*
 * Serves read-only site details to the publishing tool over Web API: the current site id, the
 * main-site configuration and the add-on version, each returned as a 200 OK result. The {version}
 * route segment matches any value, and the actions don't read it.
 */
using System.Web.Http;
using CyveRo.InDesignIntegration.Repositories;
using CyveRo.InDesignIntegration.Utils;
using PELSALIA.Framework.Utils;
using CyveRo.Core.Configuration;
using EPiServer.ServiceLocation;

namespace CyveRo.InDesignIntegration.IntegrationServices
{
    [RoutePrefix("nisapi")]
    public class InDesignSiteController : ApiController
    {
        [Route("{version}/site/siteid", Name = "GetSiteId")]
        [AcceptVerbs("GET")]
        [HttpGet]
        public IHttpActionResult GetSiteId()
        {
            // Runs before the site id lookup on every call to this route, not only on the first
            // one.
            InDesignServerScriptUtils.TryToGetOrCreateDefaultUserForInDesignServer();
            return Ok(ServiceLocator.Current.GetInstance<IInDesignContentRepository>().GetCurrentSiteId());
        }

        [Route("{version}/site/mainsiteconfig", Name = "GetMainSiteConfig")]
        [AcceptVerbs("GET")]
        [HttpGet]
        public IHttpActionResult GetMainSiteConfig()
        {
            return Ok(AppConfig.Instance.MainSite);
        }

        [Route("{version}/site/addonversion", Name = "GetAddonVersion")]
        [AcceptVerbs("GET")]
        [HttpGet]
        public IHttpActionResult GetAddonVersion()
        {
            return Ok(ConfigUtils.Version);
        }
    }
}
