/*
 * Media type for uploads with the ncfp extension; it declares an empty description and adds no
 * properties of its own.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(DisplayName = "IdProfileFile", GUID = "1eadeb4e-1521-4cec-9c12-639c50b61e69", Description = "")]
    [MediaDescriptor(ExtensionString = "ncfp")]
    public class IdProfileFile : MediaData
    {
    }
}
