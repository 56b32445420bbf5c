/*
 * Sends Script parameters to the publishing server's web service and turns its reply into a
 * RunScriptResult. One instance is created lazily through Instance and then reused; it holds a
 * service proxy whose URL comes from InDesignServerSettings. Construction throws when no host is
 * configured or the URL is rejected, so the first use of Instance fails rather than a later call.
 */
using CyveRo.Core.Configuration;
using CyveRo.InDesignIntegration.IDSP_WebReference;
using System;

namespace CyveRo.InDesignIntegration.InDesignServerScripts
{
    /// <summary>
    /// InDesignServerScripts.ScriptRunner Class
    /// </summary>
    public class ScriptRunner
    {
        private Service serviceProxy;

        private static ScriptRunner _scriptRunner;

        /// <summary>
        /// The single one instance of InDesignServerScripts.ScriptRunner class
        /// </summary>
        public static ScriptRunner Instance
        {
            get
            {
                // Created on first access and kept in a static field. The host setting is read
                // only in the constructor, so a later change to it isn't picked up by this
                // instance.
                if (_scriptRunner == null)
                {
                    _scriptRunner = new ScriptRunner();
                }

                return _scriptRunner;
            }
        }

        public ScriptRunner()
        {
            serviceProxy = new Service();

            if (string.IsNullOrEmpty(InDesignServerSettings.InDesignServerHost))
            {
                throw new Exception("InDesignServer has to be configured in Web.config before running the job");
            }
            else
            {
                try
                {
                    serviceProxy.Url = InDesignServerSettings.InDesignServerHost;
                }
                catch (Exception ex)
                {
                    throw new Exception("The configured InDesignServer is not valid. " + ex.Message);
                }
                serviceProxy.Timeout = 1000000;
            }
        }

        /// <summary>
        /// Executes the script.
        /// </summary>
        /// <param name="script">The Script whose script-file will be run</param>
        /// <returns>The <see cref="T:InDesignServerScripts.RunScriptResult" />
        /// for this script.</returns>
        public RunScriptResult DoRunScript(Script script)
        {
            int errorNumber = 0;
            string errorString;
            Data outputData;
            try
            {
                // The service returns an error number, and only zero counts as success.
                errorNumber = serviceProxy.RunScript(script.GetRunScriptParameters(), out errorString, out outputData);
            }
            catch (Exception ex)
            {
                // When RunScript throws, errorNumber is still 0, so incrementing it to 1 marks the
                // result as failed. The message prefers the inner exception's text.
                errorNumber++;
                errorString = "Indesign Server run unexpectedly. " + (ex.InnerException ?? ex).Message;
                outputData = null;
            }

            return new RunScriptResult() { ErrorString = errorString, OutputData = outputData, Success = (errorNumber == 0) };
        }
    }
}
