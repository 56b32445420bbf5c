/*
 * Declares storage operations where each content folder has a Get and a Create call, listings take
 * a parent folder or content reference, and write calls turn an input stream into a typed media
 * file object.
 */
using EPiServer.Core;
using PELSALIA.Framework.Models.Services;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using System.Collections.Generic;
using System.IO;

namespace CyveRo.InDesignIntegration.Repositories
{
    public interface IInDesignClouldRepository
    {
        ContentFolder IndesignClouldFolder { get; }
        ContentFolder GetIndesignClouldFolder();
        ContentFolder CreateIndesignClouldFolder();


        ContentFolder GetResourcesFolder();
        ContentFolder CreateResourcesFolder();

        ContentFolder CreateDocumentTemplatesFolder();
        ContentFolder GetDocumentTemplatesFolder();

        ContentFolder CreateProjectsFolder();
        ContentFolder GetProjectsFolder();

        /// <summary>
        /// Both listings need a parent ContentFolder, so a folder from one of the Get or Create
        /// calls comes first.
        /// </summary>
        List<InDesignMediaItemModel> GetMediaFiles(ContentFolder parent);
        List<InDesignMediaItemModel> GetTemplates(ContentFolder parent);

        List<ProjectItemModel> GetAllProjects();

        ContentFolder GetLibrariesFolder();
        ContentFolder CreateLibrariesFolder();

        List<ProjectItemModel> GetAllModulesOfProject(ContentReference projectRef);

        /// <summary>
        /// The publication date arrives as three separate integers, and mediaFile defaults to null
        /// when omitted.
        /// </summary>
        IdPrintFile WritePrintFileToAssetMedia(Stream inputStream, string fileName, string issueNo, int publishedDate, int publishedMonth, int publishedYear, IdPrintFile mediaFile = null);

        /// <summary>
        /// Lookup takes a ContentReference, not the issueNo string passed when writing.
        /// </summary>
        IdPrintFile GetPrintFileByIssueNo(ContentReference issueNoRef);

        List<IdPrintFile> GetAllPrintIssues();

        IdModuleFile WriteDocumentFileToAssetMedia(Stream inputStream, string fileName, IdModuleFile mediaFile = null);
        IdLibraryFile GetLibraryFileByName(string libraryName);
        /// <summary>
        /// Unlike the module write, the existing file has no default, and its type matches what
        /// GetLibraryFileByName returns.
        /// </summary>
        IdLibraryFile WriteLibraryFileToAssetMedia(Stream inputStream, string libraryName, IdLibraryFile existedLibraryFile);

        IdTemplateFile WriteDocumentTemplateFileToAssetMedia(Stream inputStream, string templateName, IdTemplateFile existedTemplateFile);
        IdTemplateFile GetTemplateFileByName(string templateName);
    }
}
