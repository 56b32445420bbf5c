/*
 * The host's plain pages, where EPiServer's own UI would be: sign-in, the admin menu, the property
 * edit page and the scheduled jobs page. Each is a Web Forms page served from a route below
 * ~/site/; the edit and jobs pages need a signed-in user.
 */
using System;
using System.Web;
using System.Web.Routing;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Site.Pages
{
    /// <summary>
    /// Base class of the site's pages. Each route maps a URL below site/ to a new instance of its
    /// page class. OnInit wraps the page in an HTML shell with a form, Body, which subclasses fill
    /// after calling base.OnInit. Pages that need sign-in, which is the default, send anonymous
    /// users to the forms login URL before any controls are built. A subclass must set Title before
    /// calling base.OnInit, because the shell encodes Title at that point.
    /// </summary>
    public abstract class HostPage : Page
    {
        protected HtmlForm Body { get; private set; }

        protected virtual bool RequiresSignIn
        {
            get { return true; }
        }

        public static void MapRoutes(RouteCollection routes)
        {
            routes.Add("SiteLogin", new Route("site/login", new PageRouteHandler<LoginPage>()));
            routes.Add("SiteAdmin", new Route("site/admin", new PageRouteHandler<AdminPage>()));
            routes.Add("SiteEdit", new Route("site/edit", new PageRouteHandler<EditPage>()));
            routes.Add("SiteJobs", new Route("site/jobs", new PageRouteHandler<ScheduledJobsPage>()));
        }

        protected override void OnInit(EventArgs e)
        {
            // Response.End ends the request, so for an anonymous user the subclass code after
            // base.OnInit never runs.
            if (RequiresSignIn && !Request.IsAuthenticated)
            {
                FormsAuthentication.RedirectToLoginPage();
                Response.End();
                return;
            }
            Controls.Add(new LiteralControl("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(Title) + "</title></head><body>"));
            Controls.Add(new LiteralControl("<p><a href=\"" + VirtualPathUtility.ToAbsolute("~/site/admin") + "\">Admin menu</a> | <a href=\"" + VirtualPathUtility.ToAbsolute("~/site/jobs") + "\">Scheduled jobs</a></p><h1>" + HttpUtility.HtmlEncode(Title) + "</h1>"));
            Body = new HtmlForm { ID = "form" };
            // The form posts back to the raw URL, which keeps query values such as id, lang or job
            // that the pages read again on the postback.
            Body.Action = Request.RawUrl;
            Controls.Add(Body);
            Controls.Add(new LiteralControl("</body></html>"));
            base.OnInit(e);
        }

        protected static Label Message(string text)
        {
            // The text is encoded here because a Label writes its Text as is.
            return new Label { Text = HttpUtility.HtmlEncode(text) };
        }

        private class PageRouteHandler<T> : IRouteHandler where T : IHttpHandler, new()
        {
            public IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                // Each request gets a new page instance, because the pages keep per-request state
                // in fields.
                return new T();
            }
        }
    }
}
