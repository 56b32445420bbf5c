/*
 * After the EPiServer web module starts, this passes WebApiConfig.Register to
 * GlobalConfiguration.Configure, which applies it to the global Web API configuration once at
 * start-up. Uninitialize and Preload do nothing.
 */
using EPiServer.Web;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using System.Web.Http;

namespace CyveRo.InDesignIntegration.Initialization
{
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class InDesignIntegrationRoutingInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }

        public void Uninitialize(InitializationEngine context) { }

        public void Preload(string[] parameters) { }
    }
}
