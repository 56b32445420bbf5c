/*
 * Dynamic data store record for a print template: its name, the content type it applies to, rows
 * of cells, margin and the id of its style definition group.
 */
using System.Collections.Generic;
using EPiServer.Data;
using EPiServer.Data.Dynamic;


namespace CyveRo.InDesignIntegration.Models
{
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    public class PrintTemplateData : IDynamicData
    {
        public Identity Id { get; set; }

        [EPiServerDataIndex] public string TemplateName { get; set; }

        /// <summary>
        /// Indexed like TemplateName so that store queries can filter on it.
        /// </summary>
        [EPiServerDataIndex] public int ModelType { get; set; }

        public string ModelTypeName { get; set; }

        public List<RowTemplateData> Rows { get; set; }

        public float Margin { get; set; }

        public string StyleDefinitionGroupId { get; set; }
    }
}
