/*
 * Base type that gives content, project and media models an integer access level.
 */
namespace PELSALIA.Framework.Models.Services
{
    public abstract class PermissionInfo
    {
        /// <summary>
        /// Content language access rights
        /// </summary>
        public int AccessLevel { get; set; }
    }
}
