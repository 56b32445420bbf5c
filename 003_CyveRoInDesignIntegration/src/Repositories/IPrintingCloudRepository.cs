/*
 * The file side of the layout plug-in's API: projects, print and document folders, templates,
 * scripts, profiles and media under the add-on's folder in the global assets. Writes take the
 * uploaded stream; failures come back as false with errorMessage set. PrintingCloudRepository
 * implements it.
 */
using System.Collections.Generic;
using System.IO;
using EPiServer.Core;
using PELSALIA.Framework.Models.Services;

namespace CyveRo.InDesignIntegration.Repositories
{
    public interface IPrintingCloudRepository
    {
        bool WriteDocumentTemplateFileToAssetMedia(Stream inputStream, string templateId, string templateName, out string errorMessage);
        bool WriteScriptFileToAssetMedia(Stream inputStream, string scriptId, string scriptName, out string errorMessage);
        List<ProjectItemModel> GetProjects(string parentLink);
        ProjectListModel GetAllProjects(out string errorMessage);
        bool WriteDocumentFileToAssetMedia(Stream inputStream, string docContentId, string fileName, out string moduleFileLink, out string errorMessage);
        List<PrintFolderInfo> GetPrintFolders();
        List<ProjectFolderInfo> GetDocumentFolders();
        List<TemplateInfo> GetDocumentTemplateInfo();
        bool WriteLibraryFileToAssetMedia(Stream inputStream, string templateId, string libraryName, out string errorMessage);
        bool WritePrintFileToAssetMedia(Stream inputStream, string fileName, string issueNo, out string errMessage);
        List<ImageMediaItemModel> GetMediaFiles(string parentLink);
        List<BaseMediaModel> GetMediaFolders(string parentLink);
        List<MediaItemModel> GetTemplates(string parentLink);
        bool GetMediaFileStream(string contentId, out Stream outputStream, out string errorMessage);
        bool GetThumbnailStreamOfMediaFile(string contentId, out Stream outputStream, out string errorMessage);
        ImageData GetPreviewStreamOfMediaFile(string contentId, out string errorMessage);
        bool CreateFolderToAssetMedia(string parentId, string folderName, out string errorMessage);
        bool DeleteFolderFromAssetMedia(string contentId, out string errorMessage);
        bool CreateDocumentTemplateFileToAssetMedia(Stream inputStream, string parentId, string documentTemplateName, out string errorMessage);
        bool CreatePageTemplateFileToAssetMedia(Stream inputStream, string parentId, string pageTemplateName, out string errorMessage);
        bool CreateScriptFileToAssetMedia(Stream inputStream, string parentId, string scriptName, out string errorMessage);
        bool CreateProfileFileToAssetMedia(Stream inputStream, string parentId, string profileName, out string errorMessage);
        bool UpdateProfileFileToAssetMedia(Stream inputStream, string profileId, out string errorMessage);
        bool CreateDocumentFileToAssetMedia(Stream inputStream, string parentId, string documentName, out string errorMessage);
        bool UpdateDocumentFileToAssetMedia(Stream inputStream, string documentId, out string errorMessage);
        bool CreatePrintFileToAssetMedia(Stream inputStream, string parentId, string printName, out string errorMessage);
        bool UpdatePrintFileToAssetMedia(Stream inputStream, string printFileId, out string errorMessage);
    }
}
