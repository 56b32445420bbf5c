/*
 * The add-on's own version, read from the site's appSettings ("AddonVersion"), and the check that a
 * caller's version is the same one.
 */
using System;
using System.Configuration;

namespace PELSALIA.Framework.Utils
{
    /// <summary>
    /// Class contains methods to read the version of the add-on
    /// </summary>
    public class ConfigUtils
    {
        /// <summary>
        /// Current add-on version
        /// </summary>
        public static string Version
        {
            get { return ConfigurationManager.AppSettings["AddonVersion"]; }
        }

        /// <summary>
        /// Check the requesting add-on version against the current add-on version
        /// </summary>
        /// <param name="version">Requesting add-on version</param>
        /// <returns>True if both versions are the same</returns>
        public static bool ValidateVersion(string version)
        {
            return !string.IsNullOrEmpty(version) && version.Equals(Version, StringComparison.OrdinalIgnoreCase);
        }
    }
}
