/*
 * Dynamic data store record for one row of a print template, holding its cells in list order and
 * its height.
 */
using System.Collections.Generic;
using EPiServer.Data;
using EPiServer.Data.Dynamic;


namespace CyveRo.InDesignIntegration.Models
{
	[EPiServerDataStore(AutomaticallyRemapStore = true)]
	public class RowTemplateData : IDynamicData
	{
		public List<CellTemplateData> Cells { get; set; }

		public Identity Id { get; set; }

		public float Height { get; set; }
	}
}
