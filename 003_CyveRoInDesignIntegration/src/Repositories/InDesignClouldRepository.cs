/*
 * Stores uploaded desktop-publishing files as EPiServer media under one root folder in the site's
 * global assets, and reads back issue, section and template listings for clients. The root folder
 * is looked up by a configured name or created on first use, then cached on the singleton
 * instance. Each category lives in a fixed-name child folder below that root, also found or
 * created on demand. The Write…ToAssetMedia methods share one flow: pick or clone the media item,
 * read the stream into a buffer, write it into a fresh blob, then publish. Print uploads also copy
 * the saved PDF to disk and build a flip book from it.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Blobs;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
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

namespace CyveRo.InDesignIntegration.Repositories
{
    /// <summary>
    /// FactoryMember points the container at the static Instance property, so resolving
    /// IInDesignClouldRepository returns the same object that Instance builds, not a new one per
    /// resolve.
    /// </summary>
    [ServiceConfiguration(typeof(IInDesignClouldRepository), Lifecycle = ServiceInstanceScope.Singleton,
            FactoryMember = "Instance")]
    public class InDesignClouldRepository : IInDesignClouldRepository
    {
        /// <summary>
        /// Created lazily by Instance; the internal setter lets code in the same assembly put a
        /// different instance in its place.
        /// </summary>
        private static InDesignClouldRepository _instance = null;
        /// <summary>
        /// Cache for the root folder, filled on first read of IndesignClouldFolder and kept for the
        /// life of this singleton, so later calls never look the folder up again.
        /// </summary>
        private ContentFolder _IndesignClouldFolder;
        private readonly object _folderLock = new object();
        private IContentRepository _contentRepository;

        public static InDesignClouldRepository Instance
        {
            get
            {
                // On first access the repository comes from the service locator, so the container
                // must be ready before anything reads Instance.
                return _instance ??
                    (_instance = new InDesignClouldRepository(ServiceLocator.Current.GetInstance<IContentRepository>()));
            }
            internal set
            {
                _instance = value;
            }
        }

        public ContentFolder IndesignClouldFolder
        {
            get
            {
                // Looks the folder up by its configured name and creates it only when the lookup
                // returns null, so the first caller on a fresh site also publishes the folder.
                // Every child-folder method goes through this property.
                lock (_folderLock)
                {
                    return
                        _IndesignClouldFolder ??
                        (_IndesignClouldFolder = GetIndesignClouldFolder() ?? CreateIndesignClouldFolder());
                }
            }
        }

        public InDesignClouldRepository(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository;
        }

        #region Manage design cloude folder

        /// <summary>
        /// Return FolderData which associate with Node contain Indesign file  
        /// </summary>
        /// <returns></returns>
        public ContentFolder GetIndesignClouldFolder()
        {
            // GlobalAssetsRoot depends on SiteDefinition.Current, so on a multi-site install each
            // site resolves its own root. The cached field does not take this into account.
            ContentReference root = SiteDefinition.Current.GlobalAssetsRoot;

            // Reads the app config section named "braranix"; its CmsIndesignClouldFolder value is
            // the name the root folder must have.
            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");

            // SingleOrDefault returns null when no child has that name and throws when two or more
            // children share it, so duplicate folder names break every method that needs the root.
            return _contentRepository.GetChildren<ContentFolder>(root).SingleOrDefault
                (c => c.Name == config.CmsIndesignClouldFolder);
        }

        /// <summary>
        /// Create and return FolderData which associate with Node contain Indesign file
        /// </summary>
        /// <returns></returns>
        public ContentFolder CreateIndesignClouldFolder()
        {
            ContentReference root = SiteDefinition.Current.GlobalAssetsRoot;
            var config = AppConfigUtils.GetConfig<AppConfig>("braranix");

            // GetDefault only builds an unsaved folder under the global assets root. The Save
            // below publishes it, and AccessLevel.NoAccess asks for no access check against the
            // current user.
            ContentFolder cFolder = _contentRepository.GetDefault<ContentFolder>(root);

            cFolder.Name = config.CmsIndesignClouldFolder;
            _contentRepository.Save(cFolder, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

            return cFolder;
        }

        #endregion Manage design cloude folder

        #region Document Template methods

        public ContentFolder GetDocumentTemplatesFolder()
        {
            // Resolves a repository from the service locator rather than using the injected
            // _contentRepository. Both are the same service type.
            IContentRepository localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // Matches the exact, case-sensitive name "Document Templates". SingleOrDefault returns
            // null for none and throws when there are duplicates.
            return localContentRepository.GetChildren<ContentFolder>(IndesignClouldFolder.ContentLink)
                .SingleOrDefault(c => c.Name == "Document Templates");
        }

        /// <summary>
        /// Create and return FolderData which associate with Node contain InDesign document templates
        /// </summary>
        /// <returns></returns>
        public ContentFolder CreateDocumentTemplatesFolder()
        {
            // Reading IndesignClouldFolder here may itself create and publish the root folder
            // before this child is created.
            ContentFolder cFolder = _contentRepository.GetDefault<ContentFolder>(IndesignClouldFolder.ContentLink);

            cFolder.Name = "Document Templates";
            _contentRepository.Save(cFolder, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

            return cFolder;
        }

        /// <summary>
        /// This function will write the input as file and create a media file with the given title in the Document Templates folder,
        /// then the provided title will stored in media file as Media Filename property
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="templateName"></param>
        /// <param name="existedTemplateFile"></param>
        /// <returns></returns>
        public IdTemplateFile WriteDocumentTemplateFileToAssetMedia(Stream inputStream, string templateName, IdTemplateFile existedTemplateFile)
        {
            // A null stream or an empty name returns null before any folder is created or content
            // is touched.
            if (inputStream == null || string.IsNullOrEmpty(templateName))
            {
                return null;
            }
            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var factory = ServiceLocator.Current.GetInstance<BlobFactory>();

            if (existedTemplateFile == null)
            {
                // The Document Templates folder is created only when a new template item is
                // needed; updating an existing one never creates folders.
                var templateFolder = GetDocumentTemplatesFolder() ?? CreateDocumentTemplatesFolder();
                existedTemplateFile = localContentRepository.GetDefault<IdTemplateFile>(templateFolder.ContentLink);
            }
            else
            {
                // Loaded content is read-only, so a writable clone is needed before changing Name
                // or BinaryData. The `as` cast yields null if the clone is not an IdTemplateFile,
                // which skips the write and returns null.
                existedTemplateFile = existedTemplateFile.CreateWritableClone() as IdTemplateFile;
            }

            if (existedTemplateFile != null)
            {
                existedTemplateFile.Name = templateName;

                // The buffer is sized from Length, so the stream must support seeking; for
                // example, a 2048-byte upload gives a 2048-byte buffer filled from the stream.
                var bytes = new byte[inputStream.Length];
                int numBytes = bytes.Length;
                inputStream.CopyTo(new MemoryStream(bytes));
                // The caller's stream is closed here, before the empty check, so it cannot be
                // reused after this call on any path that reaches this line.
                inputStream.Close();

                // A zero-length upload returns null and saves nothing. The new or cloned item,
                // including its changed Name, is thrown away and the stored template keeps its
                // earlier content.
                if (bytes.Length == 0)
                {//Don't need to save file rely on write before
                    return null;
                }
                // A new blob is created in the item's container with the extension taken from the
                // name, so "cover.indt" gives ".indt" and a name without a dot gives an empty
                // extension. The content then points at this new blob.
                var blob = factory.CreateBlob(existedTemplateFile.BinaryDataContainer,
                                              Path.GetExtension(templateName));
                using (Stream stream = blob.OpenWrite())
                {
                    stream.Write(bytes, 0, numBytes);
                    stream.Flush();
                }

                existedTemplateFile.BinaryData = blob;
                // Publishing makes the new bytes and name live right away. NoAccess again means
                // the save asks for no access check.
                localContentRepository.Save(existedTemplateFile, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
            }

            return existedTemplateFile;
        }

        /// <summary>
        /// Get template file from Document Templates folder by name
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        public IdTemplateFile GetTemplateFileByName(string templateName)
        {
            // Returns null, without creating the folder, when Document Templates does not exist
            // yet.
            ContentFolder documentTemplatesFolder = GetDocumentTemplatesFolder();

            if (documentTemplatesFolder == null)
            {
                return null;
            }

            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // The name match ignores case; if several templates match, the first child in
            // repository order wins.
            return localContentRepository.GetChildren<IdTemplateFile>(documentTemplatesFolder.ContentLink)
                .FirstOrDefault(lf => lf.Name.Equals(templateName, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion Document Template methods

        #region Project and modules of project

        /// <summary>
        /// Return FolderData which associate with Node contain Indesign Resources  
        /// </summary>
        /// <returns></returns>
        public ContentFolder GetResourcesFolder()
        {
            // Same lookup pattern as the other child folders, for the exact name "Resources".
            IContentRepository localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            return localContentRepository.GetChildren<ContentFolder>(IndesignClouldFolder.ContentLink)
                                         .SingleOrDefault(c => c.Name == "Resources");
        }

        /// <summary>
        /// Create and return FolderData which associate with Node contain Indesign Resources
        /// </summary>
        /// <returns></returns>
        public ContentFolder CreateResourcesFolder()
        {
            // Publishes a "Resources" folder under the root. Nothing else here creates it on
            // demand.
            ContentFolder cFolder = _contentRepository.GetDefault<ContentFolder>(IndesignClouldFolder.ContentLink);

            cFolder.Name = "Resources";
            _contentRepository.Save(cFolder, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

            return cFolder;
        }

        /// <summary>
        /// Return FolderData which associate with Node contain Indesign Projects  
        /// </summary>
        /// <returns></returns>
        public ContentFolder GetProjectsFolder()
        {
            // Module files uploaded through WriteDocumentFileToAssetMedia land in this "Projects"
            // folder.
            IContentRepository localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            return localContentRepository.GetChildren<ContentFolder>(IndesignClouldFolder.ContentLink)
                                         .SingleOrDefault(c => c.Name == "Projects");
        }

        /// <summary>
        /// Create and return FolderData which associate with Node contain Indesign Projects
        /// </summary>
        /// <returns></returns>
        public ContentFolder CreateProjectsFolder()
        {
            // Called by WriteDocumentFileToAssetMedia only when the Projects lookup returns null.
            ContentFolder cFolder = _contentRepository.GetDefault<ContentFolder>(IndesignClouldFolder.ContentLink);

            cFolder.Name = "Projects";
            _contentRepository.Save(cFolder, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

            return cFolder;
        }

        /// <summary>
        /// Get all projects from CMS, each including its list of modules
        /// </summary>
        /// <returns></returns>
        public List<ProjectItemModel> GetAllProjects()
        {
            var projects = new List<ProjectItemModel>();
            // Site id is read once and passed into every composite id below, so the whole list is
            // tied to the site serving the request.
            string currentSiteId = SiteUtils.GetCurrentSiteId();

            // Projects are the IssuePage children of the issue list page. If that link is null, an
            // empty list is returned rather than null.
            var issueListPageRef = IssueUtils.GetIssueListPageLink();
            if (issueListPageRef != null)
            {
                var issueList = _contentRepository.GetChildren<IssuePage>(issueListPageRef);
                foreach (var issue in issueList)
                {
                    // Ids are built from the numeric ContentLink.ID plus the site id, so any
                    // version part is dropped. When ProjectLink is empty, both download fields
                    // become empty strings instead of null. SubModules may be null (see
                    // GetAllModulesOfProject).
                    var project = new ProjectItemModel()
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(currentSiteId, issue.ContentLink.ID.ToString(CultureInfo.InvariantCulture)),
                        Name = issue.Name,
                        DownloadFileContentId = ContentReference.IsNullOrEmpty(issue.ProjectLink) ? string.Empty : NamingUtils.CombineContentIdWithCurrentSiteId(currentSiteId, issue.ProjectLink.ID.ToString(CultureInfo.InvariantCulture)),
                        DownloadLinkUrl = ContentReference.IsNullOrEmpty(issue.ProjectLink) ? string.Empty : issue.ProjectLink.PublicUrl(),
                        IsProject = true,
                        SubModules = GetAllModulesOfProject(issue.ContentLink)
                    };

                    projects.Add(project);
                }
            }

            return projects;
        }

        /// <summary>
        /// Get the list of modules of one project from CMS
        /// </summary>
        /// <param name="projectRef"></param>
        /// <returns></returns>
        public List<ProjectItemModel> GetAllModulesOfProject(ContentReference projectRef)
        {
            // Stays null unless at least one SubjectPage child exists, so callers get null, not an
            // empty list, for a missing reference or a project without modules.
            List<ProjectItemModel> moduleParts = null;

            string currentSiteId = SiteUtils.GetCurrentSiteId();

            if (!ContentReference.IsNullOrEmpty(projectRef))
            {
                // Loads the content again through the GetContent extension even though callers
                // here already hold the IssuePage.
                var project = projectRef.GetContent();
                if (project != null)
                {
                    // Only SubjectPage children count as modules; other child types are skipped.
                    var modules = _contentRepository.GetChildren<SubjectPage>(project.ContentLink);
                    if (modules.Any())
                    {
                        moduleParts = new List<ProjectItemModel>();
                        // Built the same way as projects: site-scoped ids and empty strings when
                        // ModuleLink is empty. IsProject and SubModules are left at their
                        // defaults.
                        moduleParts.AddRange(modules.Select(m => new ProjectItemModel()
                        {
                            ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(currentSiteId, m.ContentLink.ID.ToString(CultureInfo.InvariantCulture)),
                            Name = m.Name,
                            DownloadFileContentId = ContentReference.IsNullOrEmpty(m.ModuleLink) ? string.Empty : NamingUtils.CombineContentIdWithCurrentSiteId(currentSiteId, m.ModuleLink.ID.ToString(CultureInfo.InvariantCulture)),
                            DownloadLinkUrl = ContentReference.IsNullOrEmpty(m.ModuleLink) ? string.Empty : m.ModuleLink.PublicUrl()
                        }));
                    }
                }
            }

            return moduleParts;
        }

        #endregion Project and modules of project

        #region Module and Retouch methods

        /// <summary>
        /// This function will write the input as file and create a media file with the given title in the Projects folder,
        /// then the provided title will stored in media file as Media Filename property
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="fileName"></param>
        /// <param name="mediaFile"></param>
        /// <returns></returns>
        public IdModuleFile WriteDocumentFileToAssetMedia(Stream inputStream, string fileName, IdModuleFile mediaFile = null)
        {
            // Same guard as the template writer: a null stream or empty file name returns null
            // before anything is created.
            if (inputStream == null || string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var factory = ServiceLocator.Current.GetInstance<BlobFactory>();

            if (mediaFile == null)
            {
                // New module items go to the Projects folder, which is created on first need.
                var relatedFolder = GetProjectsFolder() ?? CreateProjectsFolder();
                mediaFile = localContentRepository.GetDefault<IdModuleFile>(relatedFolder.ContentLink);
            }
            else
            {
                // Cloning is required to change a loaded item. A clone that is not an IdModuleFile
                // becomes null and the method returns null.
                mediaFile = mediaFile.CreateWritableClone() as IdModuleFile;
            }

            if (mediaFile != null)
            {
                //Updating media title
                mediaFile.Name = fileName;

                // Buffer size comes from Length, so a non-seekable stream cannot be used. The
                // stream is closed before the empty check.
                var bytes = new byte[inputStream.Length];
                int numBytes = bytes.Length;
                inputStream.CopyTo(new MemoryStream(bytes));
                inputStream.Close();

                // Empty input returns null, leaving the stored module and its name unchanged.
                if (bytes.Length == 0)  //Don't need to save file rely on write before
                    return null;

                // A new blob with the file name's extension replaces the item's binary data, then
                // Save publishes it.
                var blob = factory.CreateBlob(mediaFile.BinaryDataContainer,
                                              Path.GetExtension(fileName));
                using (Stream stream = blob.OpenWrite())
                {
                    stream.Write(bytes, 0, numBytes);
                    stream.Flush();
                }

                mediaFile.BinaryData = blob;
                localContentRepository.Save(mediaFile, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
            }

            return mediaFile;
        }

        #endregion Module and Retouch methods

        #region Library methods

        /// <summary>
        /// Library files are stored in the folder named "Page Templates"; the method and type names
        /// use "Library" for the same folder.
        /// </summary>
        public ContentFolder GetLibrariesFolder()
        {
            IContentRepository localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            return localContentRepository.GetChildren<ContentFolder>(IndesignClouldFolder.ContentLink)
                                         .SingleOrDefault(c => c.Name == "Page Templates");
        }

        /// <summary>
        /// Create and return FolderData which associate with Node contain library files
        /// </summary>
        /// <returns></returns>
        public ContentFolder CreateLibrariesFolder()
        {
            // Publishes "Page Templates" under the root; used only when GetLibrariesFolder returns
            // null.
            ContentFolder cFolder = _contentRepository.GetDefault<ContentFolder>(IndesignClouldFolder.ContentLink);
            cFolder.Name = "Page Templates";
            _contentRepository.Save(cFolder, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
            return cFolder;
        }

        /// <summary>
        /// Follows the same steps as the template writer, but the target folder is Page Templates
        /// and the item type is IdLibraryFile.
        /// </summary>
        public IdLibraryFile WriteLibraryFileToAssetMedia(Stream inputStream, string libraryName, IdLibraryFile mediaFile = null)
        {
            if (inputStream == null || string.IsNullOrEmpty(libraryName))
            {
                return null;
            }
            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var factory = ServiceLocator.Current.GetInstance<BlobFactory>();

            if (mediaFile == null)
            {
                // Folder creation happens only for a new library item, never when an existing item
                // is passed in.
                var relatedFolder = GetLibrariesFolder() ?? CreateLibrariesFolder();
                mediaFile = localContentRepository.GetDefault<IdLibraryFile>(relatedFolder.ContentLink);
            }
            else
            {
                // A clone that cannot be cast to IdLibraryFile gives null, so nothing is written
                // and null is returned.
                mediaFile = mediaFile.CreateWritableClone() as IdLibraryFile;
            }

            if (mediaFile != null)
            {
                //Updating media title
                mediaFile.Name = libraryName;

                // Reads the whole seekable stream, then closes it before checking for zero length.
                var bytes = new byte[inputStream.Length];
                int numBytes = bytes.Length;
                inputStream.CopyTo(new MemoryStream(bytes));
                inputStream.Close();

                // A zero-byte stream returns null without saving, so an earlier library upload is
                // left as it was.
                if (bytes.Length == 0)
                {
                    //Don't need to save file rely on write before
                    return null;
                }
                // Each upload writes a new blob, and the extension comes from libraryName rather
                // than from the stream.
                var blob = factory.CreateBlob(mediaFile.BinaryDataContainer,
                                              Path.GetExtension(libraryName));
                using (Stream stream = blob.OpenWrite())
                {
                    stream.Write(bytes, 0, numBytes);
                    stream.Flush();
                }

                mediaFile.BinaryData = blob;
                localContentRepository.Save(mediaFile, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
            }

            return mediaFile;
        }

        /// <summary>
        /// Get library file from Page Templates folder by name
        /// </summary>
        /// <param name="libraryName"></param>
        /// <returns></returns>
        public IdLibraryFile GetLibraryFileByName(string libraryName)
        {
            // A missing Page Templates folder returns null and is not created here.
            ContentFolder librariesFolder = GetLibrariesFolder();

            if (librariesFolder == null)
            {
                return null;
            }

            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // Matching ignores case and returns the first match when duplicate names exist.
            return localContentRepository.GetChildren<IdLibraryFile>(librariesFolder.ContentLink)
                .FirstOrDefault(lf => lf.Name.Equals(libraryName, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion Library methods

        #region Issue Print methods

        public ContentFolder GetPrintsFolder()
        {
            IContentRepository localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            // Exact, case-sensitive match on "Prints"; two such folders make SingleOrDefault
            // throw.
            return localContentRepository.GetChildren<ContentFolder>(IndesignClouldFolder.ContentLink)
                                         .SingleOrDefault(c => c.Name == "Prints");
        }

        /// <summary>
        /// Create and return FolderData which associate with Node contain Indesign Prints
        /// </summary>
        /// <returns></returns>
        public ContentFolder CreatePrintsFolder()
        {
            // Created on the first print upload via WritePrintFileToAssetMedia.
            ContentFolder cFolder = _contentRepository.GetDefault<ContentFolder>(IndesignClouldFolder.ContentLink);

            cFolder.Name = "Prints";
            _contentRepository.Save(cFolder, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

            return cFolder;
        }

        /// <summary>
        /// This function will write the input as file and create a media file with the given title in the Prints folder,
        /// then the provided title will stored in media file as Media Filename property
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="fileName"></param>
        /// <param name="issueNo"></param>
        /// <param name="publishedDate"></param>
        /// <param name="publishedMonth"></param>
        /// <param name="publishedYear"></param>
        /// <param name="mediaFile"></param>
        /// <returns></returns>
        public IdPrintFile WritePrintFileToAssetMedia(Stream inputStream, string fileName, string issueNo,
                    int publishedDate, int publishedMonth, int publishedYear, IdPrintFile mediaFile = null)
        {
            // Unlike the other writers, an issue reference string is also required.
            if (inputStream == null || string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(issueNo))
            {
                return null;
            }

            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            // issueNo is parsed as a content reference string, for example "42" or "42_7" with a
            // version part; a string that does not parse returns null.
            ContentReference issueRef;
            if (!ContentReference.TryParse(issueNo, out issueRef))
            {
                return null;
            }
            // The referenced content must be a SubjectPage. Any other type returns null before a
            // folder or blob is created.
            SubjectPage subject = localContentRepository.Get<IContent>(issueRef) as SubjectPage;
            if (subject == null)
            {
                return null;
            }

            var factory = ServiceLocator.Current.GetInstance<BlobFactory>();

            if (mediaFile == null)
            {
                // New print items go to the Prints folder, created on demand.
                var relatedFolder = GetPrintsFolder() ?? CreatePrintsFolder();
                mediaFile = localContentRepository.GetDefault<IdPrintFile>(relatedFolder.ContentLink);
            }
            else
            {
                // Updating needs a writable clone. A failed cast returns null and skips the flip
                // book.
                mediaFile = mediaFile.CreateWritableClone() as IdPrintFile;
            }

            if (mediaFile != null)
            {
                //Updating media title
                mediaFile.Name = fileName;

                // The issue link stored is the SubjectPage's own ContentLink. Together with the
                // three date parts it is set before the empty-stream check, so an empty upload
                // discards these values too.
                mediaFile.IssueNo = subject.ContentLink;
                mediaFile.PublishedDate = publishedDate;
                mediaFile.PublishedMonth = publishedMonth;
                mediaFile.PublishedYear = publishedYear;

                // Buffer length comes from the seekable stream's Length, and the stream is closed
                // before the zero-length check.
                var bytes = new byte[inputStream.Length];
                int numBytes = bytes.Length;
                inputStream.CopyTo(new MemoryStream(bytes));
                inputStream.Close();

                // Empty input returns null with nothing saved and no flip book built.
                if (bytes.Length == 0)
                {
                    //Don't need to save file rely on write before
                    return null;
                }

                // The blob extension comes from fileName, for example ".pdf" for "issue12.pdf".
                var blob = factory.CreateBlob(mediaFile.BinaryDataContainer,
                                              Path.GetExtension(fileName));
                using (Stream stream = blob.OpenWrite())
                {
                    stream.Write(bytes, 0, numBytes);
                    stream.Flush();
                }
                mediaFile.BinaryData = blob;
                // The item must be saved first so the flip book step can copy the published binary
                // from it.
                localContentRepository.Save(mediaFile, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

                // Runs synchronously inside this call, so the upload does not return until the
                // disk copy and flip book are finished. The method needs a live HttpContext.
                CreateFlippingBookForPrintFile(mediaFile);
            }

            return mediaFile;
        }

        /// <summary>
        /// Get print file from Prints folder by issue
        /// </summary>
        /// <param name="issueNoRef"></param>
        /// <returns></returns>
        public IdPrintFile GetPrintFileByIssueNo(ContentReference issueNoRef)
        {
            // Without a Prints folder the result is null rather than a new folder.
            ContentFolder printFolder = GetPrintsFolder();

            if (printFolder == null)
            {
                return null;
            }

            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // CompareToIgnoreWorkID matches the content id without its version part, so a stored
            // link "42_7" matches a request for "42". The first match wins.
            return localContentRepository.GetChildren<IdPrintFile>(printFolder.ContentLink)
                .FirstOrDefault(pf => pf.IssueNo.CompareToIgnoreWorkID(issueNoRef));
        }

        public List<IdPrintFile> GetAllPrintIssues()
        {
            // A missing Prints folder gives null, while an existing empty folder gives an empty
            // list; callers must handle both.
            ContentFolder printFolder = GetPrintsFolder();

            if (printFolder == null)
            {
                return null;
            }

            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return localContentRepository.GetChildren<IdPrintFile>(printFolder.ContentLink).ToList();
        }

        #endregion Issue Print methods

        #region Media browsers methods

        /// <summary>
        /// Get contents of media folder for displaying as list
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public List<InDesignMediaItemModel> GetMediaFiles(ContentFolder parent)
        {
            // Always returns a list, empty when parent is null or has no matching children.
            var mediaItems = new List<InDesignMediaItemModel>();

            if (parent != null)
            {
                IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

                // Loads every child type, then filters in the loop below, so skipped items are
                // still loaded.
                var children = contentRepository.GetChildren<IContent>(parent.ContentLink);
                foreach (var media in children)
                {
                    // ContentRef is the full ContentLink string, which may include a version part,
                    // unlike the site-scoped ids in the project listing.
                    var mediaItem = new InDesignMediaItemModel()
                    {
                        ContentRef = media.ContentLink.ToString(),
                        Name = media.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(media.ContentLink)
                    };

                    #region Check the type of Item
                    // Only folders and images are kept; any other media child is dropped. Folder
                    // is tested before image.
                    if (media is ContentFolder || media is ImageData)
                    {
                        if (media is ContentFolder)
                        {
                            mediaItem.ItemType = InDesignMediaItemType.Folder;
                        }
                        else
                        {
                            mediaItem.ItemType = InDesignMediaItemType.Image;
                        }

                        mediaItems.Add(mediaItem);
                    }
                    #endregion Check the type of Item
                }
            }

            return mediaItems;
        }

        /// <summary>
        /// Get contents of template folder for displaying as list
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public List<InDesignMediaItemModel> GetTemplates(ContentFolder parent)
        {
            // Same pattern as GetMediaFiles, but with a different set of accepted types.
            var mediaItems = new List<InDesignMediaItemModel>();

            if (parent != null)
            {
                IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

                var children = contentRepository.GetChildren<IContent>(parent.ContentLink);
                foreach (var media in children)
                {
                    var mediaItem = new InDesignMediaItemModel()
                    {
                        ContentRef = media.ContentLink.ToString(),
                        Name = media.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(media.ContentLink)
                    };

                    #region Check the type of Item
                    // Keeps folders, library files and template files, tested in that order, so an
                    // item that is both a folder and a file type is listed as a folder.
                    if (media is ContentFolder || media is IdLibraryFile || media is IdTemplateFile)
                    {
                        if (media is ContentFolder)
                        {
                            mediaItem.ItemType = InDesignMediaItemType.Folder;
                        }
                        else if (media is IdLibraryFile)
                        {
                            mediaItem.ItemType = InDesignMediaItemType.Library;
                        }
                        else
                        {
                            mediaItem.ItemType = InDesignMediaItemType.Template;
                        }

                        mediaItems.Add(mediaItem);
                    }
                    #endregion Check the type of Item
                }
            }

            return mediaItems;
        }

        #endregion Media browsers methods

        #region Sub methods

        /// <summary>
        /// Writes the print PDF to disk and builds a flip book beside it. Requires
        /// HttpContext.Current because the base path comes from Server.MapPath.
        /// </summary>
        private void CreateFlippingBookForPrintFile(IdPrintFile printFile)
        {
            // All processed issues share the application's ProcessedPrint directory, which is
            // created on first use.
            string processedPrintDir = System.Web.HttpContext.Current.Server.MapPath("~/ProcessedPrint");
            //Create ProcessedPrint directory if not existed
            if (!Directory.Exists(processedPrintDir))
            {
                Directory.CreateDirectory(processedPrintDir);
            }

            //Create Issue directory, removing the existing one first
            string issueDir = Path.GetFullPath(Path.Combine(processedPrintDir, printFile.IssueNo.ToString()));
            // The issue directory is named after IssueNo.ToString(), for example
            // "~/ProcessedPrint/42", and the PDF keeps the media item's Name inside it.
            // GetFullPath resolves any ".." parts before the check below.
            string pdfPath = Path.GetFullPath(Path.Combine(issueDir, printFile.Name));
            // Adds exactly one trailing separator so that a directory like "420" cannot pass as
            // being inside "42".
            string issueDirPrefix = issueDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // If the resolved PDF path is not inside the issue directory, for example a name of
            // "..\x.pdf" resolving to ProcessedPrint\x.pdf, the method returns before anything is
            // deleted or written.
            if (!pdfPath.StartsWith(issueDirPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // Earlier output for the issue is deleted recursively, so each upload replaces every
            // file from the previous flip book build.
            if (Directory.Exists(issueDir))
            {//Remove directory first
                Directory.Delete(issueDir, true);
            }
            // After the fresh directory is created, the media binary is copied to the PDF path,
            // and the flip book is built from it into the same directory, titled with the name of
            // the content IssueNo points to.
            Directory.CreateDirectory(issueDir);

            //Cache pdf file on physicall folder
            FileUtils.CopyMediaFileToPhysicalFile(pdfPath, printFile);

            //Make flipping book here
            PublishFippingBookUtils.MakeFippingBookFromPdfFile(pdfPath, issueDir,
                                    printFile.IssueNo.GetContent().Name);
        }

        #endregion Sub methods
    }
}
