/*
 * Media type for uploaded files with the indl extension; it adds no properties beyond the base
 * media data.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(GUID = "{A8E26B4D-A791-46DF-9974-AA674A9AC585}")]
    [MediaDescriptor(ExtensionString = "indl")]
    public class IdLibraryFile : MediaData
    {
    }
}
