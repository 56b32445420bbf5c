/*
 * Persists a scheduled job's parameter values in a Dynamic Data Store named
 * ScheduledJobParameters, which is created automatically and remapped when the type's shape
 * changes. Each record ties a PluginId to a dictionary of named values.
 */
using System.Collections.Generic;
using EPiServer.Data.Dynamic;

namespace CyveRo.InDesignIntegration.InDesignServerScripts.Schedule
{
	[EPiServerDataStore(AutomaticallyCreateStore = true, AutomaticallyRemapStore = true, StoreName = "ScheduledJobParameters")]
	public class ScheduledJobParameters
	{
		/// <summary>
		/// Explicitly set a PluginId since we are planning to keep this type outside the main app domain.
		/// Default value is the type full name which can change between releases of the scheduled job.
		/// </summary>
		public string PluginId { get; set; }
		/// <summary>
		/// All parameters are added to this container in order to make consumption of them more type safe.
		/// Both key and value are persisted.
		/// </summary>
		public Dictionary<string, object> PersistedValues { get; set; }
	}
}
