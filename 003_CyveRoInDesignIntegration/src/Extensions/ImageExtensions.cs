/*
 * Reads two properties of CMS images: the width-to-height ratio decoded from the stored bytes, and
 * the variant of a print image file meant for a given use, found by following one associated link.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using CyveRo.Core.Common;
using CyveRo.InDesignIntegration.Models.InDesignMedia;

namespace CyveRo.InDesignIntegration.Extensions
{
	public static class ImageExtensions
	{
		public static double GetRatioOfImage(this ImageData imageFile)
		{
			using (Stream binaryStream = imageFile.BinaryData.OpenRead())
			{
				try
				{
					var bitmapimage = new BitmapImage();
					bitmapimage.BeginInit();
					// OnLoad decodes the whole image before the using block disposes the stream,
					// so Width and Height stay readable afterwards.
					bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapimage.CreateOptions = BitmapCreateOptions.None;
					bitmapimage.StreamSource = binaryStream;
					bitmapimage.EndInit();

					// Rounded to two places, e.g. 1920 by 1080 gives 1.78.
					return Math.Round(bitmapimage.Width / bitmapimage.Height, 2);
				}
				catch (ArgumentException)
				{
					// Bytes the decoder rejects with ArgumentException yield 0 instead of a ratio.
					return 0;
				}
			}
		}

		public static IdImageFile GetAssociatedImage(this IdImageFile originalImageFile, ImageFileUsingFor imageType)
		{
			// A file already of the requested type is its own match. Otherwise only the one
			// associated link is followed, and null comes back when that link is empty or points
			// to something other than an IdImageFile.
			if (originalImageFile.ImageType == imageType)
			{
				return originalImageFile;
			}

			var associatedLink = originalImageFile.AssociatedLink;
			if (!ContentReference.IsNullOrEmpty(associatedLink))
			{
				var imageFile = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(associatedLink);
				return imageFile as IdImageFile;
			}

			return null;
		}
	}
}
