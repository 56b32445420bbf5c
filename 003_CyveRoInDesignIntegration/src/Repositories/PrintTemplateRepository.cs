/*
 * Keeps print templates in the EPiServer Dynamic Data Store, using the template name as the lookup
 * key, with rows and cells held in their own stores. Every public method opens its own store
 * through GetOrCreateStore, and the store is disposed when the method returns. Saving a name that
 * already exists overwrites the stored record rather than adding a second one. Before the new
 * field values are saved, the record's old rows are deleted, together with their cells. A single
 * shared instance is handed out through Instance, and the service container is pointed at it by
 * the attribute.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Data;
using EPiServer.Data.Dynamic;
using EPiServer.ServiceLocation;
using CyveRo.InDesignIntegration.Models;

namespace CyveRo.InDesignIntegration.Repositories
{
    /// <summary>
    /// FactoryMember names the static property the container calls, so resolving
    /// IPrintTemplateRepository yields the same object as Instance.
    /// </summary>
    [ServiceConfigurationAttribute(typeof(IPrintTemplateRepository), Lifecycle = ServiceInstanceScope.Singleton, FactoryMember = "Instance")]
    public class PrintTemplateRepository : IPrintTemplateRepository
    {
        private static PrintTemplateRepository _instance;

        /// <summary>
        /// Creates the instance on the first read. The internal setter lets code in this assembly
        /// put a different instance in place.
        /// </summary>
        public static PrintTemplateRepository Instance
        {
            get
            {
                return _instance ?? (_instance = new PrintTemplateRepository());
            }
            internal set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Returns every stored template, with no filtering or ordering applied here.
        /// </summary>
        public IEnumerable<PrintTemplateData> List()
        {
            using (DynamicDataStore store = typeof(PrintTemplateData).GetOrCreateStore())
            {
                return store.LoadAll<PrintTemplateData>();
            }
        }

        /// <summary>
        /// Acts as an upsert keyed on TemplateName. It always returns true; errors from the store
        /// surface as exceptions, not as false.
        /// </summary>
        public bool SavePrintTemplateData(PrintTemplateData data)
        {
            using (DynamicDataStore store = typeof(PrintTemplateData).GetOrCreateStore())
            {
                // Only the first record with this name is considered. If several records share the
                // name, only that first one is updated.
                var result = store.Find<PrintTemplateData>("TemplateName", data.TemplateName).FirstOrDefault();
                if (result == null)
                {
                    store.Save(data);
                }
                else
                {
                    // The stored record is updated in place, so it keeps its Identity. The
                    // incoming object is not saved as a separate record.
                    UpdatePrintTemplateData(result, data);
                }
                return true;
            }
        }

        /// <summary>
        /// Matches by TemplateName, not by Identity. It returns false when no record has that name
        /// and true after deleting the first match with its rows and their cells.
        /// </summary>
        public bool DeletePrintTemplateData(PrintTemplateData data)
        {
            using (DynamicDataStore store = typeof(PrintTemplateData).GetOrCreateStore())
            {
                var result = store.Find<PrintTemplateData>("TemplateName", data.TemplateName).FirstOrDefault();
                if (result != null)
                {
                    if (result.Rows != null && result.Rows.Any())
                    {
                        foreach (var row in result.Rows)
                        {
                            DeleteRowTemplateData(row);
                        }
                    }
                    store.Delete(result);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns null when no template has the given name.
        /// </summary>
        public PrintTemplateData GetPrintTemplateByName(string templateName)
        {
            using (DynamicDataStore store = typeof(PrintTemplateData).GetOrCreateStore())
            {
                var result = store.Find<PrintTemplateData>("TemplateName", templateName).FirstOrDefault();
                return result;
            }
        }

        /// <summary>
        /// Matches the ModelType field exactly. When nothing has that type, the result is empty
        /// rather than null.
        /// </summary>
        public IEnumerable<PrintTemplateData> GetPrintTemplatesByType(int typeId)
        {
            using (DynamicDataStore store = typeof(PrintTemplateData).GetOrCreateStore())
            {
                return store.Find<PrintTemplateData>("ModelType", typeId);
            }
        }

        /// <summary>
        /// Looks up by the store's Identity, for example one parsed from a REST request.
        /// </summary>
        public PrintTemplateData GetTemplateDataById(Identity id)
        {
            using (DynamicDataStore store = typeof(PrintTemplateData).GetOrCreateStore())
            {
                return store.Load<PrintTemplateData>(id);
            }
        }

        /// <summary>
        /// The rows are deleted before the fields are copied. Once Rows is replaced, the old rows
        /// could no longer be reached, so they would be left behind in the row store.
        /// </summary>
        private void UpdatePrintTemplateData(PrintTemplateData result, PrintTemplateData data)
        {
            if (result.Rows != null && result.Rows.Any())
            {
                foreach (var row in result.Rows)
                {
                    DeleteRowTemplateData(row);
                }
            }

            // Every persisted field is copied from the incoming data onto the stored record. A
            // field not listed here keeps its old stored value.
            using (var dds = typeof(PrintTemplateData).GetOrCreateStore())
            {
                result.TemplateName = data.TemplateName;
                result.ModelType = data.ModelType;
                result.Rows = data.Rows;
                result.ModelTypeName = data.ModelTypeName;
                result.Margin = data.Margin;
                result.StyleDefinitionGroupId = data.StyleDefinitionGroupId;
                dds.Save(result);
            }
        }

        /// <summary>
        /// Does nothing when the row has no Id or no stored row exists for it. Only Cells and
        /// Height are copied.
        /// </summary>
        private void UpdateRowTemplateData(RowTemplateData rowData)
        {
            using (var dds = typeof(RowTemplateData).GetOrCreateStore())
            {
                if (rowData.Id != null)
                {
                    var current = dds.Load<RowTemplateData>(rowData.Id);
                    if (current != null)
                    {
                        current.Cells = rowData.Cells;
                        current.Height = rowData.Height;
                        dds.Save(current);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the row by Id and deletes its cells from the stored copy before deleting the row
        /// itself. Nothing is deleted when no row is stored under that Id.
        /// </summary>
        private void DeleteRowTemplateData(RowTemplateData rowData)
        {
            using (var dds = typeof(RowTemplateData).GetOrCreateStore())
            {
                var current = dds.Load<RowTemplateData>(rowData.Id);
                if (current != null)
                {
                    if (current.Cells != null && current.Cells.Any())
                    {
                        foreach (var cell in current.Cells)
                        {
                            DeleteCellTemplateData(cell);
                        }
                    }
                    dds.Delete(current);
                }
            }
        }

        /// <summary>
        /// Same pattern as the row update: it needs an Id and an existing record, and copies only
        /// the listed layout fields.
        /// </summary>
        private void UpdateCellTemplateData(CellTemplateData cellData)
        {
            using (var dds = typeof(CellTemplateData).GetOrCreateStore())
            {
                if (cellData.Id != null)
                {
                    var current = dds.Load<CellTemplateData>(cellData.Id);
                    if (current != null)
                    {
                        current.Height = cellData.Height;
                        current.PropertyName = cellData.PropertyName;
                        current.Width = cellData.Width;
                        current.Align = cellData.Align;
                        current.StyleName = cellData.StyleName;
                        current.TextColumns = cellData.TextColumns;
                        dds.Save(current);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the cell object exactly as passed, without reloading it first.
        /// </summary>
        private void DeleteCellTemplateData(CellTemplateData cellData)
        {
            using (var dds = typeof(CellTemplateData).GetOrCreateStore())
            {
                dds.Delete(cellData);
            }
        }
    }
}
