/*
 * Wraps the remote layout server and the central service for the CMS site, all through static
 * methods that keep no state between calls. Script runs go through ScriptRunner.Instance with a
 * Script built from a path made by BuildScriptFilePathOnServer. The parameterised and
 * recommendation runs both go through the PELSALIA_ScriptMaster.jsx master script, which takes its
 * arguments as name/value pairs. The three central-service lookups each make a blocking JSON GET
 * below AppConfig.Instance.CentralService and return null when nothing is fetched. One method
 * ensures a named CMS user with two admin roles exists, and another starts a carousel document run
 * on its own thread.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Xml;
using log4net;
using Microsoft.AspNet.Identity.EntityFramework;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.Utils;
using CyveRo.Core.Configuration;
using CyveRo.Core.Extensions;
using CyveRo.InDesignIntegration.IDSP_WebReference;
using CyveRo.InDesignIntegration.InDesignServerScripts;
using EPiServer.Cms.UI.AspNetIdentity;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Security;
using EPiServer.Web;
using Microsoft.AspNet.Identity;

#endregion

namespace CyveRo.InDesignIntegration.Utils
{
    /// <summary>
    /// Holds only static helpers, so callers never need an instance of this class.
    /// </summary>
    public class InDesignServerScriptUtils
    {
        /// <summary>
        ///     Load all scripts from InDesignServer
        /// </summary>
        /// <returns></returns>
        public static List<string> LoadAllScriptsFromInDesignServer()
        {
            // An empty list is returned when the run fails or yields no array, so callers never
            // get null here.
            var returnResult = new List<string>();

            // The listing script is run with no arguments; its file name is resolved inside the
            // server's PELSALIA scripts folder.
            var runScriptResult = ScriptRunner.Instance.DoRunScript(new Script(BuildScriptFilePathOnServer("GetAllScriptsForPELSALIA.jsx"), null, true));
            // The output is cast to object[] only after this array check, so a single value or a
            // missing value leaves the list empty instead of throwing.
            if (runScriptResult.Success && runScriptResult.OutputData.data != null && runScriptResult.OutputData.data.GetType().IsArray)
            {
                var list = (object[])runScriptResult.OutputData.data;

                // Entries that are not XmlElement nodes are dropped silently, and each kept entry
                // adds its inner text as one script name.
                returnResult.AddRange(list.OfType<XmlElement>().Select(element => element.InnerText));
            }

            return returnResult;
        }

        /// <summary>
        /// Get all scripts
        /// </summary>
        /// <returns></returns>
        public static List<ScriptInfo> GetAllScripts()
        {
            // ScriptUtil fills the list passed by ref, so the list must exist before the call.
            var scripts = new List<ScriptInfo>();
            var scriptUtil = new ScriptUtil();
            scriptUtil.GetScripts(ref scripts);
            return scripts;
        }

        /// <summary>
        ///     Run script on Indesigner Server with input parameters
        /// </summary>
        /// <param name="scriptID"></param>
        /// <param name="scriptName"></param>
        /// <param name="scriptUrl"></param>
        /// <param name="scriptParameters"></param>
        /// <returns></returns>
        public static RunScriptResult RunScriptOnInDesignServer(string scriptID, string scriptName, string scriptUrl,
            Dictionary<string, string> scriptParameters)
        {
            // The four fixed arguments always come first, and every caller parameter is appended
            // after them in dictionary order.
            var scriptArgs = new List<IDSPScriptArg>
                             {
                                 new IDSPScriptArg { name = "argAuthUserName", value = "InDesignUserServer"},
                                 new IDSPScriptArg { name = "argScriptId", value = scriptID},
                                 new IDSPScriptArg { name = "argScriptName", value = scriptName},
                                 new IDSPScriptArg { name = "argScriptUrl", value = scriptUrl}
                             };
            // A null dictionary throws here before any script runs. A key that repeats one of the
            // fixed names is sent as a second argument, because a list, not a map, is built.
            foreach (var keyValuePair in scriptParameters)
            {
                scriptArgs.Add(new IDSPScriptArg
                               {
                                   name = keyValuePair.Key,
                                   value = keyValuePair.Value
                               });
            }

            // The run blocks until ScriptRunner returns, and its result is handed back to the
            // caller unchanged.
            return ScriptRunner.Instance.DoRunScript(new Script(BuildScriptFilePathOnServer("PELSALIA_ScriptMaster.jsx"), scriptArgs.ToArray(), true));
        }





        /// <summary>
        ///     Build fileName for IDS server - PELSALIA scripts folder in InDesignServer
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string BuildScriptFilePathOnServer(string fileName)
        {
            // Builds a colon-separated server path, for example "GetAllScriptsForPELSALIA.jsx" becomes
            // "Scripts:Application:PELSALIA:GetAllScriptsForPELSALIA.jsx".
            return string.Format("Scripts:Application:PELSALIA:{0}", fileName);
        }


        /// <summary>
        /// Get the Default User Name for InDesignIntegration.
        /// If the user does not exist, create user and roles
        /// </summary>
        /// <returns></returns>
        public static string TryToGetOrCreateDefaultUserForInDesignServer()
        {
            // This fixed name is both the name looked up and the name created.
            string userName = "InDesignServerUser";

            // Try to get or create user
            var dbContext = new IdentityDbContext<ApplicationUser>("EcfSqlConnection", false);
            var manager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(dbContext));
            var myUIUserProvider = ServiceLocator.Current.GetInstance<UIUserProvider>();
            var myUIRoleProvider = ServiceLocator.Current.GetInstance<UIRoleProvider>();

            UIUserCreateStatus status;
            IEnumerable<string> errors;

            int totalRecords;
            // Page index and size are both 0, and only the out total is read, so the call serves
            // as an existence check.
            myUIUserProvider.FindUsersByName(userName, 0, 0, out totalRecords);
            // When the user is not found, creation is attempted and this branch returns the name
            // only when creation succeeded, otherwise an empty string.
            if (totalRecords == 0)
            {
                //Create user
                myUIUserProvider.CreateUser(userName, "<DEFAULT_USER_PASSWORD>", "indesignserver@mail.example", "Question?", "Answer.", true, out status, out errors);
                // Roles are created and assigned only after a successful creation. A failed status
                // leaves the roles untouched, and the errors output is not read.
                if (status == UIUserCreateStatus.Success)
                {
                    //initialize roles
                    myUIRoleProvider.CreateRole("WebAdmins");
                    // Each role is created before the user is added to it, first WebAdmins, then
                    // Administrators.
                    myUIRoleProvider.AddUserToRoles(userName, new[] { "WebAdmins" });
                    myUIRoleProvider.CreateRole("Administrators");
                    myUIRoleProvider.AddUserToRoles(userName, new[] { "Administrators" });
                }

                return status == UIUserCreateStatus.Success ? userName : string.Empty;
            }

            return userName;
        }

        /// <summary>
        /// Gets the template info from Central Service "/nisapi/template/info" 
        /// </summary>
        /// <returns></returns>
        public static List<TemplateInfo> GetTemplateInfo()
        {
            // The client is disposed when the method returns, so each call opens its own
            // connection setup.
            using (HttpClient httpClient = new HttpClient())
            {
                List<TemplateInfo> templates = null;

                var centralServiceUrl = AppConfig.Instance.CentralService;
                // An empty or missing setting skips the request entirely and the method returns
                // null.
                if (!string.IsNullOrEmpty(centralServiceUrl))
                {
                    // Uri resolution drops the last path segment of a base address that lacks a
                    // trailing slash, so a base with a path should end in "/" for the relative URL
                    // to append.
                    httpClient.BaseAddress = new Uri(centralServiceUrl);

                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // The URL is relative to the base address. For example, with a Version of "v1"
                    // the request goes to "nisapi/v1/template/info".
                    string url = "nisapi/" + ConfigUtils.Version + "/template/info";

                    var response = httpClient.GetAsync(url);
                    // Reading .Result blocks the calling thread until the response arrives; a
                    // non-success status leaves the result null.
                    if (response.Result.IsSuccessStatusCode)
                    {
                            var contentString = response.Result.Content.ReadAsStringAsync();
                            var serializer = new JavaScriptSerializer();
                            templates = serializer.Deserialize<List<TemplateInfo>>(contentString.Result);

                    }
                }

                // The result is null both when the setting is empty and when the status is not
                // success, so callers must check for null.
                return templates;
            }

        }

        /// <summary>
        /// Gets the print folder info from Central Service "/nisapi/projects/folder/print" 
        /// </summary>
        /// <returns></returns>
        public static List<PrintFolderInfo> GetPrintFolderInfo()
        {
            // Follows the same pattern as GetTemplateInfo: blocking GET, JSON body deserialized
            // with JavaScriptSerializer, and null on no setting or a failed status.
            using (HttpClient httpClient = new HttpClient())
            {
                List<PrintFolderInfo> folders = null;

                var centralServiceUrl = AppConfig.Instance.CentralService;
                if (!string.IsNullOrEmpty(centralServiceUrl))
                {
                    httpClient.BaseAddress = new Uri(centralServiceUrl);

                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // For example, with a Version of "v1" this resolves to
                    // "nisapi/v1/projects/folder/print" under the central service.
                    string url = "nisapi/" + ConfigUtils.Version + "/projects/folder/print";

                    var response = httpClient.GetAsync(url);
                    if (response.Result.IsSuccessStatusCode)
                    {
                            var contentString = response.Result.Content.ReadAsStringAsync();
                            var serializer = new JavaScriptSerializer();
                            folders = serializer.Deserialize<List<PrintFolderInfo>>(contentString.Result);

                    }
                }

                return folders;
            }

        }

        /// <summary>
        /// Gets the project folder info from Central Service "/nisapi/projects/folder/project" 
        /// </summary>
        /// <returns></returns>
        public static List<ProjectFolderInfo> GetProjectFolderInfo()
        {
            // Follows the same pattern as the other two lookups, differing only in path and
            // element type.
            using (HttpClient httpClient = new HttpClient())
            {
                List<ProjectFolderInfo> folders = null;

                var centralServiceUrl = AppConfig.Instance.CentralService;
                if (!string.IsNullOrEmpty(centralServiceUrl))
                {
                    httpClient.BaseAddress = new Uri(centralServiceUrl);

                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // For example, with a Version of "v1" this resolves to
                    // "nisapi/v1/projects/folder/project".
                    string url = "nisapi/" + ConfigUtils.Version + "/projects/folder/project";

                    var response = httpClient.GetAsync(url);
                    if (response.Result.IsSuccessStatusCode)
                    {
                            var contentString = response.Result.Content.ReadAsStringAsync();
                            var serializer = new JavaScriptSerializer();
                            folders = serializer.Deserialize<List<ProjectFolderInfo>>(contentString.Result);

                    }
                }

                return folders;
            }

        }


        /// <summary>
        /// Generate recommendation carousel output as PDF
        /// </summary>
        /// <param name="recomendationRefCodes"></param>
        /// <param name="trackingType"></param>
        public static void GenerateRecommendationDocument(List<string> recomendationRefCodes, int trackingType, string outputFileName)
        {
            // The current site's name prefixes every content ID sent to the script, so the IDs are
            // site-qualified.
            string siteId = SiteDefinition.Current.Name;
            string adminUser = "admin@example.com";

            string templateId = null;
            string scriptId = null;

            // Each tracking type from 0 to 10 selects its own pair of template and script content
            // IDs from configuration.
            switch (trackingType)
            {
                case 0:
                    {
                        templateId = AppConfig.Instance.RecommendationHomeWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationHomeWidgetScriptId;
                        break;
                    }
                case 1:
                    {
                        templateId = AppConfig.Instance.RecommendationProductWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationProductWidgetScriptId;
                        break;
                    }
                case 2:
                    {
                        templateId = AppConfig.Instance.RecommendationCategoryWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationCategoryWidgetScriptId;
                        break;
                    }
                case 3:
                    {
                        templateId = AppConfig.Instance.RecommendationBasketWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationBasketWidgetScriptId;
                        break;
                    }
                case 4:
                    {
                        templateId = AppConfig.Instance.RecommendationCheckoutWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationCheckoutWidgetScriptId;
                        break;
                    }
                case 5:
                    {
                        templateId = AppConfig.Instance.RecommendationOrderWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationOrderWidgetScriptId;
                        break;
                    }
                case 6:
                    {
                        templateId = AppConfig.Instance.RecommendationSearchWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationSearchWidgetScriptId;
                        break;
                    }
                case 7:
                    {
                        templateId = AppConfig.Instance.RecommendationBrandWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationBrandWidgetScriptId;
                        break;
                    }
                case 8:
                    {
                        templateId = AppConfig.Instance.RecommendationAttributeWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationAttributeWidgetScriptId;
                        break;
                    }
                case 9:
                    {
                        templateId = AppConfig.Instance.RecommendationWishlistWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationWishlistWidgetScriptId;
                        break;
                    }
                case 10:
                    {
                        templateId = AppConfig.Instance.RecommendationOtherWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationOtherWidgetScriptId;
                        break;
                    }
                // Any value outside 0 to 10 reuses the type 5 pair; for example, trackingType 12
                // runs with the Order widget template and script.
                default:
                    {
                        templateId = AppConfig.Instance.RecommendationOrderWidgetTemplateId;
                        scriptId = AppConfig.Instance.RecommendationOrderWidgetScriptId;
                        break;
                    }
            }

            // The run is skipped without notice when either configured ID is an empty string.
            if ((templateId == string.Empty) || (scriptId == string.Empty)) return;

            // The configured IDs must parse as integers, because Convert.ToInt32 throws on
            // non-numeric text. Each ID is turned into a content reference so the script can fetch
            // the file by its public URL.
            var templateContent = new EPiServer.Core.ContentReference(Convert.ToInt32(templateId));
            var templateUrl = templateContent.PublicUrl();
            var scriptContent = new EPiServer.Core.ContentReference(Convert.ToInt32(scriptId));
            var scriptUrl = scriptContent.PublicUrl();

            // The two folder IDs are passed through as configured, each prefixed with the site
            // name.
            var printParentFolderContentId = AppConfig.Instance.RecommendationOutputPdfFolderId;
            var documentParentFolderContentId = AppConfig.Instance.RecommendationOutputDocFolderId;

            var contentIds = string.Empty;
            // Codes are joined with semicolons, each prefixed by the site. For example, site
            // "MySite" with codes "101" and "102" gives "MySite_101;MySite_102", and an empty code
            // list gives an empty string.
            foreach (var refCode in recomendationRefCodes)
            {
                // The separator is added only once something is already in the string, so there is
                // no leading or trailing semicolon.
                if (contentIds.Length > 0) contentIds += ";";
                contentIds += siteId + "_" + refCode;
            }

            // Dictionary.Add throws on a duplicate key, so each argument name must stay unique.
            var scriptArgsDictionary = new Dictionary<string, string>();
            scriptArgsDictionary.Add("argSiteID", siteId);
            scriptArgsDictionary.Add("argAuthUserName", adminUser);
            scriptArgsDictionary.Add("argTemplateContentID", siteId + "_" + templateId);
            scriptArgsDictionary.Add("argTemplateUrl", templateUrl);
            scriptArgsDictionary.Add("argScriptId", siteId + "_" + scriptId);
            scriptArgsDictionary.Add("argScriptUrl", scriptUrl);
            scriptArgsDictionary.Add("argPrintParentFolderId", siteId + "_" + printParentFolderContentId);
            scriptArgsDictionary.Add("argDocumentParentFolderId", siteId + "_" + documentParentFolderContentId);
            scriptArgsDictionary.Add("argContentID", contentIds);
            scriptArgsDictionary.Add("argFileOutName", outputFileName);

            // Unlike RunScriptOnInDesignServer, only these ten arguments are sent, with no fixed
            // argument list in front.
            var scriptArgs = new List<IDSPScriptArg>();
            foreach (var keyValuePair in scriptArgsDictionary)
            {
                scriptArgs.Add(new IDSPScriptArg
                {
                    name = keyValuePair.Key,
                    value = keyValuePair.Value
                });
            }

            // The script runs on a separate foreground thread, and its RunScriptResult is
            // discarded, so success or failure is not reported to the caller.
            var thread = new Thread(() =>
                {
                    ScriptRunner.Instance.DoRunScript(new Script(BuildScriptFilePathOnServer("PELSALIA_ScriptMaster.jsx"), scriptArgs.ToArray(), true));
                });
            // The method returns as soon as the thread starts, before the document has been
            // produced.
            thread.Start();

        }

    }
}
