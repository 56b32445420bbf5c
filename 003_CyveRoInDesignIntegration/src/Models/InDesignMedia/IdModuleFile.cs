/*
 * Media type for uploads ending in indd or idml; the comma-separated list maps both extensions to
 * one type.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(GUID = "{A9E55819-9B3E-4131-853A-F7A50536010D}")]
    [MediaDescriptor(ExtensionString = "indd,idml")]
    public class IdModuleFile : MediaData
    {
    }
}
