/*
 * Web API controller the layout plugin calls under "nisapi/{version}/projects" to list project and
 * print folders, create issue and document pages, and create or replace document and print files.
 * Every action first checks its inputs. Write actions then pass the caller's id through the
 * content repository's CheckValidContentId to get a content id, and hand the raw request body
 * stream with that id to the cloud repository. Expected failures come back as 200 OK with
 * ErrorMessage set in a ResponseContentMessage, so the plugin always reads the body. Only
 * exceptions thrown inside a try block become a logged 500 response.
 */
using log4net;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.ServiceInterfaces;
using PELSALIA.Framework.Utils;
using PELSALIAImageResizer;
using CyveRo.InDesignIntegration.Atributes;
using CyveRo.InDesignIntegration.Filter;
using CyveRo.InDesignIntegration.Repositories;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Services.Description;

namespace CyveRo.InDesignIntegration.IntegrationServices
{
    /// <summary>
    /// The authentication and version filter attributes are declared on the class, so they apply to
    /// every action below.
    /// </summary>
    [RoutePrefix("nisapi")]
    [IdentityBasicAuthentication]
    [AddonVersionFilter]
    public class InDesignProjectsController : ApiController, IInDesignProjectsService
    {
        /// <summary>
        /// Both repositories and the logger are set once in the constructor and only read
        /// afterwards; Web API builds a new controller for each request, so nothing here is shared
        /// between requests.
        /// </summary>
        private IPrintingCloudRepository _indesignCloudRepository;
        private IInDesignContentRepository _inDesignContentRepository;
        private ILog _logger;
        public InDesignProjectsController()
        {
            // A parameterless constructor has no injected arguments, so the repositories are
            // resolved from the EPiServer service locator; if a service is not registered, the
            // controller cannot be built and no action runs.
            _indesignCloudRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IPrintingCloudRepository>();
            _inDesignContentRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IInDesignContentRepository>();
            _logger = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// The {version} route segment only takes part in route matching; this action does not read
        /// it.
        /// </summary>
        [Route("{version}/projects", Name = "GetAllProjects")]
        [AcceptVerbs("GET")]
        public HttpResponseMessage GetAllProjects()
        {
            try
            {
                string errorMessage;
                // The repository returns the model and an error text together, so one OK response
                // can carry partial data and a message at the same time.
                var projectModel = _indesignCloudRepository.GetAllProjects(out errorMessage);
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<ProjectListModel>(projectModel) { ErrorMessage = errorMessage });
            }
            catch (Exception ex)
            {
                // Unexpected failures are logged with their stack trace, but the client receives
                // only ex.Message in the 500 body.
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("{version}/projects/issues/documents/{desDocId}/{docFileName}", Name = "SaveDocumentFile")]
        [AcceptVerbs("PUT")]
        [HttpPut]
        public HttpResponseMessage SaveDocumentFile(string desDocId, string docFileName)
        {
            // The whole request body is the file, so an empty body is rejected before any
            // repository call and is reported as an OK response with an error message, not as an
            // HTTP error.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document file is null" });
            }

            try
            {
                string contentId, errorMessage;
                // The plugin's desDocId is validated and turned into contentId; if this fails, the
                // validator's own errorMessage is returned further down.
                if (_inDesignContentRepository.CheckValidContentId(desDocId, out contentId, out errorMessage, true))
                {
                    string newUrl;
                    // The request InputStream goes straight to the cloud repository without
                    // buffering; on success the URL of the written media comes back in Content.
                    if (_indesignCloudRepository.WriteDocumentFileToAssetMedia(HttpContext.Current.Request.InputStream, contentId, docFileName, out newUrl, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { Content = newUrl });
                    }

                    // A failure from the write step that carries its own message is passed through
                    // unchanged; only a failure without a message gets the generic text naming the
                    // current site id.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Writing document file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                }
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // This overload of CreateErrorResponse builds the error body from the exception
                // object, so how much detail the client sees depends on the Web API error detail
                // policy. GetAllProjects instead sends only the message text.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        [Route("{version}/projects/issues", Name = "CreateNewIssue")]
        [AcceptVerbs("POST")]
        [HttpPost]
        public HttpResponseMessage CreateNewIssue([FromBody] string issueName)
        {
            // A missing or empty body binds issueName to null or "", and both are stopped here
            // before a page is created.
            if (string.IsNullOrEmpty(issueName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Issue name is empty" });
            }

            try
            {
                string errorMessage, parentLinkID;
                // CreateNewIssuePage reports through its return value and two out strings; the
                // branches below choose the response from whichever of them is set.
                if (_inDesignContentRepository.CreateNewIssuePage(issueName, out errorMessage, out parentLinkID))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>(errorMessage));
                }
                if (!string.IsNullOrEmpty(parentLinkID))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = parentLinkID });
                }
                // Reached when creation failed and parentLinkID is empty; the message then names
                // the current site id.
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Creating new issue page on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("{version}/projects/issues/documents", Name = "CreateNewDocument")]
        [AcceptVerbs("POST")]
        [HttpPost]
        public HttpResponseMessage CreateNewDocument([FromBody] DocumentInfo docInfo)
        {
            // docInfo is null when the body is missing or cannot be bound to DocumentInfo.
            if (docInfo == null)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document information is null" });
            }

