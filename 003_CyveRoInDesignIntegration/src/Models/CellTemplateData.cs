/*
 * Dynamic data store record for one cell of a row template: the property it shows, its width,
 * alignment, height, style name and text column count.
 */
using System.ComponentModel;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace CyveRo.InDesignIntegration.Models
{
    /// <summary>
    /// AutomaticallyRemapStore lets the existing store be remapped when this class's properties
    /// change.
    /// </summary>
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    public class CellTemplateData : IDynamicData
    {
        public ColumnWidthEnums Width { get; set; }
        public string Align { get; set; }
        public string PropertyName { get; set; }
        public string PropertyTypeName { get; set; }
        public float Height { get; set; }

        public Identity Id { get; set; }

        /// <summary>
        /// Reference style name
        /// </summary>
        public string StyleName { get; set; }
        
        [DefaultValue(1)]
        public int TextColumns { get; set; }
    }
}
