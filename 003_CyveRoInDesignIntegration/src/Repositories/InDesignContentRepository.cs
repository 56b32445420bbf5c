/*
 * Connects the layout tool's requests to the content repository for the current site. Ids arriving
 * from the tool carry a site id, and fields also carry a field name; each is split, checked
 * against the current site, and resolved to a cached content/language pair before any property is
 * read or written. GetFieldDetails, GetChangedFields and GetUpdatedFieldStates report printable
 * fields, their values and whether they may be edited. UpdateFields and
 * UpdateContentDataFromXmlData write into writable clones and then publish or check in. The XML
 * export writes a temporary file, after which InsertDefaultStyleDefinitionsToXml rewrites it in
 * place. GetNavigationPathOfContent builds the breadcrumb string that every listed item carries.
 */
using log4net;
using PELSALIA.Framework.Extensions;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.Utils;
using CyveRo.Core.Attributes;
using CyveRo.Core.Configuration;
using CyveRo.InDesignIntegration.Models;
using CyveRo.Core.Extensions;
using CyveRo.Core.Utils;
using CyveRo.InDesignIntegration.Extensions;
using CyveRo.InDesignIntegration.Models.Pages;
using CyveRo.InDesignIntegration.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;
using EPiServer;
using EPiServer.Core;
using EPiServer.Data;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.SpecializedProperties;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Newtonsoft.Json;

namespace CyveRo.InDesignIntegration.Repositories
{
    /// <summary>
    /// Registered with the service locator as a singleton whose instance comes from the static
    /// Instance property, so the container and legacy callers share one object and one cached
    /// master-language id.
    /// </summary>
    [ServiceConfiguration(typeof(IInDesignContentRepository), Lifecycle = ServiceInstanceScope.Singleton, FactoryMember = "Instance")]
    public class InDesignContentRepository : IInDesignContentRepository
    {
        #region Contructors
        /// <summary>
        /// Resolves the content repository and reads the master language once, so both stay fixed
        /// for the life of the singleton.
        /// </summary>
        public InDesignContentRepository()
        {
            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            _defaultLanguageId = LanguageUtils.GetMasterLanguage();
        }
        #endregion

        #region Public fields
        /// <summary>
        /// Master language id used whenever a request gives no language, and compared
        /// case-insensitively to decide whether a property is edited in master or non-master mode.
        /// </summary>
        private string _defaultLanguageId;
        /// <summary>
        /// Repository used for loading, listing and saving content; a few methods resolve a fresh
        /// one from the service locator instead, which reaches the same registered service.
        /// </summary>
        private IContentRepository _contentRepository;

