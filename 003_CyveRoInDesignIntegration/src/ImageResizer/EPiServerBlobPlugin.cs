/*
 * Lets the image resizer read images stored as CMS media. Both lookup methods ignore the virtual
 * path when finding content and instead take the item the current request was routed to. They
 * therefore find a file only when that routed content is MediaData, which is then wrapped with the
 * path in an EPiServerBlobImage.
 */
using System.Collections.Specialized;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using PELSALIAImageResizer.Configuration;
using PELSALIAImageResizer.Plugins;

namespace CyveRo.InDesignIntegration.ImageResizer
{
	public class EPiServerBlobPlugin : IVirtualImageProvider, IPlugin
	{
		public bool FileExists(string virtualPath, NameValueCollection queryString)
		{
			var image = GetImage(virtualPath);

			return image != null;
		}

		public IVirtualFile GetFile(string virtualPath, NameValueCollection queryString)
		{
			return GetImage(virtualPath);
		}

		private EPiServerBlobImage GetImage(string virtualPath)
		{
			var contentRouteHelper = ServiceLocator.Current.GetInstance<IContentRouteHelper>();

			var mediaData = contentRouteHelper.Content as MediaData;

			if (mediaData == null)
				return null;

			return new EPiServerBlobImage(virtualPath, mediaData);
		}

		public IPlugin Install(Config config)
		{
			// Adds this instance to the resizer configuration; Uninstall removes the same instance
			// and always returns true.
			config.Plugins.plugin += this;
			return this;
		}

		public bool Uninstall(Config config)
		{
			config.Plugins.plugin -= this;
			return true;
		}
	}
}
