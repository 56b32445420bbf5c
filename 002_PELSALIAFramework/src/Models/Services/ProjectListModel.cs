/*
 * Wraps the project tree returned to the client, with an access level inherited from
 * PermissionInfo.
 */
using System.Collections.Generic;

namespace PELSALIA.Framework.Models.Services
{
    public class ProjectListModel : PermissionInfo
    {
        /// <summary>
        /// List of projects on CMS or EPiServer
        /// </summary>
        public List<ProjectItemModel> Projects { get; set; }
    }
}
