/*
 * Stores InDesign-related media in the Episerver content tree, lists it for desktop, server and
 * offline clients, and streams it back to them. Each named subfolder (Prints, Documents, Document
 * Templates, Page Templates, Scripts, Filter Profiles, Resources) is found by exact name under the
 * lazily cached IndesignCloudFolder, and is created on first use when missing. Upload methods
 * follow one sequence: validate the arguments, resolve or build the target content, check the
 * caller's access level, buffer the stream into a byte array, write it to a new blob, and publish.
 * In most create paths they then attach a default security descriptor. Listing methods turn
 * readable children into client models whose ContentRef joins the current site ID with the content
 * ID. Print uploads also rebuild a flipping-book folder on disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using EPiServer;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAccess;
using EPiServer.Framework.Blobs;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Web.Routing;
using log4net;
using Newtonsoft.Json;
using PELSALIA.Framework.Common;
using PELSALIA.Framework.Models.Services;
using InDesignMediaItemType = PELSALIA.Framework.Common.InDesignMediaItemType;
using PELSALIA.Framework.Utils;
using CyveRo.Core.Configuration;
using CyveRo.Core.Extensions;
using CyveRo.Core.Utils;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using CyveRo.InDesignIntegration.Models.Pages;
using CyveRo.InDesignIntegration.Utils;

namespace CyveRo.InDesignIntegration.Repositories
{
    /// <summary>
    /// Registered as a singleton with the static Instance property as its factory member, so the
    /// container and code that reads Instance directly get the same object and therefore the same
    /// cached cloud folder.
    /// </summary>
    [ServiceConfiguration(typeof(IPrintingCloudRepository), Lifecycle = ServiceInstanceScope.Singleton, FactoryMember = "Instance")]
    public class PrintingCloudRepository : IPrintingCloudRepository
    {
        /// <summary>
        /// Cache for the root InDesign folder. Only the IndesignCloudFolder getter assigns it, and
        /// nothing in this class clears it, so the first folder found or created is reused for the
        /// life of the instance.
        /// </summary>
        private ContentFolder _indesignCloudFolder;
        /// <summary>
        /// Both repository fields are resolved once in the constructor. Several methods below also
        /// fetch a local IContentRepository from the service locator and use that one for
        /// GetDefault, GetChildren and Save.
        /// </summary>
        private IContentRepository _contentRepository;
        private IInDesignContentRepository _inDesignContentRepository;
        private static PrintingCloudRepository _instance;
        /// <summary>
        /// Guards only the lazy lookup-or-create of the cloud folder, so two concurrent first reads
        /// on the same instance do not each create a folder.
        /// </summary>
        private readonly object _folderLock = new object();
        /// <summary>
        /// Creates the instance on first read. The internal setter lets code in the same assembly
        /// substitute another instance; assigning null makes the next read build a fresh one, with
        /// an empty folder cache.
        /// </summary>
        public static PrintingCloudRepository Instance
        {
            get { return _instance ?? (_instance = new PrintingCloudRepository()); }
            internal set { _instance = value; }
        }

        /// <summary>
        /// Every Get*Folder and Create*Folder helper, and CreateFolderToAssetMedia, reads this
        /// property. The first such call in a process can therefore publish a new root folder as a
        /// side effect, even from a read-only listing.
        /// </summary>
        public ContentFolder IndesignCloudFolder
        {
            get
            {
                lock (_folderLock)
                {
                    if (_indesignCloudFolder == null)
                    {
                        // The lookup runs first. Creation happens only when no direct child of the
                        // global assets root has the configured name. The folder found or created
                        // is cached under the lock, so later reads return it without touching the
                        // repository.
                        _indesignCloudFolder = GetIndesignCloudFolder() ?? CreateIndesignCloudFolder();
                    }
                    return _indesignCloudFolder;
                }
            }
        }

        /// <summary>
        /// Both dependencies come from ServiceLocator.Current, so an instance can only be built
        /// after the Episerver container is initialized.
        /// </summary>
        public PrintingCloudRepository()
        {
            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            _inDesignContentRepository = ServiceLocator.Current.GetInstance<IInDesignContentRepository>();
        }

        #region Methods for InDesignServer

        /// <summary>
        /// Overwrites the IdTemplateFile named by templateId or, when templateId is empty or does
        /// not resolve to that type, creates a new one called templateName in the Document
        /// Templates folder. A null stream, a missing name on the create path, or missing Create or
        /// Edit rights return false with a message. An empty stream returns false with errorMessage
        /// still empty.
        /// </summary>
        public bool WriteDocumentTemplateFileToAssetMedia(Stream inputStream, string templateId, string templateName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Document template file is null";
                return false;
            }

            IdTemplateFile idTemplateFile = null;
            // A name is demanded only when there is no ID to update. When an existing file is
            // found, templateName does not rename it and is used only to pick the blob extension.
            if (String.IsNullOrEmpty(templateId))
            {
                if (String.IsNullOrEmpty(templateName))
                {
                    errorMessage = "File name is empty";
                    return false;
                }
            }
            else
            {
                // A reference that resolves to content of another type gives null here, and the
                // code then falls through to the create branch below.
                idTemplateFile = _contentRepository.Get<IContent>(new ContentReference(templateId)) as IdTemplateFile;
            }

            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();

            // Marks the create path, so the default security descriptor is added only to a newly
            // created file and not to one that already has its own access rules.
            bool isSetDefaultPermission = false;
            if (idTemplateFile == null)
            {
                // The template folder is looked up by name under the cloud folder and created if
                // missing. The permission check then runs against that folder.
                var templateFolder = GetDocumentTemplatesFolder() ?? CreateDocumentTemplatesFolder();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                // Adding a file needs Create rights on the folder. The level left in accessLevel
                // is not used further in this method.
                if (!templateFolder.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create document template file on site \"{0}\"", _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // GetDefault builds an unsaved IdTemplateFile whose parent is the template folder.
                // Nothing is stored until Save runs further down.
                idTemplateFile = repository.GetDefault<IdTemplateFile>(templateFolder.ContentLink);
                idTemplateFile.Name = templateName;
                isSetDefaultPermission = true;
            }
            else
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                // Updating needs Edit rights on the existing file itself, not on its folder.
                if (!idTemplateFile.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update document template file \"{0}\" on site \"{1}\"", idTemplateFile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // Content loaded from the repository is read-only. A writable clone is edited, and
                // Save publishes it as the new version.
                idTemplateFile = idTemplateFile.CreateWritableClone() as IdTemplateFile;
            }

            if (idTemplateFile != null)
            {
                // The whole upload is buffered. The array is sized from inputStream.Length, so the
                // stream must report a length. The MemoryStream over that fixed array cannot grow,
                // so CopyTo throws NotSupportedException if the stream yields more bytes than it
                // reported. The input stream is closed here on every path that reaches this point.
                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                // A zero-length upload stops before any blob is created, so an existing file keeps
                // its old binary data.
                if (newData.Length == 0)
                {
                    return false;
                }

                // The extension comes from templateName when it has one, otherwise .indt. For
                // example, cover.idml keeps .idml and cover becomes .indt. On the update path
                // templateName may be empty, which also yields .indt.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(templateName)) ? Path.GetExtension(templateName) : ".indt";

                // Path.GetExtension applied to a bare extension such as .indt returns it
                // unchanged. The new blob is therefore created in the file's BinaryDataContainer
                // with that extension.
                var blob = factory.CreateBlob(idTemplateFile.BinaryDataContainer, Path.GetExtension(fileExt));

                // The bytes are written and flushed before the blob is assigned to BinaryData, so
                // the published content refers to a blob that already holds the upload.
                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idTemplateFile.BinaryData = blob;
                // SaveAction.Publish makes the new version live at once. AccessLevel.NoAccess is
                // passed as the required level because the Create or Edit check above has already
                // decided whether the caller may write.
                var newTemplateContentRef = repository.Save(idTemplateFile, SaveAction.Publish, AccessLevel.NoAccess);

                // The descriptor call receives the string form of the reference that Save returned
                // for the new file.
                if (isSetDefaultPermission)
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newTemplateContentRef.ToString());
                }
            }

            return true;
        }

        /// <summary>
        /// Same flow as the template upload, but for IdScriptFile content. scriptId selects an
        /// existing script to overwrite. Otherwise a new script named scriptName is created in the
        /// Scripts folder, and a name without an extension gets .jsx. An empty stream returns false
        /// with no message.
        /// </summary>
        public bool WriteScriptFileToAssetMedia(Stream inputStream, string scriptId, string scriptName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Document template file is null";
                return false;
            }

            IdScriptFile idScriptFile = null;
            if (String.IsNullOrEmpty(scriptId))
            {
                if (String.IsNullOrEmpty(scriptName))
                {
                    errorMessage = "File name is empty";
                    return false;
                }
            }
            else
            {
                // A scriptId naming content of another type gives null and leads to the create
                // branch, which then uses scriptName.
                idScriptFile = _contentRepository.Get<IContent>(new ContentReference(scriptId)) as IdScriptFile;
            }

            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();

            bool isSetDefaultPermission = false;
            if (idScriptFile == null)
            {
                // The Scripts folder is looked up or created before its Create permission is
                // checked.
                var scriptFolder = GetScriptsFolder() ?? CreateScriptsFolder();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!scriptFolder.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create document template file on site \"{0}\"", _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                idScriptFile = repository.GetDefault<IdScriptFile>(scriptFolder.ContentLink);
                idScriptFile.Name = scriptName;
                // Only scripts created here get the default security descriptor after saving.
                isSetDefaultPermission = true;
            }
            else
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!idScriptFile.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update document template file \"{0}\" on site \"{1}\"", idScriptFile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // Overwriting works on a writable clone of the loaded script, because repository
                // content is read-only.
                idScriptFile = idScriptFile.CreateWritableClone() as IdScriptFile;
            }

            if (idScriptFile != null)
            {
                // The upload is buffered into an array of exactly inputStream.Length bytes, and
                // the stream is closed before the empty-upload check below.
                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    return false;
                }

                // The extension follows scriptName, for example run.js keeps .js, and falls back
                // to .jsx when the name has none or is empty on the update path.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(scriptName)) ? Path.GetExtension(scriptName) : ".jsx";

                var blob = factory.CreateBlob(idScriptFile.BinaryDataContainer, Path.GetExtension(fileExt));


                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idScriptFile.BinaryData = blob;
                // The script is published with no further permission check, relying on the Create
                // or Edit check made earlier.
                var newScriptContentRef = repository.Save(idScriptFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (isSetDefaultPermission)
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newScriptContentRef.ToString());
                }
            }

            return true;
        }
        #endregion

        #region Methods for client
        /// <summary>
        /// With parentLink "root" in any letter case, returns the Documents and Prints folders,
        /// each only when the caller can read it. Any other value is parsed as a content reference.
        /// If it names a ContentFolder, its readable children become items: folders get ItemType
        /// Content, IdPrintFile gets PrintPdf, IdModuleFile gets Module, and everything else is
        /// skipped.
        /// </summary>
        public List<ProjectItemModel> GetProjects(string parentLink)
        {
            var rs = new List<ProjectItemModel>();

            if (parentLink.Equals("root", StringComparison.InvariantCultureIgnoreCase))
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;

                // Listing the root can create and publish the Documents folder, and below it the
                // Prints folder, if either is missing.
                var documentFolder = GetDocumentsFolder() ?? CreateDocumentsFolder();
                if (documentFolder.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    // ContentRef is built by NamingUtils from the current site ID and the folder
                    // reference string. LinkUrl is a preview-mode URL in the master language, and
                    // ValidateTemplate is false so the resolver does not require a rendering
                    // template for the folder.
                    rs.Add(new ProjectItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), documentFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.DocumentFolder,
                        Name = documentFolder.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(documentFolder.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false }),
                        AccessLevel = (int)accessLevel
                    });
                }

                // The Prints folder is reported with ItemType FlippingBook. It uses the same
                // accessLevel variable as the Documents check above.
                var printFolder = GetPrintsFolder() ?? CreatePrintsFolder();
                if (printFolder.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    rs.Add(new ProjectItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), printFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.FlippingBook,
                        Name = printFolder.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(printFolder.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false }),
                        AccessLevel = (int)accessLevel
                    });
                }
            }
            else
            {
                // A parentLink that resolves to something other than a ContentFolder gives an
                // empty list rather than an error.
                var folder = _contentRepository.Get<IContent>(new ContentReference(parentLink)) as ContentFolder;
                if (folder != null)
                {
                    var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

                    var children = repository.GetChildren<IContent>(folder.ContentLink);

                    AccessLevel accessLevel = AccessLevel.NoAccess;
                    foreach (var content in children)
                    {
                        if (content.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                        {
                            // The model starts with the default URL from UrlResolver. Folders
                            // replace it below with a preview-mode URL. The model is built before
                            // the type checks, so items of an unlisted type are simply discarded.
                            var projectItemModel = new ProjectItemModel
                            {
                                ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), content.ContentLink.ToString()),
                                Name = content.Name,
                                LinkUrl = UrlResolver.Current.GetUrl(content.ContentLink),
                                AccessLevel = (int)accessLevel
                            };

                            // The type tests run in order: folder, print file, module file. The
                            // first match decides ItemType.
                            if (content is ContentFolder)
                            {
                                projectItemModel.ItemType = InDesignMediaItemType.Content;
                                projectItemModel.LinkUrl = UrlResolver.Current.GetUrl(content.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false });
                            }
                            else if (content is IdPrintFile)
                            {
                                projectItemModel.ItemType = InDesignMediaItemType.PrintPdf;
                            }
                            else if (content is IdModuleFile)
                            {
                                projectItemModel.ItemType = InDesignMediaItemType.Module;
                            }
                            else
                            {
                                // Readable children of any other type, such as plain media, are
                                // left out of the project list.
                                continue;
                            }

                            rs.Add(projectItemModel);
                        }
                    }
                }
            }

            return rs;
        }

        /// <summary>
        /// Lists each readable IssuePage under the configured issue list page as a project, with
        /// its readable SubjectPage children as SubModules. Returns null with a message when the
        /// page is not configured, cannot be loaded, or cannot be read. On success, AccessLevel
        /// carries the caller's level on the issue list page.
        /// </summary>
        public ProjectListModel GetAllProjects(out string errorMessage)
        {
            var result = new ProjectListModel();
            var projects = new List<ProjectItemModel>();
            var siteId = _inDesignContentRepository.GetCurrentSiteId();

            var issueListPageLink = IssueUtils.GetIssueListPageLink();
            errorMessage = String.Empty;

            // An empty or null link from IssueUtils means no issue list page is configured for
            // this site, which is handled in the else branch.
            if (!ContentReference.IsNullOrEmpty(issueListPageLink))
            {
                var issueListPage = _contentRepository.Get<IContent>(issueListPageLink);
                if (issueListPage == null)
                {
                    errorMessage = string.Format("Issue List Page isn't found on site \"{0}\"", siteId);
                    return null;
                }

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!issueListPage.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to read issues on site \"{0}\"", siteId);
                    return null;
                }

                // Stored as an int so the client receives the numeric AccessLevel value read back
                // after the permission check.
                result.AccessLevel = (int)accessLevel;

                // Only direct children typed as IssuePage are read. A separate issueAccess
                // variable holds the per-issue level, so result.AccessLevel keeps the list page's
                // level.
                var issuePages = _contentRepository.GetChildren<IssuePage>(issueListPageLink);
                AccessLevel issueAccess = AccessLevel.NoAccess;
                foreach (var issue in issuePages)
                {
                    if (issue.HasAccessLevel(AccessLevel.Read, ref issueAccess))
                    {
                        // Here ContentRef uses only the numeric ID in invariant culture, so
                        // content ID 42 becomes "42" before the site ID is combined, unlike the
                        // full reference strings used in GetProjects. The download fields stay
                        // empty when the issue has no ProjectLink.
                        var projectItemModel = new ProjectItemModel
                        {
                            ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(siteId, issue.ContentLink.ID.ToString(CultureInfo.InvariantCulture)),
                            Name = issue.Name,
                            DownloadFileContentId = ContentReference.IsNullOrEmpty(issue.ProjectLink) ? String.Empty : NamingUtils.CombineContentIdWithCurrentSiteId(siteId, issue.ProjectLink.ID.ToString(CultureInfo.InvariantCulture)),
                            DownloadLinkUrl = ContentReference.IsNullOrEmpty(issue.ProjectLink) ? String.Empty : issue.ProjectLink.PublicUrl(),
                            IsProject = true,
                            SubModules = GetAllModulesOfProject(issue.ContentLink),
                            AccessLevel = (int)issueAccess
                        };

                        projects.Add(projectItemModel);
                    }
                }
            }
            else
            {
                errorMessage = string.Format("Issue List Page isn't configured on site \"{0}\"", siteId);
                return null;
            }

            result.Projects = projects;

            return result;
        }

        /// <summary>
        /// docContentId must resolve to a SubjectPage the caller may edit. The upload replaces the
        /// page's linked IdModuleFile, or becomes a new module file in the Documents folder, and
        /// the page is then republished with ModuleLink pointing at the saved file. moduleFileLink
        /// receives that file's public URL. A null stream returns false with no message.
        /// </summary>
        public bool WriteDocumentFileToAssetMedia(Stream inputStream, string docContentId, string fileName, out string moduleFileLink, out string errorMessage)
        {
            errorMessage = String.Empty;
            moduleFileLink = String.Empty;

            if (inputStream == null)
            {
                return false;
            }

            var subjectPage = new ContentReference(docContentId).GetContent() as SubjectPage;
            if (subjectPage != null)
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!subjectPage.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update document page \"{0}\" on site \"{1}\"", docContentId, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // When no fileName is given, one is built from the page. For example, a page named
                // Intro with ID 42 gives Doc_Intro_42.indd.
                fileName = !String.IsNullOrEmpty(fileName) ? fileName : string.Format("Doc_{0}_{1}.indd", subjectPage.Name, subjectPage.ContentLink.ID);

                // If ModuleLink does not resolve to an IdModuleFile, the upload is stored as a new
                // module file rather than overwriting whatever the link points at.
                var idModuleFile = subjectPage.ModuleLink.GetContent() as IdModuleFile;

                if (idModuleFile == null)
                {
                    // A module file created on this path gets no default security descriptor,
                    // unlike the template, script and library uploads.
                    var documentFolder = GetDocumentsFolder() ?? CreateDocumentsFolder();
                    idModuleFile = _contentRepository.GetDefault<IdModuleFile>(documentFolder.ContentLink);
                }
                else
                {
                    idModuleFile = idModuleFile.CreateWritableClone() as IdModuleFile;
                }

                var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();

                if (idModuleFile != null)
                {
                    // The name is set on both paths, so updating an existing module file also
                    // renames it to fileName.
                    idModuleFile.Name = fileName;

                    // The upload is buffered by stream length and the stream is closed. A
                    // zero-length upload returns false with no message and leaves both the file
                    // and the page unchanged.
                    var newData = new byte[inputStream.Length];
                    var length = newData.Length;
                    inputStream.CopyTo(new MemoryStream(newData));
                    inputStream.Close();

                    if (newData.Length == 0)
                    {
                        return false;
                    }

                    // The extension follows fileName and defaults to .indd. The generated default
                    // name already ends in .indd.
                    var fileExt = !String.IsNullOrEmpty(Path.GetExtension(fileName)) ? Path.GetExtension(fileName) : ".indd";

                    var blob = factory.CreateBlob(idModuleFile.BinaryDataContainer, Path.GetExtension(fileExt));

                    using (var stream = blob.OpenWrite())
                    {
                        stream.Write(newData, 0, length);
                        stream.Flush();
                    }

                    idModuleFile.BinaryData = blob;
                    var moduleFileContentRef = _contentRepository.Save(idModuleFile, SaveAction.Publish, AccessLevel.NoAccess);

                    // The page is republished only after the file save returns a reference, so
                    // ModuleLink is set to content that has already been stored.
                    if (moduleFileContentRef != null)
                    {
                        // The page is cloned because loaded content is read-only. If the clone is
                        // not a SubjectPage, the page is left as it was, but moduleFileLink is
                        // still filled.
                        var newSubjectPage = subjectPage.CreateWritableClone() as SubjectPage;
                        if (newSubjectPage != null)
                        {
                            newSubjectPage.ModuleLink = moduleFileContentRef;
                            _contentRepository.Save(newSubjectPage, SaveAction.Publish, AccessLevel.NoAccess);
                        }

                        moduleFileLink = moduleFileContentRef.PublicUrl();
                    }
                    else
                    {
                        // A null reference from Save is reported as a failed write, and the page
                        // keeps its previous ModuleLink.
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
        /// Returns the Prints folder followed by every descendant folder in depth-first order.
        /// Separated holds one --- per nesting level as an indentation prefix. Example: Prints gets
        /// "", its child A "---", A's child B "------", then A's sibling C "---" again.
        /// </summary>
        public List<PrintFolderInfo> GetPrintFolders()
        {
            var lstPrintFolder = new List<PrintFolderInfo>();

            var contentRepository = ServiceLocator.Current.GetInstance<EPiServer.IContentRepository>();

            // Reading the folder list can create the Prints folder if it does not yet exist.
            var printFolder = GetPrintsFolder() ?? CreatePrintsFolder();
            var headFolderInfo = new PrintFolderInfo
            {
                ContentId = printFolder.ContentLink.ID.ToString(),
                Name = printFolder.Name,
                Separated = ""
            };
            lstPrintFolder.Add(headFolderInfo);
            var separated = "";
            var symbol = "---";
            // separated is passed by ref, so the whole recursion shares one prefix string that
            // grows and shrinks as it descends and returns.
            GetPrintFolder(ref lstPrintFolder, contentRepository, printFolder, ref separated, symbol);

            return lstPrintFolder;
        }

        /// <summary>
        /// For each child folder, the walk appends the symbol, records the entry, recurses, then
        /// removes exactly one symbol. The shared prefix is therefore back at the parent's depth
        /// before the next sibling. Only ContentFolder children are visited; files are not listed.
        /// </summary>
        private void GetPrintFolder(ref List<PrintFolderInfo> lstPrintFolder, IContentRepository contentRepository, ContentFolder folder, ref string separated, string symbol)
        {
            var ls = contentRepository.GetChildren<ContentFolder>(folder.ContentLink);
            foreach (var f in ls)
            {
                separated += symbol;
                var printFolderInfo = new PrintFolderInfo
                {
                    ContentId = f.ContentLink.ID.ToString(),
                    Name = f.Name,
                    Separated = separated
                };
                lstPrintFolder.Add(printFolderInfo);
                GetPrintFolder(ref lstPrintFolder, contentRepository, f, ref separated, symbol);
                // Drops the trailing symbol. In the example above, "------" left after B's subtree
                // becomes "---" so that C is listed at A's level.
                separated = separated.Substring(0, separated.Length - symbol.Length);
            }
        }

        /// <summary>
        /// Same depth-first listing as GetPrintFolders, rooted at the Documents folder and
        /// producing ProjectFolderInfo entries. The root entry has an empty prefix.
        /// </summary>
        public List<ProjectFolderInfo> GetDocumentFolders()
        {
            var lstDocumentFolder = new List<ProjectFolderInfo>();

            var contentRepository = ServiceLocator.Current.GetInstance<EPiServer.IContentRepository>();

            var documentFolder = GetDocumentsFolder() ?? CreateDocumentsFolder();
            var headFolderInfo = new ProjectFolderInfo
            {
                ContentId = documentFolder.ContentLink.ID.ToString(),
                Name = documentFolder.Name,
                Separated = ""
            };
            lstDocumentFolder.Add(headFolderInfo);
            var separated = "";
            var symbol = "---";
            GetDocumentFolder(ref lstDocumentFolder, contentRepository, documentFolder, ref separated, symbol);

            return lstDocumentFolder;
        }

        /// <summary>
        /// Identical recursion to GetPrintFolder: children appear directly after their parent, and
        /// the prefix is restored after each subtree.
        /// </summary>
        private void GetDocumentFolder(ref List<ProjectFolderInfo> lstDocumentFolder, IContentRepository contentRepository, ContentFolder folder, ref string separated, string symbol)
        {
            var ls = contentRepository.GetChildren<ContentFolder>(folder.ContentLink);
            foreach (var f in ls)
            {
                separated += symbol;
                var projectFolderInfo = new ProjectFolderInfo
                {
                    ContentId = f.ContentLink.ID.ToString(),
                    Name = f.Name,
                    Separated = separated
                };
                lstDocumentFolder.Add(projectFolderInfo);
                GetDocumentFolder(ref lstDocumentFolder, contentRepository, f, ref separated, symbol);
                separated = separated.Substring(0, separated.Length - symbol.Length);
            }
        }

        /// <summary>
        /// Builds a flat list of the Document Templates tree. Folder entries pass false as the last
        /// TemplateInfo argument and carry only a name and prefix. Template file entries pass true
        /// together with site, GUID, ID, URL and script fields. The first entry is the root folder
        /// with empty prefix.
        /// </summary>
        public List<TemplateInfo> GetDocumentTemplateInfo()
        {
            var lstTemplateInfo = new List<TemplateInfo>();

            var contentRepository = ServiceLocator.Current.GetInstance<EPiServer.IContentRepository>();

            var documentTemplateFolder = GetDocumentTemplatesFolder() ?? CreateDocumentTemplatesFolder();

            var separated = "";
            var symbol = "---";
            var templateInfo = new TemplateInfo("", "", "", documentTemplateFolder.Name, "", "", "", "", "", false);
            lstTemplateInfo.Add(templateInfo);
            // The prefix starts at one symbol before recursing. Files directly in the root
            // therefore get "---"; a subfolder there gets "---" for its own entry and "------" for
            // the files inside it.
            separated += symbol;
            GetDocumentTemplateInfo(ref lstTemplateInfo, contentRepository, documentTemplateFolder, ref separated, symbol);

            return lstTemplateInfo;
        }

        /// <summary>
        /// Lists a folder's template files before its subfolders. Within each folder, files appear
        /// first and are followed by each subfolder's entry and contents. MediaData children that
        /// are not IdTemplateFile are ignored.
        /// </summary>
        private void GetDocumentTemplateInfo(ref List<TemplateInfo> lstTemplateInfo, IContentRepository contentRepository, ContentFolder folder, ref string separated, string symbol)
        {
            var ls = contentRepository.GetChildren<MediaData>(folder.ContentLink);
            foreach (var f in ls)
            {
                var templateFile = f as IdTemplateFile;
                if (templateFile != null)
                {
                    // The site ID is fetched from the locator for each template file and becomes
                    // the first TemplateInfo argument.
                    var currentSiteId = ServiceLocator.Current.GetInstance<IInDesignContentRepository>().GetCurrentSiteId();
                    var templateGuid = templateFile.ContentGuid.ToString();
                    var templateContentId = templateFile.ContentLink.ID.ToString();
                    var templateName = templateFile.Name;
                    var templateUrl = templateFile.ContentLink.PublicUrl();
                    
                    var scriptId = "";
                    var scriptName = "";
                    var scriptUrl = "";

                    // RunningScriptNameFromInDesignServer packs three values separated by "#.#.":
                    // script ID, name and URL. For example, "12#.#.run.jsx#.#./media/run.jsx"
                    // splits into "12", "run.jsx" and "/media/run.jsx".
                    if (!string.IsNullOrEmpty(templateFile.RunningScriptNameFromInDesignServer))
                    {
                        var serverScripts = templateFile.RunningScriptNameFromInDesignServer.Split(new string[] { "#.#." }, StringSplitOptions.None);
                        // Any other number of parts leaves all three script fields empty. This
                        // covers a value with no separator, a value with only one separator such
                        // as "12#.#.run.jsx", or a value with extra separators.
                        if (serverScripts != null && serverScripts.Length == 3)
                        {
                            scriptId = serverScripts[0];
                            scriptName = serverScripts[1];
                            scriptUrl = serverScripts[2];
                        }
                    }

                    var templateInfo = new TemplateInfo(currentSiteId, templateGuid, templateContentId, templateName, separated, templateUrl, scriptId, scriptName, scriptUrl, true);

                    // Contains uses TemplateInfo's own equality, so a file entry equal to one
                    // already listed is not added twice. Folder entries below are added without
                    // this check.
                    if (!lstTemplateInfo.Contains(templateInfo))
                    {
                        lstTemplateInfo.Add(templateInfo);
                    }
                }
            }
            // Subfolders are fetched in a second GetChildren call, which is what places them after
            // the files of the same folder.
            var fs = contentRepository.GetChildren<ContentFolder>(folder.ContentLink);
            foreach (var f in fs)
            {
                // The folder entry takes the current prefix. The prefix then grows by one symbol
                // for the folder's contents and shrinks again once the recursive call returns.
                var templateInfo = new TemplateInfo("", "", "", f.Name, separated, "", "", "", "", false);
                lstTemplateInfo.Add(templateInfo);
                separated += symbol;
                GetDocumentTemplateInfo(ref lstTemplateInfo, contentRepository, f, ref separated, symbol);
                separated = separated.Substring(0, separated.Length - symbol.Length);
            }
        }

        /// <summary>
        /// Same flow as the template upload, but for IdLibraryFile content in the Page Templates
        /// folder. templateId selects an existing library file to overwrite; otherwise a new one
        /// named libraryName is created. Names without an extension get .indl, and an empty stream
        /// returns false with no message.
        /// </summary>
        public bool WriteLibraryFileToAssetMedia(Stream inputStream, string templateId, string libraryName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Page template file is null";
                return false;
            }

            IdLibraryFile idLibraryFile = null;
            if (String.IsNullOrEmpty(templateId))
            {
                if (String.IsNullOrEmpty(libraryName))
                {
                    errorMessage = "File name is empty";
                    return false;
                }
            }
            else
            {
                // A templateId naming content of another type gives null and leads to creating a
                // new library file named libraryName.
                idLibraryFile = _contentRepository.Get<IContent>(new ContentReference(templateId)) as IdLibraryFile;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();

            bool isSetDefaultPermission = false;
            if (idLibraryFile == null)
            {
                // The library folder is the one named "Page Templates" under the cloud folder,
                // created when missing.
                var libraryFolder = GetLibrariesFolder() ?? CreateLibrariesFolder();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!libraryFolder.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create page template file on site \"{0}\"", _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                idLibraryFile = _contentRepository.GetDefault<IdLibraryFile>(libraryFolder.ContentLink);
                idLibraryFile.Name = libraryName;
                // Only library files created here receive the default security descriptor.
                isSetDefaultPermission = true;
            }
            else
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!idLibraryFile.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update page template file \"{0}\" on site \"{1}\"", idLibraryFile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // Existing library files are edited through a writable clone, since loaded content
                // is read-only.
                idLibraryFile = idLibraryFile.CreateWritableClone() as IdLibraryFile;
            }

            if (idLibraryFile != null)
            {
                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    return false;
                }

                // The extension follows libraryName, for example page.indl keeps .indl, and
                // defaults to .indl when the name has none.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(libraryName)) ? Path.GetExtension(libraryName) : ".indl";

                var blob = factory.CreateBlob(idLibraryFile.BinaryDataContainer, Path.GetExtension(fileExt));


                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idLibraryFile.BinaryData = blob;
                // Saved with the field repository, unlike the template and script uploads, which
                // use a locally resolved one.
                var newLibraryContentRef = _contentRepository.Save(idLibraryFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (isSetDefaultPermission)
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newLibraryContentRef.ToString());
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the print file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="issueNo">The contentId of issue</param>
        /// <param name="errMessage">The error message.</param>
        /// <returns></returns>
        public bool WritePrintFileToAssetMedia(Stream inputStream, string fileName, string issueNo, out string errMessage)
        {
            errMessage = String.Empty;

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

            // The checks above reject a null stream, an empty file name and an empty issue ID,
            // each with its own message, before any repository access.
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

            // issueNo is parsed as a content reference. The content it names must be a
            // SubjectPage, which is checked a few lines below.
            var issueContentRef = new ContentReference(issueNo);

            // Searches the Prints folder for a print file whose IssueNo matches this reference,
            // ignoring the version part. When one is found, it is overwritten instead of a second
            // print file being created for the same page.
            var printFile = GetPrintFileByIssueNo(issueContentRef);

            var subjectPage = repository.Get<IContent>(issueContentRef) as SubjectPage;
            if (subjectPage == null)
            {
                errMessage = string.Format("The type of document content \"{0}\" at site \"{1}\" is invalid", issueNo, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }

            AccessLevel accessLevel = AccessLevel.NoAccess;
            // Replacing the print file needs Edit rights on the subject page, not on the Prints
            // folder or the existing print file.
            if (!subjectPage.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
            {
                errMessage = string.Format("You don't have permission to update print pdf file for content \"{0}\" on site \"{1}\"", issueNo, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();
            if (printFile == null)
            {
                // A new print file goes into the Prints folder, created if needed, and receives no
                // default security descriptor on this path.
                var printFolder = GetPrintsFolder() ?? CreatePrintsFolder();
                printFile = repository.GetDefault<IdPrintFile>(printFolder.ContentLink);
            }
            else
            {
                printFile = printFile.CreateWritableClone() as IdPrintFile;
            }

            if (printFile != null)
            {
                // IssueNo links the file back to the subject page, which is how
                // GetPrintFileByIssueNo finds it on the next upload. The publish time is stored as
                // six separate fields read from the server's local clock.
                printFile.Name = fileName;
                printFile.IssueNo = subjectPage.ContentLink;
                printFile.PublishedYear = DateTime.Now.Year;
                printFile.PublishedMonth = DateTime.Now.Month;
                printFile.PublishedDay = DateTime.Now.Day;
                printFile.PublishedHour = DateTime.Now.Hour;
                printFile.PublishedMinute = DateTime.Now.Minute;
                printFile.PublishedSecond = DateTime.Now.Second;

                // The upload is buffered by stream length and the stream is closed. An empty
                // upload returns false with no message, after the name and time fields have been
                // set on the unsaved object only.
                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    return false;
                }

                // The extension follows fileName and defaults to .pdf when the name has none.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(fileName)) ? Path.GetExtension(fileName) : ".pdf";

                var blob = factory.CreateBlob(printFile.BinaryDataContainer, Path.GetExtension(fileExt));

                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                printFile.BinaryData = blob;
                repository.Save(printFile, SaveAction.Publish, AccessLevel.NoAccess);

                // After publishing, the print file's PDF is written to disk and turned into a
                // flipping book. Failures in that step are not caught here and propagate to the
                // caller.
                CreateFlippingBookForPrintFile(printFile);
            }
            return true;
        }
        #endregion

        #region Methods for Media

        /// <summary>
        /// Returns the readable images (ImageData) directly inside the folder named by parentLink.
        /// Subfolders and other media are skipped. A reference that is not a ContentFolder yields
        /// an empty list, and there is no "root" keyword in this method.
        /// </summary>
        public List<ImageMediaItemModel> GetMediaFiles(string parentLink)
        {
            var mediaList = new List<ImageMediaItemModel>();

            var folder = _contentRepository.Get<IContent>(new ContentReference(parentLink)) as ContentFolder;
            if (folder != null)
            {
                var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

                var children = repository.GetChildren<IContent>(folder.ContentLink);

                AccessLevel accessLevel = AccessLevel.NoAccess;
                foreach (var content in children)
                {
                    if (content is ImageData && content.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                    {
                        var imageData = content as ImageData;

                        // Thumbnail and preview URLs are derived from the image's GUID and
                        // last-changed time. They therefore differ after every change to the
                        // image.
                        var imageMediaItemModel = new ImageMediaItemModel
                        {
                            ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), content.ContentLink.ToString()),
                            Name = content.Name,
                            ItemType = InDesignMediaItemType.File,
                            LinkUrl = UrlResolver.Current.GetUrl(content.ContentLink),
                            Author = imageData.CreatedBy,
                            CreatedDate = imageData.Created,
                            UpdatedDate = imageData.Changed,
                            ThumbnailLinkUrl = MakeThumbnailUrl(imageData),
                            PreviewUrl = MakePreviewUrl(imageData),
                            AccessLevel = (int)accessLevel
                        };

                        mediaList.Add(imageMediaItemModel);
                    }
                }
            }

            return mediaList;
        }

        /// <summary>
        /// With parentLink "root" in any letter case, returns a single entry for the site's global
        /// assets root if it is readable. Otherwise returns the readable ContentFolder children of
        /// the given folder. Files are never included in this listing.
        /// </summary>
        public List<BaseMediaModel> GetMediaFolders(string parentLink)
        {
            var mediaFolders = new List<BaseMediaModel>();

            if (parentLink.Equals("root", StringComparison.InvariantCultureIgnoreCase))
            {
                var repo = ServiceLocator.Current.GetInstance<IContentRepository>();
                var rootFolder = repo.Get<ContentFolder>(SiteDefinition.Current.GlobalAssetsRoot);
                AccessLevel accessLevel = AccessLevel.NoAccess;
                // The root entry's name is prefixed with the site ID in brackets. For example,
                // site "S1" with a root folder "Assets" gives "[S1] Assets". LinkUrl is left
                // empty.
                if (rootFolder.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    mediaFolders.Add(new BaseMediaModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), rootFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.Content,
                        Name = string.Format("[{0}] {1}", _inDesignContentRepository.GetCurrentSiteId(), rootFolder.Name),
                        LinkUrl = String.Empty,
                        AccessLevel = (int)accessLevel
                    });
                }
            }
            else
            {
                var folder = _contentRepository.Get<IContent>(new ContentReference(parentLink)) as ContentFolder;
                if (folder != null)
                {
                    var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

                    var children = repository.GetChildren<IContent>(folder.ContentLink);

                    AccessLevel accessLevel = AccessLevel.NoAccess;
                    foreach (var content in children)
                    {
                        // The type test runs before HasAccessLevel, so permissions are evaluated
                        // only for folders.
                        if (content is ContentFolder && content.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                        {
                            var folderItemModel = new BaseMediaModel
                            {
                                ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), content.ContentLink.ToString()),
                                Name = content.Name,
                                AccessLevel = (int)accessLevel,
                                ItemType = InDesignMediaItemType.Content
                            };

                            mediaFolders.Add(folderItemModel);
                        }
                    }
                }
            }

            return mediaFolders;
        }

        /// <summary>
        /// With parentLink "root" in any letter case, returns the readable Document Templates,
        /// Filter Profiles, Page Templates and Scripts folders in that order. Any missing folder is
        /// created on the way. Otherwise the readable children of the given folder are mapped to
        /// template item types, and unlisted types are skipped.
        /// </summary>
        public List<MediaItemModel> GetTemplates(string parentLink)
        {
            var rs = new List<MediaItemModel>();

            if (parentLink.Equals("root", StringComparison.InvariantCultureIgnoreCase))
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;

                var documentTemplatesFolder = GetDocumentTemplatesFolder() ?? CreateDocumentTemplatesFolder();
                if (documentTemplatesFolder.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    rs.Add(new MediaItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), documentTemplatesFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.DocumentTemplateFolder,
                        Name = documentTemplatesFolder.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(documentTemplatesFolder.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false }),
                        AccessLevel = (int)accessLevel
                    });
                }

                // Profiles live in the folder named "Filter Profiles", which is reported with
                // ItemType ProfileFolder.
                var profilesFolder = GetProfilesFolder() ?? CreateProfilesFolder();
                if (profilesFolder.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    rs.Add(new MediaItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), profilesFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.ProfileFolder,
                        Name = profilesFolder.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(profilesFolder.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false }),
                        AccessLevel = (int)accessLevel
                    });
                }

                // Library files live in the folder named "Page Templates", which is reported with
                // ItemType PageTemplateFolder.
                var libraryFolder = GetLibrariesFolder() ?? CreateLibrariesFolder();
                if (libraryFolder.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    rs.Add(new MediaItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), libraryFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.PageTemplateFolder,
                        Name = libraryFolder.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(libraryFolder.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false }),
                        AccessLevel = (int)accessLevel
                    });
                }

                var scriptFolder = GetScriptsFolder() ?? CreateScriptsFolder();
                if (scriptFolder.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    rs.Add(new MediaItemModel
                    {
                        ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), scriptFolder.ContentLink.ToString()),
                        ItemType = InDesignMediaItemType.ScriptFolder,
                        Name = scriptFolder.Name,
                        LinkUrl = UrlResolver.Current.GetUrl(scriptFolder.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false }),
                        AccessLevel = (int)accessLevel
                    });
                }
            }
            else
            {
                var folder = _contentRepository.Get<IContent>(new ContentReference(parentLink)) as ContentFolder;
                if (folder != null)
                {
                    var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

                    var children = repository.GetChildren<IContent>(folder.ContentLink);

                    AccessLevel accessLevel = AccessLevel.NoAccess;
                    foreach (var content in children)
                    {
                        if (content.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                        {
                            // The default URL is set first; folders replace it below with a
                            // preview-mode URL in the master language.
                            var templateItemModel = new MediaItemModel
                            {
                                ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), content.ContentLink.ToString()),
                                Name = content.Name,
                                LinkUrl = UrlResolver.Current.GetUrl(content.ContentLink),
                                AccessLevel = (int)accessLevel
                            };

                            if (content is ContentFolder)
                            {
                                templateItemModel.ItemType = InDesignMediaItemType.Content;
                                templateItemModel.LinkUrl = UrlResolver.Current.GetUrl(content.ContentLink, LanguageUtils.GetMasterLanguage(), new VirtualPathArguments { ContextMode = ContextMode.Preview, ValidateTemplate = false });
                            }
                            else if (content is IdLibraryFile)
                            {
                                templateItemModel.ItemType = InDesignMediaItemType.PageTemplateFile;
                            }
                            else if (content is IdTemplateFile)
                            {
                                templateItemModel.ItemType = InDesignMediaItemType.DocumentTemplateFile;
                                // AttachScriptID is the site ID combined with the template's
                                // RunningScriptNameFromInDesignDesktop value as stored, without
                                // the splitting used for the server-side script value.
                                templateItemModel.AttachScriptID = NamingUtils.CombineContentIdWithCurrentSiteId(_inDesignContentRepository.GetCurrentSiteId(), ((IdTemplateFile)content).RunningScriptNameFromInDesignDesktop);
                            }
                            else if (content is IdScriptFile)
                            {
                                templateItemModel.ItemType = InDesignMediaItemType.ScriptFile;
                            }
                            else if (content is IdProfileFile)
                            {
                                templateItemModel.ItemType = InDesignMediaItemType.ProfileFile;
                            }
                            else
                            {
                                continue;
                            }

                            rs.Add(templateItemModel);
                        }
                    }
                }
            }

            return rs;
        }

        #endregion

        #region Get Stream

        /// <summary>
        /// Opens the blob of any MediaData the caller can read. On success, outputStream is an open
        /// read stream that the caller owns and must dispose. Non-media content, missing Read
        /// rights, or null BinaryData return false with a message and a null stream.
        /// </summary>
        public bool GetMediaFileStream(string contentId, out Stream outputStream, out string errorMessage)
        {
            outputStream = null;
            errorMessage = String.Empty;

            if (_contentRepository.Get<IContent>(new ContentReference(contentId)) is MediaData mediaData)
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!mediaData.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    errorMessage = string.Format("Access denied to media file \"{0}\" on site \"{1}\"", contentId, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                if (mediaData.BinaryData == null)
                {
                    errorMessage = string.Format("Binary data of content \"{0}\" at site \"{1}\" is null", contentId, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                outputStream = mediaData.BinaryData.OpenRead();
            }
            else
            {
                errorMessage = string.Format("Type of content \"{0}\" at site \"{1}\" isn't media file", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks as GetMediaFileStream, but only for ImageData, and it opens the Thumbnail
        /// blob instead of the main binary. A null thumbnail returns false with a message.
        /// </summary>
        public bool GetThumbnailStreamOfMediaFile(string contentId, out Stream outputStream, out string errorMessage)
        {
            outputStream = null;
            errorMessage = String.Empty;

            if (_contentRepository.Get<IContent>(new ContentReference(contentId)) is ImageData imageData)
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!imageData.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                {
                    errorMessage = string.Format("Access denied to media file \"{0}\" on site \"{1}\"", contentId, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                if (imageData.Thumbnail == null)
                {
                    errorMessage = string.Format("Binary data of content \"{0}\" at site \"{1}\" is null", contentId, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // Exceptions from opening the thumbnail are logged through log4net and returned as
                // errorMessage instead of propagating to the caller.
                try
                {
                    outputStream = imageData.Thumbnail.OpenRead();
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(typeof(PrintingCloudRepository)).Error(e);
                    errorMessage = e.Message;
                    return false;
                }
            }
            else
            {
                errorMessage = string.Format("Type of content \"{0}\" at site \"{1}\" isn't image media file", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the ImageData itself, not a stream, after the same type, Read permission and
        /// binary checks. On failure it returns null with a message.
        /// </summary>
        public ImageData GetPreviewStreamOfMediaFile(string contentId, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (!(_contentRepository.Get<IContent>(new ContentReference(contentId)) is ImageData imageData))
            {
                errorMessage = string.Format("Type of content \"{0}\" at site \"{1}\" isn't image media file", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return null;
            }

            AccessLevel accessLevel = AccessLevel.NoAccess;
            if (!imageData.HasAccessLevel(AccessLevel.Read, ref accessLevel))
            {
                errorMessage = string.Format("Access denied to media file \"{0}\" on site \"{1}\"", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return null;
            }

            if (imageData.BinaryData == null)
            {
                errorMessage = string.Format("Binary data of content \"{0}\" at site \"{1}\" is null", contentId, _inDesignContentRepository.GetCurrentSiteId());
                return null;
            }

            return imageData;
        }

        #endregion

        #region Get Folder

        /// <summary>
        /// Searches only direct children of the site's global assets root for a folder whose name
        /// equals AppConfig.Instance.CmsIndesignCloudFolder. Returns null when there is none;
        /// SingleOrDefault throws if two such children share that name.
        /// </summary>
        private ContentFolder GetIndesignCloudFolder()
        {
            var globalAsset = SiteDefinition.Current.GlobalAssetsRoot;
            var config = AppConfig.Instance;
            return _contentRepository.GetChildren<ContentFolder>(globalAsset).SingleOrDefault(c => c.Name == config.CmsIndesignCloudFolder);
        }

        /// <summary>
        /// Like the other Get helpers, reads IndesignCloudFolder, which may itself create the root
        /// folder, then matches a direct child by exact, case-sensitive name. SingleOrDefault
        /// throws if two children share the name.
        /// </summary>
        private ContentFolder GetPrintsFolder()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.GetChildren<ContentFolder>(IndesignCloudFolder.ContentLink).SingleOrDefault(c => c.Name == "Prints");
        }

        /// <summary>
        /// The Create helpers publish a new folder under the cloud folder and return the object
        /// passed to Save. They do not check for an existing folder, and every caller reaches them
        /// only through "Get() ?? Create()" after the lookup returned null.
        /// </summary>
        private ContentFolder CreatePrintsFolder()
        {
            var rs = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            rs.Name = "Prints";
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        /// <summary>
        /// Creates the root InDesign folder directly under the global assets root, named from
        /// configuration. It is reached only from the IndesignCloudFolder getter, while _folderLock
        /// is held.
        /// </summary>
        private ContentFolder CreateIndesignCloudFolder()
        {
            var globalAsset = SiteDefinition.Current.GlobalAssetsRoot;
            var config = AppConfig.Instance;

            var rs = _contentRepository.GetDefault<ContentFolder>(globalAsset);
            rs.Name = config.CmsIndesignCloudFolder;
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        /// <summary>
        /// Library files are kept in the folder named "Page Templates".
        /// </summary>
        private ContentFolder GetLibrariesFolder()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.GetChildren<ContentFolder>(IndesignCloudFolder.ContentLink).SingleOrDefault(c => c.Name == "Page Templates");
        }

        private ContentFolder CreateLibrariesFolder()
        {
            var rs = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            rs.Name = "Page Templates";
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        private ContentFolder GetResourcesFolder()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.GetChildren<ContentFolder>(IndesignCloudFolder.ContentLink).SingleOrDefault(c => c.Name == "Resources");
        }

        private ContentFolder CreateResourcesFolder()
        {
            var rs = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            rs.Name = "Resources";
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        /// <summary>
        /// Documents holds module files created by WriteDocumentFileToAssetMedia and is the root of
        /// GetDocumentFolders.
        /// </summary>
        private ContentFolder GetDocumentsFolder()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.GetChildren<ContentFolder>(IndesignCloudFolder.ContentLink).SingleOrDefault(c => c.Name == "Documents");
        }

        private ContentFolder CreateDocumentsFolder()
        {
            var rs = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            rs.Name = "Documents";
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        /// <summary>
        /// Document Templates holds IdTemplateFile items and is the root of
        /// GetDocumentTemplateInfo.
        /// </summary>
        private ContentFolder GetDocumentTemplatesFolder()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.GetChildren<ContentFolder>(IndesignCloudFolder.ContentLink).SingleOrDefault(c => c.Name == "Document Templates");
        }

        private ContentFolder CreateDocumentTemplatesFolder()
        {
            var rs = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            rs.Name = "Document Templates";
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        private ContentFolder GetScriptsFolder()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.GetChildren<ContentFolder>(IndesignCloudFolder.ContentLink).SingleOrDefault(c => c.Name == "Scripts");
        }

        private ContentFolder CreateScriptsFolder()
        {
            var rs = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            rs.Name = "Scripts";
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        /// <summary>
        /// Filter Profiles is the folder GetTemplates lists for IdProfileFile items.
        /// </summary>
        private ContentFolder GetProfilesFolder()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            return repository.GetChildren<ContentFolder>(IndesignCloudFolder.ContentLink).SingleOrDefault(c => c.Name == "Filter Profiles");
        }

        private ContentFolder CreateProfilesFolder()
        {
            var rs = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            rs.Name = "Filter Profiles";
            _contentRepository.Save(rs, SaveAction.Publish, AccessLevel.NoAccess);

            return rs;
        }

        /// <summary>
        /// Unlike the other callers, this uses only GetPrintsFolder and returns null when the
        /// Prints folder does not exist, without creating it. Only direct children typed
        /// IdPrintFile with a non-empty IssueNo are compared, and the first match is returned.
        /// </summary>
        private IdPrintFile GetPrintFileByIssueNo(ContentReference issueNoRef)
        {
            var printFolder = GetPrintsFolder();
            if (printFolder == null)
            {
                return null;
            }

            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var printFile = repository.GetChildren<IdPrintFile>(printFolder.ContentLink).FirstOrDefault(pf => !ContentReference.IsNullOrEmpty(pf.IssueNo) && pf.IssueNo.CompareToIgnoreWorkID(issueNoRef));
            return printFile;
        }

        /// <summary>
        /// Rebuilds the on-disk flipping book for one print file under ~/ProcessedPrint/&lt;content
        /// ID&gt;. Any earlier output for that ID is deleted first, the PDF is copied in, and the
        /// conversion utility then writes into the same folder.
        /// </summary>
        private void CreateFlippingBookForPrintFile(IdPrintFile printFile)
        {
            // MapPath goes through HttpContext.Current, so this method can only run inside a web
            // request.
            var flippingbookFolder = HttpContext.Current.Server.MapPath("~/ProcessedPrint");
            if (!Directory.Exists(flippingbookFolder))
            {
                Directory.CreateDirectory(flippingbookFolder);
            }

            var folderForContent = Path.Combine(flippingbookFolder, printFile.ContentLink.ID.ToString());
            // Deleting recursively and recreating the folder removes every file left by an earlier
            // conversion of the same print file.
            if (Directory.Exists(folderForContent))
            {
                Directory.Delete(folderForContent, true);
            }
            Directory.CreateDirectory(folderForContent);

            // Path.GetFileName keeps only the last path segment of the content name, so a name
            // like "issues/42.pdf" is copied as "42.pdf".
            var mediaFilePath = Path.Combine(folderForContent, Path.GetFileName(printFile.Name));
            FileUtils.CopyMediaFileToPhysicalFile(mediaFilePath, printFile);

            PublishFippingBookUtils.MakeFippingBookFromPdfFile(mediaFilePath, folderForContent, printFile.Name);
        }

        #endregion

        #region Private method

        /// <summary>
        /// Lists the readable SubjectPage children of a project page. ContentRef and
        /// DownloadFileContentId use numeric IDs combined with the site ID, and the download fields
        /// are empty when a page has no ModuleLink. An empty reference or content that cannot be
        /// loaded gives an empty list.
        /// </summary>
        private List<ProjectItemModel> GetAllModulesOfProject(ContentReference projectRef)
        {
            var rs = new List<ProjectItemModel>();

            var siteId = _inDesignContentRepository.GetCurrentSiteId();
            if (!ContentReference.IsNullOrEmpty(projectRef))
            {
                var projectContent = projectRef.GetContent();
                if (projectContent != null)
                {
                    var subjectPages = _contentRepository.GetChildren<SubjectPage>(projectContent.ContentLink);
                    AccessLevel accessLevel = AccessLevel.NoAccess;
                    foreach (var item in subjectPages)
                    {
                        if (item.HasAccessLevel(AccessLevel.Read, ref accessLevel))
                        {
                            var projectItemModel = new ProjectItemModel()
                            {
                                ContentRef = NamingUtils.CombineContentIdWithCurrentSiteId(siteId, item.ContentLink.ID.ToString(CultureInfo.InvariantCulture)),
                                Name = item.Name,
                                DownloadFileContentId = ContentReference.IsNullOrEmpty(item.ModuleLink) ? String.Empty : NamingUtils.CombineContentIdWithCurrentSiteId(siteId, item.ModuleLink.ID.ToString(CultureInfo.InvariantCulture)),
                                DownloadLinkUrl = ContentReference.IsNullOrEmpty(item.ModuleLink) ? String.Empty : item.ModuleLink.PublicUrl(),
                                AccessLevel = (int)accessLevel
                            };

                            rs.Add(projectItemModel);
                        }
                    }
                }
            }

            return rs;
        }

        private String MakeThumbnailUrl(ImageData imageData)
        {
            // The GUID's dashes become underscores, and the last-changed time is appended in the
            // format year_month_day_hour_minute_second, all joined with underscores, under
            // /thumbnails/.
            return String.Format("/thumbnails/{0}_{1}", imageData.ContentGuid.ToString().Replace('-', '_'), imageData.Changed.ToString("yyyy_MM_dd_HH_mm_ss"));
        }

        private String MakePreviewUrl(ImageData imageData)
        {
            // Same naming scheme as MakeThumbnailUrl, but under /preview/.
            return String.Format("/preview/{0}_{1}", imageData.ContentGuid.ToString().Replace('-', '_'), imageData.Changed.ToString("yyyy_MM_dd_HH_mm_ss"));
        }

        #endregion

        #region Methods for offline client

        /// <summary>
        /// Creates a folder in asset media.
        /// </summary>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreateFolderToAssetMedia(string parentId, string folderName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (string.IsNullOrEmpty(parentId))
            {
                errorMessage = "ParentId is empty";
                return false;
            }

            if (string.IsNullOrEmpty(folderName))
            {
                errorMessage = "Folder name is empty";
                return false;
            }

            // The new folder is built with the cloud folder as its parent and is moved under
            // parentId below, only after that ID has been checked.
            var folder = _contentRepository.GetDefault<ContentFolder>(IndesignCloudFolder.ContentLink);
            folder.Name = folderName;

            int id = 0;
            // Only parse success is required here; the other create methods in this region also
            // require the number to be greater than zero. A non-numeric parentId falls through to
            // the "invalid" message at the end.
            if (int.TryParse(parentId, out id))
            {
                var parentRefId = new ContentReference(id);

                // Loading the parent as ContentFolder comes first, and a parent whose IsDeleted
                // flag is set is refused before any permission check.
                if (_contentRepository.Get<ContentFolder>(parentRefId).IsDeleted)
                {
                    errorMessage = "Parent folder was deleted";
                    return false;
                }

                var parentContent = parentRefId.GetContent();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                // Creating a folder needs Create rights on the parent. The message includes the
                // parent's name and the site ID.
                if (!parentContent.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create folder \"{0}\" in folder \"{1}\" on site \"{2}\"", folderName, parentContent.Name, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                folder.ParentLink = parentRefId;

                // Names are compared after ToUpper, so "Reports" and "REPORTS" count as the same
                // folder and the second create is refused.
                var children = _contentRepository.GetChildren<ContentFolder>(parentRefId).Where(c => c.Name.ToUpper().Equals(folderName.ToUpper()));
                if (children != null && children.Count() > 0)
                {
                    errorMessage = string.Format("Folder \"{0}\" existed", folderName);
                    return false;
                }

                // The folder is published, and success is decided by Save returning a non-empty
                // reference. No default security descriptor is added to new folders.
                var result = _contentRepository.Save(folder, SaveAction.Publish, AccessLevel.NoAccess);
                if (!ContentReference.IsNullOrEmpty(result))
                {
                    return true;
                }

                errorMessage = "Saving folder to database fail";
                return false;
            }

            errorMessage = string.Format("ParentId is invalid parentId = {0}", parentId);
            return false;
        }

        /// <summary>
        /// Deletes the folder from asset media.
        /// </summary>
        /// <param name="contentId">The folder Id.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool DeleteFolderFromAssetMedia(string contentId, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (string.IsNullOrEmpty(contentId))
            {
                errorMessage = "Folder Id is empty";
                return false;
            }

            int id = 0;
            // A failed parse leaves id at 0. Values such as "abc", "0" or "-3" all end at the
            // "invalid" message.
            int.TryParse(contentId, out id);
            if (id > 0)
            {
                var contentRef = new ContentReference(id);

                var content = _contentRepository.Get<IContent>(contentRef);

                AccessLevel accessLevel = AccessLevel.NoAccess;
                // Deletion needs Delete rights on the content itself. The ID is not checked to be
                // a folder.
                if (!content.HasAccessLevel(AccessLevel.Delete, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to delete folder \"{0}\" on site \"{1}\"", contentId, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // Delete removes the content permanently rather than moving it to the wastebasket.
                // The true argument is the force flag.
                _contentRepository.Delete(contentRef, true);

                return true;
            }

            errorMessage = string.Format("Folder Id is invalid folderId = {0}", contentId);
            return false;
        }

        /// <summary>
        /// Writes the document template file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="documentTemplateName">Name of the document template.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreateDocumentTemplateFileToAssetMedia(Stream inputStream, string parentId, string documentTemplateName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Document template file is null";
                return false;
            }

            if (string.IsNullOrEmpty(parentId))
            {
                errorMessage = "ParentId is empty";
                return false;
            }

            if (string.IsNullOrEmpty(documentTemplateName))
            {
                errorMessage = "File name is empty";
                return false;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();

            int id = 0;
            // parentId must parse to a positive int. "12" is accepted, while "0", "-3" and "x12"
            // all produce the "invalid" message.
            if (int.TryParse(parentId, out id) && id > 0)
            {
                var parentRefId = new ContentReference(id);

                if (_contentRepository.Get<ContentFolder>(parentRefId).IsDeleted)
                {
                    errorMessage = "Parent folder was deleted";
                    return false;
                }

                // GetDefault builds the unsaved template under the parent. Because nothing is
                // stored until Save, returning early on the permission check below leaves no
                // trace.
                var idTemplateFile = _contentRepository.GetDefault<IdTemplateFile>(parentRefId);
                idTemplateFile.Name = documentTemplateName;

                var parentContent = parentRefId.GetContent();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!parentContent.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create file \"{0}\" in folder \"{1}\" on site \"{2}\"", documentTemplateName, parentContent.Name, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // The upload is buffered by stream length and the stream is closed. Unlike
                // WriteDocumentTemplateFileToAssetMedia, an empty upload here returns a message.
                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                // The extension follows documentTemplateName, for example layout.idml keeps .idml,
                // and defaults to .indt.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(documentTemplateName)) ? Path.GetExtension(documentTemplateName) : ".indt";

                var blob = factory.CreateBlob(idTemplateFile.BinaryDataContainer, Path.GetExtension(fileExt));

                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idTemplateFile.BinaryData = blob;
                var newTemplateContentRef = _contentRepository.Save(idTemplateFile, SaveAction.Publish, AccessLevel.NoAccess);

                // Each new template here gets the default security descriptor, and true is
                // returned only once Save has produced a reference.
                if (!ContentReference.IsNullOrEmpty(newTemplateContentRef))
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newTemplateContentRef.ToString());

                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("ParentId is invalid parentId = {0}", parentId);
            return false;
        }

        /// <summary>
        /// Writes the page template file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="pageTemplateName">Name of the page template.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreatePageTemplateFileToAssetMedia(Stream inputStream, string parentId, string pageTemplateName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Page template file is null";
                return false;
            }

            if (string.IsNullOrEmpty(parentId))
            {
                errorMessage = "ParentId is empty";
                return false;
            }

            if (string.IsNullOrEmpty(pageTemplateName))
            {
                errorMessage = "File name is empty";
                return false;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();
            int id = 0;
            // Same positive-integer rule for parentId as the other create methods.
            if (int.TryParse(parentId, out id) && id > 0)
            {
                var parentRefId = new ContentReference(id);
                if (_contentRepository.Get<ContentFolder>(parentRefId).IsDeleted)
                {
                    errorMessage = "Parent folder was deleted";
                    return false;
                }

                // Page templates created here are IdLibraryFile content placed directly under the
                // given parent, which need not be the Page Templates folder.
                var idLibraryFile = _contentRepository.GetDefault<IdLibraryFile>(parentRefId);
                idLibraryFile.Name = pageTemplateName;

                var parentContent = parentRefId.GetContent();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!parentContent.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create file \"{0}\" in folder \"{1}\" on site \"{2}\"", pageTemplateName, parentContent.Name, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                // The extension follows pageTemplateName and defaults to .indl.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(pageTemplateName)) ? Path.GetExtension(pageTemplateName) : ".indl";

                var blob = factory.CreateBlob(idLibraryFile.BinaryDataContainer, Path.GetExtension(fileExt));

                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idLibraryFile.BinaryData = blob;
                var newPageTemplateContentRef = _contentRepository.Save(idLibraryFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newPageTemplateContentRef))
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newPageTemplateContentRef.ToString());

                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("ParentId is invalid parentId = {0}", parentId);
            return false;
        }

        /// <summary>
        /// Writes the script file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="scriptName">Name of the script.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreateScriptFileToAssetMedia(Stream inputStream, string parentId, string scriptName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Script file is null";
                return false;
            }

            if (string.IsNullOrEmpty(parentId))
            {
                errorMessage = "ParentId is empty";
                return false;
            }

            if (string.IsNullOrEmpty(scriptName))
            {
                errorMessage = "File name is empty";
                return false;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();
            int id = 0;
            if (int.TryParse(parentId, out id) && id > 0)
            {
                var parentRefId = new ContentReference(id);
                if (_contentRepository.Get<ContentFolder>(parentRefId).IsDeleted)
                {
                    errorMessage = "Parent folder was deleted";
                    return false;
                }

                // The new script is placed directly under the given parent folder, which need not
                // be the Scripts folder.
                var idScriptFile = _contentRepository.GetDefault<IdScriptFile>(parentRefId);
                idScriptFile.Name = scriptName;

                var parentContent = parentRefId.GetContent();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!parentContent.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create file \"{0}\" in folder \"{1}\" on site \"{2}\"", scriptName, parentContent.Name, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                // The extension follows scriptName and defaults to .jsx.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(scriptName)) ? Path.GetExtension(scriptName) : ".jsx";

                var blob = factory.CreateBlob(idScriptFile.BinaryDataContainer, Path.GetExtension(fileExt));

                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idScriptFile.BinaryData = blob;
                var newTemplateContentRef = _contentRepository.Save(idScriptFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newTemplateContentRef))
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newTemplateContentRef.ToString());

                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("ParentId is invalid parentId = {0}", parentId);
            return false;
        }

        /// <summary>
        /// Writes the profile file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreateProfileFileToAssetMedia(Stream inputStream, string parentId, string profileName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Profile file is null";
                return false;
            }

            if (string.IsNullOrEmpty(parentId))
            {
                errorMessage = "ParentId is empty";
                return false;
            }

            if (string.IsNullOrEmpty(profileName))
            {
                errorMessage = "Profile name is empty";
                return false;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();
            int id = 0;
            if (int.TryParse(parentId, out id) && id > 0)
            {
                var parentRefId = new ContentReference(id);
                if (_contentRepository.Get<ContentFolder>(parentRefId).IsDeleted)
                {
                    errorMessage = "Parent folder was deleted";
                    return false;
                }

                // The new profile is placed directly under the given parent folder, which need not
                // be the Filter Profiles folder.
                var idProfileFile = _contentRepository.GetDefault<IdProfileFile>(parentRefId);
                idProfileFile.Name = profileName;

                var parentContent = parentRefId.GetContent();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!parentContent.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create file \"{0}\" in folder \"{1}\" on site \"{2}\"", profileName, parentContent.Name, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                // The extension follows profileName, and a name without one defaults to .jsx.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(profileName)) ? Path.GetExtension(profileName) : ".jsx";

                var blob = factory.CreateBlob(idProfileFile.BinaryDataContainer, Path.GetExtension(fileExt));

                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idProfileFile.BinaryData = blob;
                var newTemplateContentRef = _contentRepository.Save(idProfileFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newTemplateContentRef))
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newTemplateContentRef.ToString());

                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("ParentId is invalid parentId = {0}", parentId);
            return false;
        }

        /// <summary>
        /// Updates the profile file in asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="profileId">The profile Id.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool UpdateProfileFileToAssetMedia(Stream inputStream, string profileId, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Profile file is null";
                return false;
            }

            if (string.IsNullOrEmpty(profileId))
            {
                errorMessage = "Profile Id is empty";
                return false;
            }

            // A profileId that does not resolve to an IdProfileFile ends at the "invalid" message
            // at the bottom of the method.
            var profile = _contentRepository.Get<IContent>(new ContentReference(profileId)) as IdProfileFile;
            if (profile != null)
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!profile.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update profile file \"{0}\" on site \"{1}\"", profile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // The loaded profile is read-only, so a writable clone receives the new blob and
                // is saved as a new published version.
                profile = profile.CreateWritableClone() as IdProfileFile;

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();
                // The blob extension is fixed at .jsx here whatever the profile's name. Updates
                // get no new security descriptor, so the existing rules stay in place.
                var blob = factory.CreateBlob(profile.BinaryDataContainer, ".jsx");
                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                profile.BinaryData = blob;
                var newTemplateContentRef = _contentRepository.Save(profile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newTemplateContentRef))
                {
                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("ProfileId is invalid profileId = {0}", profileId);
            return false;
        }

        /// <summary>
        /// Writes the document file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="documentName">Name of the document.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreateDocumentFileToAssetMedia(Stream inputStream, string parentId, string documentName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Document file is null";
                return false;
            }

            if (string.IsNullOrEmpty(parentId))
            {
                errorMessage = "ParentId is empty";
                return false;
            }

            if (string.IsNullOrEmpty(documentName))
            {
                errorMessage = "Document name is empty";
                return false;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();

            int id = 0;
            if (int.TryParse(parentId, out id) && id > 0)
            {
                var parentRefId = new ContentReference(id);

                if (_contentRepository.Get<ContentFolder>(parentRefId).IsDeleted)
                {
                    errorMessage = "Parent folder was deleted";
                    return false;
                }

                // The new module file is placed directly under the given parent folder. Unlike
                // WriteDocumentFileToAssetMedia, no SubjectPage is linked to it.
                var idModuleFile = _contentRepository.GetDefault<IdModuleFile>(parentRefId);
                idModuleFile.Name = documentName;

                var parentContent = parentRefId.GetContent();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!parentContent.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create file \"{0}\" in folder \"{1}\" on site \"{2}\"", documentName, parentContent.Name, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                // The extension follows documentName and defaults to .indd.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(documentName)) ? Path.GetExtension(documentName) : ".indd";

                var blob = factory.CreateBlob(idModuleFile.BinaryDataContainer, Path.GetExtension(fileExt));

                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                idModuleFile.BinaryData = blob;
                var newTemplateContentRef = _contentRepository.Save(idModuleFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newTemplateContentRef))
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newTemplateContentRef.ToString());
                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("ParentId is invalid parentId = {0}", parentId);
            return false;
        }

        /// <summary>
        /// Updates the document file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="documentId">The document Id.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool UpdateDocumentFileToAssetMedia(Stream inputStream, string documentId, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Document file is null";
                return false;
            }

            if (string.IsNullOrEmpty(documentId))
            {
                errorMessage = string.Format("Document Id \"{0}\" is invalid", documentId);
                return false;
            }

            // A documentId that does not resolve to an IdModuleFile ends at the "invalid" message
            // at the end of the method.
            var documentFile = _contentRepository.Get<IContent>(new ContentReference(documentId)) as IdModuleFile;
            if (documentFile != null)
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!documentFile.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update document file \"{0}\" on site \"{1}\"", documentFile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // Editing goes through a writable clone, and the file keeps its name; only its
                // binary data is replaced.
                documentFile = documentFile.CreateWritableClone() as IdModuleFile;

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();
                // The blob extension is fixed at .indd for updates, and no security descriptor is
                // added.
                var blob = factory.CreateBlob(documentFile.BinaryDataContainer, ".indd");
                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                documentFile.BinaryData = blob;
                var newTemplateContentRef = _contentRepository.Save(documentFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newTemplateContentRef))
                {
                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("Document Id \"{0}\" is invalid", documentId);
            return false;
        }

        /// <summary>
        /// Writes the print file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="parentId">The parent Id.</param>
        /// <param name="printName">Name of the print file.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreatePrintFileToAssetMedia(Stream inputStream, string parentId, string printName, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Print file is null";
                return false;
            }

            if (string.IsNullOrEmpty(parentId))
            {
                errorMessage = "ParentId is empty";
                return false;
            }

            if (string.IsNullOrEmpty(printName))
            {
                errorMessage = "Print file name is empty";
                return false;
            }

            var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();

            int id = 0;
            if (int.TryParse(parentId, out id) && id > 0)
            {
                var parentRefId = new ContentReference(id);

                if (_contentRepository.Get<ContentFolder>(parentRefId).IsDeleted)
                {
                    errorMessage = "Parent folder was deleted";
                    return false;
                }

                // The publish-time fields are filled before the permission check, but nothing is
                // stored unless the save further down runs. IssueNo is not set on this path, so
                // GetPrintFileByIssueNo never matches files created here.
                var printFile = _contentRepository.GetDefault<IdPrintFile>(parentRefId);
                printFile.Name = printName;
                printFile.PublishedYear = DateTime.Now.Year;
                printFile.PublishedMonth = DateTime.Now.Month;
                printFile.PublishedDay = DateTime.Now.Day;
                printFile.PublishedHour = DateTime.Now.Hour;
                printFile.PublishedMinute = DateTime.Now.Minute;
                printFile.PublishedSecond = DateTime.Now.Second;

                var parentContent = parentRefId.GetContent();

                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!parentContent.HasAccessLevel(AccessLevel.Create, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to create file \"{0}\" in folder \"{1}\" on site \"{2}\"", printName, parentContent.Name, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                // The extension follows printName and defaults to .pdf.
                var fileExt = !String.IsNullOrEmpty(Path.GetExtension(printName)) ? Path.GetExtension(printName) : ".pdf";

                var blob = factory.CreateBlob(printFile.BinaryDataContainer, Path.GetExtension(fileExt));

                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                printFile.BinaryData = blob;
                var newPrintFileContentRef = _contentRepository.Save(printFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newPrintFileContentRef))
                {
                    _inDesignContentRepository.CreateDefaultContentSecurityDescriptor(newPrintFileContentRef.ToString());

                    // The flipping book is built only after a successful save and after the
                    // default descriptor is attached.
                    CreateFlippingBookForPrintFile(printFile);

                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("ParentId is invalid parentId = {0}", parentId);
            return false;
        }

        /// <summary>
        /// Updates the print file to asset media.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="printFileId">The print file Id.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool UpdatePrintFileToAssetMedia(Stream inputStream, string printFileId, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (inputStream == null)
            {
                errorMessage = "Print file is null";
                return false;
            }

            if (string.IsNullOrEmpty(printFileId))
            {
                errorMessage = string.Format("Print file Id \"{0}\" is invalid", printFileId);
                return false;
            }

            // A printFileId that does not resolve to an IdPrintFile ends at the "invalid" message
            // at the end of the method.
            var printFile = _contentRepository.Get<IContent>(new ContentReference(printFileId)) as IdPrintFile;
            if (printFile != null)
            {
                AccessLevel accessLevel = AccessLevel.NoAccess;
                if (!printFile.HasAccessLevel(AccessLevel.Edit, ref accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update print file \"{0}\" on site \"{1}\"", printFile.ContentLink, _inDesignContentRepository.GetCurrentSiteId());
                    return false;
                }

                // The writable clone keeps the file's name, IssueNo and publish-time fields; only
                // the binary data is replaced.
                printFile = printFile.CreateWritableClone() as IdPrintFile;

                var newData = new byte[inputStream.Length];
                var length = newData.Length;
                inputStream.CopyTo(new MemoryStream(newData));
                inputStream.Close();

                if (newData.Length == 0)
                {
                    errorMessage = "Cannot read file stream or file stream is invalid";
                    return false;
                }

                var factory = ServiceLocator.Current.GetInstance<IBlobFactory>();
                // The blob extension is fixed at .pdf for updates, and no security descriptor is
                // added.
                var blob = factory.CreateBlob(printFile.BinaryDataContainer, ".pdf");
                using (var stream = blob.OpenWrite())
                {
                    stream.Write(newData, 0, length);
                    stream.Flush();
                }

                printFile.BinaryData = blob;
                var newTemplateContentRef = _contentRepository.Save(printFile, SaveAction.Publish, AccessLevel.NoAccess);

                if (!ContentReference.IsNullOrEmpty(newTemplateContentRef))
                {
                    // After a successful save the flipping book is rebuilt from the new PDF, and
                    // the folder holding the earlier conversion is replaced.
                    CreateFlippingBookForPrintFile(printFile);
                    return true;
                }

                errorMessage = "Saving file to database fail";
                return false;
            }

            errorMessage = string.Format("Print file Id \"{0}\" is invalid", printFileId);
            return false;
        }

        #endregion
    }
}
