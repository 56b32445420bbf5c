/*
 * Describes one node of the project tree, with an optional download file id and link. IsProject
 * marks project nodes, and SubModules nests the child items beneath them, so a ProjectListModel
 * can carry the whole tree.
 */
using System.Collections.Generic;

namespace PELSALIA.Framework.Models.Services
{
    public class ProjectItemModel : PermissionInfo
    {
        public string ContentRef { get; set; }

        public string Name { get; set; }

        public string DownloadFileContentId { get; set; }

        public string DownloadLinkUrl { get; set; }

        public string LinkUrl { get; set; }

        public Common.InDesignMediaItemType ItemType { get; set; }

        /// <summary>
        /// Determine the content link is project or not
        /// </summary>
        public bool IsProject { get; set; }

        /// <summary>
        /// Sub content items of project
        /// </summary>
        public List<ProjectItemModel> SubModules { get; set; }
    }
}
