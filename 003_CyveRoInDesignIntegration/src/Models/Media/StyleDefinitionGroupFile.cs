/*
 * Media content type that EPiServer assigns to uploaded files with the .xml extension.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.Media
{
    [MediaDescriptor(ExtensionString = "xml")]
    [ContentType(GUID = "{249BD47F-DD1A-4B09-ADC3-5BAE8D24685A}")]
    public class StyleDefinitionGroupFile : MediaData
    {
        
    }
}
