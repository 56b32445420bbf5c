/*
 * Declares the operations for moving print files, documents, libraries and templates between
 * desktop layout software and the site's media assets. Most methods report failure through a false
 * return and an errorMessage out parameter rather than by throwing.
 */
using System.Collections.Generic;
using PELSALIA.Framework.Models.Services;

namespace CyveRo.InDesignIntegration.Repositories
{
    public interface IPrintingClouldRepository
    {
        List<InDesignMediaItemModel> GetMediaFiles(string parentLink);
        List<InDesignMediaItemModel> GetTemplates(string parentLink);
        ProjectListModel GetAllProjects(out string errorMessage);
        bool WritePrintFileToAssetMedia(System.IO.Stream inputStream, string fileName, string issueNo, int publishedDate, int publishedMonth, int publishedYear, out string errorMessage);
        bool WriteDocumentFileToAssetMedia(System.IO.Stream inputStream, string docContentId, string fileName, out string moduleFileLink, out string errorMessage);
        bool WriteLibraryFileToAssetMedia(System.IO.Stream inputStream, string templateId, string libraryName, out string errorMessage);
        bool WriteDocumentTemplateFileToAssetMedia(System.IO.Stream inputStream, string templateId, string templateName, out string errorMessage);
        /// <summary>
        /// On success, the stream for the media item with the given id comes back through
        /// outputStream.
        /// </summary>
        bool GetMediaFileStream(string contentId, out System.IO.Stream outputStream, out string errorMessage);
    }
}
