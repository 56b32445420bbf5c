/*
 * Describes one node of the media tree. ItemType gives its kind, and SubItems nests child nodes
 * under folders and similar containers.
 */
using System.Collections.Generic;
using PELSALIA.Framework.Common;

namespace PELSALIA.Framework.Models.Services
{
    public class InDesignMediaItemModel : PermissionInfo
    {
        public string ContentRef { get; set; }

        public string Name { get; set; }

        public string LinkUrl { get; set; }

        public InDesignMediaItemType ItemType { get; set; }

        public List<InDesignMediaItemModel> SubItems { get; set; }

    }
}
