/*
 * Builds the RunScriptParameters sent to the publishing server's web service, from either a script
 * file or inline script text. Both constructors default the language to javascript, switch it for
 * AppleScript or VBScript, then store the arguments. GetRunScriptParameters hands out the same
 * parameter object each time, so changes a caller makes to it persist.
 */
using System.IO;
using CyveRo.InDesignIntegration.IDSP_WebReference;

namespace CyveRo.InDesignIntegration.InDesignServerScripts
{
    public class Script
    {

        private RunScriptParameters _scriptParams = new RunScriptParameters();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:InDesignServerScripts.Script">Script</see> class.
        /// </summary>
        /// <param name="scriptPath">The file path the script</param>
        /// <param name="scriptArgs">The script arguments</param>
        /// <param name="scriptLivesOnServer">
        /// <lang cref="bool" /> Does the script already exist on the server's file system?
        /// </param>
        public Script(string scriptPath, IDSPScriptArg[] scriptArgs, bool scriptLivesOnServer)
        {

            _scriptParams.scriptLanguage = "javascript";

            // The language follows the extension, matched case-sensitively: .applescript or .as
            // gives applescript, and .vbs gives visual basic. Anything else, including no
            // extension or .VBS, keeps javascript.
            string extension = Path.GetExtension(scriptPath);

            if (!string.IsNullOrEmpty(extension))
            {
                if (extension.Equals(".applescript") || extension.Equals(".as"))
                {
                    _scriptParams.scriptLanguage = "applescript";
                }
                else if (extension.Equals(".vbs"))
                {
                    _scriptParams.scriptLanguage = "visual basic";
                }
            }

            _scriptParams.scriptArgs = scriptArgs;

            // A server-side script is sent by path only. Otherwise the local file is read now, so
            // a missing file throws from the constructor.
            if (scriptLivesOnServer)
            {
                // script already exists on server
                _scriptParams.scriptFile = scriptPath;

            }
            else
            {
                _scriptParams.scriptText = ReadScriptContents(scriptPath);
            }
        }

        /// <summary>
        /// Inline form: the caller gives the script text and its ScriptType, and no file is read.
        /// </summary>
        public Script(string scriptContent, ScriptType scriptType, IDSPScriptArg[] scriptArgs)
        {
            _scriptParams.scriptLanguage = "javascript";
            if (scriptType == ScriptType.AppleScript)
            {
                _scriptParams.scriptLanguage = "applescript";
            }
            else if (scriptType == ScriptType.VbScript)
            {
                _scriptParams.scriptLanguage = "visual basic";
            }
            _scriptParams.scriptArgs = scriptArgs;
            _scriptParams.scriptText = scriptContent;
        }

        /// <summary>
        /// Gets parameters for script that will run.
        /// </summary>
        /// <returns>The <see cref="T:InDesignServerScripts.RunScriptParameters" />
        /// for this script.</returns>
        public RunScriptParameters GetRunScriptParameters()
        {
            return _scriptParams;
        }

        private string ReadScriptContents(string scriptPath)
        {
            // Copies the file line by line, so every line ends with Environment.NewLine and the
            // text always ends with one, whatever line endings the file used.
            StringWriter sw = new StringWriter();

            if (File.Exists(scriptPath))
            {
                using (StreamReader sr = File.OpenText(scriptPath))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        sw.WriteLine(line);
                    }
                }
            }
            else
            {
                throw new FileNotFoundException(@"File not found for """ + scriptPath + @"""");
            }
            return sw.ToString();
        }
    }
}
