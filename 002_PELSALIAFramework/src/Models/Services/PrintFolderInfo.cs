/*
 * Describes one folder of the print folder tree; Separated holds the indent of its level.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class PrintFolderInfo
    {
        public string ContentId { get; set; }
        public string Name { get; set; }
        public string Separated { get; set; }
    }
}
