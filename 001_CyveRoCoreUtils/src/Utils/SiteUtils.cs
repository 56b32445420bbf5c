/*
 * Exposes, through one static method, the name of the EPiServer site definition currently in
 * effect.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;

namespace CyveRo.Core.Utils
{
    /// <summary>
    /// A helper class for site code.
    /// </summary>
    public class SiteUtils
    {
        public static string GetCurrentSiteId()
        {
            // Returns the Name property, not an identifier, of SiteDefinition.Current.
            return SiteDefinition.Current.Name;
        }
    }
}
