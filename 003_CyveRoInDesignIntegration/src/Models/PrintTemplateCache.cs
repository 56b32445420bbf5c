using EPiServer;
using System;

namespace CyveRo.InDesignIntegration.Models
{
    internal class PrintTemplateCache
    {
        private static readonly string _versionCacheKey = "__PrintTemplateCacheKey";

        /// <summary>
        /// Returns the current version of the print template cache. Can be used to version output cache
        /// </summary>
        public static string VersionKey
        {
            get
            {
                var version = CacheManager.Get(_versionCacheKey);
                if (version == null)
                {
                    var guid = Guid.NewGuid().ToString();
                    CacheManager.Insert(_versionCacheKey, guid);
                    return guid;
                }
                return version.ToString();
            }
            private set
            {
                CacheManager.Insert(_versionCacheKey, value);
            }
        }

        /// <summary>
        /// Resets the print template cache by assigning a new version key
        /// </summary>
        public static void Reset()
        {
            VersionKey = Guid.NewGuid().ToString();
        }
    }
}
