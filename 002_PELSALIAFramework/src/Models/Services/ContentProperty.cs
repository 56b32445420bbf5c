/*
 * Holds one named, typed property value of a ContentItem.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class ContentProperty
    {
        public string Name { get; set; }
        public string PropertyType { get; set; }
        public string PropertyValue { get; set; }
    }
}
