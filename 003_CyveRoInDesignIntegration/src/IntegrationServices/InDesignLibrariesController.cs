/*
 * Serves Web API endpoints through which a desktop client uploads, replaces, lists, deletes and
 * downloads library content in the CMS, passing each request to two repositories taken from the
 * service locator. Every endpoint that takes an id first runs it through the content repository's
 * CheckValidContentId, which yields the decoded id plus an error message, and only then calls the
 * cloud repository that stores or reads the files. Uploads read the raw request body from
 * HttpContext.Current and reject an empty body before any other check. Validation and storage
 * failures come back as HTTP 200 with ErrorMessage set in a ResponseContentMessage, while
 * exceptions caught inside the try blocks are logged and returned as 500. The preview endpoint
 * keeps a disk cache of resized images under the app-data blobs folder, filled by downloading the
 * image from the site's own URL with a width and height in the query.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;
using log4net;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.ServiceInterfaces;
using PELSALIA.Framework.Utils;
using PELSALIAImageResizer;
using CyveRo.Core.Configuration;
using CyveRo.InDesignIntegration.Atributes;
using CyveRo.InDesignIntegration.Filter;
using CyveRo.InDesignIntegration.Repositories;
using CyveRo.InDesignIntegration.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;

namespace CyveRo.InDesignIntegration.IntegrationServices
{
    /// <summary>
    /// WebAPI function for Creative Cloud Library feature
    /// </summary>
    [RoutePrefix("nisapi")]
    [IdentityBasicAuthentication]
    [AddonVersionFilter]
    public class InDesignLibrariesController : ApiController, IInDesignLibrariesService
    {
        /// <summary>
        /// Storage side: writes print, template, script and profile files, creates and deletes
        /// folders, and returns file, thumbnail and preview data for an id that has already been
        /// decoded.
        /// </summary>
        private IPrintingCloudRepository _indesignCloudRepository;
        /// <summary>
        /// Id side: CheckValidContentId turns the id from the route into the form the storage calls
        /// expect and fills an error message when it cannot. It also supplies the current site id
        /// used in generic failure messages, and a content's version.
        /// </summary>
        private IInDesignContentRepository _inDesignContentRepository;
        /// <summary>
        /// Named after the runtime type, so log entries carry the concrete controller's type name.
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// Web API builds the controller through this parameterless constructor, a new instance per
        /// request, so both repositories and the logger are resolved here from
        /// ServiceLocator.Current before any action runs, rather than being injected.
        /// </summary>
        public InDesignLibrariesController()
        {
            _indesignCloudRepository = ServiceLocator.Current.GetInstance<IPrintingCloudRepository>();
            _inDesignContentRepository = ServiceLocator.Current.GetInstance<IInDesignContentRepository>();
            _logger = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Save print-file to StoreIndesignPrintingJournal EPiServer Cloud's container
        /// </summary>
        /// <param name="issueNo">Issue number for checking of permission</param>
        /// <param name="fileName">print-file's name</param>
        /// <returns>Retrun absolute-path of media-files</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/prints/{issueNo}/{fileName}", Name = "SavePrintFile")]
        public HttpResponseMessage SavePrintFile(string issueNo, string fileName)
        {
            // Get file from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            // The body length is checked before the route values, so a request missing both the
            // body and the file name reports only the missing body. The stream is passed on
            // unread; nothing in this method reads or rewinds it.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Print file is null" });                
            }
            if (string.IsNullOrEmpty(issueNo))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Issue number is empty" });
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Print file name is empty" });
            }
            // contentId receives the decoded issue id and errorMessage the checker's reason; the
            // same errorMessage variable is then reused as the out argument of the write.
            string contentId, errorMessage;
            // The issue number is validated with the last flag set to true, as the read-by-id
            // endpoints do, while listing and most upload endpoints pass false. This call sits
            // outside the try, so an exception it throws is not logged by this method.
            if (_inDesignContentRepository.CheckValidContentId(issueNo, out contentId, out errorMessage, true))
            {
                try
                {
                    // A false return is split two ways: a repository message is passed through,
                    // otherwise a generic message naming the current site id is built, so a failed
                    // write never returns an empty ErrorMessage.
                    if (_indesignCloudRepository.WritePrintFileToAssetMedia(inputStream, fileName, contentId, out errorMessage))
                    {
                        // An empty ResponseContentMessage means success. Because failures also
                        // return 200, clients tell the two apart only by whether ErrorMessage is
                        // set.
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                        }
                        else
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing print file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId())});
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only exceptions raised inside the try reach here. They are logged, then
                    // returned as a 500 whose body CreateErrorResponse builds from the exception.
                    _logger.Error(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
                }
            }
            // Reached only when the issue number fails validation; errorMessage is whatever
            // CheckValidContentId set, and it may be empty.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get all templates from StoreLibraries EPiServer Cloud content's container
        /// </summary>
        /// <returns>Retrun Id/PelsaliaTitle/TemplateAbsolutePath in json-format</returns>
        [AcceptVerbs("GET")]
        [Route("{version}/libraries/{parentLink}/templates", Name = "GetTemplates")]
        public HttpResponseMessage GetTemplates(string parentLink)
        {
            string contentId, errorMessage;
            // parentLink is decoded first, and the decoded id names the container whose templates
            // are listed. The list from the repository becomes the message payload as returned.
            if (_inDesignContentRepository.CheckValidContentId(parentLink, out contentId, out errorMessage, false))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<List<MediaItemModel>>(
                        _indesignCloudRepository.GetTemplates(contentId)
                    ));
            }
            // On a validation failure the client gets 200 with the checker's message and no list.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get all media-files from StoreLibraries EPiServer Cloud content's container
        /// </summary>
        /// <returns>Retrun Id/PelsaliaTitle/FileAbsolutePath in json-format</returns>
        [HttpGet]
        [Route("{version}/libraries/{parentLink}/projects", Name = "GetProjects")]
        public HttpResponseMessage GetProjects(string parentLink)
        {
            string contentId, errorMessage;
            // Same pattern as GetTemplates, except that the list holds project items taken from
            // under the decoded parent.
            if (_inDesignContentRepository.CheckValidContentId(parentLink, out contentId, out errorMessage, false))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<List<ProjectItemModel>>(
                        _indesignCloudRepository.GetProjects(contentId)
                    ));
            }
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get all media-files from StoreLibraries EPiServer Cloud content's container
        /// </summary>
        /// <returns>Retrun Id/PelsaliaTitle/FileAbsolutePath in json-format</returns>
        [AcceptVerbs("GET")]
        [Route("{version}/libraries/{parentLink}/mediafiles", Name = "GetMediaFiles")]
        public HttpResponseMessage GetMediaFiles(string parentLink)
        {
            string contentId, errorMessage;
            // Same pattern again, returning image media items from under the decoded folder.
            if (_inDesignContentRepository.CheckValidContentId(parentLink, out contentId, out errorMessage, false))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<List<ImageMediaItemModel>>(
                        _indesignCloudRepository.GetMediaFiles(contentId)
                    ));
            }
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get sub media-folders from StoreLibraries EPiServer Cloud content's container
        /// </summary>
        /// <returns>Retrun Id/PelsaliaTitle/FileAbsolutePath in json-format</returns>
        [AcceptVerbs("GET")]
        [Route("{version}/libraries/{parentLink}/mediafolders", Name = "GetSubFolders")]
        public HttpResponseMessage GetSubFolders(string parentLink)
        {
            string contentId, errorMessage;
            // Lists folders rather than files, so the payload is typed with the base media model.
            if (_inDesignContentRepository.CheckValidContentId(parentLink, out contentId, out errorMessage, false))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<List<BaseMediaModel>>(
                        _indesignCloudRepository.GetMediaFolders(contentId)
                    ));
            }
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Create page-template content to StorePageTemplates EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="templateName">Input page-template file's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/templates/page/{templateName}", Name = "NewPageTemplate")]
        public HttpResponseMessage NewPageTemplate(string templateName)
        {
            // Get page-template content from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            // The body is checked before the name, so an empty upload is reported even when the
            // name is also missing. No id is validated here because this call takes no parent.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Page template file is null" });
            }
            if (string.IsNullOrEmpty(templateName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "File name is empty" });
            }
            try
            {
                string errorMessage;
                // The id argument is string.Empty and the name is filled. UpdatePageTemplate calls
                // the same write with the id filled and the name empty, so the two calls differ
                // only in which of these arguments is left blank.
                if (_indesignCloudRepository.WriteLibraryFileToAssetMedia(inputStream, string.Empty, templateName, out errorMessage))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    // Gives a generic, site-specific message when the repository fails without
                    // saying why, so the client always receives some text.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing page template file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                // The same logging and 500 response as the other write endpoints. Validation
                // failures never come through here; they return 200.
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Update page-template content to StorePageTemplates EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="templateId">Input page-template file's id</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/templates/page/update/{templateId}", Name = "UpdatePageTemplate")]
        public HttpResponseMessage UpdatePageTemplate(string templateId)
        {
            // Get page-template content from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            // As in the create endpoint, an empty body is rejected first, before the id is looked
            // at.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Page template file is null" });
            }
            string contentId, errorMessage;
            // templateId is decoded with the flag false, and the decoded id, not the raw route
            // value, is what reaches the write.
            if (_inDesignContentRepository.CheckValidContentId(templateId, out contentId, out errorMessage, false))
            {
                try
                {
                    
                    // The same write as NewPageTemplate with the roles swapped: the decoded id is
                    // filled and the name is left empty.
                    if (_indesignCloudRepository.WriteLibraryFileToAssetMedia(inputStream, contentId, string.Empty, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }
                    else
                    {
                        // When the write fails with a repository message, this branch has no
                        // return of its own. Control leaves the if, and the final return sends
                        // that same errorMessage, so the client sees the same outcome as from the
                        // sibling endpoints.
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing page template file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
                }
            }
            // Serves both a failed id decode and a failed write that carried its own message.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Create document-template content to StoreLibraries EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="templateName">Input document-template file's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/templates/document/{templateName}", Name = "NewDocumentTemplateFile")]
        public HttpResponseMessage NewDocumentTemplateFile(string templateName)
        {
            // Get document-template content from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            // Body first, then name, matching the page-template endpoint.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document template file is null" });
            }
            if (string.IsNullOrEmpty(templateName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "File name is empty" });
            }
            try
            {
                string errorMessage;
                // Document templates have their own write method. As with page templates, an empty
                // id together with a name means a new file.
                if (_indesignCloudRepository.WriteDocumentTemplateFileToAssetMedia(inputStream, string.Empty, templateName, out errorMessage))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    // Generic fallback text, used only when the repository gives no reason.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing document template file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Update document-template content of StorePageTemplates EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="templateId">Input document-template file's id</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/templates/document/update/{templateId}", Name = "UpdateDocumentTemplateFile")]
        public HttpResponseMessage UpdateDocumentTemplateFile(string templateId)
        {
            // Get document-template content from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document template file is null" });
            }
            string contentId, errorMessage;
            // The raw templateId is decoded before use; on failure the checker's message is
            // returned at the end of the method.
            if (_inDesignContentRepository.CheckValidContentId(templateId, out contentId, out errorMessage, false))
            {
                try
                {
                    // The decoded id is filled and the name is empty, which is the update form of
                    // the document-template write.
                    if (_indesignCloudRepository.WriteDocumentTemplateFileToAssetMedia(inputStream, contentId, string.Empty, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing document template file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                        }
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
                }
            }
            // Reached only when decoding fails, because every branch inside the if returns.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Create script-file content to StoreLibraries EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="scriptName">Input script-file file's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/templates/script/{scriptName}", Name = "NewScriptFile")]
        public HttpResponseMessage NewScriptFile(string scriptName)
        {
            // Get script-file content from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            // Script uploads follow the same order: body, then name, then the write.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Script file is null" });
            }
            if (string.IsNullOrEmpty(scriptName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "File name is empty" });
            }
            try
            {
                string errorMessage;
                // Scripts use their own write method, with the empty-id form used for a new file.
                if (_indesignCloudRepository.WriteScriptFileToAssetMedia(inputStream, string.Empty, scriptName, out errorMessage))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    // Fallback message built only when the repository returns false without text.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing script file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Update script-file content of StorePageTemplates EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="scriptId">Input script-file file's id</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/templates/script/update/{scriptId}", Name = "UpdateScriptFile")]
        public HttpResponseMessage UpdateScriptFile(string scriptId)
        {
            // Get script-file content from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            // Update of an existing script: the body is checked first and the id is decoded next.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Script file is null" });
            }
            string contentId, errorMessage;
            // The false flag matches the other update and listing endpoints.
            if (_inDesignContentRepository.CheckValidContentId(scriptId, out contentId, out errorMessage, false))
            {
                try
                {
                    // The decoded id plus an empty name selects the update form of the script
                    // write.
                    if (_indesignCloudRepository.WriteScriptFileToAssetMedia(inputStream, contentId, string.Empty, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing script file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                        }
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
                }
            }
            // Only a failed decode lands here.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get content-version of template or media-file by Id
        /// </summary>
        /// <param name="contentId">The content identifier</param>
        [AcceptVerbs("GET")]
        [HttpGet]
        [Route("{version}/libraries/{contentId}/version", Name = "GetContentVersion")]
        public HttpResponseMessage GetContentVersion(string contentId)
        {
            // This endpoint rejects an empty id itself instead of leaving that to the validator,
            // so the message is specific.
            if (string.IsNullOrEmpty(contentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Content id is empty" });
            }
            string pelsaliaContentId, errorMessage;
            // Validation uses the true flag, and the version lookup receives the decoded id.
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pelsaliaContentId, out errorMessage, true))
            {
                // The version is wrapped in an anonymous object, so the payload serializes as an
                // object with a single Version property.
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<object>(new {
                    Version = _inDesignContentRepository.GetContentVersion(pelsaliaContentId)
                }));
            }
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get template or media-file from CreativeCloudLibrary EPiServer Cloud content's container by Id
        /// </summary>
        /// <param name="contentId">The content identifier</param>
        [AcceptVerbs("GET")]
        [Route("{version}/libraries/{contentId}", Name = "Get")]
        [HttpGet]
        public HttpResponseMessage Get(string contentId)
        {
            // An empty id is rejected before any lookup.
            if (string.IsNullOrEmpty(contentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Content id is empty" });
            }
            string pelsaliaContentId, errorMessage;
            Stream data;
            // Both calls sit in one condition joined by &&, so the file is fetched only after the
            // id is valid, and errorMessage ends up holding the reason from whichever step failed.
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pelsaliaContentId, out errorMessage, true)
                && _indesignCloudRepository.GetMediaFileStream(pelsaliaContentId, out data, out errorMessage)
            )
            {
                // The repository's stream becomes the body directly, with no copy made here.
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(data) };
                // The content type is always generic binary whatever the stored format is, so the
                // client must already know what it asked for.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                return result;
            }
            // On failure the client gets a JSON message instead of bytes, still with status 200.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get thumbnail of template or media-file from CreativeCloudLibrary EPiServer Cloud content's container by Id
        /// </summary>
        /// <param name="contentId">The content identifier</param>
        [AcceptVerbs("GET")]
        [Route("{version}/libraries/{contentId}/thumbnail", Name = "GetThumbnail")]
        [HttpGet]
        public HttpResponseMessage GetThumbnail(string contentId)
        {
            // Same empty-id guard as Get.
            if (string.IsNullOrEmpty(contentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Content id is empty" });
            }
            string pelsaliaContentId, errorMessage;
            Stream data;
            // Unlike Get, a null stream also counts as failure even when the repository returns
            // true, because StreamContent cannot wrap null. In that case errorMessage may be
            // empty.
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pelsaliaContentId, out errorMessage, true)
                && _indesignCloudRepository.GetThumbnailStreamOfMediaFile(pelsaliaContentId, out data, out errorMessage) && data != null
            )
            {
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(data) };
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                return result;
            }
            // Covers a failed decode, a failed thumbnail lookup, and a success that produced no
            // data.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Get medium size image file from CreativeCloudLibrary EPiServer Cloud content's container by Id
        /// </summary>
        /// <param name="contentId">The content identifier</param>
        [AcceptVerbs("GET")]
        [Route("{version}/libraries/{contentId}/preview", Name = "GetPreview")]
        [HttpGet]
        public HttpResponseMessage GetPreview(string contentId)
        {
            // Same empty-id guard as the other read endpoints.
            if (string.IsNullOrEmpty(contentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Content id is empty" });
            }
            string pelsaliaContentId, errorMessage;
            // Any failure here, or a null image from the repository, ends at the final return with
            // whatever errorMessage was set last.
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pelsaliaContentId, out errorMessage, true))
            {
                // The preview call returns the image content itself. Its blob supplies both the
                // cache path and, when the cache misses, the original bytes.
                ImageData imgData = _indesignCloudRepository.GetPreviewStreamOfMediaFile(pelsaliaContentId, out errorMessage);

                //Add redirect to medium size image
                string imageUrl = "";
                // The configured size read next is a pixel count, not a side length, because it is
                // compared with width times height further down. Its text form also tags the cache
                // file name, so changing the setting starts a new cache entry and leaves the old
                // files on disk.
                if (imgData != null)
                {
                    // Update Image with new size
                    string configuredSize = AppConfig.Instance.MediaConfiguredSize.ToString();
                    // LocalPath of the blob's id is the path that follows the scheme and host, and
                    // it becomes the relative path of the cached copy.
                    string currentImagePath = imgData.BinaryData.ID.LocalPath;

                    // The size is inserted before the last dot. With a size of 1000000,
                    // '/a/b/photo.jpg' becomes '/a/b/photo_1000000.jpg', and a path with no dot
                    // gets '_1000000' appended at the end.
                    int lastIndexDot = currentImagePath.LastIndexOf(".");
                    string newImagePath = "";
                    if (lastIndexDot == -1)
                    {
                        newImagePath = currentImagePath + "_" + configuredSize;
                    } else
                    {
                        newImagePath = currentImagePath.Substring(0, lastIndexDot) + "_" + configuredSize + currentImagePath.Substring(lastIndexDot);
                    }

                    // Check file size has previous change
                    string newImageFileName = "";
                    // AppData.BasePath is used as given when a directory exists there; otherwise
                    // it is treated as relative to the application's physical folder. Either way
                    // the cached file sits in a blobs folder under it, at the blob's own path with
                    // the size suffix.
                    string baseDir = EPiServer.Framework.Configuration.EPiServerFrameworkSection.Instance.AppData.BasePath;
                    if (System.IO.Directory.Exists(baseDir))
                    {
                        newImageFileName = baseDir + "/blobs" + newImagePath;
                    }
                    else
                    {
                        newImageFileName = HostingEnvironment.ApplicationPhysicalPath + baseDir + "/blobs" + newImagePath;
                    }

                    // A cache hit is served without opening the original image or making any
                    // network call.
                    if (System.IO.File.Exists(newImageFileName))
                    {
                        // The file is copied into memory and closed straight away, so the cache
                        // file is not held open while the response is sent, and the returned
                        // stream is rewound to 0.
                        FileStream fileStream = new FileStream(newImageFileName, FileMode.Open, FileAccess.Read);
                        Stream streamData = new MemoryStream();
                        fileStream.Seek(0, SeekOrigin.Begin);
                        fileStream.CopyTo(streamData);
                        fileStream.Close();
                        streamData.Seek(0, SeekOrigin.Begin);

                        HttpResponseMessage newImgresult = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(streamData) };
                        newImgresult.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        return newImgresult;
                    } 
                    else
                    {
                        // Every sizing step below runs only when the configured size has text.
                        // Otherwise imageUrl stays empty and the original bytes are returned
                        // uncached.
                        if (!string.IsNullOrEmpty(configuredSize))
                        {
                            // Width and height stay 0 unless the image can be read, and 0 sends
                            // the code to the fixed 1024 by 1024 request below.
                            long imgPixelLength = 0;
                            int imgWidth = 0;
                            int imgHeight = 0;

                            try
                            {
                                // The image is opened only to read its dimensions. FromStream with
                                // validation off does not check the pixel data, and the Image is
                                // disposed right after.
                                using (Stream stream = imgData.BinaryData.OpenRead())
                                {
                                    // A null or empty stream leaves both dimensions at 0.
                                    if (stream != null && stream.Length > 0)
                                    {
                                        Image image = Image.FromStream(stream, false, false);
                                        imgWidth = image.Width;
                                        imgHeight = image.Height;

                                        image.Dispose();
                                    }

                                    stream.Close();
                                }
                            }
                            catch (IOException)
                            {
                            }

                            // Only IOException is swallowed above; any other exception thrown
                            // while reading the image leaves this method uncaught.
                            long configuredPixelLength = AppConfig.Instance.MediaConfiguredSize;
                            // Scaling happens only when the configured count is positive and both
                            // dimensions are known; otherwise the else branch asks for 1024 by
                            // 1024.
                            if (configuredPixelLength > 0 && imgWidth > 0 && imgHeight > 0)
                            {
                                int w = imgWidth;
                                int h = imgHeight;

                                // If the image already has no more pixels than configured, w and h
                                // keep their original values, so the request asks for the image at
                                // its own size.
                                imgPixelLength = imgWidth * imgHeight;
                                if (configuredPixelLength < imgPixelLength)
                                {
                                    // Both sides are divided by the square root of the pixel
                                    // ratio, which keeps the aspect ratio and brings the area
                                    // close to the configured count. Example: 4000 by 3000 is
                                    // 12,000,000 pixels; with 1,000,000 configured the ratio is 12
                                    // and its root about 3.4641, giving w = 1155 and h = 866 after
                                    // rounding, about 1,000,230 pixels.
                                    var resizeFilter = Math.Sqrt((double)imgPixelLength / (double)configuredPixelLength);
                                    w = (int)Math.Round(imgWidth / resizeFilter); //compress image by width
                                    h = (int)Math.Round(imgHeight / resizeFilter);
                                }

                                //Resize image with new dimension
                                imageUrl = GetAbsolutePath(UrlResolver.Current.GetUrl(imgData.ContentLink), false);
                                // The image content's public URL is made absolute from site
                                // settings and w and h are added as a query string, so the resized
                                // bytes come from whatever serves that URL on this site.
                                imageUrl = string.Format(imageUrl + "?w={0}&h={1}", w, h);
                            }
                            else
                            {
                                // Fixed fallback size used when no scaling could be worked out. It
                                // is sent as given, without regard to the image's aspect ratio.
                                int w = 1024;
                                int h = 1024;

                                imageUrl = GetAbsolutePath(UrlResolver.Current.GetUrl(imgData.ContentLink), false);
                                imageUrl = string.Format(imageUrl + "?w={0}&h={1}", w, h);
                            }
                        }

                        // An empty URL means no size was configured; the original bytes are
                        // returned as they are and nothing is cached.
                        if(!string.IsNullOrEmpty(imageUrl))
                        {
                            Stream streamData = null;
                            // The resized image is fetched over HTTP from this same site. The
                            // helper sets the stream to null on any failure instead of throwing.
                            GetStreamFromUrl(imageUrl, out streamData);

                            // When the download fails, the original image is served uncached, so
                            // the next request for the same id tries the download again.
                            if(streamData == null)
                            {
                                streamData = imgData.BinaryData.OpenRead();

                                HttpResponseMessage originalImageResult = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(streamData) };
                                originalImageResult.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                                return originalImageResult;
                            }
                           
                            // Save image to folder
                            string fileDir = Path.GetDirectoryName(newImageFileName);
                            // The cache folder for this blob may not exist yet, so it is created,
                            // along with any missing parent folders, before the file is written.
                            if (!System.IO.Directory.Exists(fileDir))
                            {
                                System.IO.Directory.CreateDirectory(fileDir);
                            }
                            // The downloaded bytes go to a file of this request's own first, which
                            // then takes the cache name unless another request has already put
                            // the same image there. The same memory stream is then reused for the
                            // response.
                            string tempImageFileName = newImageFileName + "." + Guid.NewGuid().ToString("N");
                            FileStream fileStream = System.IO.File.Create(tempImageFileName);
                            if (fileStream != null)
                            {
                                streamData.Seek(0, SeekOrigin.Begin);
                                streamData.CopyTo(fileStream);
                                fileStream.Close();
                            }
                            try
                            {
                                System.IO.File.Move(tempImageFileName, newImageFileName);
                            }
                            catch (IOException)
                            {
                                System.IO.File.Delete(tempImageFileName);
                            }
                            // This rewind is required because CopyTo left the position at the end;
                            // without it the response body would be empty.
                            streamData.Seek(0, SeekOrigin.Begin);

                            // The resized bytes are returned as generic binary, like every other
                            // download here.
                            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(streamData) };
                            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            return result;
                        }
                        else
                        {
                            // Same result as the failed-download path: original bytes, no cache
                            // write.
                            Stream streamData = imgData.BinaryData.OpenRead();
                            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(streamData) };
                            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            return result;
                        }
                    }

                }
            }
            // Reached when the id fails validation or the repository returns no image.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Downloads the whole body of absoluteUrl into a MemoryStream, or sets stream to null if
        /// WebClient throws for any reason, including a non-success HTTP status. The result is
        /// therefore seekable, which the caller depends on when it rewinds twice.
        /// </summary>
        private void GetStreamFromUrl(string absoluteUrl, out Stream stream)
        {
            try
            {
                // The WebClient carries none of the incoming request's cookies or credentials; it
                // makes a separate request of its own.
                WebClient client = new WebClient();
                stream = new MemoryStream(client.DownloadData(absoluteUrl));
            }
            catch (Exception)
            {
                stream = null;
            }
        }

        /// <summary>
        /// Makes a virtual path absolute with UriSupport.AbsoluteUrlBySettings. With the flag set,
        /// it first appends a 'thumbnail' segment, adding a slash only when the path lacks one.
        /// GetPreview calls it only with false.
        /// </summary>
        private string GetAbsolutePath(string virtualPath, bool thumbnaill)
        {
            if(thumbnaill)
            {
                return UriSupport.AbsoluteUrlBySettings(VirtualPathUtility.AppendTrailingSlash(virtualPath) + "thumbnail");
            }
            else
            {
                return UriSupport.AbsoluteUrlBySettings(virtualPath);
            }
            
        }

        /// <summary>
        /// Create folder content to StoreLibraries EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="parentId">Parent id</param>
        /// <param name="folderName">Input folder's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [HttpGet]
        [Route("{version}/libraries/templates/folder/{parentId}/{folderName}", Name = "CreateFolder")]
        public HttpResponseMessage CreateFolder(string parentId, string folderName)
        {
            // The folder name can come from a FileName header, which takes precedence over the
            // route segment. Either source is passed through NamingUtils.UTF32ToString.
            string fileName = "";
            // Get file from request
            try
            {                
                // Any exception here, such as the one GetValues raises when the header is absent,
                // just leaves the header name empty.
                fileName = NamingUtils.UTF32ToString(
                    Request.Headers.GetValues("FileName").FirstOrDefault()
                );
            }
            catch (Exception)
            {
                fileName = string.Empty;
            }
            // The route value is decoded only when there is no header name; a header name replaces
            // it entirely.
            if (string.IsNullOrEmpty(fileName))
            {
                folderName = NamingUtils.UTF32ToString(folderName);
            }
            else
            {
                folderName = fileName;
            }
            // parentId is checked after the name is resolved, so the name handling runs even for
            // requests that then fail here.
            if (string.IsNullOrEmpty(parentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "ParentId is empty" });
            }
            if (string.IsNullOrEmpty(folderName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Folder name is empty" });
            }
            try
            {
                string parentIdDecoded, errorMessage;
                // The folder is created under the decoded parent only when decoding succeeds, and
                // errorMessage carries the reason from whichever call failed.
                if (_inDesignContentRepository.CheckValidContentId(parentId, out parentIdDecoded, out errorMessage, false)
                    && _indesignCloudRepository.CreateFolderToAssetMedia(parentIdDecoded, folderName, out errorMessage)
                )
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    // Generic fallback when neither call gave a reason.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Create folder on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Delete asset content in StoreLibraries EPiServer Cloud content's container
        /// </summary>
        /// <param name="contentId">content Id encode by Base64 algorithm with format: {"ContentType"}/{"StorePath"}/.../{"ContentOrderByCreated"} </param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [HttpDelete]
        [Route("{version}/libraries/templates/delete/{contentId}", Name = "DeleteAsset")]
        public HttpResponseMessage DeleteAsset(string contentId)
        {
            // An empty id is rejected before any decoding.
            if (string.IsNullOrEmpty(contentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Folder Id is empty" });
            }
            try
            {
                string pelsaliaContentId, errorMessage;
                // After decoding, the id is passed to DeleteFolderFromAssetMedia; what gets
                // deleted is decided by that call.
                if (_inDesignContentRepository.CheckValidContentId(contentId, out pelsaliaContentId, out errorMessage, false)
                    && _indesignCloudRepository.DeleteFolderFromAssetMedia(pelsaliaContentId, out errorMessage)
                )
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    // Same fallback pattern: a generic site-specific message only when the
                    // repository gives none.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Delete folder on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Create document-template content to StorePageTemplates EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="parentId">Parent id</param>
        /// <param name="documentTemplateName">Input document-template file's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [AcceptVerbs("PUT")]
        [HttpPut]
        [Route("{version}/libraries/templates/document/{parentId}/{documentTemplateName}", Name = "CreateDocumentTempalteFile")]
        public HttpResponseMessage CreateDocumentTempalteFile(string parentId, string documentTemplateName)
        {
            // Name handling is the same as in CreateFolder: the header first, the decoded route
            // segment otherwise.
            string fileName = "";
            // Get file from request
            try
            {
                fileName = NamingUtils.UTF32ToString(
                    Request.Headers.GetValues("FileName").FirstOrDefault()
                );
            }
            catch (Exception)
            {
                fileName = string.Empty;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                documentTemplateName = NamingUtils.UTF32ToString(documentTemplateName);
            }
            else
            {
                documentTemplateName = fileName;
            }
            // The body is read only after the name is settled, yet an empty body is still reported
            // before a missing parent or name.
            Stream inputStream = HttpContext.Current.Request.InputStream;
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document template file is null" });
            }
            if (string.IsNullOrEmpty(parentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "ParentId is empty" });
            }
            if (string.IsNullOrEmpty(documentTemplateName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "File name is empty" });
            }
            try
            {
                string parentIdDecoded, errorMessage;
                // Unlike NewDocumentTemplateFile, which writes with no parent, this decodes
                // parentId and creates the template under it through a separate create call.
                if (_inDesignContentRepository.CheckValidContentId(parentId, out parentIdDecoded, out errorMessage, false)
                    && _indesignCloudRepository.CreateDocumentTemplateFileToAssetMedia(inputStream, parentIdDecoded, documentTemplateName, out errorMessage)
                )
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    // Fallback text used only when the create returns false without a message.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Create document template file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Create page-template content to StoreLibraries EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="parentId">Parent id</param>
        /// <param name="pageTemplateName">Input page-template file's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [HttpPut]
        [Route("{version}/libraries/templates/page/{parentId}/{pageTemplateName}", Name = "CreatePageTemplate")]
        public HttpResponseMessage CreatePageTemplate(string parentId, string pageTemplateName)
        {
            // Header name first, then the decoded route segment, as in the other
            // create-under-parent endpoints.
            string fileName = "";
            // Get file from request
            try
            {
                fileName = NamingUtils.UTF32ToString(
                    Request.Headers.GetValues("FileName").FirstOrDefault()
                );
            }
            catch (Exception)
            {
                fileName = string.Empty;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                pageTemplateName = NamingUtils.UTF32ToString(pageTemplateName);
            }
            else
            {
                pageTemplateName = fileName;
            }
            // Checks run in order: body, then parent, then name.
            Stream inputStream = HttpContext.Current.Request.InputStream;
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Page template file is null" });
            }
            if (string.IsNullOrEmpty(parentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "ParentId is empty" });
            }
            if (string.IsNullOrEmpty(pageTemplateName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "File name is empty" });
            }
            try
            {
                string parentIdDecoded, errorMessage;
                // Decode and create share one condition, so a bad parent stops the request before
                // anything is written.
                if (_inDesignContentRepository.CheckValidContentId(parentId, out parentIdDecoded, out errorMessage, false)
                    && _indesignCloudRepository.CreatePageTemplateFileToAssetMedia(inputStream, parentIdDecoded, pageTemplateName, out errorMessage)
                )
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing page template file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Create script-file content to StoreLibraries EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="parentId">Parent id</param>
        /// <param name="scriptName">Input script-file file's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [HttpPut]
        [Route("{version}/libraries/templates/script/{parentId}/{scriptName}", Name = "CreateScriptFile")]
        public HttpResponseMessage CreateScriptFile(string parentId, string scriptName)
        {
            // Same name resolution as the other create-under-parent endpoints.
            string fileName = "";
            // Get file from request
            try
            {
                fileName = NamingUtils.UTF32ToString(
                    Request.Headers.GetValues("FileName").FirstOrDefault()
                );
            }
            catch (Exception)
            {
                fileName = string.Empty;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                scriptName = NamingUtils.UTF32ToString(scriptName);
            }
            else
            {
                scriptName = fileName;
            }
            // An empty body is rejected before the parent and the name are checked.
            Stream inputStream = HttpContext.Current.Request.InputStream;
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Script file is null" });
            }
            if (string.IsNullOrEmpty(parentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "ParentId is empty" });
            }
            if (string.IsNullOrEmpty(scriptName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "File name is empty" });
            }
            try
            {
                string parentIdDecoded, errorMessage;
                // The script is created under the decoded parent through its own create call.
                if (_inDesignContentRepository.CheckValidContentId(parentId, out parentIdDecoded, out errorMessage, false)
                    && _indesignCloudRepository.CreateScriptFileToAssetMedia(inputStream, parentIdDecoded, scriptName, out errorMessage)
                )
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing script file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Create profile file to StoreLibraries EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="parentId">Parent id</param>
        /// <param name="profileName">Input profile file's name</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [HttpPut]
        [Route("{version}/libraries/templates/profile/{parentId}/{profileName}", Name = "CreateProfile")]
        public HttpResponseMessage CreateProfile(string parentId, string profileName)
        {
            // Same header-then-route name handling as the other create endpoints.
            string fileName = "";
            // Get file from request
            try
            {
                fileName = NamingUtils.UTF32ToString(
                    Request.Headers.GetValues("FileName").FirstOrDefault()
                );
            }
            catch (Exception)
            {
                fileName = string.Empty;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                profileName = NamingUtils.UTF32ToString(profileName);
            }
            else
            {
                profileName = fileName;
            }

            // Body, parent and name are checked in that order; the profile-specific messages
            // differ only in wording.
            Stream inputStream = HttpContext.Current.Request.InputStream;
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Profile file is null" });
            }
            if (string.IsNullOrEmpty(parentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "ParentId is empty" });
            }
            if (string.IsNullOrEmpty(profileName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Profile name is empty" });
            }
            try
            {
                string parentIdDecoded, errorMessage;
                // Profiles use a dedicated create call that takes the decoded parent and the
                // resolved name.
                if (_inDesignContentRepository.CheckValidContentId(parentId, out parentIdDecoded, out errorMessage, false)
                    && _indesignCloudRepository.CreateProfileFileToAssetMedia(inputStream, parentIdDecoded, profileName, out errorMessage)
                )
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Create profile file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Update profile file of StorePageTemplates EPiServer Cloud content's container, it's called for uploading file from Local-disk
        /// </summary>
        /// <param name="profileId">Input profile file's id</param>
        /// <returns>Returns empty if successfully, otherwise content of error message</returns>
        [HttpPut]
        [Route("{version}/libraries/templates/profile/update/{profileId}", Name = "UpdateProfile")]
        public HttpResponseMessage UpdateProfile(string profileId)
        {
            // Get content from request
            Stream inputStream = HttpContext.Current.Request.InputStream;
            // The body check again comes first.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Profile file is null" });
            }
            // Unlike the other update endpoints, an empty id is rejected here before it is
            // decoded.
            if (string.IsNullOrEmpty(profileId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Content id is empty" });
            }
            try
            {
                string contentId, errorMessage;
                // Decode and update share one condition. The profile update takes only the stream
                // and the decoded id, with no name.
                if (_inDesignContentRepository.CheckValidContentId(profileId, out contentId, out errorMessage, false)
                    && _indesignCloudRepository.UpdateProfileFileToAssetMedia(inputStream, contentId, out errorMessage)
                )
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                else
                {
                    // Generic fallback when the update fails without a reason; this path uses the
                    // same wording as the profile create endpoint.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Create profile file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                }
            }
            catch (Exception ex)
            {
                // Logged and returned as 500, like every other exception caught in this
                // controller.
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

    }
}
