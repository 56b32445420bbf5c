/*
 * An image of the media library, with its author, dates and the thumbnail and preview links.
 */
using System;

namespace PELSALIA.Framework.Models.Services
{
    public class ImageMediaItemModel : BaseMediaModel
    {
        public string Author { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }

        public string ThumbnailLinkUrl { get; set; }

        public string PreviewUrl { get; set; }
    }
}
