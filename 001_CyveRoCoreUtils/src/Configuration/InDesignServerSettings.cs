/*
 * Where the layout server's SOAP service is (appSettings "InDesignServerHost").
 */
using System.Configuration;

namespace CyveRo.Core.Configuration
{
    public static class InDesignServerSettings
    {
        public static string InDesignServerHost
        {
            get { return ConfigurationManager.AppSettings["InDesignServerHost"]; }
        }
    }
}