        /// <summary>
        /// Singleton Instance
        /// Present for backwards compatability. Prefer to use the DI framework when accessing repositories.
        /// </summary>
        private static InDesignContentRepository _instance;
        /// <summary>
        /// Returns the shared instance, creating it on first read; this is the member the service
        /// registration names as its factory.
        /// </summary>
        public static InDesignContentRepository Instance
        {
            get
            {
                // Builds the instance lazily, so the first caller pays for resolving the
                // repository and the master language.
                return _instance ?? (_instance = new InDesignContentRepository());
            }
            internal set
            {
                // The internal setter lets code in this assembly swap in another instance; after
                // that, every later read returns the replacement.
                _instance = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The site id used throughout is the site definition's name, and incoming ids are compared
        /// to it without regard to case.
        /// </summary>
        public string GetCurrentSiteId()
        {
            return SiteDefinition.Current.Name;
        }

        /// <summary>
        /// Returns the configured site URL of the current site definition as a string.
        /// </summary>
        public string GetCurrentSiteAddress()
        {
            return SiteDefinition.Current.SiteUrl.ToString();
        }

        /// <summary>
        /// Validates an id from the tool and returns its bare content id through pureContentId.
        /// Bare "root" and "rootBlock" pass straight through unless ignoreRootQuery is set.
        /// Anything else must split into content id and site id, match the current site, and parse
        /// to a non-empty ContentReference. On failure, errMessage explains why and the result is
        /// false.
        /// </summary>
        public bool CheckValidContentId(string contentId, out string pureContentId, out string errMessage, bool ignoreRootQuery)
        {
            errMessage = string.Empty;
            // pureContentId starts as the raw input, so the bare-root shortcut below returns
            // "root" or "rootBlock" unchanged.
            pureContentId = contentId;
            if (string.IsNullOrEmpty(contentId))
            {
                errMessage = "Content id is empty";
                return false;
            }
            // With ignoreRootQuery false, the bare words are accepted before any splitting; with
            // it true, they fall through and the split below decides.
            if (!ignoreRootQuery)
            {
                if (contentId.Equals("root", StringComparison.InvariantCultureIgnoreCase) || contentId.Equals("rootBlock", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            string siteId;
            // A failed split returns false with the splitter's own message.
            if (!NamingUtils.TryGetRealContentIdAndSiteId(contentId, out pureContentId, out siteId, out errMessage))
            {
                return false;
            }
            // An id from another site is refused even if the same number exists here, because
            // content ids are only unique within one site.
            if (!siteId.Equals(GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase))
            {
                errMessage = string.Format("The site id of content \"{0}\" doesn't match with current site id \"{1}\"",
                    contentId, GetCurrentSiteId());
                return false;
            }
            // A site-qualified root keyword is accepted only when root queries are allowed; when
            // they are ignored, it is reported as an invalid id.
            if (pureContentId.Equals("root", StringComparison.InvariantCultureIgnoreCase)
                || pureContentId.Equals("rootBlock", StringComparison.InvariantCultureIgnoreCase))
            {
                if (ignoreRootQuery)
                {
                    errMessage = string.Format("Content id \"{0}\" is invalid", contentId);
                    return false;
                }
                return true;
            }
            ContentReference contentRef;
            // A bare id that is neither a root keyword nor a parsable reference is rejected with
            // the site named in the message.
            if (!ContentReference.TryParse(pureContentId, out contentRef))
            {
                errMessage = string.Format("Content reference \"{0}\" on site \"{1}\" is invalid", pureContentId, siteId);
                return false;
            }
            // A reference that parses but is empty is reported as null rather than accepted.
            if (ContentReference.IsNullOrEmpty(contentRef))
            {
                errMessage = string.Format("Content reference \"{0}\" at site \"{1}\" is null", pureContentId, siteId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a published document page under an issue. issueContentId is parsed directly as a
        /// ContentReference, so it must already be a bare id. The caller needs Create access on the
        /// issue, and the new page is then given the default access list.
        /// </summary>
        public bool CreateNewDocumentPage(string issueContentId, string documentName, out string errMessage)
        {
            errMessage = string.Empty;
            // A content item that exists but is not an IssuePage yields null here and is reported
            // as missing.
            var issuePage = _contentRepository.Get<IContent>(new ContentReference(issueContentId)) as IssuePage;
            if (issuePage == null)
            {
                errMessage = string.Format("The site \"{0}\" hasn't content \"{1}\"", GetCurrentSiteId(), issueContentId);
                return false;
            }
            AccessLevel accessLevel;
            // Create access on the issue page is the only permission check; the save below does
            // not repeat it.
            if (!issuePage.HasAccessLevel(AccessLevel.Create, out accessLevel))
            {
                errMessage = string.Format("You don't have permission to create document on site {0}",
                    GetCurrentSiteId());
                return false;
            }
            // GetDefault builds an unsaved SubjectPage with the issue as parent, so only the name
            // needs setting.
            var documentPage = _contentRepository.GetDefault<SubjectPage>(issuePage.ContentLink);
            documentPage.Name = documentName;
            // AccessLevel.NoAccess asks the repository for no access level at save time, so the
            // Create check above is what guards this publish.
            var subjectContentLink = _contentRepository.Save(documentPage, SaveAction.Publish, AccessLevel.NoAccess);
            // Replaces the inherited permissions of the new page with current user full access and
            // Everyone read.
            CreateDefaultContentSecurityDescriptor(subjectContentLink.ToString());
            return true;
        }

        /// <summary>
        /// Creates a published issue under the configured issue list page and returns its
        /// site-qualified id in issueRef. An empty name, a missing or wrong-typed list page,
        /// missing Create access, or no configured list page each return false with a message and
        /// leave issueRef empty.
        /// </summary>
        public bool CreateNewIssuePage(string issueName, out string issueRef, out string errMessage)
        {
            issueRef = "";
            errMessage = string.Empty;
            if (string.IsNullOrEmpty(issueName))
            {
                errMessage = "Issue name is empty";
                return false;
            }
            // An empty link means no issue list is configured, which is handled at the end of the
            // method.
            var issueListPageLink = IssueUtils.GetIssueListPageLink();
            if (!ContentReference.IsNullOrEmpty(issueListPageLink))
            {
                var issueListPage = _contentRepository.Get<IContent>(issueListPageLink) as IssueListPage;
                if (issueListPage == null)
                {
                    errMessage = string.Format("The site \"{0}\" hasn't content \"{1}\"", GetCurrentSiteId(), issueListPageLink);
                    return false;
                }
                AccessLevel accessLevel;
                if (!issueListPage.HasAccessLevel(AccessLevel.Create, out accessLevel))
                {
                    errMessage = string.Format("You don't have permission to create new issue on site {0}",
                    GetCurrentSiteId());
                    return false;
                }
                // The new issue is created as a child of the list page and published immediately,
                // then given default permissions.
                var issuePage = _contentRepository.GetDefault<IssuePage>(issueListPageLink);
                issuePage.Name = issueName;
                var issuePageLink = _contentRepository.Save(issuePage, SaveAction.Publish, AccessLevel.NoAccess);
                var siteId = GetCurrentSiteId();
                // Only the numeric ID is combined with the site id, so any work id of the saved
                // version is dropped from issueRef.
                issueRef = NamingUtils.CombineContentIdWithCurrentSiteId(siteId, issuePageLink.ID.ToString(CultureInfo.InvariantCulture));
                // Permissions are set after the save because the descriptor is loaded from the
                // stored content.
                CreateDefaultContentSecurityDescriptor(issuePageLink.ToString());
                return true;
            }
            // Reached only when no issue list page link is configured.
            errMessage = string.Format("Issue List Page isn't configured on site \"{0}\"", GetCurrentSiteId());
            return false;
        }

        /// <summary>
        /// Sets Editable on each item in place and returns all problems as one newline-joined
        /// string; an empty string means no problems. An item becomes editable only when its field
        /// id resolves to this site, its language is enabled, the content loads, the property
        /// exists and is a printing-channel property, the property allows editing in that language,
        /// and the user holds Edit on the content.
        /// </summary>
        public string GetUpdatedFieldStates(FieldDetailsItem[] fieldsList)
        {
            var errMessageBuilder = new StringBuilder();
            // Caches loaded content per content id and language, so many fields of one item cost
            // one repository load.
            var contentDatas = new Dictionary<string, ContentData>();
            // Holds the reqId keys for which the user's access level includes Edit; a missing key
            // means not editable.
            var editableContents = new Dictionary<string, bool>();
            // Languages already found disabled; later items in them are silently marked not
            // editable, so the message appears once per language.
            var disableLanguages = new List<string>();
            foreach (var item in fieldsList)
            {
                string siteId, contentId, fieldName, errMessage;
                // The field id is split into field name, content id and site id; an unparsable id
                // is reported and the item marked not editable.
                if (!NamingUtils.TryGetRealFieldName(item.FieldId, out fieldName, out contentId, out siteId, out errMessage))
                {
                    errMessageBuilder.AppendLineIfNotEmpty(errMessage);
                    item.Editable = false;
                    continue;
                }
                if (!siteId.Equals(GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase))
                {
                    errMessageBuilder.AppendLineIfNotEmpty(string.Format("The site id of content \"{0}\" doesn't match with current site id \"{1}\"",
                        item.FieldId, GetCurrentSiteId()));
                    item.Editable = false;
                    continue;
                }
                // An item without a language is judged against the master language.
                var langPropId = item.LanguageID;
                if (string.IsNullOrEmpty(langPropId))
                {
                    langPropId = _defaultLanguageId;
                }
                if (disableLanguages.Contains(langPropId))
                {
                    item.Editable = false;
                    continue;
                }
                // The first item in a disabled language records the language and reports it once.
                if (!LanguageUtils.IsEnableLanguage(langPropId))
                {
                    disableLanguages.Add(langPropId);
                    errMessageBuilder.AppendLineIfNotEmpty(string.Format("Language \"{0}\" on site \"{1}\" is disable", langPropId, siteId));
                    item.Editable = false;
                    continue;
                }
                // Cache key for one content in one language, e.g. content "42" in "sv" gives
                // "42_sv".
                var reqId = string.Format("{0}_{1}", contentId, langPropId);
                ContentData contentData = null;
                if (contentDatas.ContainsKey(reqId))
                {
                    contentData = contentDatas[reqId];
                }
                else
                {
                    // A null placeholder is stored before loading, so if the load fails, later
                    // items with the same key take the cached null and are reported through the
                    // else branch below instead of retrying.
                    contentDatas.Add(reqId, null);
                    ContentReference contentReq;
                    if (!ContentReference.TryParse(contentId, out contentReq))
                    {
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("Content reference \"{0}\" on site \"{1}\" is invalid", contentId, siteId));
                        item.Editable = false;
                        continue;
                    }
                    contentData = _contentRepository.Get<IContent>(contentReq, new LanguageSelector(langPropId)) as ContentData;
                    if (contentData == null)
                    {
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("The site \"{0}\" hasn't content \"{1}\"", siteId, contentId));
                        item.Editable = false;
                        continue;
                    }
                    AccessLevel accessLevel;
                    // A denied read only adds a message; the content is still cached and its
                    // fields judged below, with editability resting on the access level returned
                    // here.
                    if (!(contentData as IContent).HasAccessLevel(AccessLevel.Read, out accessLevel))
                    {
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("You don't have permission to read content data \"{0}\" on site \"{1}\"",
                            contentId, GetCurrentSiteId()));
                    }
                    // Whether Edit is held is recorded once per key and reused for every field of
                    // that content and language.
                    if (accessLevel.HasFlag(AccessLevel.Edit) && !editableContents.ContainsKey(reqId))
                    {
                        editableContents.Add(reqId, true);
                    }
                    contentDatas[reqId] = contentData;
                }
                // A cached null from an earlier failed load lands in the else branch and marks the
                // item not editable.
                if (contentData != null)
                {
                    // Looked up by the bare field name taken from the field id.
                    PropertyData prop = contentData.Property[fieldName];
                    if (prop == null)
                    {
                        item.Editable = false;
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("Content \"{0}\" on site \"{1}\" hasn't field \"{2}\"",
                            contentId, siteId, fieldName));
                    }
                    else
                    {
                        PrintingPropertyAttribute chanel;
                        // A field that exists but has no printing-channel attribute gets a message
                        // and is not editable.
                        if (!prop.IsPrintingChannelProperty(out chanel))
                        {
                            item.Editable = false;
                            errMessageBuilder.AppendLineIfNotEmpty(string.Format("The field \"{0}\" of content \"{1}\" on site \"{2}\" is not come from printing channel",
                                fieldName, contentId, siteId));
                        }
                        else
                        {
                            // Editability depends on whether this is the master language;
                            // IsEditable receives that flag and the result is combined with the
                            // cached Edit right.
                            var isMasterLanguage = _defaultLanguageId.Equals(langPropId,
                                StringComparison.InvariantCultureIgnoreCase);
                            item.Editable = prop.IsEditable(isMasterLanguage) && editableContents.ContainsKey(reqId);
                        }
                    }
                }
                else
                {
                    item.Editable = false;
                    errMessageBuilder.AppendLineIfNotEmpty(string.Format("The site \"{0}\" hasn't content \"{1}\"", siteId, contentId));
                }
            }
            // Returns the joined messages; an empty string means every field was accepted.
            return errMessageBuilder.ToString();
        }

        /// <summary>
        /// Compares each field's value held by the tool with the current stored value and returns
        /// only those that differ. Each returned item carries the stored value, a display value (an
        /// image URL for images), the caller's language id and a fresh Editable flag. Items that
        /// cannot be resolved are left out and explained in errorMessage.
        /// </summary>
        public List<FieldDetailsItem> GetChangedFields(FieldDetailsItem[] needCheckedFields, out string errorMessage)
        {
            var result = new List<FieldDetailsItem>();
            var contentDatas = new Dictionary<string, ContentData>();
            var editableContents = new Dictionary<string, bool>();
            var errMessageBuilder = new StringBuilder();
            var disableLanguages = new List<string>();
            // Resolution mirrors GetUpdatedFieldStates, but failing items are skipped rather than
            // flagged, and a denied read also skips.
            foreach (var item in needCheckedFields)
            {
                string siteId, contentId, fieldName, errMessage;
                if (!NamingUtils.TryGetRealFieldName(item.FieldId, out fieldName, out contentId, out siteId, out errMessage))
                {
                    errMessageBuilder.AppendLineIfNotEmpty(errMessage);
                    continue;
                }
                if (!siteId.Equals(GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase))
                {
                    errMessageBuilder.AppendLineIfNotEmpty(string.Format("The site id of content \"{0}\" doesn't match with current site id \"{1}\"",
                        item.FieldId, GetCurrentSiteId()));
                    continue;
                }
                var langPropId = item.LanguageID;
                if (string.IsNullOrEmpty(langPropId))
                {
                    langPropId = _defaultLanguageId;
                }
                if (disableLanguages.Contains(langPropId))
                {
                    continue;
                }
                // A disabled language is reported once with the content that hit it first; its
                // other items are dropped silently.
                if (!LanguageUtils.IsEnableLanguage(langPropId))
                {
                    disableLanguages.Add(langPropId);
                    errMessageBuilder.AppendLineIfNotEmpty(string.Format("Cannot compare data change at content \"{0}\" on site \"{1}\" because the language \"{2}\" is disable",
                        contentId, siteId, langPropId));
                    continue;
                }
                var reqId = string.Format("{0}_{1}", contentId, langPropId);
                ContentData contentData = null;
                if (contentDatas.ContainsKey(reqId))
                {
                    contentData = contentDatas[reqId];
                }
                else
                {
                    // The null placeholder stops a failed load, or a denied read below, from being
                    // retried for the same content and language.
                    contentDatas.Add(reqId, null);
                    ContentReference contentReq;
                    if (!ContentReference.TryParse(contentId, out contentReq))
                    {
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("Content reference \"{0}\" on site \"{1}\" is invalid", contentId, siteId));
                        continue;
                    }
                    contentData = _contentRepository.Get<IContent>(contentReq, new LanguageSelector(langPropId)) as ContentData;
                    if (contentData == null)
                    {
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("The site \"{0}\" hasn't content \"{1}\"", siteId, contentId));
                        continue;
                    }
                    AccessLevel accessLevel;
                    // Unlike GetUpdatedFieldStates, a denied read skips the item here, and because
                    // the placeholder stays null, later fields of that content go to the "hasn't
                    // content" branch.
                    if (!(contentData as IContent).HasAccessLevel(AccessLevel.Read, out accessLevel))
                    {
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("You don't have permission to read content data \"{0}\" on site \"{1}\"",
                            contentId, GetCurrentSiteId()));
                        continue;
                    }
                    if (accessLevel.HasFlag(AccessLevel.Edit) && !editableContents.ContainsKey(reqId))
                    {
                        editableContents.Add(reqId, true);
                    }
                    contentDatas[reqId] = contentData;
                }
                if (contentData != null)
                {
                    PropertyData prop = contentData.Property[fieldName];
                    if (prop == null)
                    {
                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("Content \"{0}\" on site \"{1}\" hasn't field \"{2}\"",
                            contentId, siteId, fieldName));
                    }
                    else
                    {
                        PrintingPropertyAttribute chanel;
                        if (!prop.IsPrintingChannelProperty(out chanel))
                        {
                            errMessageBuilder.AppendLineIfNotEmpty(string.Format("The field \"{0}\" of content \"{1}\" on site \"{2}\" is not come from printing channel",
                                fieldName, contentId, siteId));
                        }
                        else
                        {
                            // fieldValue is the stored value to send back, displayFieldValue what
                            // the tool shows, toolFieldValue the tool's own value, and
                            // resFieldValue the stored value used for the comparison.
                            string fieldValue = string.Empty;
                            string displayFieldValue = string.Empty;
                            string toolFieldValue = item.FieldValue;
                            string resFieldValue = string.Empty;
                            if (prop.Value != null)
                            {
                                // Image fields are compared by the site-qualified id of the image,
                                // not by URL, so moving an image's file does not count as a
                                // change.
                                if (prop.PropertyValueType == typeof(Url) || prop.PropertyValueType == typeof(ContentReference))
                                {
                                    // A ContentReference is used as is; a Url value is taken as a
                                    // permanent link whose GUID is resolved back to a content
                                    // reference.
                                    var imageLink = prop.PropertyValueType == typeof(ContentReference) ? prop.Value as ContentReference : PermanentLinkUtility.FindContentReference(PermanentLinkUtility.GetGuid(prop.Value.ToString()));
                                    if (!ContentReference.IsNullOrEmpty(imageLink))
                                    {
                                        var imageData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(imageLink) as ImageData;
                                        if (imageData != null)
                                        {
                                            // Only ImageData targets produce a value; a link to
                                            // other content leaves the stored value empty.
                                            fieldValue = resFieldValue = NamingUtils.CombineContentIdWithCurrentSiteId(siteId, imageData.ContentLink.ID.ToString(CultureInfo.InvariantCulture));
                                            displayFieldValue = UrlResolver.Current.GetUrl(imageData.ContentLink);
                                        }
                                    }
                                }
                                else if (prop.PropertyValueType == typeof(XhtmlString))
                                {
                                    // Rich text is compared as plain text with HTML tags removed,
                                    // matching what GetFieldDetails sends for XHTMLString fields.
                                    if (!string.IsNullOrEmpty(contentData[fieldName].ToString()))
                                    {
                                        fieldValue = resFieldValue = contentData[fieldName].ToString().RemoveHtmlTags();
                                    }
                                }
                                else if (prop.PropertyValueType.FullName.Equals("ImageVault.EPiServer.MediaReference"))
                                {
                                    // The media helper is loaded by reflection from an assembly
                                    // file in the same folder as this assembly; a missing file is
                                    // logged, and any reflection or call failure is logged and
                                    // leaves the value empty.
                                    try
                                    {
                                        // The folder comes from the executing assembly's CodeBase
                                        // URI turned into a local path, with the helper file name
                                        // appended.
                                        var dllPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) + "\\PELSALIA.ImageVault.dll";
                                        if (File.Exists(dllPath))
                                        {
                                            var imvDll = Assembly.LoadFile(dllPath);
                                            Type[] types = imvDll.GetExportedTypes();
                                            foreach (var type in types)
                                            {
                                                if (type.FullName.Equals("PELSALIA.ImageVault.Utils.ImageVaultUtils"))
                                                {
                                                    dynamic typeInstance = Activator.CreateInstance(type);
                                                    // The dynamic call fills the value and display value
                                                    // through out parameters; on failure the media id is
                                                    // reported and the loop carries on with any later
                                                    // matching type.
                                                    if (!typeInstance.TryToConvertMediaReferenceToUrl(prop, out fieldValue, out displayFieldValue))
                                                    {
                                                        string mediaId = typeInstance.GetIdByPropertyData(prop);
                                                        errMessageBuilder.AppendLineIfNotEmpty(string.Format("Cannot convert image vault media {0} to url on the site {1}", mediaId, siteId));
                                                    }
                                                    else
                                                    {
                                                        resFieldValue = fieldValue;
                                                        // Stops scanning exported types after the first
                                                        // successful conversion.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LogManager.GetLogger(typeof(InDesignContentRepository)).Error(string.Format("Cannot find {0}", dllPath));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Exceptions are only logged, so a failing media field
                                        // looks unchanged instead of aborting the whole request.
                                        LogManager.GetLogger(typeof(InDesignContentRepository)).Error(ex);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(contentData[fieldName].ToString()))
                                {
                                    // Every other type is compared by its ToString() form.
                                    fieldValue = resFieldValue = contentData[fieldName].ToString();
                                }
                            }
                            // The comparison ignores case, so stored "Title" and tool value
                            // "title" count as unchanged and are not returned.
                            if (!string.IsNullOrEmpty(resFieldValue))
                            {
                                if (!resFieldValue.Equals(toolFieldValue, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var isMasterLanguage = _defaultLanguageId.Equals(langPropId,
                                        StringComparison.InvariantCultureIgnoreCase);
                                    // The returned item keeps the caller's LanguageID as sent,
                                    // which may be empty, while editability is judged against the
                                    // resolved language.
                                    var fItem = new FieldDetailsItem
                                    {
                                        FieldId = item.FieldId,
                                        FieldValue = fieldValue,
                                        DisplayFieldValue =  displayFieldValue,
                                        LanguageID = item.LanguageID,
                                        Editable = prop.IsEditable(isMasterLanguage) && editableContents.ContainsKey(reqId) 
                                    };
                                    result.Add(fItem);
                                }
                            }
                            else if (!string.IsNullOrEmpty(item.FieldValue))
                            {
                                // A stored value that is empty while the tool still has text is
                                // returned as a change with empty values, telling the tool to
                                // clear the field.
                                var isMasterLanguage = _defaultLanguageId.Equals(langPropId, StringComparison.InvariantCultureIgnoreCase);
                                var fItem = new FieldDetailsItem
                                {
                                    FieldId = item.FieldId,
                                    FieldValue = string.Empty,
                                    DisplayFieldValue = string.Empty,
                                    LanguageID = item.LanguageID,
                                    Editable = prop.IsEditable(isMasterLanguage) && editableContents.ContainsKey(reqId)
                                };
                                result.Add(fItem); 
                            }
                        }
                    }
                }
                else
                {
                    errMessageBuilder.AppendLineIfNotEmpty(string.Format("The site \"{0}\" hasn't content \"{1}\"", siteId, contentId));
                    continue;
                }
            }
            // Messages go out through errorMessage while the list holds only fields that differ;
            // both may be non-empty together.
            errorMessage = errMessageBuilder.ToString();
            return result;
        }

        /// <summary>
        /// Applies values from the tool to writable clones, one per content and language, and saves
        /// each clone once after all items are processed. It returns the save messages, with
        /// per-item problems in errorMessage. Items that fail a check are skipped without stopping
        /// the rest, and a clone is saved even if only some of its fields were applied.
        /// </summary>
        public string UpdateFields(FieldDetailsItem[] needUpdatedFields, out string errorMessage)
        {
            // Holds writable clones keyed like "42_sv"; a null value marks a key whose load, parse
            // or Edit check failed, and such keys are never saved.
            var contentDatas = new Dictionary<string, ContentData>();
            var disableLanguages = new List<string>();
            var sbMessages = new StringBuilder();
            var sbErrMessage = new StringBuilder();
            foreach (var item in needUpdatedFields)
            {
                string siteId, contentId, fieldName, errMessage;
                if (!NamingUtils.TryGetRealFieldName(item.FieldId, out fieldName, out contentId, out siteId, out errMessage))
                {
                    sbErrMessage.AppendLineIfNotEmpty(errMessage);
                    continue;
                }
                if (!siteId.Equals(GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase))
                {
                    sbErrMessage.AppendLineIfNotEmpty(string.Format("The site id of content \"{0}\" doesn't match with current site id \"{1}\"",
                        item.FieldId, GetCurrentSiteId()));
                    continue;
                }
                ContentData contentData = null;
                var langPropId = item.LanguageID;
                if (string.IsNullOrEmpty(langPropId))
                {
                    langPropId = _defaultLanguageId;
                }
                if (disableLanguages.Contains(langPropId))
                {
                    continue;
                }
                if (!LanguageUtils.IsEnableLanguage(langPropId))
                {
                    disableLanguages.Add(langPropId);
                    sbErrMessage.AppendLineIfNotEmpty(string.Format("Cannot update changes to content data \"{0}\" on site \"{1}\" because the language \"{2}\" is disable",
                        contentId, siteId, langPropId));
                    continue;
                }
                var reqId = string.Format("{0}_{1}", contentId, langPropId);
                if (contentDatas.ContainsKey(reqId))
                {
                    contentData = contentDatas[reqId];
                }
                else
                {
                    // The placeholder is added before any check, so a failing content is tried
                    // only once per request.
                    contentDatas.Add(reqId, null);
                    ContentReference contentReq;
                    if (!ContentReference.TryParse(contentId, out contentReq))
                    {
                        sbErrMessage.AppendLineIfNotEmpty(string.Format("Content reference \"{0}\" on site \"{1}\" is invalid", contentId, siteId));
                        continue;
                    }
                    contentData = _contentRepository.Get<IContent>(contentReq, new LanguageSelector(langPropId)) as ContentData;
                    if (contentData == null)
                    {
                        sbErrMessage.AppendLineIfNotEmpty(string.Format("The site \"{0}\" hasn't content \"{1}\"", siteId, contentId));
                        continue;
                    }
                    AccessLevel accessLevel;
                    // Writing requires Edit on the content; without it every field of that content
                    // and language is refused.
                    if (!(contentData as IContent).HasAccessLevel(AccessLevel.Edit, out accessLevel))
                    {
                        sbErrMessage.AppendLineIfNotEmpty(string.Format("You don't have permission to update content data \"{0}\" on site \"{1}\"",
                            contentId, GetCurrentSiteId()));
                        continue;
                    }
                    // Changes go into a writable clone so the cached read-only instance is not
                    // altered before the save below.
                    contentData = contentData.CreateWritableClone() as ContentData;
                    contentDatas[reqId] = contentData;
                }
                if (contentData != null)
                {
                    // Property.Get looks up by name in the clone; an unknown name is reported and
                    // skipped.
                    PropertyData prop = contentData.Property.Get(fieldName);
                    if (prop == null)
                    {
                        sbErrMessage.AppendLineIfNotEmpty(string.Format("Content \"{0}\" on site \"{1}\" hasn't field \"{2}\"",
                            contentId, siteId, fieldName));
                        continue;
                    }
                    // Fields that cannot be edited in this language (master or not) are refused
                    // with the language named in the message.
                    if (!prop.IsEditable(_defaultLanguageId.Equals(langPropId, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        sbErrMessage.AppendLineIfNotEmpty(string.Format("The field \"{0}\" of content \"{1}\" in language \"{2}\" on site \"{3}\" is not editable",
                            fieldName, contentId, langPropId, siteId));
                        continue;
                    }
                    PrintingPropertyAttribute chanel;
                    if (!prop.IsPrintingChannelProperty(out chanel))
                    {
                        sbErrMessage.AppendLineIfNotEmpty(string.Format("The field \"{0}\" of content \"{1}\" on site \"{2}\" is not come from printing channel",
                                fieldName, contentId, siteId));
                        continue;
                    }
                    // An empty value from the tool clears the property by setting it to null.
                    if (!string.IsNullOrEmpty(item.FieldValue))
                    {
                        // The tool sends a site-qualified image id; it is stored as the image's
                        // permanent-link URL with an ".aspx" extension.
                        if (prop.PropertyValueType == typeof(Url))
                        {
                            string tempSiteId;
                            string tempContentId;
                            // A value that does not split into content id and site id is reported
                            // and the property left unchanged.
                            if (NamingUtils.TryGetRealContentIdAndSiteId(item.FieldValue, out tempContentId, out tempSiteId, out errMessage))
                            {
                                ContentReference contentReq;
                                // A different site id or an unparsable content id leaves the
                                // property unchanged without a message.
                                if (tempSiteId.Equals(siteId, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(tempContentId) && ContentReference.TryParse(tempContentId, out contentReq))
                                {
                                    var imageData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(contentReq) as ImageData;
                                    if (imageData != null)
                                    {
                                        // Only ImageData targets are stored as a link; any other
                                        // content at that id clears the field to an empty string.
                                        prop.Value = imageData.ContentGuid.GetPermanentLinkUrl(".aspx").ToString();
                                    }
                                    else
                                    {
                                        // Content that is not an image clears the Url field rather
                                        // than keeping the old link.
                                        prop.Value = string.Empty;
                                    }
                                }
                            }
                            else
                            {
                                sbErrMessage.AppendLineIfNotEmpty(errMessage);
                            }
                        }
                        else if (prop.PropertyValueType == typeof(ContentReference))
                        {
                            string tempSiteId;
                            string tempContentId;
                            // Same id handling as for Url, but the image's ContentLink is stored
                            // directly.
                            if (NamingUtils.TryGetRealContentIdAndSiteId(item.FieldValue, out tempContentId, out tempSiteId, out errMessage))
                            {
                                ContentReference contentReq;
                                if (tempSiteId.Equals(siteId, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(tempContentId) && ContentReference.TryParse(tempContentId, out contentReq))
                                {
                                    var imageData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(contentReq) as ImageData;
                                    // Content that is not an image sets the reference to null.
                                    prop.Value = imageData != null ? imageData.ContentLink : null;
                                }
                            }
                            else
                            {
                                sbErrMessage.AppendLineIfNotEmpty(errMessage);
                            }
                        }
                        else if (prop.PropertyValueType.FullName.Equals("ImageVault.EPiServer.MediaReference"))
                        {
                            // The media value is converted by the helper loaded from the assembly
                            // beside this one; only the first matching exported type is used.
                            try
                            {
                                var dllPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath)
                                            + "\\PELSALIA.ImageVault.dll";
                                if (File.Exists(dllPath))
                                {
                                    var imvDll = Assembly.LoadFile(dllPath);
                                    Type[] types = imvDll.GetExportedTypes();
                                    foreach (var type in types)
                                    {
                                        if (type.FullName.Equals("PELSALIA.ImageVault.Utils.ImageVaultUtils"))
                                        {
                                            dynamic typeInstance = Activator.CreateInstance(type);
                                            // A null result from the helper means the id could not
                                            // be turned into a media reference, which is reported
                                            // and leaves the property unchanged.
                                            var value = typeInstance.TryToConvertIdentifiedMediaIdToMediaRef(item.FieldValue);
                                            if (value != null)
                                            {
                                                prop.Value = value;
                                            }
                                            else
                                            {
                                                sbErrMessage.AppendLineIfNotEmpty(string.Format("Cannot update data for field {0} on the site {1} because media reference is invalid", item.FieldId, GetCurrentSiteId()));
                                            }
                                            // Breaks after the matching type whether or not
                                            // conversion worked.
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    LogManager.GetLogger(typeof(InDesignContentRepository)).Error(string.Format("Cannot find {0}", dllPath));
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetLogger(typeof(InDesignContentRepository)).Error(ex);
                            }
                        }
                        else
                        {
                            if (prop.PropertyValueType == typeof(XhtmlString))
                            {
                                // The 0x2028 character becomes a CRLF and every CRLF then becomes
                                // "<br />", e.g. "a" + 0x2028 + "b" is stored as "a<br />b".
                                prop.Value = item.FieldValue.Replace(Convert.ToChar(0x2028).ToString(), "\r\n").Replace("\r\n", "<br />");
                            }
                            else if (prop.PropertyValueType == typeof(string))
                            {
                                // Plain strings get the same 0x2028 to CRLF step, but no HTML line
                                // breaks.
                                prop.Value = item.FieldValue.Replace(Convert.ToChar(0x2028).ToString(), "\r\n");
                            }
                            else
                            {
                                // Other property types take the raw string, leaving conversion to
                                // the property's own setter.
                                prop.Value = item.FieldValue;
                            }
                        }
                    }
                    else
                    {
                        // Clearing sets null and not an empty string, so the property ends up with
                        // no value.
                        prop.Value = null;
                    }
                }
            }

            // Saving happens after all items so a content touched by several fields is stored as
            // one version.
            foreach (var item in contentDatas)
            {
                if (item.Value != null)
                {
                    ContentReference savedContentRef;
                    AccessLevel accessLevel;
                    // Publishes only when auto-publish is configured and the user holds Publish;
                    // otherwise the clone is checked in, leaving publishing to an editor.
                    if(AppConfig.Instance.AutoPublish && (item.Value as IContent).HasAccessLevel(AccessLevel.Publish, out accessLevel))
                    {
                        // NoAccess asks for no access level at save time; the Edit and Publish
                        // checks above are the gates.
                        savedContentRef = _contentRepository.Save(item.Value as IContent, SaveAction.Publish, AccessLevel.NoAccess);
                        sbMessages.AppendLineIfNotEmpty(string.Format("Updating content {0} at site {1} succeed",
                            savedContentRef, GetCurrentSiteId()));
                    }
                    else
                    {
                        // Checked-in content is reported as updated but not yet published.
                        savedContentRef = _contentRepository.Save(item.Value as IContent, SaveAction.CheckIn, AccessLevel.NoAccess);
                        sbMessages.AppendLineIfNotEmpty(string.Format("The content {0} is updated successfully on site {1} but it hasn't been published yet",
                            savedContentRef, GetCurrentSiteId()));
                    }
                }
            }
            // Errors and success messages are kept apart; both can be non-empty after a partly
            // successful request.
            errorMessage = sbErrMessage.ToString();
            return sbMessages.ToString();
        }
        
        /// <summary>
        /// Lists the printable, editable-in-UI fields of one content item with their current values
        /// in the form the tool expects. It returns null and sets errorMessage if the language is
        /// disabled, the content is missing or read is denied. Each field gets a site-qualified
        /// field id, a display name, a type tag and an Editable flag.
        /// </summary>
        public List<FieldDetailsItem> GetFieldDetails(string contentId, string lang, out string errorMessage)
        {
            errorMessage = string.Empty;
            // An empty language falls back to the master language, and master status decides
            // IsEditable below.
            var langPropId = string.IsNullOrEmpty(lang) ? _defaultLanguageId : lang;
            var isMasterLanguage = _defaultLanguageId.Equals(langPropId, StringComparison.InvariantCultureIgnoreCase);
            if (!LanguageUtils.IsEnableLanguage(langPropId))
            {
                errorMessage = string.Format("Language \"{0}\" on site \"{1}\" is disable", langPropId, GetCurrentSiteId());
                return null;
            }
            // contentId is parsed directly, so it must be a bare id without a site part.
            var contentReq = new ContentReference(contentId);
            var contentData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(contentReq, new LanguageSelector(langPropId)) as ContentData;
            if (contentData == null)
            {
                errorMessage = string.Format("The site \"{0}\" hasn't content \"{1}\"", GetCurrentSiteId(), contentId);
                return null;
            }
            AccessLevel accessLevel;
            if (!(contentData as IContent).HasAccessLevel(AccessLevel.Read, out accessLevel))
            {
                errorMessage = string.Format("You don't have permission to read content data \"{0}\" on site \"{1}\"",
                                    contentId, GetCurrentSiteId());
                return null;
            }
            var resultFieldDetails = new List<FieldDetailsItem>();
            // Properties pass four filters in order: a stored definition, shown in the edit UI, a
            // supported type or the media type, and a printing-channel attribute on the
            // definition.
            foreach (var property in contentData.Property)
            {
                PropertyDefinition definition;
                // Properties without a positive definition id have no stored definition and are
                // skipped.
                if (property.PropertyDefinitionID > 0)
                {
                    definition = ServiceLocator.Current.GetInstance<IPropertyDefinitionRepository>().Load(property.PropertyDefinitionID);
                }
                else
                {
                    definition = null;
                }
                if (definition == null || !definition.DisplayEditUI)
                {
                    continue;
                }
                // The media type is matched by full type name so this assembly needs no reference
                // to it.
                if (!property.IsSupportedPropertyType() && !property.PropertyValueType.FullName.Equals("ImageVault.EPiServer.MediaReference"))
                {
                    continue;
                }
                PrintingPropertyAttribute chanel;
                if (!definition.IsPrintingChannelProperty(out chanel))
                {
                    continue;
                }
                var field = new FieldDetailsItem();
                // The field id joins site, content reference and property name, and this is the id
                // the tool later sends back to the update methods.
                field.FieldId = NamingUtils.CombineFieldIdWithCurrentSiteId(GetCurrentSiteId(), contentReq.ToString(), property.Name);
                var displayName = property.TranslateDisplayName();
                // Falls back to the property name when no translated display name exists; a
                // translated name is trimmed.
                field.DisplayName = !string.IsNullOrEmpty(displayName) ? displayName.Trim() : property.Name;
                if (property.PropertyValueType == typeof(string))
                {
                    field.FieldType = "String";
                    if (property.Value != null)
                    {
                        field.FieldValue = property.Value.ToString();
                    }
                }
                else if (property.PropertyValueType == typeof(XhtmlString))
                {
                    // Rich text is sent as plain text with tags removed, the same form
                    // GetChangedFields compares against.
                    field.FieldType = "XHTMLString";
                    if (property.Value != null)
                    {
                        var value = property.Value.ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            field.FieldValue = value.RemoveHtmlTags();
                        }
                    }
                }
                else if (property.PropertyValueType.FullName.Equals("ImageVault.EPiServer.MediaReference"))
                {
                    // Media fields are filled by the dynamically loaded helper; on any failure the
                    // value stays empty and the error is only logged.
                    field.FieldType = "IVMedia";
                    try
                    {
                        var dllPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) + "\\PELSALIA.ImageVault.dll";
                        if (File.Exists(dllPath))
                        {
                            var imvDll = Assembly.LoadFile(dllPath);
                            Type[] types = imvDll.GetExportedTypes();
                            foreach (var type in types)
                            {
                                if (type.FullName.Equals("PELSALIA.ImageVault.Utils.ImageVaultUtils"))
                                {
                                    dynamic typeInstance = Activator.CreateInstance(type);
                                    string value;
                                    string displayValue;
                                    if (typeInstance.TryToConvertMediaReferenceToUrl(property, out value, out displayValue))
                                    {
                                        field.FieldValue = value;
                                        field.DisplayFieldValue = displayValue;
                                        // The preview URL uses the configured media size from the
                                        // application config.
                                        field.PreviewUrl = typeInstance.GetPreviewUrlById(property, CyveRo.Core.Configuration.AppConfig.Instance.MediaConfiguredSize);
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            LogManager.GetLogger(typeof(InDesignContentRepository)).Error(string.Format("Cannot find {0}", dllPath));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(typeof(InDesignContentRepository)).Error(ex);
                    }
                }
                else if (property.PropertyValueType == typeof(ContentArea))
                {
                    // A content area is sent as a JSON array of its filtered items that are pages
                    // or blocks, each with name, site-qualified id, type, asset folder id and
                    // breadcrumb.
                    field.FieldType = "ContentArea";
                    var areaProperty = property as PropertyContentArea;
                    var listContentItem = new List<ContentItem>();
                    if (areaProperty != null && areaProperty.Value != null)
                    {
                        // FilteredItems is used, so the items listed are those left after the
                        // area's own filtering.
                        var contentAreaItems = (areaProperty.Value as ContentArea).FilteredItems;
                        if (contentAreaItems != null)
                        {
                            foreach (var areaItem in contentAreaItems)
                            {
                                // Items are loaded in the requested language as given, not the
                                // resolved one.
                                var contentShared = _contentRepository.Get<IContent>(areaItem.ContentLink, new LanguageSelector(lang));
                                
                                if (contentShared != null)
                                {
                                    if (contentShared is EPiServer.Core.PageData || contentShared is EPiServer.Core.BlockData)
                                    {
                                        var contentItemShared = new ContentItem
                                        {
                                            ContentName =  contentShared.Name,
                                            ContentId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentShared.ContentLink.ToString())
                                        };
                                        // A content asset folder, when present, is sent as well so
                                        // the tool can browse the item's own media.
                                        var contentAssetUsage = contentShared.ContentLink.GetContentAsset();
                                        if (!ContentReference.IsNullOrEmpty(contentAssetUsage))
                                        {
                                            contentItemShared.ContentAssetId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentAssetUsage.ToString());
                                        }
                                        if (contentShared is EPiServer.Core.PageData)
                                        {
                                            contentItemShared.ContentDataType = "PageData";
                                        }
                                        else if (contentShared is EPiServer.Core.BlockData)
                                        {
                                            contentItemShared.ContentDataType = "BlockData";
                                        }
                                        contentItemShared.NavPathContent = GetNavigationPathOfContent(contentShared.ContentLink);
                                        listContentItem.Add(contentItemShared);
                                    }
                                }
                            }
                            // An empty area leaves FieldValue unset rather than writing "[]".
                            if (listContentItem.Any())
                            {
                                using (StringWriter stringWriter = new StringWriter())
                                {
                                    var serializer = JsonSerializer.CreateDefault();
                                    serializer.Serialize(stringWriter, listContentItem);
                                    field.FieldValue = stringWriter.ToString();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Every remaining supported type is reported as Url and treated as an image
                    // link.
                    field.FieldType = "Url";
                    if (property.Value != null)
                    {
                        // ContentReference values are used directly, while Url values are resolved
                        // through the GUID in their permanent link.
                        var imageLink = property.PropertyValueType == typeof(ContentReference) ? property.Value as ContentReference : PermanentLinkUtility.FindContentReference(PermanentLinkUtility.GetGuid(property.Value.ToString()));
                        if (!ContentReference.IsNullOrEmpty(imageLink))
                        {
                            var imageData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(imageLink) as ImageData;
                            if (imageData != null)
                            {
                                // The value is the site-qualified numeric image id, the same form
                                // UpdateFields accepts for image fields.
                                field.FieldValue = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), imageData.ContentLink.ID.ToString(CultureInfo.InvariantCulture));
                                // Display and preview URLs are built from the blob path; the
                                // preview swaps the file name for "Preview_" plus the image name.
                                field.DisplayFieldValue = MakeOriginalUrl(imageData);
                                field.PreviewUrl = MakePreviewUrl(imageData);
                            }
                        }
                    }
                }
                field.LanguageID = langPropId;
                // Editable needs both the property's own rule for this language and Edit in the
                // access level returned by the read check.
                field.Editable = property.IsEditable(isMasterLanguage) && accessLevel.HasFlag(AccessLevel.Edit);
                resultFieldDetails.Add(field);

            }
            return resultFieldDetails;
        }
        /// <summary>
        /// Exports a page as layout XML into a new folder under App_Data/Import and returns the
        /// file path. Only the page's template-bound properties of types string, XhtmlString and
        /// image links are written, followed by the rendered layout. A second pass then replaces
        /// the empty styles element with the style definitions.
        /// </summary>
        [Obsolete("This method is used for EPiServer mode. This mode should be disable")]
        public bool GetContentDataAndResourcesByXmlFormat(string contentId, string lang, out string resultXmlFilePath, out string errorMessage)
        {
            resultXmlFilePath = string.Empty;
            errorMessage = string.Empty;
            var langPropId = string.IsNullOrEmpty(lang) ? _defaultLanguageId : lang;
            if (!LanguageUtils.IsEnableLanguage(langPropId))
            {
                errorMessage = string.Format("Language \"{0}\" on site \"{1}\" is disable", langPropId, GetCurrentSiteId());
                return false;
            }
            var currentPage = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(new ContentReference(contentId), new LanguageSelector(langPropId)) as PageData;
            if (currentPage == null)
            {
                errorMessage = string.Format("The site \"{0}\" hasn't content \"{1}\"", GetCurrentSiteId(), contentId);
                return false;
            }
            AccessLevel accessLevel;
            if (!currentPage.HasAccessLevel(AccessLevel.Read, out accessLevel))
            {
                errorMessage = string.Format("You don't have permission to read content data \"{0}\" on site \"{1}\"",
                                    contentId, GetCurrentSiteId());
                return false;
            }
            // The import root is created on demand, and each export gets its own GUID-named
            // folder, so concurrent exports never share a file.
            var tempPathFromServer = HttpContext.Current.Server.MapPath("~/App_Data/Import");
            if (!Directory.Exists(tempPathFromServer))
            {
                Directory.CreateDirectory(tempPathFromServer);
            }
            var folderPath = Path.Combine(tempPathFromServer, Guid.NewGuid().ToString());
            DirectoryInfo importFolder = Directory.CreateDirectory(folderPath);
            StringBuilder importFilePath = new StringBuilder(importFolder.FullName);
            importFilePath.Append("\\Import.xml");

            Dictionary<string, string> styleMap;
            Dictionary<string, StyleDefinition> styleDefinitions;
            using (var fs = new FileStream(importFilePath.ToString(), FileMode.Create, FileAccess.ReadWrite))
            {
                using (var writer = XmlWriter.Create(fs, new XmlWriterSettings() { Indent = false }))
                {
                    writer.WriteStartDocument();
                    // The second argument is the namespace parameter of WriteStartElement, so
                    // "content - " plus the page name is written as the element's namespace.
                    writer.WriteStartElement("content", "content - " + currentPage.Name);
                    writer.WriteAttributeString("contentId", NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentId));
                    writer.WriteAttributeString("contentTypeName", currentPage.PageTypeName);
                    writer.WriteAttributeString("contentName", currentPage.Name);
                    writer.WriteAttributeString("langID", langPropId);
                    // An empty styles element is written here and filled in later by
                    // InsertDefaultStyleDefinitionsToXml, which finds it by name.
                    writer.WriteStartElement("styles", "");
                    writer.WriteEndElement();
                    writer.WriteStartElement("data", "");

                    // Stays empty unless the page names a print template, and with no cells no
                    // data fields are written at all.
                    var propDefinitons = new Dictionary<string, CellTemplateData>();
                    var renderedLayout = string.Empty;
                    string definedStyleId = string.Empty;
                    PrintTemplateData printTemplate = null;
                    // The page's PrintTemplateLayout property holds the template id as a string,
                    // which must parse as an Identity.
                    if (currentPage.Property["PrintTemplateLayout"] != null)
                    {
                        var templateIdString = currentPage.Property["PrintTemplateLayout"].Value as string;
                        if (!string.IsNullOrEmpty(templateIdString))
                        {
                            var templateRepo = ServiceLocator.Current.GetInstance<IPrintTemplateRepository>();
                            Identity templateId;
                            if (Identity.TryParse(templateIdString, out templateId))
                            {
                                printTemplate = templateRepo.GetTemplateDataById(templateId);
                                if (printTemplate != null)
                                {
                                    // Rendering the layout also returns the property-name-to-cell
                                    // map that picks which properties are exported and gives their
                                    // style and width.
                                    renderedLayout = RenderPrintTemplateLayout(printTemplate, out propDefinitons, contentId, GetCurrentSiteId());
                                    definedStyleId = printTemplate.StyleDefinitionGroupId;
                                }
                            }
                        }
                    }
                    // Falls back to the default style group when the template names none or its
                    // group cannot be loaded.
                    styleDefinitions = GetDefaultStyleDefinitions(definedStyleId, out styleMap);
                    if (propDefinitons.Count > 0)
                    {
                        foreach (var item in currentPage.Property)
                        {
                            // Metadata properties are excluded even if a cell names them.
                            if (!item.IsMetaData && propDefinitons.ContainsKey(item.Name))
                            {
                                if (item.PropertyValueType == typeof(string))
                                {
                                    writer.WriteStartElement(NamingUtils.CombineFieldIdWithCurrentSiteId(GetCurrentSiteId(), contentId, item.Name), "");
                                    writer.WriteAttributeString("type", "String");
                                    var cellDef = propDefinitons[item.Name];
                                    if (!string.IsNullOrEmpty(cellDef.StyleName))
                                    {
                                        writer.WriteAttributeString("style", propDefinitons[item.Name].StyleName);
                                    }
                                    // Invalid XML characters are removed so the writer accepts the
                                    // text; a null value writes an empty element.
                                    writer.WriteString(item.Value != null ? item.Value.ToString().CleanInvalidXmlChars() : string.Empty);
                                    writer.WriteEndElement();
                                }
                                else if (item.PropertyValueType == typeof(XhtmlString))
                                {
                                    writer.WriteStartElement(NamingUtils.CombineFieldIdWithCurrentSiteId(GetCurrentSiteId(), contentId, item.Name), "");
                                    writer.WriteAttributeString("type", "XHTMLString");
                                    if (item.Value != null)
                                    {
                                        // Text columns below 1 count as one column.
                                        var col = propDefinitons[item.Name].TextColumns > 0 ? propDefinitons[item.Name].TextColumns : 1;
                                        // Width in 1/12 units of 540 less a margin allowance; e.g.
                                        // Width 6, 1 column, margin 10: 0.5*540 - 2*10 = 250. With
                                        // Width 12, 3 columns: round(12/36,4)=0.3333, *540 =
                                        // 179.982, minus 1.5*10 = 164.982.
                                        var childWidth = Math.Round(((float)propDefinitons[item.Name].Width / (12 * col)),4) * 540 - ((col >= 2 ? col - 1.5 : 2) * (printTemplate != null ? printTemplate.Margin : 0));
                                        var parser = new InDesignXmlHtmlParser();
                                        // The parser writes the rich text as child XML of the
                                        // current element, mapping inline styles to names through
                                        // the style definitions and map.
                                        parser.ParseXhtmlToXml(contentId, item.Name, item.Value.ToString().CleanInvalidXmlChars(), writer, styleDefinitions, styleMap, childWidth);
                                    }
                                    else
                                    {
                                        writer.WriteString(string.Empty);
                                    }
                                    writer.WriteEndElement();
                                }
                                else if (item.PropertyValueType == typeof(Url) || item.PropertyValueType == typeof(ContentReference))
                                {
                                    if (item.Value != null)
                                    {
                                        // Image elements are written only when the link resolves
                                        // to ImageData; otherwise the field is left out of the
                                        // export entirely.
                                        var imageLink = item.PropertyValueType == typeof(ContentReference) ? item.Value as ContentReference : PermanentLinkUtility.FindContentReference(PermanentLinkUtility.GetGuid(item.Value.ToString()));
                                        if (!ContentReference.IsNullOrEmpty(imageLink))
                                        {
                                            var imageData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(imageLink) as ImageData;
                                            if (imageData != null)
                                            {
                                                writer.WriteStartElement(NamingUtils.CombineFieldIdWithCurrentSiteId(GetCurrentSiteId(), contentId, item.Name), "");
                                                writer.WriteAttributeString("type", "Url");
                                                // href is always written empty, and the image is
                                                // identified by fieldValue as a site-qualified
                                                // numeric id.
                                                writer.WriteAttributeString("href", string.Empty);
                                                writer.WriteAttributeString("fieldValue", NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), imageData.ContentLink.ID.ToString(CultureInfo.InvariantCulture)));
                                                writer.WriteAttributeString("displayFieldValue", imageData.ContentLink.PublicUrl());
                                                // The ratio attribute is written only when the image
                                                // ratio is positive.
                                                double ratio = imageData.GetRatioOfImage();
                                                if (ratio > 0)
                                                {
                                                    writer.WriteAttributeString("ratio", ratio.ToString(CultureInfo.InvariantCulture));
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Closes the data element; the layout follows as a sibling inside content.
                    writer.WriteEndElement();

                    // The layout string is parsed back as XML and copied whole, so it must be
                    // well-formed with one root element.
                    if (!string.IsNullOrEmpty(renderedLayout))
                    {
                        var layoutBytes = System.Text.Encoding.UTF8.GetBytes(renderedLayout);
                        var layoutStream = new MemoryStream(layoutBytes);
                        var xmlReader = XmlReader.Create(layoutStream);
                        writer.WriteNode(xmlReader, false);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                fs.Flush();
                fs.Close();
            }
            // The file is rewritten only when there are style definitions; otherwise the styles
            // element stays empty.
            if (styleDefinitions != null && styleDefinitions.Any())
            {
                InsertDefaultStyleDefinitionsToXml(styleDefinitions.Values.ToList(), importFilePath.ToString(), currentPage, GetCurrentSiteId());
            }
            resultXmlFilePath = importFilePath.ToString();
            return true;
        }

        /// <summary>
        /// Lists items for the tool's content browser. "root" returns the start page and
        /// "rootBlock" the global block folder, each with the site name as prefix; any other id
        /// returns its readable page, block and folder children. A disabled language returns an
        /// empty list with a message, and for "root" also the enabled languages so the tool can
        /// switch.
        /// </summary>
        public ContentListModel GetContentItems(string parentContentId, string lang, out string errorMessage)
        {
            errorMessage = string.Empty;
            var langPropId = string.IsNullOrEmpty(lang) ? _defaultLanguageId : lang;
            var result = new ContentListModel();
            // The language list is only attached for the root query, where the tool builds its
            // language choice.
            if (!LanguageUtils.IsEnableLanguage(langPropId))
            {
                if (parentContentId.Equals("root", StringComparison.InvariantCultureIgnoreCase))
                {
                    result.IsDisableCurrentLanguage = true;
                    result.Languages = GetAvailableLanguages();
                }
                errorMessage = string.Format("Language \"{0}\" on site \"{1}\" is disable", langPropId, GetCurrentSiteId());
                return result;
            }
            var contentItems = new List<ContentItem>();
            if (parentContentId.Equals("root", StringComparison.InvariantCultureIgnoreCase))
            {
                // The start page is loaded with the requested language as given, and is skipped
                // silently if missing or unreadable.
                var pageShared = _contentRepository.Get<IContent>(ContentReference.StartPage, new LanguageSelector(lang)) as PageData;
                if (pageShared != null)
                {
                    AccessLevel accessLevel;
                    if (pageShared.HasAccessLevel(AccessLevel.Read, out accessLevel))
                    {
                        // HasLayout is always false here; AccessLevel is sent as the numeric value
                        // of the flags enum.
                        var contentItemShared = new ContentItem
                        {
                            ContentId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), pageShared.ContentLink.ToString()),
                            ContentName = string.Format("[{0}] {1}",GetCurrentSiteId() , pageShared.Name),
                            ContentDataType = "PageData",
                            AccessLevel = (int)accessLevel,
                            HasLayout = false
                        };
                        var contentAssetUsage = pageShared.ContentLink.GetContentAsset();
                        if (!ContentReference.IsNullOrEmpty(contentAssetUsage))
                        {
                            contentItemShared.ContentAssetId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentAssetUsage.ToString());
                        }
                        contentItemShared.NavPathContent = GetNavigationPathOfContent(ContentReference.StartPage);
                        contentItems.Add(contentItemShared);
                    }
                }
            }
            else if (parentContentId.Equals("rootBlock", StringComparison.InvariantCultureIgnoreCase))
            {
                // The global block folder is listed without a language selector and without an
                // asset folder id.
                var blockShared = _contentRepository.Get<IContent>(ContentReference.GlobalBlockFolder);
                AccessLevel accessLevel;
                if (blockShared != null && blockShared.HasAccessLevel(AccessLevel.Read, out accessLevel))
                {
                    var contentItemShared = new ContentItem
                    {
                        ContentId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), blockShared.ContentLink.ToString()),
                        ContentName =string.Format("[{0}] {1}", GetCurrentSiteId(), blockShared.Name),
                        ContentDataType = "ContentFolder",
                        AccessLevel = (int)accessLevel
                    };
                    contentItemShared.NavPathContent = GetNavigationPathOfContent(ContentReference.GlobalBlockFolder);
                    contentItems.Add(contentItemShared);
                }
            }
            else
            {
                // parentContentId must be a bare id by now; children are listed in the requested
                // language.
                ContentReference parentReq = new ContentReference(parentContentId);
                var children = _contentRepository.GetChildren<IContent>(parentReq, new LanguageSelector(lang));
                foreach (var content in children)
                {
                    // Media and other content types are left out of the browser.
                    if (content is EPiServer.Core.PageData || content is EPiServer.Core.BlockData || content is ContentFolder)
                    {
                        AccessLevel accessLevel;
                        if (content.HasAccessLevel(AccessLevel.Read, out accessLevel))
                        {
                            var contentItemShared = new ContentItem
                            {
                                ContentId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), content.ContentLink.ToString()),
                                ContentName = content.Name,
                                AccessLevel = (int)accessLevel,
                                HasLayout = false
                            };
                            var contentAssetUsage = content.ContentLink.GetContentAsset();
                            if (!ContentReference.IsNullOrEmpty(contentAssetUsage))
                            {
                                contentItemShared.ContentAssetId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentAssetUsage.ToString());
                            }
                            if (content is EPiServer.Core.PageData)
                            {
                                contentItemShared.ContentDataType = "PageData";
                            }
                            else if (content is EPiServer.Core.BlockData)
                            {
                                contentItemShared.ContentDataType = "BlockData";
                            }
                            else
                            {
                                contentItemShared.ContentDataType = "ContentFolder";
                            }
                            contentItemShared.NavPathContent = GetNavigationPathOfContent(content.ContentLink);
                            contentItems.Add(contentItemShared);
                        }
                    }
                }
            }

            result.ContentItems = contentItems;
            return result;
        }
        /// <summary>
        /// Returns one page, block or folder as a ContentItem, or null. Null comes back with a
        /// message for a disabled language or denied read, and with no message for content of
        /// another type. When isGetFieldDetails is set, the fields from GetFieldDetails are
        /// attached as JSON.
        /// </summary>
        public ContentItem GetContentItem(string contentId, string lang, bool isGetFieldDetails, out string errorMessage)
        {
            errorMessage = string.Empty;
            var langPropId = string.IsNullOrEmpty(lang) ? _defaultLanguageId : lang;
            ContentItem result = null;
            if (!LanguageUtils.IsEnableLanguage(langPropId))
            {
                errorMessage = string.Format("Language \"{0}\" on site \"{1}\" is disable", langPropId, GetCurrentSiteId());
                return result;
            }
            var contentReq = new ContentReference(contentId);
            // Loaded with lang as given, which may be empty, while the enabled check above used
            // the resolved language.
            var content = _contentRepository.Get<IContent>(contentReq, new LanguageSelector(lang));
            if (content is PageData || content is BlockData || content is ContentFolder)
            {
                AccessLevel accessLevel;
                if (content.HasAccessLevel(AccessLevel.Read, out accessLevel))
                {
                    result = new ContentItem
                    {
                        ContentId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), content.ContentLink.ToString()),
                        ContentName = content.Name,
                        AccessLevel = (int)accessLevel,
                        HasLayout = false
                    };
                    var contentAssetUsage = content.ContentLink.GetContentAsset();
                    if (!ContentReference.IsNullOrEmpty(contentAssetUsage))
                    {
                        result.ContentAssetId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentAssetUsage.ToString());
                    }
                    if (content is PageData)
                    {
                        result.ContentDataType = "PageData";
                    }
                    else if (content is BlockData)
                    {
                        result.ContentDataType = "BlockData";
                    }
                    else
                    {
                        result.ContentDataType = "ContentFolder";
                    }
                    result.NavPathContent = GetNavigationPathOfContent(content.ContentLink);

                    if (isGetFieldDetails)
                    {
                        // GetFieldDetails writes into the same errorMessage, so its message
                        // replaces any earlier one from this method.
                        var resultFields = GetFieldDetails(contentId, lang, out errorMessage);
                        if (resultFields != null && resultFields.Any())
                        {
                            using (StringWriter stringWriter = new StringWriter())
                            {
                                var serializer = JsonSerializer.CreateDefault();
                                serializer.Serialize(stringWriter, resultFields);
                                result.FieldDetails = stringWriter.ToString();
                            }
                        }
                    }
                }
                else
                {
                    errorMessage = string.Format("You don't have permission to read content data \"{0}\" on site \"{1}\"",
                                 content.ContentLink, GetCurrentSiteId());
                }
            }

            return result;
        }
        
        /// <summary>
        /// Finds the first descendant of the start page whose name matches exactly, case-sensitive,
        /// in the given language, and returns it like GetContentItem without field details. Null
        /// with an empty message means nothing matched.
        /// </summary>
        public ContentItem GetContentItemByName(string contentName, string lang, out string errorMessage)
        {
            errorMessage = string.Empty;
            var langPropId = string.IsNullOrEmpty(lang) ? _defaultLanguageId : lang;
            ContentItem result = null;
            if (!LanguageUtils.IsEnableLanguage(langPropId))
            {
                errorMessage = string.Format("Language \"{0}\" on site \"{1}\" is disable", langPropId, GetCurrentSiteId());
                return result;
            }
            // Select is lazy, so descendants are loaded one by one and loading stops at the first
            // match, though a late match still costs a load per earlier descendant.
            var content = _contentRepository.GetDescendents(ContentReference.StartPage).Select(x => { return _contentRepository.Get<IContent>(x, new LanguageSelector(lang)); })
                          .FirstOrDefault(x => x != null && x.Name == contentName);
            if (content != null)
            {
                AccessLevel accessLevel;
                if (content.HasAccessLevel(AccessLevel.Read, out accessLevel))
                {
                    result = new ContentItem
                    {
                        ContentId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), content.ContentLink.ToString()),
                        ContentName = content.Name,
                        AccessLevel = (int)accessLevel,
                        HasLayout = false
                    };
                    var contentAssetUsage = content.ContentLink.GetContentAsset();
                    if (!ContentReference.IsNullOrEmpty(contentAssetUsage))
                    {
                        result.ContentAssetId = NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentAssetUsage.ToString());
                    }
                    if (content is PageData)
                    {
                        result.ContentDataType = "PageData";
                    }
                    else if (content is BlockData)
                    {
                        result.ContentDataType = "BlockData";
                    }
                    else
                    {
                        result.ContentDataType = "ContentFolder";
                    }
                    result.NavPathContent = GetNavigationPathOfContent(content.ContentLink);
                }
                else
                {
                    errorMessage = string.Format("You don't have permission to read content data \"{0}\" on site \"{1}\"",
                                 content.ContentLink, GetCurrentSiteId());
                }
            }
            return result;
        }

        /// <summary>
        /// Applies an exported XML file back to a content item. The file supplies the language, an
        /// optional new name and the property values; only properties editable in that language are
        /// written. A failed image id split returns false at once with nothing saved, and otherwise
        /// the clone is published or checked in as in UpdateFields.
        /// </summary>
        [Obsolete("This method is used for EPiServer mode. This mode should be disable")]
        public bool UpdateContentDataFromXmlData(string inputXmlFilePath, string contentId, out string message, out string errorMessage)
        {
            message = string.Empty;
            errorMessage = string.Empty;

            // A null result means the file has no content element matching this content id.
            var importedData = ReadXmlDataFromFile(inputXmlFilePath, contentId);
            if (importedData == null)
            {
                errorMessage = string.Format("XML data to update content \"{0}\" at site \"{1}\" is null", contentId, GetCurrentSiteId());
                return false;
            }
            // The language comes from the file and falls back to the master language.
            var langPropId = string.IsNullOrEmpty(importedData.LangID) ? _defaultLanguageId : importedData.LangID;
            if (!LanguageUtils.IsEnableLanguage(langPropId))
            {
                errorMessage = string.Format("Language \"{0}\" on site \"{1}\" is disable", langPropId, GetCurrentSiteId());
                return false;
            }
            var isMasterLanguage = _defaultLanguageId.Equals(langPropId, StringComparison.InvariantCultureIgnoreCase);
            var contentReq = new ContentReference(contentId);
            var existingContentData = _contentRepository.Get<IContent>(contentReq, new LanguageSelector(langPropId)) as ContentData;
            if (existingContentData != null)
            {
                AccessLevel accessLevel;
                if (!(existingContentData as IContent).HasAccessLevel(AccessLevel.Edit, out accessLevel))
                {
                    errorMessage = string.Format("You don't have permission to update content data \"{0}\" on site \"{1}\"",
                        contentId, GetCurrentSiteId());
                    return false;
                }
                var newContentData = existingContentData.CreateWritableClone() as IContent;
                if (newContentData != null)
                {
                    if (!string.IsNullOrEmpty(importedData.ContentName))
                    {
                        newContentData.Name = importedData.ContentName;
                    }
                    foreach (var contentProp in importedData.Properties)
                    {
                        var prop = newContentData.Property.Get(contentProp.Name);
                        // Properties that are missing or not editable in this language are skipped
                        // without a message.
                        if (prop != null && prop.IsEditable(isMasterLanguage))
                        {
                            if (prop.PropertyValueType == typeof(Url) && !string.IsNullOrEmpty(contentProp.PropertyValue))
                            {
                                string tempSiteId;
                                string tempContentId;
                                // A value that cannot be split aborts the whole import;
                                // errorMessage holds the splitter's message and nothing is saved.
                                if (NamingUtils.TryGetRealContentIdAndSiteId(contentProp.PropertyValue, out tempContentId, out tempSiteId, out errorMessage))
                                {
                                    ContentReference imageContentReq;
                                    if (tempSiteId.Equals(GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(tempContentId) && ContentReference.TryParse(tempContentId, out imageContentReq))
                                    {
                                        var imageData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(imageContentReq) as ImageData;
                                        if (imageData != null)
                                        {
                                            prop.Value = imageData.ContentGuid.GetPermanentLinkUrl(".aspx").ToString();
                                        }
                                        else
                                        {
                                            prop.Value = string.Empty;
                                        }
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (prop.PropertyValueType == typeof(ContentReference) && !string.IsNullOrEmpty(contentProp.PropertyValue))
                            {
                                string tempSiteId;
                                string tempContentId;
                                if (NamingUtils.TryGetRealContentIdAndSiteId(contentProp.PropertyValue, out tempContentId, out tempSiteId, out errorMessage))
                                {
                                    ContentReference imageContentReq;
                                    if (tempSiteId.Equals(GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(tempContentId) && ContentReference.TryParse(tempContentId, out imageContentReq))
                                    {
                                        var imageData = ServiceLocator.Current.GetInstance<IContentRepository>().Get<IContent>(imageContentReq) as ImageData;
                                        prop.Value = imageData != null ? imageData.ContentLink : null;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (prop.PropertyValueType == typeof(XhtmlString) || prop.PropertyValueType == typeof(string))
                            {
                                // Both strings and rich text get 0x2028 replaced by a newline; only
                                // rich text then gets every newline as "<br/>".
                                var value = contentProp.PropertyValue != null ? contentProp.PropertyValue.Replace(Convert.ToChar(0x2028), '\n') : contentProp.PropertyValue;
                                prop.Value = value != null && prop.PropertyValueType == typeof(XhtmlString) ? value.Replace("\n", "<br/>") : value;
                            }
                            else
                            {
                                prop.Value = contentProp.PropertyValue;
                            }
                        }
                    }
                    // Publishes only with auto-publish on and the Publish right; the check-in
                    // branch leaves the import as an unpublished version.
                    if (AppConfig.Instance.AutoPublish && newContentData.HasAccessLevel(AccessLevel.Publish, out accessLevel))
                    {
                        _contentRepository.Save(newContentData, SaveAction.Publish, AccessLevel.NoAccess);
                        message = string.Format("Updating content {0} at site {1} succeed", newContentData.ContentLink, GetCurrentSiteId());
                    }
                    else
                    {
                        _contentRepository.Save(newContentData, SaveAction.CheckIn, AccessLevel.NoAccess);
                        message = string.Format("The content {0} is updated successfully on site {1} but it hasn't been published yet",
                            newContentData.ContentLink, GetCurrentSiteId());
                    }
                    // Reached only when the writable clone is IContent; otherwise the method falls
                    // through to false with an empty errorMessage.
                    return true;
                }
            }
            else
            {
                errorMessage = string.Format("The site \"{0}\" hasn't content \"{1}\"",
                                    GetCurrentSiteId(), contentId);
            }
            return false;
        }

        /// <summary>
        /// Returns the enabled languages, flagging the one whose id matches the master language
        /// without regard to case.
        /// </summary>
        public List<LanguageBranchInfo> GetAvailableLanguages()
        {
            var result = new List<LanguageBranchInfo>();
            var masterId = LanguageUtils.GetMasterLanguage();
            foreach (var lang in ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled())
            {
                result.Add(new LanguageBranchInfo
                {
                    LanguageID = lang.LanguageID,
                    Name = lang.Name,
                    IsMasterLanguage = lang.LanguageID.Equals(masterId, StringComparison.InvariantCultureIgnoreCase)
                });
            }
            return result;
        }

        /// <summary>
        /// contentId must be a bare id; the result is whatever the version extension returns for
        /// that reference.
        /// </summary>
        public int GetContentVersion(string contentId)
        {
            return new ContentReference(contentId).GetLastestPublishedVersion();
        }

        /// <summary>
        /// Replaces a content item's permissions with two entries: the current user with full
        /// access and Everyone with read, breaking inheritance and pushing the list down to
        /// children.
        /// </summary>
        public void CreateDefaultContentSecurityDescriptor(string contentId)
        {
            var contentSecurityRepository = ServiceLocator.Current.GetInstance<IContentSecurityRepository>();
            var content = _contentRepository.Get<IContent>(new ContentReference(contentId)) as IContentSecurable;
            if (content != null)
            {
                // The descriptor is cloned because the loaded one is read-only.
                var descriptor = content.GetContentSecurityDescriptor().CreateWritableClone() as IContentSecurityDescriptor;
                if (descriptor != null)
                {
                    // Inheritance is turned off and existing entries cleared, so the two entries
                    // below are the only ones left.
                    descriptor.IsInherited = false;
                    descriptor.Clear();
                    descriptor.AddEntry(new AccessControlEntry(PrincipalInfo.CurrentPrincipal.Identity.Name, AccessLevel.FullAccess, SecurityEntityType.User));
                    descriptor.AddEntry(new AccessControlEntry(EveryoneRole.RoleName, AccessLevel.Read, SecurityEntityType.Role));
                    // ReplaceChildPermissions also overwrites the access lists of any descendants.
                    contentSecurityRepository.Save(new ContentReference(contentId), descriptor, SecuritySaveType.ReplaceChildPermissions);
                }
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Scans an exported XML file for the first content element whose id resolves to
        /// currentContentId and collects its data fields as properties. Fields must belong to the
        /// same content and current site. It returns null when no content element matches.
        /// </summary>
        [Obsolete("This method is used for EPiServer mode. This mode should be disable")]
        private ContentItem ReadXmlDataFromFile(string xmlFilePath, string currentContentId)
        {
            ContentItem result = null;
            using (FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader xmlReader = XmlReader.Create(fileStream, new XmlReaderSettings() { IgnoreComments = true }))
                {
                    // The first Read moves onto the XML declaration before the element scan.
                    xmlReader.Read();
                    xmlReader.GetAttribute("version");
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "content")
                        {
                            string contentId = xmlReader.GetAttribute("contentId");
                            if (!string.IsNullOrEmpty(contentId))
                            {
                                string tempContentId;
                                string tempSiteId;
                                string errMessage;
                                // The site part of the content id is not checked here; only the
                                // field ids below are matched against the current site.
                                if (NamingUtils.TryGetRealContentIdAndSiteId(contentId, out tempContentId, out tempSiteId, out errMessage)
                                    && tempContentId.Equals(currentContentId, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var content = new ContentItem()
                                    {
                                        ContentId = xmlReader.GetAttribute("contentId"),
                                        ContentType = xmlReader.GetAttribute("contentTypeName"),
                                        ContentName = xmlReader.GetAttribute("contentName"),
                                        LangID = xmlReader.GetAttribute("langID"),
                                        Properties = new List<ContentProperty>()
                                    };
                                    // The inner reader wraps the outer one, so both share one
                                    // position in the file.
                                    var dataReader = XmlReader.Create(xmlReader, new XmlReaderSettings() { IgnoreComments = true });
                                    while (dataReader.Read())
                                    {
                                        if (dataReader.NodeType == XmlNodeType.Element && xmlReader.Name == "data")
                                        {
                                            // Property reading uses a third wrapper over the same
                                            // position, starting inside data.
                                            var propReader = XmlReader.Create(dataReader, new XmlReaderSettings() { IgnoreComments = true });
                                            var continueRead = true;
                                            // The loop ends at the data end tag or at the end of
                                            // the stream.
                                            while (true)
                                            {
                                                if (propReader.NodeType == XmlNodeType.EndElement && propReader.Name == "data")
                                                {
                                                    break;
                                                }
                                                // continueRead is false only right after a
                                                // rich-text value, and then the node the reader
                                                // already moved to is examined without reading past
                                                // it.
                                                if (continueRead && !propReader.Read())
                                                {
                                                    break;
                                                }
                                                continueRead = true;
                                                if (propReader.NodeType == XmlNodeType.Element)
                                                {
                                                    string propName;
                                                    // Element names are field ids; elements that do not
                                                    // resolve to this content on this site are passed
                                                    // over.
                                                    if (NamingUtils.TryGetRealFieldName(propReader.Name, out propName, out tempContentId,
                                                                                       out tempSiteId, out errMessage)
                                                        && tempContentId.Equals(currentContentId, StringComparison.InvariantCultureIgnoreCase)
                                                        && tempSiteId.Equals(GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        var prop = new ContentProperty();
                                                        prop.Name = propName;
                                                        prop.PropertyType = propReader.GetAttribute("type");
                                                        // Image fields take their value from the fieldValue
                                                        // attribute, the site-qualified image id written by
                                                        // the export.
                                                        if (prop.PropertyType == "Url")
                                                        {
                                                            prop.PropertyValue = propReader.GetAttribute("fieldValue");
                                                        }
                                                        else
                                                        {
                                                            if (prop.PropertyType == "XHTMLString")
                                                            {
                                                                // The inner XML has the 0x2028 and 0x2029 characters
                                                                // and newlines turned into "<br/>" before the parser
                                                                // converts it back to XHTML.
                                                                var innerXml = propReader.ReadInnerXml().Replace(Convert.ToChar(0x2028).ToString(), "<br/>").Replace(Convert.ToChar(0x2029).ToString(), "<br/>").Replace("\n", "<br/>");
                                                                // ReadInnerXml has already moved the reader past the element.
                                                                continueRead = false;
                                                                // With an empty inner value, the property is still
                                                                // added with a null value.
                                                                if (!string.IsNullOrEmpty(innerXml))
                                                                {
                                                                    var parser = new InDesignXmlHtmlParser();
                                                                    prop.PropertyValue = parser.ParseXmlToXhtml(innerXml);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                prop.PropertyValue = propReader.ReadString();
                                                            }
                                                        }
                                                        content.Properties.Add(prop);
                                                    }
                                                }
                                            }
                                            // Only the first data element is read; the method then
                                            // returns the content built so far.
                                            break;
                                        }
                                    }
                                    return content;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the layout element as a string and records, for each property name, the first
        /// cell bound to it. Rows with more than one cell are wrapped in a div carrying the column
        /// count, and each cell becomes an empty div with width and height percentages, alignment,
        /// its field id and text column count.
        /// </summary>
        [Obsolete("This method is used for EPiServer mode. This mode should be disable")]
        private string RenderPrintTemplateLayout(PrintTemplateData printTemplate, out Dictionary<string, CellTemplateData> properties, string pageId, string siteId)
        {
            properties = new Dictionary<string, CellTemplateData>();
            var result = new StringBuilder();
            // The margin is written with a "px" suffix, taken directly from the template.
            result.Append(string.Format(CultureInfo.InvariantCulture, "<layout margin=\"{0}px\">", printTemplate.Margin));
            if (printTemplate.Rows != null && printTemplate.Rows.Any())
            {
                foreach (var row in printTemplate.Rows)
                {
                    var cellLenght = row.Cells.Count;
                    if (cellLenght > 1)
                    {
                        result.Append(string.Format("<div cols=\"{0}\">", cellLenght));
                    }
                    if (row.Cells != null && row.Cells.Any())
                    {
                        foreach (var cell in row.Cells)
                        {
                            // A property used by several cells keeps its first cell, so that
                            // cell's style and width govern the export.
                            if (!string.IsNullOrEmpty(cell.PropertyName) && !properties.ContainsKey(cell.PropertyName))
                            {
                                properties.Add(cell.PropertyName, cell);
                            }
                            // Cell width is a share of 12, e.g. Width 4 gives round(100*4/12,4) =
                            // 33.3333 percent.
                            var calWidth = Math.Round(100f * ((float)cell.Width / 12), 4);
                            // Height is the cell's percent of the row's height, e.g. cell 50 in
                            // row 80 gives 40; cells without a property get an empty tagName.
                            result.Append(string.Format(CultureInfo.InvariantCulture, "<div width=\"{0}%\" align=\"{1}\" height=\"{2}%\" tagName=\"{3}\" textColumns=\"{4}\"></div>"
                                                        , calWidth
                                                        , cell.Align
                                                        , (cell.Height * row.Height / 100f)
                                                        , !string.IsNullOrEmpty(cell.PropertyName) ? NamingUtils.CombineFieldIdWithCurrentSiteId(siteId, pageId, cell.PropertyName) : string.Empty
                                                        , cell.TextColumns > 0 ? cell.TextColumns : 1));
                        }
                    }
                    if (cellLenght > 1)
                    {
                        result.Append("</div>");
                    }
                }
            }
            result.Append("</layout>");
            return result.ToString();
        }

        /// <summary>
        /// Loads the style group with the given id, or the default group when the id is empty or
        /// the group is missing. It returns a name-to-definition map and, through definedStyleMap,
        /// a map from each definition's serialized form to its name.
        /// </summary>
        [Obsolete("This method is used for EPiServer mode. This mode should be disable")]
        private Dictionary<string, StyleDefinition> GetDefaultStyleDefinitions(string styleDefGroupId, out Dictionary<string, string> definedStyleMap)
        {
            var styleDefinitions = new Dictionary<string, StyleDefinition>();
            definedStyleMap = new Dictionary<string, string>();
            var sharedRepo = ServiceLocator.Current.GetInstance<IStyleDefinitionRepository>();
            StyleDefinitionGroup group = null;
            if (!string.IsNullOrEmpty(styleDefGroupId))
            {
                group = sharedRepo.GetStyleDefinitionGroup(new ContentReference(styleDefGroupId));
            }
            // A configured id that loads nothing also falls back to the default group.
            if (group == null)
            {
                group = sharedRepo.CreateDefaultStyleDefinitionGroup();
            }
            if (group != null && group.StyleDefinitions != null)
            {
                foreach (StyleDefinition styleDefinition in group.StyleDefinitions)
                {
                    // Style names must be unique in a group, since Dictionary.Add throws on a
                    // repeated key.
                    styleDefinitions.Add(styleDefinition.Name, styleDefinition);
                    var serializeStr = styleDefinition.GetSerializeInfo();
                    // When two definitions serialize alike, the first name is kept for that
                    // serialized form.
                    if (!definedStyleMap.ContainsKey(serializeStr))
                    {
                        definedStyleMap.Add(serializeStr, styleDefinition.Name);
                    }
                }
            }
            return styleDefinitions;
        }

        /// <summary>
        /// Rewrites an exported file into a temporary sibling, replacing the styles element with
        /// one style element per definition and copying every other element under a new content
        /// root, then swaps the temporary file into place. Nothing happens if the file does not
        /// exist.
        /// </summary>
        [Obsolete("This method is used for EPiServer mode. This mode should be disable")]
        private void InsertDefaultStyleDefinitionsToXml(List<StyleDefinition> styleDefinitions, string filePath, PageData pageData, string currentSiteId)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader xmlReader = XmlReader.Create(fileStream, new XmlReaderSettings() { IgnoreComments = true }))
                {
                    // initialize the reader to the beginning of the file.
                    xmlReader.Read();
                    xmlReader.GetAttribute("version");
                    // The temporary file is the original path plus "temp.xml", written while the
                    // original is still open for reading.
                    using (FileStream fs = new FileStream(filePath + "temp.xml", FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (XmlWriter writer = XmlWriter.Create(fs, new XmlWriterSettings() { Indent = false }))
                        {
                            writer.WriteStartDocument();
                            // The root is rebuilt from the page and not copied, so its attributes
                            // are written again from pageData.
                            writer.WriteStartElement("content", "content - " + pageData.Name);
                            writer.WriteAttributeString("contentId", NamingUtils.CombineContentIdWithCurrentSiteId(currentSiteId, pageData.ContentLink.ID.ToString(CultureInfo.InvariantCulture)));
                            writer.WriteAttributeString("contentTypeName", pageData.PageTypeName);
                            writer.WriteAttributeString("contentName", pageData.Name);
                            writer.WriteAttributeString("langID", pageData.LanguageID);

                            // The reader walks the file node by node; non-element nodes and the
                            // old content start tag are only read past.
                            while (!xmlReader.EOF)
                            {
                                // The original styles element was written empty, so one Read moves
                                // past it after the new styles are written.
                                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToLower() == "styles")
                                {
                                    writer.WriteStartElement("styles", "");
                                    foreach (StyleDefinition item in styleDefinitions)
                                    {
                                        writer.WriteStartElement("style", "");
                                        writer.WriteAttributeString("name", item.Name);
                                        writer.WriteAttributeString("color", item.Color);
                                        writer.WriteAttributeString("font-family", item.FontFamily);
                                        writer.WriteAttributeString("font-size", item.FontSize);
                                        writer.WriteAttributeString("font-style", item.FontStyle);
                                        writer.WriteAttributeString("text-align", item.TextAlign);
                                        writer.WriteEndElement();
                                    }
                                    writer.WriteEndElement();
                                    xmlReader.Read();
                                }
                                else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name != "content")
                                {
                                    // WriteNode copies the element with its whole subtree and
                                    // leaves the reader after it, so the loop does not read again
                                    // here.
                                    writer.WriteNode(xmlReader, false);
                                }
                                else
                                {
                                    xmlReader.Read();
                                }
                            }
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                        }
                        fs.Flush();
                        fs.Close();
                    }
                }
            }

            // The original is deleted only after both files are closed, then the temporary file
            // takes its name.
            File.Delete(filePath);
            File.Move(filePath + "temp.xml", filePath);
        }

        /// <summary>
        /// Builds a breadcrumb string "count|ids|titles" by walking up from the item. It stops at
        /// the start page, a block folder or an asset folder, each of which is labelled with the
        /// site name. For page 7 under page 5 under start page 1 on site S, with idN for the
        /// site-qualified id of N, it returns "3|id1|id5|id7|[S] Start &gt; Five &gt; Seven".
        /// </summary>
        private string GetNavigationPathOfContent(ContentReference contentReference)
        {
            // The empty reference, the root page and the waste basket give an empty string and no
            // count.
            if (ContentReference.IsNullOrEmpty(contentReference) || contentReference.CompareToIgnoreWorkID(ContentReference.RootPage) || contentReference.CompareToIgnoreWorkID(ContentReference.WasteBasket))
            {
                return string.Empty;
            }
            StringBuilder navPathTitlesRes = new StringBuilder();
            StringBuilder navPathIdsRes = new StringBuilder();
            int count = 0;
            var contentIterater = contentReference;
            // The walk also stops at the root or waste basket, or when a parent cannot be loaded.
            while (!ContentReference.IsNullOrEmpty(contentIterater) && (!contentIterater.CompareToIgnoreWorkID(ContentReference.RootPage) && !contentIterater.CompareToIgnoreWorkID(ContentReference.WasteBasket)))
            {
                var parent = _contentRepository.Get<IContent>(contentIterater);
                if (parent != null)
                {
                    count++;
                    // The site start page and both block folders end the path with a site-prefixed
                    // title and no leading separator.
                    if (contentIterater.CompareToIgnoreWorkID(ContentReference.StartPage)
                        || contentIterater.CompareToIgnoreWorkID(ContentReference.GlobalBlockFolder)
                        || contentIterater.CompareToIgnoreWorkID(ContentReference.SiteBlockFolder))
                    {
                        navPathTitlesRes.Insert(0, string.Format("[{0}] {1}", GetCurrentSiteId(), parent.Name));
                        navPathIdsRes.Insert(0, NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentIterater.ToString()));
                        break;
                    }
                    // An asset folder ends the path, titled after the content that owns it or "For
                    // This Content" when no owner is found.
                    if (parent is ContentAssetFolder)
                    {
                        navPathIdsRes.Insert(0, NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentIterater.ToString()));
                        var parentAsset = parent as ContentAssetFolder;
                        if (parentAsset.ContentOwnerID != Guid.Empty)
                        {
                            var owner = _contentRepository.Get<IContent>(parentAsset.ContentOwnerID);
                            if (owner != null)
                            {
                                navPathTitlesRes.Insert(0, string.Format("[{0}] For The Content \"{1}\"", GetCurrentSiteId(), owner.Name));
                                break;
                            }
                        }
                        navPathTitlesRes.Insert(0, string.Format("[{0}] For This Content", GetCurrentSiteId()));
                        break;
                    }
                    // Ordinary levels are prepended with "|" before the id and " > " before the
                    // name, which joins them to the head added when the walk stops.
                    navPathIdsRes.Insert(0, string.Format("|{0}", NamingUtils.CombineContentIdWithCurrentSiteId(GetCurrentSiteId(), contentIterater.ToString())));
                    navPathTitlesRes.Insert(0, string.Format(" > {0}", parent.Name));
                    contentIterater = parent.ParentLink;
                }
                else
                {
                    // A parent that cannot be loaded ends the walk, keeping the levels gathered so
                    // far.
                    contentIterater = ContentReference.EmptyReference;
                }
                
            }
            // count includes the level where the walk stopped, so the tool can split the ids part
            // into that many entries.
            return string.Format("{0}|{1}|{2}", count, navPathIdsRes, navPathTitlesRes);
        }
        
        /// <summary>
        /// Thumbnail URL under "/media": the blob path with its last segment replaced by
        /// "Thumbnail_" plus the image name.
        /// </summary>
        private string MakeThumbnailUrl(ImageData imageData)
        {
            return string.Format("/media{0}", CalculateReturnedPath(imageData.BinaryData.ID.AbsolutePath, "Thumbnail_" + imageData.Name));
        }

        /// <summary>
        /// Preview URL built the same way with "Preview_", e.g. "/a/b/c.jpg" for image "c.jpg"
        /// gives "/media/a/b/Preview_c.jpg".
        /// </summary>
        private string MakePreviewUrl(ImageData imageData)
        {
            return string.Format("/media{0}", CalculateReturnedPath(imageData.BinaryData.ID.AbsolutePath, "Preview_" + imageData.Name));
        }

        /// <summary>
        /// Original URL is "/media" followed by the blob path unchanged.
        /// </summary>
        private string MakeOriginalUrl(ImageData imageData)
        {
            return string.Format("/media{0}", imageData.BinaryData.ID.AbsolutePath);
        }

        /// <summary>
        /// Calculates the selected image path based on given name
        /// </summary>
        /// <param name="segments">the segment of representing the image path</param>
        /// <param name="name">selected image's name</param>
        /// <returns>the modified segment</returns>
        private string CalculateReturnedPath(string segments, string name)
        {
            // Empty segments are dropped and the last one replaced, e.g. "/a/b/c.jpg" with
            // "Preview_c.jpg" gives "/a/b/Preview_c.jpg"; a path with one segment or none gives
            // "/" plus the name.
            string[] pathSegments = segments.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string operatedString = "";
            for (int i = 0; i < pathSegments.Length - 1; i++)
            {
                operatedString = operatedString + "/" + pathSegments[i];
            }
            operatedString = operatedString + "/" + name;

            return operatedString;
        }
        #endregion
    }
}