            string parentContentId, errorMessage;
            // ParentIssueId must resolve to an existing content id before the document page can be
            // created under it.
            if (_inDesignContentRepository.CheckValidContentId(docInfo.ParentIssueId, out parentContentId, out errorMessage, true))
            {
                if (_inDesignContentRepository.CreateNewDocumentPage(parentContentId, docInfo.DocumentName, out errorMessage))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                }
                // When creation failed with a message of its own, control falls out of this block
                // to the final return, which also carries the validator's message when the parent
                // id check fails.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Creating new document page on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        [Route("{version}/projects/document/{parentId}/{documentName}", Name = "CreateDocumentFile")]
        [HttpPut]
        public HttpResponseMessage CreateDocumentFile(string parentId, string documentName)
        {
            string fileName = "";
            try
            {

                // A FileName header takes priority over the route segment. GetValues throws when
                // the header is absent, and a null first value makes the decoding throw, so both
                // cases land in the catch and leave fileName empty.
                fileName = NamingUtils.UTF32ToString(Request.Headers.GetValues("FileName").FirstOrDefault());
            }
            catch (Exception)
            {
                fileName = string.Empty;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                // Without the header, the route value is run through the same
                // NamingUtils.UTF32ToString call. For example, with no header and route segment
                // "x", documentName becomes UTF32ToString("x"); with a non-empty header, the route
                // segment is ignored.
                documentName = NamingUtils.UTF32ToString(documentName);
            }
            else
            {
                documentName = fileName;
            }

            // The checks run in a fixed order: empty body first, then parentId, then the resolved
            // name. The first one that fails decides the message.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document file is null" });
            }
            if (string.IsNullOrEmpty(parentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "ParentId is empty" });
            }
            if (string.IsNullOrEmpty(documentName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document name is empty" });
            }

            try
            {
                string parentContentId, errorMessage;
                // parentId names the container item; the new file is created under the resolved
                // parentContentId with documentName as its name.
                if (_inDesignContentRepository.CheckValidContentId(parentId, out parentContentId, out errorMessage, true))
                {
                    if (_indesignCloudRepository.CreateDocumentFileToAssetMedia(HttpContext.Current.Request.InputStream, parentContentId, documentName, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                    }

                    // Same generic fallback as the other write actions; it is used only when the
                    // repository returns false with an empty errorMessage.
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Create document file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                }
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        [Route("{version}/projects/document/update/{documentId}", Name = "UpdateDocumentFile")]
        [HttpPut]
        public HttpResponseMessage UpdateDocumentFile(string documentId)
        {
            // An update replaces the file of an existing item, so an empty body is refused here,
            // as in the create actions.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document file is null" });
            }

            if (string.IsNullOrEmpty(documentId))
            {
                // documentId can only be null or empty here, and string.Format prints null as an
                // empty string, so the message reads Document Id "" is invalid.
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Document Id \"{0}\" is invalid", documentId) });
            }

