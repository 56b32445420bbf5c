/*
 * Holds fixed strings used when running scripts on the layout server. ScriptArgs names the
 * argument keys, and the outer class holds a default user name and two .jsx script file names.
 * Every user of a constant sends or looks for exactly that text, so changing a value changes what
 * the receiving side must match.
 */
using EPiServer.Core;

namespace CyveRo.InDesignIntegration.Common
{
	public class InDesignServerIntegrationConstants
	{
		public class ScriptArgs
		{
			public const string ARG_SITE_ADDRESS = "argSiteAddress";
			public const string ARG_SITE_ID = "argSiteID";
			public const string ARG_MAINSITE_ID = "argMainSiteID";
			public const string ARG_IDS_AUTH_USER_NAME = "argAuthUserName";
			public const string ARG_CONTENT_ID = "argContentID";
			public const string ARG_CONTENT_NAME = "argContentName";
			public const string ARG_PARENT_ID = "argParentID";
			public const string ARG_TEMPLATE_URL = "argTemplateUrl";
			public const string ARG_TEMPLATE_CONTENT_ID = "argTemplateContentID";
			public const string ARG_CURRENT_LANGUAGE = "argCurrentLanguage";
			public const string ARG_SCRIPT_ID = "argScriptId";
			public const string ARG_SCRIPT_NAME = "argScriptName";
			public const string ARG_SCRIPT_URL = "argScriptUrl";
			public const string ARG_PRINT_PARENT_FOLDER_ID = "argPrintParentFolderId";
			public const string ARG_DOCUMENT_PARENT_FOLDER_ID = "argDocumentParentFolderId";
			public const string ARG_PRINT_FILE_ID = "argPrintFileId";
		    public const string ARG_FILE_OUT_NAME = "argFileOutName";
		}
		public const string IDS_AUTH_DEFAULT_USER_NAME = "InDesignServerUser";
		public const string RUN_TEMPLATE = "PELSALIA_ScriptMaster.jsx";
		public const string GETALLSCRIPTFORNIS = "GetAllScriptsForPELSALIA.jsx";
	}
}
