/*
 * Basic authentication against the site's ASP.NET Identity users (the store behind
 * "EcfSqlConnection"), as the login action checks them. A valid pair gives the user's EPiServer
 * principal, wrapped with the virtual roles.
 */
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Cms.UI.AspNetIdentity;
using EPiServer.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace CyveRo.InDesignIntegration.Atributes
{
    public class IdentityBasicAuthenticationAttribute : BasicAuthenticationAttribute
    {
        protected override Task<IPrincipal> AuthenticateAsync(string userName, string password, CancellationToken cancellationToken)
        {
            using (var userDbContext = new IdentityDbContext<ApplicationUser>("EcfSqlConnection", throwIfV1Schema: false))
            using (var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(userDbContext)))
            {
                if (userManager.Find(userName, password) == null)
                {
                    return Task.FromResult<IPrincipal>(null);
                }
            }
            return Task.FromResult(VirtualRolePrincipal.CreateWrapper(PrincipalInfo.CreatePrincipal(userName)));
        }
    }
}
