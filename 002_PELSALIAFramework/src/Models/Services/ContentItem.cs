/*
 * Describes one content entry listed in ContentListModel: its name, id, language, layout flag and
 * inherited access level. Newtonsoft.Json leaves ContentType and Properties out of serialized
 * output.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PELSALIA.Framework.Models.Services
{
    public class ContentItem : PermissionInfo
    {
        public string ContentName { get; set; }
        [JsonIgnore]
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        public bool HasLayout { get; set; }
        /// <summary>
        /// Language id
        /// </summary>
        public string LangID { get; set; }
        [JsonIgnore]
        public List<ContentProperty> Properties { get; set; }
        public string ContentDataType { get; set; }
        public string ContentAssetId { get; set; }
        public string NavPathContent { get; set; }
        public string FieldDetails { get; set; }


    }
}
