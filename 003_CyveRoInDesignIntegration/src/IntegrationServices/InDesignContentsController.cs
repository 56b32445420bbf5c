/*
 * Exposes content operations under the "nisapi" route prefix, where every route carries a
 * {version} segment and the class attributes apply basic authentication and the add-on version
 * filter before any action runs. Each action hands the real work to IInDesignContentRepository,
 * and most first pass the incoming id through CheckValidContentId and then use the pure content
 * id it yields. Failures usually come back as HTTP 200 with ErrorMessage set in a
 * ResponseContentMessage envelope, and only exceptions thrown while downloading or uploading
 * become 500 responses. Download streams an XML file that the repository writes to disk, while
 * upload first writes the request body to a file under App_Data/Export and then gives that path to
 * the repository.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Web.Http;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.ServiceInterfaces;
using CyveRo.InDesignIntegration.Repositories;
using System.Net.Http;
using CyveRo.InDesignIntegration.Atributes;
using log4net;
using EPiServer.ServiceLocation;
using CyveRo.InDesignIntegration.Filter;
using System.Collections.Generic;

namespace CyveRo.InDesignIntegration.IntegrationServices
{
    [RoutePrefix("nisapi")]
    [IdentityBasicAuthenticationAttribute]
    [AddonVersionFilterAttribute]
    public class InDesignContentsController : System.Web.Http.ApiController, IInDesignContentsService
    {        
        /// <summary>
        /// Every content operation goes through this repository, which is assigned once in a
        /// constructor and never replaced.
        /// </summary>
        private IInDesignContentRepository _inDesignContentRepository;
        private ILog _logger;

        public InDesignContentsController()
        {
            // Resolves the repository from the Episerver service locator.
            _inDesignContentRepository = ServiceLocator.Current.GetInstance<IInDesignContentRepository>();
            _logger = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Lets the caller supply the repository directly instead of resolving it from the service
        /// locator.
        /// </summary>
        public InDesignContentsController(IInDesignContentRepository inDesignContentRepository)
        {
            _inDesignContentRepository = inDesignContentRepository;
            _logger = LogManager.GetLogger(GetType());
        }       

        #region Integration Operations

        [Route("{version}/contents/fields/state", Name = "GetUpdatedFieldStates"), AcceptVerbs("POST")]
        [HttpPost]
        public HttpResponseMessage GetUpdatedFieldStates([FromBody]FieldDetailsItem[] fieldsIn)
        {
            // A null or empty array gets a 200 response whose envelope is typed string rather than
            // the array type, so a client has to check ErrorMessage before it reads Content.
            if (fieldsIn == null || !fieldsIn.Any())
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Field list is null" });

            ResponseContentMessage<FieldDetailsItem[]> response = new ResponseContentMessage<FieldDetailsItem[]>();
            // The repository returns only error text, and the array that was sent in is returned
            // as Content, so anything the repository writes onto those same items reaches the
            // client.
            var errorMessage = _inDesignContentRepository.GetUpdatedFieldStates(fieldsIn);

            response.Content = fieldsIn;
            response.ErrorMessage = errorMessage;
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [Route("{version}/contents/fields/changed", Name = "GetChangedFields"), AcceptVerbs("POST")]
        [HttpPost]
        public HttpResponseMessage GetChangedFields([FromBody]FieldDetailsItem[] needCheckedFields)
        {
            if (needCheckedFields == null || !needCheckedFields.Any())
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Checked field list is null" });

            ResponseContentMessage<List<FieldDetailsItem>> response = new ResponseContentMessage<List<FieldDetailsItem>>();
            string errorMessage;
            // The call can produce a list and an error message together, and both are returned in
            // the same envelope.
            var changedFields = _inDesignContentRepository.GetChangedFields(needCheckedFields, out errorMessage);
            response.Content = changedFields;
            response.ErrorMessage = errorMessage;
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [Route("{version}/contents/fields", Name = "UpdateFields"), AcceptVerbs("POST")]
        [HttpPost]
        public HttpResponseMessage UpdateFields([FromBody]FieldDetailsItem[] needUpdatedFields)
        {
            if (needUpdatedFields == null || !needUpdatedFields.Any())
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Field list is null" });

            string errorMessage;
            // The repository's string result goes into Message, not Content.
            var result = _inDesignContentRepository.UpdateFields(needUpdatedFields, out errorMessage);
            var response = new ResponseContentMessage<string>();
            response.Message = result;
            response.ErrorMessage = errorMessage;

            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [Route("{version}/contents/{contentId}/{lang}/fields", Name = "GetFieldDetails"), AcceptVerbs("GET")]
        public HttpResponseMessage GetFieldDetails(string contentId, string lang)
        {
            // This is the only action that rejects an empty id before validation runs.
            if (string.IsNullOrEmpty(contentId))
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = "Content id is empty" });

            string pureContentId, errorMessage;
            // The final flag is true for every single-item lookup and false only in
            // GetContentTree.
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pureContentId, out errorMessage, true))
            {
                var fieldDetailsResponse = _inDesignContentRepository.GetFieldDetails(pureContentId, lang, out errorMessage);
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<List<FieldDetailsItem>>(fieldDetailsResponse) { ErrorMessage = errorMessage });
            }

            // Reached when validation fails, and errorMessage carries the text that
            // CheckValidContentId set.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        [Route("{version}/contents/{contentId}/{lang}", Name = "GetContentDataAndResources"), AcceptVerbs("GET")]
        public HttpResponseMessage GetContentDataAndResources(string contentId, string lang)
        {
            string pureContentId, errorMessage;
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pureContentId, out errorMessage, true))
            {
                try
                {
                    string exportFile;
                    // On success the repository gives back the path of an export file on disk, and
                    // a false result falls through to the final 200 response with its
                    // errorMessage.
                    if (_inDesignContentRepository.GetContentDataAndResourcesByXmlFormat(pureContentId, lang, out exportFile, out errorMessage))
                    {
                        // The export file is opened for reading and streamed in the response body
                        // instead of being loaded into memory.
                        var response = new HttpResponseMessage(HttpStatusCode.OK)
                        {
                            Content = new StreamContent(File.OpenRead(exportFile))
                        };

                        // An octet-stream type makes the client treat the XML export as a binary
                        // download.
                        response.Content.Headers.ContentType = new MediaTypeHeaderValue(@"application/octet-stream");

                        return response;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // Any exception from the export or from opening the file is logged and turned
                    // into a 500 error response built from the exception.
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
                }
            }

            // Reached both when the id is invalid and when the export returns false.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// The "~/" prefix overrides RoutePrefix, so the URL is
        /// nisapi/{version}/{rootContentId}/{lang}/contents with the root id placed before
        /// "contents".
        /// </summary>
        [Route("~/nisapi/{version}/{rootContentId}/{lang}/contents", Name = "GetContentTree"), AcceptVerbs("GET")]
        public HttpResponseMessage GetContentTree(string rootContentId, string lang)
        {
            string pureContentId, errorMessage;

            // Unlike the other lookups, this validation passes false as the final flag.
            if (_inDesignContentRepository.CheckValidContentId(rootContentId, out pureContentId, out errorMessage, false))
            {
                var contentOverview = _inDesignContentRepository.GetContentItems(pureContentId, lang, out errorMessage);
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<ContentListModel>(contentOverview) { ErrorMessage = errorMessage });
            }

            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        /// <summary>
        /// The bool constraint keeps this route apart from GetFieldDetails, so .../5/en/true
        /// matches here while .../5/en/fields fails the bool parse and goes to GetFieldDetails.
        /// </summary>
        [Route("{version}/contents/{contentId}/{lang}/{isGetFieldDetails:bool}", Name = "GetContentItem"), AcceptVerbs("GET")]
        public HttpResponseMessage GetContentItem(string contentId, string lang, bool isGetFieldDetails)
        {
            string pureContentId, errorMessage;
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pureContentId, out errorMessage, true))
            {
                var contentItem = _inDesignContentRepository.GetContentItem(pureContentId, lang, isGetFieldDetails, out errorMessage);
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<ContentItem>(contentItem) { ErrorMessage = errorMessage });
            }

            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        [Route("{version}/contents/getcontentbyname/{siteId}/{contentName}/{lang}", Name = "GetContentItemByName"), AcceptVerbs("GET")]
        public HttpResponseMessage GetContentItemByName(string siteId, string contentName, string lang)
        {
            // This lookup works by name and never calls CheckValidContentId, so the site id check
            // below is its only guard.
            string errorMessage;

            // Check passing site id against the current site
            if (!siteId.Equals(_inDesignContentRepository.GetCurrentSiteId(), StringComparison.InvariantCultureIgnoreCase))
            {
                // The comparison ignores case, so "SiteA" matches "sitea", and any other value
                // stops the lookup before the repository is asked.
                errorMessage = "The site id doesn't match with current site";
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
            }

            var contentItem = _inDesignContentRepository.GetContentItemByName(contentName, lang, out errorMessage);
            // A null item returns only the string envelope with the repository's errorMessage, and
            // a found item may still carry an error message.
            if (contentItem != null)
            {
                return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<ContentItem>(contentItem) { ErrorMessage = errorMessage });
            }

            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }

        [HttpPut]
        [Route("{version}/contents/{contentId}", Name = "UpdateContentData"), AcceptVerbs("PUT")]
        public HttpResponseMessage UpdateContentData(string contentId)
        {
            string pureContentId, errorMessage;
            if (_inDesignContentRepository.CheckValidContentId(contentId, out pureContentId, out errorMessage, true))
            {
                // An empty body (ContentLength 0) goes to the else branch, which reports missing
                // XML in Message rather than ErrorMessage.
                if (System.Web.HttpContext.Current.Request.ContentLength > 0)
                {
                    try
                    {
                        // save export xml to file by streamming (because the size of file maybe large)

                        string updatedInfo;
                        
                        // MapPath resolves the physical export folder, and it is created the first
                        // time an upload arrives.
                        string subFolder = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/Export");
                        if (!Directory.Exists(subFolder))
                        {
                            Directory.CreateDirectory(subFolder);
                        }

                        // A fresh GUID in each file name keeps uploads that arrive at the same
                        // time from overwriting each other.
                        Guid guid = Guid.NewGuid();

                        string exportFile = Path.Combine(subFolder, string.Format("Export_{0}.xml", guid));
                        // The using block closes the file before the repository receives its path,
                        // so the whole body is on disk by then.
                        using (var fileStream = File.Create(exportFile))
                        {
                            System.Web.HttpContext.Current.Request.InputStream.CopyTo(fileStream);
                        }

                        // update content data
                        if (_inDesignContentRepository.UpdateContentDataFromXmlData(exportFile, pureContentId, out updatedInfo, out errorMessage))
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string> { Message = updatedInfo });
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                        return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
                    }
                }
                else
                {
                    // This branch reports the problem in Message and leaves ErrorMessage unset.
                    return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>
                    {
                        Message = string.Format("XML data to update content \"{0}\" at site \"{1}\" is null", pureContentId, _inDesignContentRepository.GetCurrentSiteId())
                    });
                }
            }

            // Reached when the id is invalid or when UpdateContentDataFromXmlData returns false.
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseContentMessage<string>() { ErrorMessage = errorMessage });
        }
        
        #endregion

        [Route("{version}/contents/languages", Name = "GetAvailableLanguages"), AcceptVerbs("GET")]
        [HttpGet]
        public HttpResponseMessage GetAvailableLanguages()
        {
            // Needs no content id and no validation, and returns the repository's language list
            // wrapped in the envelope.
            return Request.CreateResponse(HttpStatusCode.OK,
                new ResponseContentMessage<List<LanguageBranchInfo>>(
                              _inDesignContentRepository.GetAvailableLanguages()));
        }
    }
}
