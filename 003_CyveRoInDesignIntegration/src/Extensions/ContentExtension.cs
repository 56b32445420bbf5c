/*
 * Turns a content item into an absolute URL on the current site. The item's resolved URL is
 * converted to its external form and used as the path on the site address from
 * IInDesignContentRepository.
 */
using System;
using System.Text;
using EPiServer.Core;
using EPiServer.Global;
using System.Web;
using EPiServer;
using EPiServer.Web.Routing;
using EPiServer.ServiceLocation;
using CyveRo.InDesignIntegration.Repositories;

namespace CyveRo.InDesignIntegration.Extensions
{
	public static class ContentExtension
	{
		public static string ExternalURL(this IContent content)
		{
			UrlBuilder inPageEditingUrl = new UrlBuilder(UrlResolver.Current.GetUrl(content.ContentLink));
			UrlRewriteProvider.ConvertToExternal(inPageEditingUrl, UrlResolver.Current.GetUrl(content.ContentLink), Encoding.UTF8);

			var relativePath = inPageEditingUrl.ToString();
			var baseUrl = ServiceLocator.Current.GetInstance<IInDesignContentRepository>().GetCurrentSiteAddress();
			var builder = new UriBuilder(baseUrl);
			// Setting Path keeps only the scheme, host and port of the site address, and replaces
			// any path it had.
			builder.Path = relativePath;
			return builder.Uri.AbsoluteUri;
		}
	}
}