            try
            {
                string contentId, errorMessage;
                // Here the id names the file item itself, not a parent, and the resolved contentId
                // tells UpdateDocumentFileToAssetMedia which stored file to overwrite.
                if (_inDesignContentRepository.CheckValidContentId(documentId, out contentId, out errorMessage, true))
                {
                    if (_indesignCloudRepository.UpdateDocumentFileToAssetMedia(HttpContext.Current.Request.InputStream, contentId, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Update document file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                }
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        [Route("{version}/projects/folder/print", Name = "GetPrintFolders")]
        [HttpGet]
        public IHttpActionResult GetPrintFolders()
        {
            // The repository result is returned directly rather than wrapped in
            // ResponseContentMessage, so this body has a different shape from the other actions.
            // It has no try block, so exceptions go to Web API's default handling.
            return Ok(_indesignCloudRepository.GetPrintFolders());
        }

        [Route("{version}/projects/folder/project", Name = "GetProjectFolders")]
        [HttpGet]
        public IHttpActionResult GetProjectFolders()
        {
            // Same shape as GetPrintFolders, but it returns the folders from GetDocumentFolders.
            return Ok(_indesignCloudRepository.GetDocumentFolders());
        }

        [Route("{version}/projects/print/{parentId}/{printFileName}", Name = "CreatePrintFile")]
        [HttpPut]
        public HttpResponseMessage CreatePrintFile(string parentId, string printFileName)
        {
            string fileName = "";
            try
            {

                // Same header-first name resolution as CreateDocumentFile: a missing or null
                // FileName header is caught and leaves fileName empty, and the route segment is
                // used instead.
                fileName = NamingUtils.UTF32ToString(Request.Headers.GetValues("FileName").FirstOrDefault());
            }
            catch (Exception)
            {
                fileName = string.Empty;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                printFileName = NamingUtils.UTF32ToString(printFileName);
            }
            else
            {
                printFileName = fileName;
            }

            // The same validation order as CreateDocumentFile applies: body length, then parentId,
            // then the resolved print file name.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Print file is null" });
            }
            if (string.IsNullOrEmpty(parentId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "ParentId is empty" });
            }
            if (string.IsNullOrEmpty(printFileName))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Print file name is empty" });
            }

            try
            {
                string parentContentId, errorMessage;
                if (_inDesignContentRepository.CheckValidContentId(parentId, out parentContentId, out errorMessage, true))
                {
                    // The body stream is stored as a new print file under the resolved parent
                    // through CreatePrintFileToAssetMedia.
                    if (_indesignCloudRepository.CreatePrintFileToAssetMedia(HttpContext.Current.Request.InputStream, parentContentId, printFileName, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Create profile file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                }
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        [Route("{version}/projects/print/update/{printFileId}", Name = "UpdatePrintFile")]
        [HttpPut]
        public HttpResponseMessage UpdatePrintFile(string printFileId)
        {
            // An empty body is rejected before the id check, so a request that has both an empty
            // body and an empty id gets the body message.
            if (HttpContext.Current.Request.ContentLength == 0)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Document file is null" });
            }

            if (string.IsNullOrEmpty(printFileId))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Print file Id \"{0}\" is invalid", printFileId) });
            }

            try
            {
                string contentId, errorMessage;
                // printFileId must resolve to an existing item; a failed check returns the
                // validator's errorMessage from the last return inside the try block.
                if (_inDesignContentRepository.CheckValidContentId(printFileId, out contentId, out errorMessage, true))
                {
                    // UpdatePrintFileToAssetMedia overwrites the stored print file for contentId
                    // with the request body; an OK response with empty Content and no ErrorMessage
                    // means it succeeded.
                    if (_indesignCloudRepository.UpdatePrintFileToAssetMedia(HttpContext.Current.Request.InputStream, contentId, out errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>());
                    }
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = string.Format("Update profile file on site \"{0}\" failed", _inDesignContentRepository.GetCurrentSiteId()) });
                }
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }
    }
}
