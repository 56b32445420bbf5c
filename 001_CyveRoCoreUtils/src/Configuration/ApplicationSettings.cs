/*
 * Switches of the site read from appSettings.
 */
using System.Configuration;

namespace CyveRo.Core.Configuration
{
    public static class ApplicationSettings
    {
        /// <summary>
        /// Whether the add-on maps its Web API attribute routes (appSettings "MapHttpAttributeRoutes").
        /// </summary>
        public static bool MapHttpAttributeRoutes
        {
            get
            {
                bool value;
                return bool.TryParse(ConfigurationManager.AppSettings["MapHttpAttributeRoutes"], out value) && value;
            }
        }
    }
}
