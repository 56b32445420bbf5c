/*
 * Scheduled job that runs the chosen layout templates on the publishing server. Execute calls
 * DoScheduledJob, which loads the values saved for this job's plug-in definition from the dynamic
 * data store: the selected templates, a print folder and a project folder. Each selected
 * template's seven-field info string goes to RunTemplateForContentOnInDesignServer, which builds
 * four arguments prefixed with the template's website id and runs the script. The first failed run
 * stops the job by throwing. Execute then turns the literal backslash-n markers in the message
 * into real line breaks before rethrowing.
 */
using EPiServer.DataAbstraction;
using EPiServer.Data.Dynamic;
using EPiServer.PlugIn;
using System;
using PELSALIA.Framework.Utils;
using EPiServer.Core;
using CyveRo.InDesignIntegration.Repositories;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using PELSALIA.Framework.Extensions;
using CyveRo.InDesignIntegration.Utils;
using CyveRo.Core.Utils.Helper;
using CyveRo.Core.PlugIn;
using CyveRo.InDesignIntegration.InDesignServerScripts.Schedule.Extensions;

namespace CyveRo.InDesignIntegration.InDesignServerScripts.Schedule
{
    [ScheduledPlugInWithParameters(DisplayName = "InDesign Server Job",
        Description = "Schedule job to allow the user to call InDesign Server to run expected script",
        DefinitionsClass = "CyveRo.InDesignIntegration.InDesignServerScripts.Schedule.DoScriptScheduleDefinitionUIOnCMS",
        DefinitionsAssembly = "CyveRo.InDesignIntegration")]
    public class DoScriptScheduleJobOnCMS : ScheduledJob
    {
        /// <summary>
        /// Returns the success text collected by DoScheduledJob. On failure, a new exception
        /// carries only the reworded message.
        /// </summary>
        public static string Execute()
        {
            StringBuilder result = new StringBuilder();
            try
            {
                DoScheduledJob(out result);
            }
            catch (Exception ex)
            {
                // The messages below are built with a literal backslash-n sequence, e.g. failed
                // \nError: x; this replace turns each one into a line break.
                string errorMessage = ex.Message.Replace("\\n", "\n");
                throw new Exception(errorMessage);
            }
            return result.ToString();
        }

        /// <summary>
        /// Expects seven pipe-separated fields: website id, template file id, template name,
        /// template URL, script id, script name and script URL. An empty string returns a failed
        /// result. A wrong field count or any empty field returns null, which the caller passes
        /// over without error. The template name must be present but isn't sent.
        /// </summary>
        public static RunScriptResult RunTemplateForContentOnInDesignServer(string templateInfo, string printParentFolderId, string documentParenttFolderId)
        {
            RunScriptResult result = null;
            // Listing all properties on the content
            if (!string.IsNullOrEmpty(templateInfo))
            {
                string[] dataProperty = templateInfo.Split('|');
                if (dataProperty.Length == 7)
                {
                    string websiteid = dataProperty[0];
                    string selectedTemplateFileId = dataProperty[1];
                    string templateName = dataProperty[2];
                    string templateUrlPath = dataProperty[3];
                    string scriptId = dataProperty[4];
                    string scriptName = dataProperty[5];
                    string scriptUrl = dataProperty[6];
                    if (!string.IsNullOrEmpty(websiteid) && !string.IsNullOrEmpty(selectedTemplateFileId)
                        && !string.IsNullOrEmpty(templateName) && !string.IsNullOrEmpty(templateUrlPath)
                        && !string.IsNullOrEmpty(scriptId) && !string.IsNullOrEmpty(scriptName)
                        && !string.IsNullOrEmpty(scriptUrl))
                    {
                        Dictionary<string, string> arguments = new Dictionary<string, string>();
                        // Example: website id Main with template 42 and folders 10 and 11 gives
                        // Main_42, Main_10 and Main_11. The script id gets the same prefix.
                        arguments.Add("argTemplateContentID", websiteid + "_" + selectedTemplateFileId);
                        arguments.Add("argTemplateUrl", templateUrlPath);
                        arguments.Add("argPrintParentFolderId", websiteid + "_" + printParentFolderId);
                        arguments.Add("argDocumentParentFolderId", websiteid + "_" + documentParenttFolderId);

                        result = InDesignServerScriptUtils.RunScriptOnInDesignServer(websiteid + "_" + scriptId,
                             scriptName, scriptUrl, arguments);
                    }
                }
            }
            else
            {
                return new RunScriptResult()
                {
                    ErrorString = "Template file has to be selected before running the job",
                    OutputData = null,
                    Success = false
                };
            }
            return result;
        }

