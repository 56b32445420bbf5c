/*
 * Maps a source tag name to a target tag name and a style name.
 */
namespace CyveRo.InDesignIntegration.Models
{
    public class ParserTagItem
    {
        public string SourceTagName { get; set; }
        public string TargetTagName { get; set; }
        public string StyleName { get; set; }
    }
}
