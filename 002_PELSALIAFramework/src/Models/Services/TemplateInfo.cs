/*
 * Describes one entry of the document template tree: a template file with the script chosen for
 * the layout server, or a folder heading (IsTemplate false). Separated holds the indent of its
 * level.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class TemplateInfo
    {
        public TemplateInfo()
        {
        }

        public TemplateInfo(string siteId, string contentGuid, string contentId, string name, string separated, string publicUrl,
            string scriptId, string scriptName, string scriptUrl, bool isTemplate)
        {
            SiteId = siteId;
            ContentGuid = contentGuid;
            ContentId = contentId;
            Name = name;
            Separated = separated;
            PublicUrl = publicUrl;
            ScriptId = scriptId;
            ScriptName = scriptName;
            ScriptUrl = scriptUrl;
            IsTemplate = isTemplate;
        }

        public string SiteId { get; set; }
        public string ContentGuid { get; set; }
        public string ContentId { get; set; }
        public string Name { get; set; }
        public string Separated { get; set; }
        public string PublicUrl { get; set; }
        public string ScriptId { get; set; }
        public string ScriptName { get; set; }
        public string ScriptUrl { get; set; }
        public bool IsTemplate { get; set; }
    }
}
