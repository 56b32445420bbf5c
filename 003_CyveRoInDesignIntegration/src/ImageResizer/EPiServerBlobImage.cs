/*
 * Wraps a media item so the image resizer can read it as a virtual file. Each Open call opens a
 * new read stream on the stored binary, and the caller must dispose that stream.
 */
using System.IO;
using EPiServer.Core;
using PELSALIAImageResizer.Plugins;

namespace CyveRo.InDesignIntegration.ImageResizer
{
	public class EPiServerBlobImage : IVirtualFile
	{
		public string VirtualPath { get; private set; }
		private readonly MediaData _mediaData;

		public EPiServerBlobImage(string virtualPath, MediaData mediaData)
		{
			VirtualPath = virtualPath;
			_mediaData = mediaData;
		}

		public Stream Open()
		{
			return _mediaData.BinaryData.OpenRead();
		}
	}
}
