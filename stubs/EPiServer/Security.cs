/*
 * Stand-in for EPiServer's security: access levels, access control lists kept per content (a list
 * either inherits its parent's or holds its own entries), and the principal of the current request
 * with the virtual roles Everyone, Authenticated and Anonymous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web;
using EPiServer.Shell.Security;
using EPiServer.Core;

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        NoAccess = 0,
        Read = 1,
        Create = 2,
        Edit = 4,
        Delete = 8,
        Publish = 16,
        Administer = 32,
        FullAccess = 63,
        Undefined = 1073741824
    }

    public enum SecurityEntityType
    {
        User,
        Role,
        VisitorGroup
    }

    public enum SecuritySaveType
    {
        None,
        Replace,
        ReplaceChildPermissions,
        Modify,
        RecursiveModify,
        RecursiveReplace
    }

    public static class EveryoneRole
    {
        public const string RoleName = "Everyone";
    }

    public class AccessControlEntry
    {
        public AccessControlEntry(string name, AccessLevel access, SecurityEntityType entityType)
        {
            Name = name;
            Access = access;
            EntityType = entityType;
        }

        public string Name { get; private set; }
        public AccessLevel Access { get; private set; }
        public SecurityEntityType EntityType { get; private set; }
    }

    public interface IContentSecurityDescriptor
    {
        ContentReference ContentLink { get; }
        bool IsInherited { get; set; }
        IEnumerable<AccessControlEntry> Entries { get; }
        void Clear();
        void AddEntry(AccessControlEntry entry);
        AccessLevel GetAccessLevel(IPrincipal principal);
        bool HasAccess(IPrincipal principal, AccessLevel access);
        object CreateWritableClone();
    }

    public class ContentAccessControlList : IContentSecurityDescriptor
    {
        private readonly List<AccessControlEntry> _entries = new List<AccessControlEntry>();

        public ContentAccessControlList(ContentReference contentLink)
        {
            ContentLink = contentLink;
        }

        public ContentReference ContentLink { get; private set; }

        public bool IsInherited { get; set; }

        public IEnumerable<AccessControlEntry> Entries
        {
            get { return _entries; }
        }

        public void Clear()
        {
            _entries.Clear();
        }

        public void AddEntry(AccessControlEntry entry)
        {
            _entries.RemoveAll(e => e.Name == entry.Name && e.EntityType == entry.EntityType);
            _entries.Add(entry);
        }

        /// <summary>
        /// The union of the entries that apply to the principal: its user name, or a role it has.
        /// </summary>
        public AccessLevel GetAccessLevel(IPrincipal principal)
        {
            var level = AccessLevel.NoAccess;
            foreach (var entry in _entries)
            {
                if (entry.EntityType == SecurityEntityType.User
                    ? principal != null && principal.Identity.IsAuthenticated && string.Equals(entry.Name, principal.Identity.Name, StringComparison.OrdinalIgnoreCase)
                    : VirtualRolePrincipal.IsInRole(principal, entry.Name))
                {
                    level |= entry.Access;
                }
            }
            return level;
        }

        public bool HasAccess(IPrincipal principal, AccessLevel access)
        {
            return (GetAccessLevel(principal) & access) == access;
        }

        public object CreateWritableClone()
        {
            var clone = new ContentAccessControlList(ContentLink) { IsInherited = IsInherited };
            clone._entries.AddRange(_entries);
            return clone;
        }
    }

    public interface IContentSecurityRepository
    {
        IContentSecurityDescriptor Get(ContentReference contentLink);
        void Save(ContentReference contentLink, IContentSecurityDescriptor descriptor, SecuritySaveType securitySaveType);
    }

    /// <summary>
    /// Gives the principal of the current request (or thread); an anonymous one when there is none.
    /// </summary>
    public class PrincipalInfo
    {
        private readonly IPrincipal _principal;

        public PrincipalInfo(IPrincipal principal)
        {
            _principal = principal;
        }

        public static IPrincipal CurrentPrincipal
        {
            get
            {
                var context = HttpContext.Current;
                var principal = context != null ? context.User : Thread.CurrentPrincipal;
                return principal ?? new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);
            }
            set
            {
                Thread.CurrentPrincipal = value;
                if (HttpContext.Current != null)
                {
                    HttpContext.Current.User = value;
                }
            }
        }

        public static PrincipalInfo Current
        {
            get { return new PrincipalInfo(CurrentPrincipal); }
        }

        public static bool HasAdminAccess
        {
            get { return CurrentPrincipal.IsInRole("WebAdmins") || CurrentPrincipal.IsInRole("Administrators"); }
        }

        public IPrincipal Principal
        {
            get { return _principal; }
        }

        public string Name
        {
            get { return _principal.Identity.Name; }
        }

        /// <summary>
        /// Whether the site's location rules (system.web/authorization) let this principal request
        /// the path.
        /// </summary>
        public bool HasPathAccess(string path)
        {
            var virtualPath = "~/" + (path ?? string.Empty).TrimStart('~', '/');
            return System.Web.Security.UrlAuthorizationModule.CheckUrlAccessForPrincipal(virtualPath, _principal, "GET");
        }

        /// <summary>
        /// A principal for the named user with the roles the user has in the site's user store.
        /// </summary>
        public static IPrincipal CreatePrincipal(string username)
        {
            var roles = new UIRoleProvider().GetRolesForUser(username).ToArray();
            return new GenericPrincipal(new GenericIdentity(username, "EPiServer"), roles);
        }
    }

    /// <summary>
    /// Wraps a principal and adds the virtual roles.
    /// </summary>
    public class VirtualRolePrincipal : IPrincipal
    {
        private readonly IPrincipal _principal;

        private VirtualRolePrincipal(IPrincipal principal)
        {
            _principal = principal;
        }

        public IIdentity Identity
        {
            get { return _principal.Identity; }
        }

        public static IPrincipal CreateWrapper(IPrincipal principal)
        {
            return principal is VirtualRolePrincipal ? principal : new VirtualRolePrincipal(principal);
        }

        public bool IsInRole(string role)
        {
            return IsInRole(_principal, role);
        }

        /// <summary>
        /// Only Everyone, Authenticated and Anonymous are treated as virtual roles in this stub,
        /// and any other name goes to the wrapped principal. EPiServer instead looks virtual roles
        /// up among those configured for the site, such as Creator, so a role that is virtual there
        /// is an ordinary role here.
        /// </summary>
        internal static bool IsInRole(IPrincipal principal, string role)
        {
            var authenticated = principal != null && principal.Identity != null && principal.Identity.IsAuthenticated;
            switch (role)
            {
                case EveryoneRole.RoleName:
                    return true;
                case "Authenticated":
                    return authenticated;
                case "Anonymous":
                    return !authenticated;
                default:
                    return principal != null && principal.IsInRole(role);
            }
        }
    }
}
