/*
 * Media type for uploads with the indb extension, adding no properties beyond the base media data.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(GUID = "{88F7DE46-8EB9-4095-A0D5-1A5D6FC9053C}")]
    [MediaDescriptor(ExtensionString = "indb")]
    public class IdProjectFile : MediaData
    {
    }
}
