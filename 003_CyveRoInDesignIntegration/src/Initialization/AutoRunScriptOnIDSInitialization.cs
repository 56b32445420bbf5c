using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Framework;
using EPiServer.Web.Routing;
using EPiServer.Framework.Initialization;
using EPiServer;
using EPiServer.Core;
using CyveRo.InDesignIntegration.Models.Pages;
using CyveRo.Core.Utils;
using CyveRo.InDesignIntegration.Repositories;
using PELSALIA.Framework.Utils;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.Extensions;
using CyveRo.Core.Extensions;
using CyveRo.Core.PlugIn;
using CyveRo.Core.Utils.Helper;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using CyveRo.InDesignIntegration.InDesignServerScripts;

namespace CyveRo.InDesignIntegration.Initialization
{
    /// <summary>
    /// AutoRunScriptOnIDSInitialization class
    /// </summary>
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class AutoRunScriptOnIDSInitialization : IInitializableModule
    {
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="context">Instance of InitializationEngine</param>
        public void Initialize(InitializationEngine context)
        {

        }

        /// <summary>
        /// Do uninitialize
        /// </summary>
        /// <param name="context">Instance of InitializationEngine</param>
        public void Uninitialize(InitializationEngine context)
        {

        }

        /// <summary>
        /// Preload
        /// </summary>
        /// <param name="parameters">The parameters</param>
        public void Preload(string[] parameters)
        {

        }
    }
}
