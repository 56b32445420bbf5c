/*
 * Reads the parameter values that the scheduled-jobs page saved for a job: the record of the
 * ScheduledJobParameters store whose PluginId is the job's plug-in id.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Data.Dynamic;

namespace CyveRo.Core.Utils.Helper
{
    public static class DynamicDataStoreExtensions
    {
        /// <summary>
        /// The persisted values of the plug-in, or an empty dictionary when none are saved.
        /// </summary>
        public static Dictionary<string, object> LoadPersistedValuesFor(this DynamicDataStore store, string pluginId)
        {
            var parameters = store.FindAsPropertyBag("PluginId", pluginId).FirstOrDefault();
            return (parameters == null ? null : parameters["PersistedValues"] as Dictionary<string, object>) ?? new Dictionary<string, object>();
        }
    }
}
