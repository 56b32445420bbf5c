/*
 * Media type for an image file meant for one use (web or print); AssociatedLink points at the same
 * image made for the other use.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using CyveRo.Core.Common;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(GUID = "{5B0C8E5C-4D47-4C55-9E0B-7F0E6A3B2D11}")]
    public class IdImageFile : ImageData
    {
        public virtual ImageFileUsingFor ImageType { get; set; }

        public virtual ContentReference AssociatedLink { get; set; }
    }
}
