/*
 * The admin menu: the items that the add-on's menu providers give the current user.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using EPiServer.Shell.Navigation;

namespace Site.Pages
{
    /// <summary>
    /// Lists the menu items that MenuAssembler builds from the site's assemblies for the current
    /// request. Items with a URL become links, and items without one become bold headings. The page
    /// needs no sign-in, so an anonymous visitor sees whatever the providers give an
    /// unauthenticated request.
    /// </summary>
    public class AdminPage : HostPage
    {
        protected override bool RequiresSignIn
        {
            get { return false; }
        }

        protected override void OnInit(EventArgs e)
        {
            Title = "Admin menu";
            base.OnInit(e);
            // ToList enumerates the providers once, and that one list serves both the loop and the
            // empty check below.
            var items = new MenuAssembler(Global.Assemblies).GetMenuItems(Request.RequestContext).ToList();
            Body.Controls.Add(new LiteralControl("<ul>"));
            foreach (var item in items)
            {
                var text = HttpUtility.HtmlEncode(item.Text);
                Body.Controls.Add(new LiteralControl(item.Url == null
                    ? "<li><strong>" + text + "</strong></li>"
                    : "<li><a href=\"" + HttpUtility.HtmlAttributeEncode(item.Url) + "\">" + text + "</a></li>"));
            }
            Body.Controls.Add(new LiteralControl("</ul>"));
            if (!items.Any())
            {
                Body.Controls.Add(Message("No menu items for you."));
            }
        }
    }
}
