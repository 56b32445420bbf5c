/*
 * Stand-in for EPiServer's ASP.NET Identity integration: the site's user type and the UI user and
 * role providers, all over the Identity store behind the connection string "EcfSqlConnection".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace EPiServer.Cms.UI.AspNetIdentity
{
    /// <summary>
    /// Adds nothing to IdentityUser here, whereas EPiServer's ApplicationUser also implements
    /// IUIUser and keeps account fields such as IsApproved and IsLockedOut, so CreateUser below has
    /// no place to record isApproved.
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
    }
}

namespace EPiServer.Shell.Security
{
    using EPiServer.Cms.UI.AspNetIdentity;

    public enum UIUserCreateStatus
    {
        Success,
        InvalidUserName,
        InvalidPassword,
        InvalidEmail,
        DuplicateUserName,
        DuplicateEmail,
        ProviderError
    }

    public interface IUIUser
    {
        string Username { get; }
        string Email { get; }
    }

    internal static class IdentityStore
    {
        public const string ConnectionStringName = "EcfSqlConnection";

        public static IdentityDbContext<ApplicationUser> CreateContext()
        {
            return new IdentityDbContext<ApplicationUser>(ConnectionStringName, throwIfV1Schema: false);
        }
    }

    public class UIUserProvider
    {
        private class UIUser : IUIUser
        {
            public string Username { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// Users whose name contains the given text, a page of them (all when pageSize is 0).
        /// </summary>
        public virtual IEnumerable<IUIUser> FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            using (var context = IdentityStore.CreateContext())
            {
                var users = context.Users.Where(u => u.UserName.Contains(usernameToMatch)).OrderBy(u => u.UserName).ToList();
                totalRecords = users.Count;
                var page = pageSize > 0 ? users.Skip(pageIndex * pageSize).Take(pageSize) : users;
                return page.Select(u => (IUIUser)new UIUser { Username = u.UserName, Email = u.Email }).ToList();
            }
        }

        public virtual IUIUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, out UIUserCreateStatus status, out IEnumerable<string> errors)
        {
            using (var context = IdentityStore.CreateContext())
            using (var manager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(context)))
            {
                if (manager.FindByName(username) != null)
                {
                    status = UIUserCreateStatus.DuplicateUserName;
                    errors = new[] { "The user name is taken" };
                    return null;
                }
                var user = new ApplicationUser { UserName = username, Email = email };
                var result = manager.Create(user, password);
                errors = result.Errors.ToList();
                if (!result.Succeeded)
                {
                    status = errors.Any(e => e.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
                        ? UIUserCreateStatus.InvalidPassword
                        : UIUserCreateStatus.ProviderError;
                    return null;
                }
                status = UIUserCreateStatus.Success;
                return new UIUser { Username = username, Email = email };
            }
        }
    }

    public class UIRoleProvider
    {
        public virtual void CreateRole(string roleName)
        {
            using (var context = IdentityStore.CreateContext())
            using (var manager = new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(context)))
            {
                if (!manager.RoleExists(roleName))
                {
                    manager.Create(new IdentityRole(roleName));
                }
            }
        }

        public virtual void AddUserToRoles(string userName, IEnumerable<string> roleNames)
        {
            using (var context = IdentityStore.CreateContext())
            using (var manager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(context)))
            {
                var user = manager.FindByName(userName);
                if (user == null)
                {
                    throw new ArgumentException("No user named " + userName, "userName");
                }
                foreach (var roleName in roleNames.Where(r => !manager.IsInRole(user.Id, r)))
                {
                    manager.AddToRole(user.Id, roleName);
                }
            }
        }

        public virtual IEnumerable<string> GetRolesForUser(string userName)
        {
            using (var context = IdentityStore.CreateContext())
            using (var manager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(context)))
            {
                var user = manager.FindByName(userName);
                return user == null ? new List<string>() : manager.GetRoles(user.Id).ToList();
            }
        }
    }
}
