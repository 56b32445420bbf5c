/*
 * Declares storage for print templates. Templates can be found by name, by model type number or by
 * Dynamic Data Store identity, and saving a name that already exists replaces that template.
 */
using System.Collections.Generic;
using EPiServer.Data;
using CyveRo.InDesignIntegration.Models;

namespace CyveRo.InDesignIntegration.Repositories
{
    public interface IPrintTemplateRepository
    {
        /// <summary>
        /// Lists all PrintTemplateData
        /// </summary>
        IEnumerable<PrintTemplateData> List();

        /// <summary>
        /// Save print template data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        bool SavePrintTemplateData(PrintTemplateData data);

        /// <summary>
        /// Delete PrintTemplateData
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        bool DeletePrintTemplateData(PrintTemplateData data);

        /// <summary>
        /// Get Print Template by name
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        PrintTemplateData GetPrintTemplateByName(string templateName);

        /// <summary>
        /// Returns the templates whose model type number equals typeId.
        /// </summary>
        IEnumerable<PrintTemplateData> GetPrintTemplatesByType(int typeId);

        /// <summary>
        /// Loads a template by its store identity, for example one parsed from a REST request.
        /// </summary>
        PrintTemplateData GetTemplateDataById(Identity id);
    }
}
