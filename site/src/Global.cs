/*
 * The site's application: starts the stand-in CMS (service locator and initialization engine over
 * the add-on's assemblies, with SiteSetup creating the site's content), sets MVC's dependency
 * resolver over the service locator, maps the host pages, and gives signed-in users their roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using CyveRo.InDesignIntegration.Repositories;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.Security;
using EPiServer.ServiceLocation;

namespace Site
{
    public class Global : HttpApplication
    {
        public static IList<Assembly> Assemblies { get; private set; }

        protected void Application_Start()
        {
            Assemblies = new[] { typeof(ContentData).Assembly, typeof(CyveRo.Core.Configuration.AppConfig).Assembly, typeof(InDesignContentRepository).Assembly, typeof(Global).Assembly };
            EPiServer.Web.InitializationModule.SiteSetup = SiteSetup.Run;
            new InitializationEngine(Assemblies, HostType.WebApplication).Initialize();
            DependencyResolver.SetResolver(new ServiceLocatorDependencyResolver());
            Pages.HostPage.MapRoutes(RouteTable.Routes);
        }

        /// <summary>
        /// A signed-in user (forms cookie) gets the principal with the roles of the user store.
        /// </summary>
        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            if (User != null && User.Identity.IsAuthenticated && User.Identity.AuthenticationType == "Forms")
            {
                Context.User = VirtualRolePrincipal.CreateWrapper(PrincipalInfo.CreatePrincipal(User.Identity.Name));
            }
        }
    }

    /// <summary>
    /// MVC builds controllers (with their constructor's services) through the service locator.
    /// </summary>
    public class ServiceLocatorDependencyResolver : IDependencyResolver
    {
        public object GetService(Type serviceType)
        {
            return serviceType.IsClass && !serviceType.IsAbstract && typeof(IController).IsAssignableFrom(serviceType)
                ? ServiceLocator.Current.GetInstance(serviceType)
                : null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return Enumerable.Empty<object>();
        }
    }
}
