/*
 * Media type for uploaded files with the jsx extension, adding no properties beyond the base media
 * data.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(GUID = "{78399055-1997-4367-AE9A-5ED2172C4CAC}")]
    [MediaDescriptor(ExtensionString = "jsx")]
    public class IdScriptFile : MediaData
    {
    }
}
