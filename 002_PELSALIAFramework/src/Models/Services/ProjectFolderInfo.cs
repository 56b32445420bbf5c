/*
 * Describes one folder of the document (project) folder tree; Separated holds the indent of its
 * level.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class ProjectFolderInfo
    {
        public string ContentId { get; set; }
        public string Name { get; set; }
        public string Separated { get; set; }
    }
}
