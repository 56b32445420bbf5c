/*
 * Describes one entry of the script tree: a script file, or a folder heading with an empty id and
 * url. Separated holds the indent of its level.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class ScriptInfo
    {
        public string ContentId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Separated { get; set; }
    }
}
