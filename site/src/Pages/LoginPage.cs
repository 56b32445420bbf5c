/*
 * Sign-in with a user of the site's Identity store; a forms cookie keeps the user signed in.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Cms.UI.AspNetIdentity;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Site.Pages
{
    /// <summary>
    /// Open to anonymous users. The Sign in click checks the name and password against the Identity
    /// user store reached through the EcfSqlConnection connection string. On success it sets a
    /// forms cookie and redirects. Global's PostAuthenticateRequest handler then turns that
    /// cookie's user into a principal with roles.
    /// </summary>
    public class LoginPage : HostPage
    {
        private TextBox _userName;
        private TextBox _password;
        private Label _message;

        protected override bool RequiresSignIn
        {
            get { return false; }
        }

        protected override void OnInit(EventArgs e)
        {
            Title = "Sign in";
            base.OnInit(e);
            _userName = new TextBox { ID = "userName" };
            _password = new TextBox { ID = "password", TextMode = TextBoxMode.Password };
            var signIn = new Button { ID = "signIn", Text = "Sign in" };
            signIn.Click += SignIn;
            _message = new Label { ID = "message" };
            Body.Controls.Add(new LiteralControl("<p>User name "));
            Body.Controls.Add(_userName);
            Body.Controls.Add(new LiteralControl("</p><p>Password "));
            Body.Controls.Add(_password);
            Body.Controls.Add(new LiteralControl("</p>"));
            Body.Controls.Add(signIn);
            Body.Controls.Add(_message);
        }

        private void SignIn(object sender, EventArgs e)
        {
            // The context and manager exist only for the password check and are disposed before
            // the cookie is set.
            using (var context = new IdentityDbContext<ApplicationUser>("EcfSqlConnection", throwIfV1Schema: false))
            using (var manager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(context)))
            {
                if (manager.Find(_userName.Text, _password.Text) == null)
                {
                    _message.Text = "Invalid user name or password";
                    return;
                }
            }
            // false makes the cookie non-persistent, so the sign-in lasts only for the browser
            // session.
            FormsAuthentication.SetAuthCookie(_userName.Text, false);
            var returnUrl = Request.QueryString["ReturnUrl"];
            Response.Redirect(!string.IsNullOrEmpty(returnUrl) && returnUrl.StartsWith("/", StringComparison.Ordinal) && !returnUrl.StartsWith("//", StringComparison.Ordinal)
                ? returnUrl
                : VirtualPathUtility.ToAbsolute("~/site/admin"));
        }
    }
}
