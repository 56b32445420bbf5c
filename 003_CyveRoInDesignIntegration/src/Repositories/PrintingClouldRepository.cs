using EPiServer;
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using PELSALIA.Framework.Common;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.Utils;
using CyveRo.Core.Configuration;
using CyveRo.Core.Extensions;
using CyveRo.Core.Utils;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using CyveRo.InDesignIntegration.Models.Pages;
using CyveRo.InDesignIntegration.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace CyveRo.InDesignIntegration.Repositories
{
    /// <summary>
    /// The container is pointed at the static Instance property, so resolving
    /// IPrintingClouldRepository returns the same object that Instance creates lazily. The
    /// constructor therefore runs once per process, and its folder lookup happens on the first
    /// resolve.
    /// </summary>
    [ServiceConfiguration(typeof(IPrintingClouldRepository), FactoryMember = "Instance", Lifecycle = ServiceInstanceScope.Singleton)]
    public class PrintingClouldRepository : IPrintingClouldRepository
    {
        //For getting Indesign clould folder
        private ContentFolder _IndesignClouldFolder;
        /// <summary>
        /// Resolved in the constructor and used for most reads, GetDefault calls and saves; some
        /// methods resolve another IContentRepository from the service locator and use it the same
        /// way.
        /// </summary>
        private IContentRepository _contentRepository;
        /// <summary>
        /// Supplies the current site id used in error messages and combined content references, and
        /// creates the default security descriptor for newly written template and library files.
        /// </summary>
        private IInDesignContentRepository _inDesignContentRepository;
        /// <summary>
        /// Backing field for Instance; null until Instance is first read, and replaceable through
        /// the internal setter.
        /// </summary>
        private static PrintingClouldRepository _instance;        

        public static PrintingClouldRepository Instance
        {
            get
            {
                // Creates the repository on first access and caches it, so later reads reuse the
                // same folder reference and repositories.
                return _instance ?? (_instance = new PrintingClouldRepository());
            }
            internal set { _instance = value; }
        }
        public PrintingClouldRepository()
        {
            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            _inDesignContentRepository = ServiceLocator.Current.GetInstance<IInDesignContentRepository>();
            _IndesignClouldFolder = GetIndesignClouldFolder() ?? CreateIndesignClouldFolder();
        }
        /// <summary>
        /// Overwrites the blob of an existing template file when templateId is given, otherwise
        /// creates a new file named templateName in the Document Templates folder. Returns false
        /// with errorMessage set for a null stream, a missing name when no id is given, or missing
        /// access. Returns false with errorMessage left empty when the stream holds no bytes.
        /// </summary>
        public bool WriteDocumentTemplateFileToAssetMedia(Stream inputStream, string templateId, string templateName, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (inputStream == null)
            {
                errorMessage = "Document template file is null";
                return false;
            }

            IdTemplateFile templateFile = null;
            // With no id, templateName is required because it becomes the new file's name and also
            // decides the blob extension.
            if (string.IsNullOrEmpty(templateId))
            {
                if (string.IsNullOrEmpty(templateName))
                {
                    errorMessage = "Template name is empty";
                    return false;
                }

            }
            else
            {
                // When the id points to content that is not an IdTemplateFile, the cast yields
                // null and the method goes on to create a new file; in that case templateName may
                // be empty and the file gets an empty name.
                templateFile = _contentRepository.Get<IContent>(new ContentReference(templateId)) as IdTemplateFile;
            }
            IContentRepository repo = ServiceLocator.Current.GetInstance<IContentRepository>();
            BlobFactory blobFactory = ServiceLocator.Current.GetInstance<BlobFactory>();
            // Write file to asset repo
            bool isFirstWriteFile = false;

            // New-file path: the caller needs Create access on the Document Templates folder,
            // which is created first if missing.
            if (templateFile == null)
            {
                var folder = GetDocumentTemplatesFolder() ?? CreateDocumentTemplatesFolder();
                AccessLevel level;
                if (!folder.HasAccessLevel(AccessLevel.Create, out level))
                {
                    errorMessage = string.Format("You don't have permission to create document template file on site \"{0}\"", _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }
                // GetDefault returns an unsaved instance under the folder; it only gets a content
                // link when saved below.
                templateFile = repo.GetDefault<IdTemplateFile>(folder.ContentLink);
                templateFile.Name = templateName;

                //Create security position for this page
                isFirstWriteFile = true;
            }
            else
            {
                AccessLevel level;
                // Existing-file path: updating requires Edit access on the file itself, not on its
                // folder.
                if (!templateFile.HasAccessLevel(AccessLevel.Edit, out level))
                {
                    errorMessage = string.Format("You don't have permission to update document template file \"{0}\" on site \"{1}\"", templateFile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }
                // Content from Get is read-only; the writable clone receives the new blob and is
                // saved as the new published version.
                templateFile = templateFile.CreateWritableClone() as IdTemplateFile;
            }

            if (templateFile != null)
            {
                // The whole stream is buffered, so inputStream.Length must be available. The
                // stream is closed here whatever the outcome, before the empty check.
                byte[] binaryContent = new byte[inputStream.Length];
                int numBytesToRead = binaryContent.Length;
                inputStream.CopyTo(new MemoryStream(binaryContent));
                inputStream.Close();

                // A zero-length stream leads to no save at all and leaves errorMessage empty, even
                // though access was already granted above.
                if (binaryContent.Length == 0)
                {
                    return false;
                }
                // The extension comes from templateName, not the stored file name: "Spread.indt"
                // gives ".indt", and an empty or extensionless name such as "Spread" falls back to
                // ".indt". The outer Path.GetExtension on that value returns it unchanged.
                string fileExtensions = !string.IsNullOrEmpty(Path.GetExtension(templateName)) ? Path.GetExtension(templateName) : ".indt";

                //Write File to Binary Blob Repository
                Blob fileBlob = blobFactory.CreateBlob(templateFile.BinaryDataContainer, Path.GetExtension(fileExtensions));
                // Disposing the writer commits the bytes to the blob before BinaryData is pointed
                // at it.
                using (Stream blobWriter = fileBlob.OpenWrite())
                {
                    blobWriter.Write(binaryContent, 0, numBytesToRead);
                    blobWriter.Flush();
                }
                templateFile.BinaryData = fileBlob;
                // AccessLevel.NoAccess turns off the repository's own permission check, so the
                // HasAccessLevel checks above are the only access control for this save.
                ContentReference newRef = repo.Save(templateFile, SaveAction.Publish, AccessLevel.NoAccess);

                // Only a newly created file gets a default security descriptor, and it must come
                // after Save because it needs the new content reference.
                if (isFirstWriteFile)
                {
                    //After write file to blob, save reference to descriptor
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newRef.ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the project tree from the issue list page: each readable IssuePage child becomes
        /// a project, and its readable SubjectPage children become sub-modules. Returns null with
        /// errorMessage set when the issue list page is not configured, cannot be loaded or is not
        /// readable. Items the user cannot read are skipped without notice.
        /// </summary>
        public ProjectListModel GetAllProjects(out string errorMessage)
        {
            ProjectListModel retVal = new ProjectListModel();
            List<ProjectItemModel> projects = new List<ProjectItemModel>();
            string siteId = _inDesignContentRepository.GetCurrentSiteId();
            var rootRef = IssueUtils.GetIssueListPageLink();
            errorMessage = string.Empty;
            if (!ContentReference.IsNullOrEmpty(rootRef))
            {
                var root = _contentRepository.Get<IContent>(rootRef);
                if (root == null)
                {
                    errorMessage = string.Format("Issue List Page isn't found on site \"{0}\"", siteId);
                    return null;
                }
                AccessLevel level;
                if (!root.HasAccessLevel(AccessLevel.Read, out level))
                {
                    errorMessage = string.Format("You don't have permission to read issues on site \"{0}\"", siteId);
                    return null;
                }
                // The model's own access level is the user's level on the issue list page, stored
                // as an int; each project below carries its own level.
                retVal.AccessLevel = (int)level;
                var issuePages = _contentRepository.GetChildren<IssuePage>(rootRef);

                foreach (var item in issuePages)
                {
                    AccessLevel pageLevel;
                    if (item.HasAccessLevel(AccessLevel.Read, out pageLevel))
                    {
                        // References combine the numeric content ID with the site id, so the work
                        // id of the current version is dropped. The download fields are empty
                        // strings when the page has no ProjectLink.
                        var project = new ProjectItemModel
                        {
                            ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(siteId, item.ContentLink.ID.ToString(CultureInfo.InvariantCulture)),
                            Name = item.Name,
                            DownloadFileContentId = !ContentReference.IsNullOrEmpty(item.ProjectLink) ?
                                             NamingUtils.CombineContentIdWithCurrentSiteId(siteId, item.ProjectLink.ID.ToString(CultureInfo.InvariantCulture)) : string.Empty,
                            DownloadLinkUrl = !ContentReference.IsNullOrEmpty(item.ProjectLink) ? item.ProjectLink.PublicUrl() : string.Empty,
                            IsProject = true,
                            SubModules = GetAllModulesOfProject(item.ContentLink),
                            AccessLevel = (int)pageLevel
                        };
                        projects.Add(project);
                    }
                }
            }
            else
            {
                errorMessage = string.Format("Issue List Page isn't configured on site \"{0}\"", siteId);
                return null;
            }
            retVal.Projects = projects;
            return retVal;
        }

        /// <summary>
        /// Stores a document file for a SubjectPage and links it through the page's ModuleLink. An
        /// existing module file is overwritten as a new version; otherwise a new one is created in
        /// the Projects folder. moduleFileLink receives the public URL of the saved file. A null
        /// stream or empty content returns false without an error message.
        /// </summary>
        public bool WriteDocumentFileToAssetMedia(Stream inputStream, string docContentId, string fileName, out string moduleFileLink, out string errorMessage)
        {
            errorMessage = string.Empty;
            moduleFileLink = string.Empty;
            if (inputStream==null)
            {
                return false;
            }
            // Anything that does not resolve to a SubjectPage leads to the invalid-type error at
            // the end of the method.
            SubjectPage docPage = new ContentReference(docContentId).GetContent() as SubjectPage;
            if (docPage != null)
            {
                AccessLevel level;
                // Only Edit access on the document page is checked; no check is made on the
                // Projects folder or on the module file.
                if (!docPage.HasAccessLevel(AccessLevel.Edit, out level))
                {
                    errorMessage = string.Format("You don't have permission to update document page \"{0}\" on site \"{1}\"", docContentId, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }
                // Default name when none is given: a page named "Intro" with ID 42 gives
                // "Doc_Intro_42.indd". The name is applied to both new and existing module files.
                fileName = !string.IsNullOrEmpty(fileName) ? fileName : string.Format("Doc_{0}_{1}.indd", docPage.Name, docPage.ContentLink.ID);
                // A ModuleLink whose content is not an IdModuleFile is treated as having no module
                // file, and a new one is created.
                IdModuleFile moduleFile = docPage.ModuleLink.GetContent() as IdModuleFile;
                if (moduleFile == null)
                {
                    var folder = GetProjectsFolder() ?? CreateProjectsFolder();
                    moduleFile = _contentRepository.GetDefault<IdModuleFile>(folder.ContentLink);
                }
                else
                {
                    moduleFile = moduleFile.CreateWritableClone() as IdModuleFile;
                }

                BlobFactory blobFactory = ServiceLocator.Current.GetInstance<BlobFactory>();
                if (moduleFile != null)
                {
                    moduleFile.Name = fileName;
                    byte[] binaryContent = new byte[inputStream.Length];
                    int numBytesToRead = binaryContent.Length;
                    inputStream.CopyTo(new MemoryStream(binaryContent));
                    inputStream.Close();

                    if (binaryContent.Length == 0)
                    {
                        return false;
                    }
                    // As with templates, an extension on fileName wins and ".indd" is the
                    // fallback; the default name above always ends in ".indd".
                    string fileExtentions = !string.IsNullOrEmpty(Path.GetExtension(fileName)) ? Path.GetExtension(fileName) : ".indd";

                    //Write File to Binary Blob Repository
                    Blob fileBlob = blobFactory.CreateBlob(moduleFile.BinaryDataContainer, Path.GetExtension(fileExtentions));
                    using (Stream blobWriter = fileBlob.OpenWrite())
                    {
                        blobWriter.Write(binaryContent, 0, numBytesToRead);
                        blobWriter.Flush();
                    }
                    moduleFile.BinaryData = fileBlob;
                    // Saved with repository checks bypassed, so the Edit check on the document
                    // page above governs it.
                    ContentReference moduleFileRef = _contentRepository.Save(moduleFile, SaveAction.Publish, AccessLevel.NoAccess);

                    // The page is republished only after the module file is saved, so ModuleLink
                    // always points at saved content. The link is written again even when it
                    // already referred to the same file.
                    if (moduleFileRef != null)
                    {
                        SubjectPage newDocPage = docPage.CreateWritableClone() as SubjectPage;
                        if (newDocPage != null)
                        {
                            newDocPage.ModuleLink = moduleFileRef;
                            _contentRepository.Save(newDocPage, SaveAction.Publish, AccessLevel.NoAccess);
                        }
                        moduleFileLink = moduleFileRef.PublicUrl();
                    }
                    else
                    {
                        errorMessage = string.Format("Writing document file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId());
                        return false;
                    }
                }
            }
            else
            {
                errorMessage = string.Format("The type of document content \"{0}\" at site \"{1}\" is invalid", docContentId, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as WriteDocumentTemplateFileToAssetMedia, but for IdLibraryFile content in the
        /// Page Templates folder with ".indl" as the default extension. With no templateId,
        /// libraryName is required. An id that does not resolve to an IdLibraryFile falls through
        /// to creating a new file.
        /// </summary>
        public bool WriteLibraryFileToAssetMedia(Stream inputStream, string templateId, string libraryName, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (inputStream == null)
            {
                errorMessage = "Page template file is null";
                return false;
            }

            IdLibraryFile libraryFile = null;
            if (string.IsNullOrEmpty(templateId))
            {
                if (string.IsNullOrEmpty(libraryName))
                {
                    errorMessage = "Template name is empty";
                    return false;
                }

            }
            else
            {
                libraryFile = _contentRepository.Get<IContent>(new ContentReference(templateId)) as IdLibraryFile;
            }
            BlobFactory blobFactory = ServiceLocator.Current.GetInstance<BlobFactory>();
            // Write file to asset repo
            bool isFirstWriteFile = false;

            if (libraryFile == null)
            {
                var folder = GetLibrariesFolder() ?? CreateLibrariesFolder();
                AccessLevel level;
                // Creating a new library file needs Create access on the Page Templates folder;
                // updating needs Edit access on the file.
                if (!folder.HasAccessLevel(AccessLevel.Create, out level))
                {
                    errorMessage = string.Format("You don't have permission to create page template file on site \"{0}\"",  _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }
                libraryFile = _contentRepository.GetDefault<IdLibraryFile>(folder.ContentLink);
                libraryFile.Name = libraryName;

                //Create security position for this page
                isFirstWriteFile = true;
            }
            else
            {
                AccessLevel level;
                if (!libraryFile.HasAccessLevel(AccessLevel.Edit, out level))
                {
                    errorMessage = string.Format("You don't have permission to update page template file \"{0}\" on site \"{1}\"", libraryFile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }
                libraryFile = libraryFile.CreateWritableClone() as IdLibraryFile;
            }

            if (libraryFile != null)
            {
                byte[] binaryContent = new byte[inputStream.Length];
                int numBytesToRead = binaryContent.Length;
                inputStream.CopyTo(new MemoryStream(binaryContent));
                inputStream.Close();

                if (binaryContent.Length == 0)
                {
                    return false;
                }
                // "Masters.indl" keeps ".indl", and "Masters" without an extension also ends up
                // with ".indl".
                string fileExtentions = !string.IsNullOrEmpty(Path.GetExtension(libraryName)) ? Path.GetExtension(libraryName) : ".indl";
                
                //Write File to Binary Blob Repository
                Blob fileBlob = blobFactory.CreateBlob(libraryFile.BinaryDataContainer, Path.GetExtension(fileExtentions));
                using (Stream blobWriter = fileBlob.OpenWrite())
                {
                    blobWriter.Write(binaryContent, 0, numBytesToRead);
                    blobWriter.Flush();
                }
                libraryFile.BinaryData = fileBlob;
                ContentReference newRef = _contentRepository.Save(libraryFile, SaveAction.Publish, AccessLevel.NoAccess);

                // The descriptor needs the saved reference, so it is created only after Save and
                // only for new files.
                if (isFirstWriteFile)
                {
                    //After write file to blob, save reference to descriptor
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newRef.ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the print PDF for one issue and then rebuilds its flip book. issueNo must parse
        /// to a reference to a SubjectPage on which the user has Edit access. At most one print
        /// file per issue is kept: an existing one, matched by IssueNo ignoring the work id, is
        /// overwritten; otherwise a new one is created in the Prints folder. The published date
        /// parts are stored as given.
        /// </summary>
        public bool WritePrintFileToAssetMedia(Stream inputStream, string fileName, string issueNo, int publishedDate, int publishedMonth, int publishedYear, out string errMessage)
        {
            errMessage = string.Empty;
            if (inputStream == null)
            {
                errMessage = "Print file is null";
                return false;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                errMessage = "Print file name is empty";
                return false;
            }
            if (string.IsNullOrEmpty(issueNo))
            {
                errMessage = "Issue number is empty";
                return false;
            }
            IContentRepository repo = ServiceLocator.Current.GetInstance<IContentRepository>();
            ContentReference issueReference = new ContentReference(issueNo);
            // Looked up before the issue page is checked; a missing Prints folder simply means no
            // existing print file.
            IdPrintFile idPrintFile = GetPrintFileByIssueNo(issueReference);
            SubjectPage issuePage = repo.Get<IContent>(issueReference) as SubjectPage;

            if (issuePage == null)
            {
                errMessage = string.Format("The type of document content \"{0}\" at site \"{1}\" is invalid", issueNo, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }

            AccessLevel level;
            if (!issuePage.HasAccessLevel(AccessLevel.Edit, out level))
            {
                errMessage = string.Format("You don't have permission to update print pdf file for content \"{0}\" on site \"{1}\"", issueNo, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }
            BlobFactory blobFactory = ServiceLocator.Current.GetInstance<BlobFactory>();
            // No access check is made on the Prints folder; permission comes only from Edit access
            // on the issue page.
            if (idPrintFile == null)
            {
                var folder = GetPrintsFolder() ?? CreatePrintsFolder();
                idPrintFile = repo.GetDefault<IdPrintFile>(folder.ContentLink);
            }
            else
            {
                idPrintFile = idPrintFile.CreateWritableClone() as IdPrintFile;
            }

            if (idPrintFile != null)
            {
                // Metadata is set before the stream is read; if the stream turns out empty,
                // nothing is saved and these values are discarded.
                idPrintFile.Name = fileName;
                // Stores the issue page's own ContentLink rather than the parsed issueNo, and
                // GetPrintFileByIssueNo later matches against this value.
                idPrintFile.IssueNo = issuePage.ContentLink;
                idPrintFile.PublishedDate = publishedDate;
                idPrintFile.PublishedMonth = publishedMonth;
                idPrintFile.PublishedYear = publishedYear;
                byte[] binaryContent = new byte[inputStream.Length];
                int numBytesToRead = binaryContent.Length;
                inputStream.CopyTo(new MemoryStream(binaryContent));
                inputStream.Close();

                if (binaryContent.Length == 0)
                {
                    return false;
                }
                // "Issue12.pdf" gives ".pdf", and a name without an extension also falls back to
                // ".pdf".
                string fileExtensions = !string.IsNullOrEmpty(Path.GetExtension(fileName)) ? Path.GetExtension(fileName) : ".pdf";

                //Write File to Binary Blob Repository
                Blob fileBlob = blobFactory.CreateBlob(idPrintFile.BinaryDataContainer, Path.GetExtension(fileExtensions));
                using (Stream blobWriter = fileBlob.OpenWrite())
                {
                    blobWriter.Write(binaryContent, 0, numBytesToRead);
                    blobWriter.Flush();
                }
                idPrintFile.BinaryData = fileBlob;
                repo.Save(idPrintFile, SaveAction.Publish, AccessLevel.NoAccess);

                // Runs after Save so the blob is in place when CreateFlippingBookForPrintFile
                // copies it to disk.
                CreateFlippingBookForPrintFile(idPrintFile);
            }
            return true;
        }

        /// <summary>
        /// Lists one level of the media tree for lazy loading, and parentLink must not be null.
        /// "root" in any case returns only the Resources folder entry; any other value is parsed as
        /// a content reference, and that folder's children are listed. A reference that is not a
        /// ContentFolder yields an empty list.
        /// </summary>
        public List<InDesignMediaItemModel> GetMediaFiles(string parentLink)
        {
            List<InDesignMediaItemModel> retVal = new List<InDesignMediaItemModel>();
            if (parentLink.Equals("root", StringComparison.InvariantCultureIgnoreCase))
            {
                var resFolder = GetResourcesFolder() ?? CreateResourcesFolder();
                AccessLevel level;
                if (resFolder.HasAccessLevel(AccessLevel.Read, out level))
                {
                    // The root entry's name is prefixed with the site id, so site "se" and folder
                    // "Resources" give "[se] Resources". LinkUrl is empty because a folder has no
                    // file to download.
                    retVal.Add(new InDesignMediaItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), resFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.ResourceFolder,
                        Name = string.Format("[{0}] {1}", _inDesignContentRepository.GetCurrentSiteId(), resFolder.Name),
                        LinkUrl = string.Empty,
                        AccessLevel = (int)level
                    });
                }
            }
            else
            {
                var folder = _contentRepository.Get<IContent>(new ContentReference(parentLink)) as ContentFolder;
                if (folder != null)
                {
                    var repo = ServiceLocator.Current.GetInstance<IContentRepository>();
                    var children = repo.GetChildren<IContent>(folder.ContentLink);

                    foreach (var item in children)
                    {
                        AccessLevel level;
                        if (item.HasAccessLevel(AccessLevel.Read, out level))
                        {
                            InDesignMediaItemModel mediaItem = new InDesignMediaItemModel
                            {
                                ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), item.ContentLink.ToString()),
                                Name = item.Name,
                                LinkUrl = UrlResolver.Current.GetUrl(item.ContentLink),
                                AccessLevel = (int)level
                            };
                            // Only folders and images are returned; other media types under the
                            // folder are left out even when readable.
                            if (item is ContentFolder || item is ImageData)
                            {
                                if (item is ContentFolder)
                                {
                                    //If this content is a folder, do lazy load to get its children
                                    mediaItem.ItemType = InDesignMediaItemType.ResourceFolder;
                                }
                                else
                                {
                                    mediaItem.ItemType = InDesignMediaItemType.ResourceFile;
                                }
                                retVal.Add(mediaItem);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Lists one level of the template tree. "root" returns up to two entries, Page Templates
        /// first and Document Templates second, each only if readable, and creates either folder
        /// when missing. Other values are parsed as a folder reference whose readable children are
        /// listed. Anything other than a folder, an IdLibraryFile or an IdTemplateFile is left out.
        /// </summary>
        public List<InDesignMediaItemModel> GetTemplates(string parentLink)
        {
            
            List<InDesignMediaItemModel> retVal = new List<InDesignMediaItemModel>();
            if (parentLink.Equals("root", StringComparison.InvariantCultureIgnoreCase))
            {
                var librariesFolder = GetLibrariesFolder() ?? CreateLibrariesFolder();
                AccessLevel libLevel;
                if (librariesFolder.HasAccessLevel(AccessLevel.Read, out libLevel))
                {
                    retVal.Add(new InDesignMediaItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), librariesFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.LibraryFolder,
                        Name = librariesFolder.Name,
                        LinkUrl = string.Empty,
                        AccessLevel = (int)libLevel
                    });
                }
                var docFolder = GetDocumentTemplatesFolder() ?? CreateDocumentTemplatesFolder();
                AccessLevel docLevel;
                if (docFolder.HasAccessLevel(AccessLevel.Read, out docLevel))
                {
                    retVal.Add(new InDesignMediaItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), docFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.DocumentTemplateFolder,
                        Name = docFolder.Name,
                        LinkUrl = string.Empty,
                        AccessLevel = (int)docLevel
                    });
                }
            }
            else
            {
                var folder = _contentRepository.Get<IContent>(new ContentReference(parentLink)) as ContentFolder;
                if (folder != null)
                {
                    var repo = ServiceLocator.Current.GetInstance<IContentRepository>();
                    var children = repo.GetChildren<IContent>(folder.ContentLink);

                    foreach (var item in children)
                    {
                        AccessLevel level;
                        if (item.HasAccessLevel(AccessLevel.Read, out level))
                        {
                            InDesignMediaItemModel mediaItem = new InDesignMediaItemModel
                            {
                                ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), item.ContentLink.ToString()),
                                Name = item.Name,
                                LinkUrl = UrlResolver.Current.GetUrl(item.ContentLink),
                                AccessLevel = (int)level
                            };
                            // Nested folders get the Folder type here, unlike the LibraryFolder
                            // and DocumentTemplateFolder types used for the two root entries.
                            if (item is ContentFolder || item is IdLibraryFile || item is IdTemplateFile)
                            {
                                if (item is ContentFolder)
                                {
                                    //If this content is a folder, do lazy load to get its children
                                    mediaItem.ItemType = InDesignMediaItemType.Folder;
                                }
                                else if (item is IdLibraryFile)
                                {
                                    mediaItem.ItemType = InDesignMediaItemType.LibraryFile;    
                                }
                                else
                                {
                                    mediaItem.ItemType = InDesignMediaItemType.DocumentTemplate;
                                }
                                retVal.Add(mediaItem);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Opens the blob of a readable media item for reading. Returns false with errorMessage set
        /// for non-media content, missing Read access or missing binary data. On success the caller
        /// owns outputStream and must dispose it.
        /// </summary>
        public bool GetMediaFileStream(string contentId, out Stream outputStream, out string errorMessage)
        {
            outputStream = null;
            errorMessage = string.Empty;
            var content = _contentRepository.Get<IContent>(new ContentReference(contentId));
            var mediaContent = content as MediaData;
            if (mediaContent == null)
            {
                errorMessage = string.Format("Type of content \"{0}\" at site \"{1}\" isn't media file", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }
            AccessLevel level;
            if (!mediaContent.HasAccessLevel(AccessLevel.Read, out level))
            {
                errorMessage = string.Format("Access denied to media file \"{0}\" on site \"{1}\"", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }
            if (mediaContent.BinaryData == null)
            {
                errorMessage = string.Format("Binary data of content \"{0}\" at site \"{1}\" is null", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }
            outputStream = mediaContent.BinaryData.OpenRead();
            return true;
        }

        #region Folder Helpers
        /// <summary>
        /// Finds the top folder among the direct children of the global assets root by the exact
        /// name in the CmsIndesignClouldFolder setting of the configuration loaded by
        /// AppConfigUtils. SingleOrDefault returns null when no folder matches and throws when two
        /// folders share the name.
        /// </summary>
        private ContentFolder GetIndesignClouldFolder()
        {
            ContentReference root = SiteDefinition.Current.GlobalAssetsRoot;
            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");

            return _contentRepository.GetChildren<ContentFolder>(root).SingleOrDefault(c =>
                c.Name == config.CmsIndesignClouldFolder);
        }
        /// <summary>
        /// Like the other Get*Folder helpers, searches only the direct children of the top folder
        /// by exact, case-sensitive name, and throws if that name appears twice.
        /// </summary>
        private ContentFolder GetPrintsFolder()
        {
            var repo = ServiceLocator.Current.GetInstance<IContentRepository>();

            return repo.GetChildren<ContentFolder>(_IndesignClouldFolder.ContentLink).SingleOrDefault(c =>
                c.Name == "Prints");
        }
        /// <summary>
        /// Like the other Create*Folder helpers, publishes the folder with access checks bypassed
        /// and returns the saved instance, so the caller can use its ContentLink at once.
        /// </summary>
        private ContentFolder CreatePrintsFolder()
        {
            var printsFolder = _contentRepository.GetDefault<ContentFolder>(_IndesignClouldFolder.ContentLink);
            printsFolder.Name = "Prints";
            _contentRepository.Save(printsFolder, SaveAction.Publish, AccessLevel.NoAccess);
            return printsFolder;
        }
        /// <summary>
        /// Called only from the constructor when the lookup found nothing; uses the same configured
        /// name so the next lookup finds it.
        /// </summary>
        private ContentFolder CreateIndesignClouldFolder()
        {
            ContentReference root = SiteDefinition.Current.GlobalAssetsRoot;
            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");

            var indesignFolder = _contentRepository.GetDefault<ContentFolder>(root);
            indesignFolder.Name = config.CmsIndesignClouldFolder;
            _contentRepository.Save(indesignFolder, SaveAction.Publish, AccessLevel.NoAccess);
            return indesignFolder;
        }
        private ContentFolder GetLibrariesFolder()
        {
            var repo = ServiceLocator.Current.GetInstance<IContentRepository>();

            return repo.GetChildren<ContentFolder>(_IndesignClouldFolder.ContentLink).SingleOrDefault(c =>
                c.Name == "Page Templates");
        }
        private ContentFolder CreateLibrariesFolder()
        {
            var librariesFolder = _contentRepository.GetDefault<ContentFolder>(_IndesignClouldFolder.ContentLink);
            librariesFolder.Name = "Page Templates";
            _contentRepository.Save(librariesFolder, SaveAction.Publish, AccessLevel.NoAccess);
            return librariesFolder;
        }
        private ContentFolder GetResourcesFolder()
        {
            var repo = ServiceLocator.Current.GetInstance<IContentRepository>();

            return repo.GetChildren<ContentFolder>(_IndesignClouldFolder.ContentLink).SingleOrDefault(c =>
                c.Name == "Resources");
        }
        private ContentFolder CreateResourcesFolder()
        {
            var resFolder = _contentRepository.GetDefault<ContentFolder>(_IndesignClouldFolder.ContentLink);
            resFolder.Name = "Resources";
            _contentRepository.Save(resFolder, SaveAction.Publish, AccessLevel.NoAccess);
            return resFolder;
        }
        private ContentFolder GetProjectsFolder()
        {
            var repo = ServiceLocator.Current.GetInstance<IContentRepository>();

            return repo.GetChildren<ContentFolder>(_IndesignClouldFolder.ContentLink).SingleOrDefault(c =>
                c.Name == "Projects");
        }
        private ContentFolder CreateProjectsFolder()
        {
            var projectsFolder = _contentRepository.GetDefault<ContentFolder>(_IndesignClouldFolder.ContentLink);
            projectsFolder.Name = "Projects";
            _contentRepository.Save(projectsFolder, SaveAction.Publish, AccessLevel.NoAccess);
            return projectsFolder;
        }

        private ContentFolder GetDocumentTemplatesFolder()
        {
            var repo = ServiceLocator.Current.GetInstance<IContentRepository>();

            return repo.GetChildren<ContentFolder>(_IndesignClouldFolder.ContentLink).SingleOrDefault(c =>
                c.Name == "Document Templates");
        }
        private ContentFolder CreateDocumentTemplatesFolder()
        {
            var templatesFolder = _contentRepository.GetDefault<ContentFolder>(_IndesignClouldFolder.ContentLink);
            templatesFolder.Name = "Document Templates";
            _contentRepository.Save(templatesFolder, SaveAction.Publish, AccessLevel.NoAccess);
            return templatesFolder;
        }
        #endregion

        /// <summary>
        /// Returns the first print file in the Prints folder whose IssueNo is set and points to the
        /// same content as issueNoRef, whatever the version. Returns null when the folder does not
        /// exist yet.
        /// </summary>
        private IdPrintFile GetPrintFileByIssueNo(ContentReference issueNoRef)
        {
            ContentFolder printsFolder = GetPrintsFolder();
            if (printsFolder == null)
            {
                return null;
            }
            IContentRepository repo = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repo.GetChildren<IdPrintFile>(printsFolder.ContentLink).FirstOrDefault(pf => !ContentReference.IsNullOrEmpty(pf.IssueNo) && pf.IssueNo.CompareToIgnoreWorkID(issueNoRef));
        }

        /// <summary>
        /// Rebuilds the flip book under ~/ProcessedPrint/&lt;issue reference&gt;, deleting any
        /// earlier output for that issue first. Needs a current HttpContext for MapPath.
        /// </summary>
        private void CreateFlippingBookForPrintFile(IdPrintFile printFile)
        {
            string processedFolder = HttpContext.Current.Server.MapPath("~/ProcessedPrint");
            if (!Directory.Exists(processedFolder))
            {
                Directory.CreateDirectory(processedFolder);
            }
            string printFileFolder = Path.Combine(processedFolder, printFile.IssueNo.ToString());
            if (Directory.Exists(printFileFolder))
            {
                // Removing the old folder recursively keeps pages from an earlier upload of the
                // same issue out of the new output.
                Directory.Delete(printFileFolder, true);
            }
            Directory.CreateDirectory(printFileFolder);

            // Path.GetFileName strips any directory part of the stored name, so "a/b/Issue12.pdf"
            // becomes "Issue12.pdf". An empty result leaves the new folder empty and builds no
            // book.
            string pdfFileName = Path.GetFileName(printFile.Name);
            if (string.IsNullOrEmpty(pdfFileName))
            {
                return;
            }
            string pdfFilePath = Path.GetFullPath(Path.Combine(printFileFolder, pdfFileName));
            // The file must sit directly inside the issue folder. The comparison trims trailing
            // separators and ignores case, and on a mismatch nothing is copied or built.
            if (!string.Equals(Path.GetDirectoryName(pdfFilePath), Path.GetFullPath(printFileFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            FileUtils.CopyMediaFileToPhysicalFile(pdfFilePath, printFile);
            // The book is built from the copied PDF into the same folder and named after the issue
            // page's Name.
            PublishFippingBookUtils.MakeFippingBookFromPdfFile(pdfFilePath, printFileFolder, printFile.IssueNo.GetContent().Name);
        }

        /// <summary>
        /// Returns the readable SubjectPage children of a project page as models, or an empty list
        /// when projectRef is empty or does not resolve. Download fields come from ModuleLink and
        /// are empty strings when it is unset.
        /// </summary>
        private List<ProjectItemModel> GetAllModulesOfProject(ContentReference projectRef)
        {
            List<ProjectItemModel> retVal = new List<ProjectItemModel>();
            string siteId = _inDesignContentRepository.GetCurrentSiteId();
            if (!ContentReference.IsNullOrEmpty(projectRef))
            {
                var projectContent = projectRef.GetContent();
                if (projectContent != null)
                {
                    var modules = _contentRepository.GetChildren<SubjectPage>(projectContent.ContentLink);
                    foreach (var item in modules)
                    {
                        AccessLevel accessLevel;
                        if (item.HasAccessLevel(AccessLevel.Read, out accessLevel))
                        {
                            var project = new ProjectItemModel
                            {
                                ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(siteId, item.ContentLink.ID.ToString(CultureInfo.InvariantCulture)),
                                Name = item.Name,
                                DownloadFileContentId = !ContentReference.IsNullOrEmpty(item.ModuleLink) ?
                                             NamingUtils.CombineContentIdWithCurrentSiteId(siteId, item.ModuleLink.ID.ToString(CultureInfo.InvariantCulture)) : string.Empty,
                                DownloadLinkUrl = !ContentReference.IsNullOrEmpty(item.ModuleLink) ? item.ModuleLink.PublicUrl() : string.Empty,
                                AccessLevel = (int) accessLevel
                            };
                            retVal.Add(project);
                        }
                    }
                }
            }
            return retVal;
        }
    }
}
