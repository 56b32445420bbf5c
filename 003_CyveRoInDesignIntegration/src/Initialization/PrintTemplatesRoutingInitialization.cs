/*
 * Registers, at startup, MVC routes that send URLs under the module's UI root to the
 * PrintTemplates and StyleDefinitionGroups controllers.
 */
using EPiServer;
using EPiServer.Configuration;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace CyveRo.InDesignIntegration.Initialization
{
    /// <summary>
    /// The dependency makes this module initialize after EPiServer's web initialization module.
    /// </summary>
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class PrintTemplatesRoutingInitialization : IInitializableModule
    {
        /// <summary>
        /// With a UIUrl of "~/EPiServer/",
        /// "EPiServer/Print.Template.System/StyleDefinitionGroups/Save" reaches Save, and the same
        /// path without an action segment falls back to Index.
        /// </summary>
        public void Initialize(InitializationEngine context)
        {
            //route for PrintTemplates controller
            RouteTable.Routes.MapRoute("PrintTemplatesUI", PrintTemplatesMenuProviders.RootUIUrl + "PrintTemplates/{action}", new { controller = "PrintTemplates", action = "Index" });
            //route for StyleDefinitionGroups controller
            RouteTable.Routes.MapRoute("StyleDefinitionGroupsUI", PrintTemplatesMenuProviders.RootUIUrl + "StyleDefinitionGroups/{action}", new { controller = "StyleDefinitionGroups", action = "Index" });
        }

        public void Uninitialize(InitializationEngine context)
        {
            
        }

        public void Preload(string[] parameters)
        {

        }
    }
}
