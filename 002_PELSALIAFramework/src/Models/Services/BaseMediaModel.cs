/*
 * Describes one node of the asset tree sent to the client: its site-qualified id, name, kind and
 * link.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class BaseMediaModel : PermissionInfo
    {
        public string ContentRef { get; set; }

        public string Name { get; set; }

        public string LinkUrl { get; set; }

        public Common.InDesignMediaItemType ItemType { get; set; }
    }
}
