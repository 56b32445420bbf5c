/*
 * The site's image media type.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace Site.Models
{
    /// <summary>
    /// Image media type, which the CMS uses for uploaded files ending in jpg, jpeg, jpe, gif, bmp
    /// or png.
    /// </summary>
    [ContentType(GUID = "{0A89E464-56D4-449F-AEA8-2BF774AB8730}")]
    [MediaDescriptor(ExtensionString = "jpg,jpeg,jpe,gif,bmp,png")]
    public class ImageFile : ImageData
    {
    }
}
