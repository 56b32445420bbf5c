/*
 * Derives links and a publish check for print files from processed output on disk under
 * ~/ProcessedPrint, in a folder named after the content ID. Both URL helpers return an empty
 * string for a null file or when the expected file is absent. IsHotPublishedIssue compares the
 * stored publish date with today's local date.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using EPiServer.Core;
using EPiServer.Web;
using CyveRo.InDesignIntegration.Models.InDesignMedia;

namespace CyveRo.InDesignIntegration.Extensions
{
	public static class IdPrintExtensions
	{
		/// <summary>
		/// The value of this extension depends on in-chirp process. When process is done, it should generate this url for the given idprint object
		/// </summary>
		/// <param name="printFile"></param>
		/// <returns></returns>
		public static string GetFlippingBookUrl(this IdPrintFile printFile)
		{
			if(printFile != null)
			{
				string rootFolder = Path.Combine(HttpContext.Current.Server.MapPath("~/ProcessedPrint"), printFile.ContentLink.ID.ToString());
				string flippingBookPath = Path.Combine(rootFolder, "index.html");
				if (Directory.Exists(rootFolder) && File.Exists(flippingBookPath))
				{
					// Example: ID 42 in an application at the site root gives
					// '/ProcessedPrint/42/index.html'.
					return VirtualPathUtility.ToAbsolute("~/ProcessedPrint") + string.Format("/{0}/index.html", printFile.ContentLink.ID);
				}
			}
			return string.Empty;
		}

		public static string GetCoverImageUrl(this IdPrintFile printFile)
		{
			if (printFile != null)
			{
				// The cover is the first thumbnail, files/thumb/1.jpg, inside the ID folder.
				string coverPath = Path.Combine(HttpContext.Current.Server.MapPath("~/ProcessedPrint"), printFile.ContentLink.ID + "/files/thumb/1.jpg");
				if (File.Exists(coverPath))
				{
					return VirtualPathUtility.ToAbsolute("~/ProcessedPrint") + "/" + printFile.ContentLink.ID + "/files/thumb/1.jpg";
				}
			}

			return string.Empty;
		}

		public static bool IsHotPublishedIssue(this IdPrintFile printFile)
		{
			//Get published date of current print file version
			string publishedDateValue = string.Format("{0}/{1}/{2}", printFile.PublishedMonth, printFile.PublishedDay, printFile.PublishedYear);
			DateTime publishedDate;
			// The parts are joined as month/day/year and read with the invariant culture's rules,
			// which are month first; an unparsable or empty value returns false. Unlike the URL
			// helpers, this method has no null check on printFile.
			if (DateTime.TryParse(publishedDateValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out publishedDate))
			{
				return publishedDate.Date == DateTime.Now.Date;
			}
			return false;
		}
	}
}