        public static void DoScheduledJob(out StringBuilder result)
        {
            result = new StringBuilder();
            PlugInDescriptor currentJobDefiniton = 
                PlugInDescriptor.Load(typeof(DoScriptScheduleJobOnCMS));
            // Values saved from the job's settings form, keyed by the plug-in definition id. A key
            // that is missing or holds a non-string value reads as empty or null, and both count
            // as not selected.
            Dictionary<string, object> dynamicStoreValues = 
                typeof(ScheduledJobParameters).GetStore().LoadPersistedValuesFor(
                currentJobDefiniton.ID.ToString(CultureInfo.InvariantCulture));


            string selectedTemplates = dynamicStoreValues.ContainsKey("lbSelectedTemplates") ?
                dynamicStoreValues["lbSelectedTemplates"] as string : string.Empty;

            string printFolder = dynamicStoreValues.ContainsKey("ddlPrintFolder") ?
                dynamicStoreValues["ddlPrintFolder"] as string : string.Empty;

            string projectFolder = dynamicStoreValues.ContainsKey("ddlProjectFolder") ?
                dynamicStoreValues["ddlProjectFolder"] as string : string.Empty;


            if (!string.IsNullOrEmpty(selectedTemplates))
            {
                if (string.IsNullOrEmpty(printFolder))
                {
                    throw new Exception("You have to select a print folder, then click Save values button before running the job");
                }
                if (string.IsNullOrEmpty(projectFolder))
                {
                    throw new Exception("You have to select a document folder, then click Save values button before running the job");
                }

                RunScriptResult runResult = null;
                // Selections are separated by @#$, with empty entries dropped. Each must split on
                // # into exactly two parts, the second being the template info; e.g. a#x@#$b#y
                // yields templates x and y. Any other shape throws.
                string[] templateEntries = selectedTemplates.Split(new[] { "@#$" }, StringSplitOptions.RemoveEmptyEntries);
                if (templateEntries != null && templateEntries.Length > 0)
                {
                    foreach (string templateEntry in templateEntries)
                    {
                        string[] textAndValue = templateEntry.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                        if (textAndValue != null && textAndValue.Length == 2)
                        {
                            runResult = RunTemplateForContentOnInDesignServer(textAndValue[1], printFolder, projectFolder);

                            // The first failed run throws, so later templates don't run.
                            if (runResult != null && !runResult.Success)
                            {
                                string message = string.Format("Run template in InDesign Server failed \\nError: {0}",
                                    runResult.ErrorString);
                                result.AppendLineIfNotEmpty(message);
                                throw new Exception(message);
                            }
                        }
                        else
                        {
                            throw new Exception("Data of the selected template is invalid");
                        }

                    }
                    // Only the last run decides the success line. Its output is included when the
                    // service returned string data; otherwise the parentheses are empty.
                    if (runResult != null && runResult.Success)
                    {
                        result.AppendLineIfNotEmpty(string.Format("Run template in InDesign Server is done \\n({0})", runResult.OutputData.data is string ? runResult.OutputData.data : string.Empty));
                    }
                }
            }
            else
            {
                throw new Exception("You have to select a template, then click Save values button before running the job");
            }

        }
    }
}
