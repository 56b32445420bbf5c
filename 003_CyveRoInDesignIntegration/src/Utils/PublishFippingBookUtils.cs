/*
 * Runs the configured external flip book publisher on one PDF and reports whether it succeeded.
 * The call blocks until the publisher process exits, then maps its exit code to a log message, and
 * only code 1 counts as success. The PDF path, output folder and caption are stripped of double
 * quotes before they go into the quoted command line. Any exception is logged and turned into
 * false.
 */
using CyveRo.Core.Configuration;
using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Web;

namespace CyveRo.InDesignIntegration.Utils
{
    public class PublishFippingBookUtils
    {
        /// <summary>
        /// Make Fiping book from pdf
        /// </summary>
        /// <param name="pdfFile"></param>
        /// <param name="outputFolder"></param>
        /// <param name="caption">The book caption</param>
        /// <returns></returns>
        public static bool MakeFippingBookFromPdfFile(string pdfFile, string outputFolder,string caption)
        {
            var log = LogManager.GetLogger(typeof(PublishFippingBookUtils));

            try
            {
                var publisherFile = AppConfig.Instance.FlippingBookPublisherPath;
                // Without a configured publisher path nothing is started, and the method returns
                // false without logging anything.
                if (string.IsNullOrEmpty(publisherFile))
                {
                    return false;
                }

                // Output goes to the given folder under the name index, and the other switches are
                // passed to the publisher as they stand. Shell execute is off, so the path is run
                // directly and no window is shown.
                var proc = new Process
                {
                    StartInfo =
                    {
                        FileName = publisherFile,
                        Arguments = string.Format("-f\"{0}\" -o\"{1}\" -n\"index\" -c\"{2}\" -mY -q5", SafeArgument(pdfFile), SafeArgument(outputFolder), SafeArgument(caption)),
                        UseShellExecute = false,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true
                    }
                };

                proc.Start();
                // Blocks the calling thread with no timeout until the publisher exits, because
                // ExitCode can only be read after that.
                proc.WaitForExit();

                int exitCode = proc.ExitCode;
                proc.Dispose();
                var returnResult = exitCode == 1;
                // Codes 2 to 8 are logged as warnings with a reason. Any other code, such as 0 or
                // 9, logs nothing and still returns false.
                switch (exitCode)
                {
                    case 1:
                        log.Info(string.Format("Publishing flipping book for {0} is success",caption));
                        break;
                    case 2:
                        log.Warn(string.Format("Publishing flipping book for {0} is fail. Input file not found",caption));
                        break;
                    case 3:
                        log.Warn(string.Format("Publishing flipping book for {0} is fail. Parameters are invalid", caption));
                        break;
                    case 4:
                        log.Warn(string.Format("Publishing flipping book for {0} is fail. Failed to load PDF", caption));
                        break;
                    case 5:
                        log.Warn(string.Format("Publishing flipping book for {0} is fail. Failed to import bookmarks", caption));
                        break;
                    case 6:
                        log.Warn(string.Format("Publishing flipping book for {0} is fail. Failed to import links", caption));
                        break;
                    case 7:
                        log.Warn(string.Format("Publishing flipping book for {0} is fail. Failed to import searchable information", caption));
                        break;
                    case 8:
                        log.Warn(string.Format("Publishing flipping book for {0} is fail. Failed to save the output file.", caption));
                        break;
                }
                return returnResult;

            }
            catch (Exception ex)
            {
                log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Keeps a value inside its quoted command line argument
        /// </summary>
        private static string SafeArgument(string value)
        {
            // Removing the quotes stops a value such as a caption with a quote in it from ending
            // its quoted argument early and splitting into extra arguments. Null stays null, and
            // string.Format prints it as empty.
            return value == null ? value : value.Replace("\"", string.Empty);
        }
    }
}
