/*
 * The site's OWIN start-up: OWIN runs on System.Web (as in an EPiServer site with ASP.NET
 * Identity), so requests carry an OWIN context from the authentication stage on, before Web API
 * routes them.
 */
using Microsoft.Owin;
using Microsoft.Owin.Extensions;
using Owin;

[assembly: OwinStartup(typeof(Site.Startup))]

namespace Site
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.Use((context, next) => next());
            app.UseStageMarker(PipelineStage.Authenticate);
        }
    }
}
