/*
 * Returns the printing-cloud repository's document template info at nisapi/{version}/template/info
 * as a 200 OK result. The repository is resolved from the service locator on each request rather
 * than injected through the constructor.
 */
using System.Web.Http;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using CyveRo.InDesignIntegration.Repositories;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.Extensions;
using CyveRo.Core.Utils;
using EPiServer.ServiceLocation;

namespace CyveRo.InDesignIntegration.IntegrationServices
{
    [RoutePrefix("nisapi")]
    public class TemplateController : ApiController
    {
        [Route("{version}/template/info", Name = "GetTemplateInfo")]
        [HttpGet]
        public IHttpActionResult GetTemplateInfo()
        {
            IPrintingCloudRepository repo = ServiceLocator.Current.GetInstance<IPrintingCloudRepository>();
            return Ok(repo.GetDocumentTemplateInfo());
        }
    }
}
