/*
 * Adds the basic authentication filter for every Web API request. It maps the controllers' route
 * attributes only when the MapHttpAttributeRoutes setting is on.
 */
using System.Web.Http;
using CyveRo.Core.Configuration;
using CyveRo.InDesignIntegration.Atributes;

namespace CyveRo.InDesignIntegration.Initialization
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Filters.Add(new IdentityBasicAuthenticationAttribute());

            // Web API routes
            if (ApplicationSettings.MapHttpAttributeRoutes)
            {
                config.MapHttpAttributeRoutes();
            }
        }
    }
}
