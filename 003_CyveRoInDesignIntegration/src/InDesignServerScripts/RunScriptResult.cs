using CyveRo.InDesignIntegration.IDSP_WebReference;

namespace CyveRo.InDesignIntegration.InDesignServerScripts
{
    /// <summary>
    /// InDesignServerScripts.RunScriptResult class
    /// </summary>
    public class RunScriptResult
    {
        /// <summary>
        ///  Gets or sets Success
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets ErrorString
        /// </summary>
        public string ErrorString { get; set; }

        /// <summary>
        /// Gets or sets OutputData
        /// </summary>
        public Data OutputData { get; set; }
    }
}
