/*
 * Reads a configuration section through ConfigurationManager and casts it to the requested handler
 * type. A missing section raises an exception instead of returning null.
 */
using System;
using System.Configuration;

namespace PELSALIA.Framework.Utils
{
    /// <summary>
    /// Class contains methods to load app.config settings
    /// </summary>
    public class AppConfigUtils
    {
        /// <summary>
        /// Get setting of module from web.config file
        /// </summary>
        /// <typeparam name="T">Type of config section</typeparam>
        /// <param name="settingName">Setting name</param>
        /// <returns>Domain config</returns>
        public static T GetConfig<T>(string settingName)
            where T : IConfigurationSectionHandler
        {
            // GetSection returns null when no section has this name, and a null passes the cast to
            // reach the check below. An object of another type makes the cast throw
            // InvalidCastException.
            var configuration = (T)ConfigurationManager.GetSection(settingName);

            if (configuration == null)
            {
                throw new Exception("Cannot find braranix config section");
            }

            return configuration;
        }
    }
}
