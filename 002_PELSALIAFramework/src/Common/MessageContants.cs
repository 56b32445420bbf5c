/*
 * Holds the user-facing texts for validation failures, permission denials, request errors, license
 * status and update results. Texts with {n} placeholders are filled with string.Format, as
 * NamingUtils does with the id format texts. A format call must pass at least one more argument
 * than the highest placeholder index, or it throws FormatException. Texts with no placeholders are
 * used as they stand. These are const fields, so their values are copied into any assembly that
 * references them at compile time, and changing a text means rebuilding those assemblies.
 */
namespace PELSALIA.Framework.Common
{
    /// <summary>
    /// Suggestion of class <see cref="MessageContants"/>
    /// Save constants of messages
    /// </summary>
    public class MessageContants
    {
        #region Arguments
        /// <summary>
        /// The two site configuration texts take no arguments. The access denied and internal error
        /// texts take the site as {0}.
        /// </summary>
        public const string NOT_CONFIGURED_MAIN_SITE_MSG = "Main site has not configured yet!";
        public const string NOT_CONFIGURED_SITES_MSG = "Site info has not been configurated yet!";
        public const string ACCESS_DENIED_ON_SITE_MSG = "Access denied on site {0}";
        /// <summary>
        /// {0} is the site and {1} the error detail. For example,
        /// string.Format(AUTH_ERROR_ON_SITE_MSG, "site1", "timeout") gives "Authentication error on
        /// site site1: timeout".
        /// </summary>
        public const string AUTH_ERROR_ON_SITE_MSG = "Authentication error on site {0}: {1}";
        public const string INTERNAL_ERR_ON_SITE_MSG = "There is internal server error when requesting to site {0}";
        public const string LICENSING_INVALID_MSG = "Licensing is invalid";
        public const string CHECKED_FIELD_LIST_NULL_MSG = "Checked field list is null";
        /// <summary>
        /// The DETAILS form takes the site and a detail. The GENERAL form takes only the site, for
        /// when there is no detail to show.
        /// </summary>
        public const string SENDING_REQUEST_FAILED_DETAILS_MSG = "Sending request to site {0} failed : {1}";
        public const string SENDING_REQUEST_FAILED_GENERAL_MSG = "Sending request to site {0} failed";
        public const string FIELD_LIST_NULL_MSG = "Field list is null";
        public const string NOT_CONFIGURED_SITE_INFO_MSG = "Site info of {0} has not been configurated yet!";
        /// <summary>
        /// Each of the three format texts is filled with the id that failed its pattern check in
        /// NamingUtils. The field text serves TryGetRealFieldName, the content text
        /// TryGetRealContentIdAndSiteId, and the input text TryGetSiteId.
        /// </summary>
        public const string FORMAT_FIELD_ID_INVALID_MSG = "Format of field id \"{0}\" is incorrect";
        public const string FORMAT_CONTENT_ID_INVALID_MSG = "Format of content id \"{0}\" is incorrect";
        public const string FORMAT_INPUT_ID_INVALID_MSG = "Format of input id \"{0}\" is incorrect";
        public const string USERNAME_PASSWORD_EMPTY_MSG = "Username/Password is empty";
        public const string USERNAME_PASSWORD_INVALID_MSG = "Username/Password is invalid";
        /// <summary>
        /// The permission and failure texts here that name only a site take it as {0}.
        /// </summary>
        public const string NOT_HAVE_PERMISSION_UPDATE_FIELD_MSG = "You don't have permission to update fields on site {0}";
        public const string NOT_HAVE_PERMISSION_UPDATE_CONTENT_DATA_MSG = "You don't have permission to update content data on site {0}";
        /// <summary>
        /// {0} is the content and {1} the site. Content "42" at "site1" gives "Updating content 42
        /// at site site1 succeed".
        /// </summary>
        public const string UPDATING_CONTENT_SUCCESSFULLY_MSG = "Updating content {0} at site {1} succeed";
        public const string XML_UPDATE_CONTENT_NULL_MSG = "XML data to update content \"{0}\" at site \"{1}\" is null";
        /// <summary>
        /// Texts that wrap a placeholder in escaped quotes show that value in quotation marks, so
        /// site1 appears as "site1". The others show it bare.
        /// </summary>
        public const string NOT_HAVE_PERMISSION_SAVE_PRINT_FILE_MSG = "You don't have permission to save print file on site {0}";
        public const string PRINT_FILE_NULL_MSG = "Print file is null";
        public const string PRINT_FILE_NAME_EMPTY_MSG = "Print file name is empty";
        public const string ISSUE_NO_EMPTY_MSG = "Issue number is empty";
        public const string WRITING_PRINT_FILE_FAILED_MSG = "Writing print file on site \"{0}\" failed";
        public const string PAGE_TEMPLATE_FILE_NULL_MSG = "Page template file is null";
        public const string TEMPLATE_NAME_EMPTY_MSG = "Template name is empty";
        public const string WRITING_PAGE_TEMPLATE_FAILED_MSG = "Writing page template file on site \"{0}\" failed";
        public const string DOC_TEMPLATE_FILE_NULL_MSG = "Document template file is null";
        public const string WRITING_DOC_TEMPALTE_FAILED_MSG = "Writing document template file on site \"{0}\" failed";
        public const string DOC_FILE_NULL_MSG = "Document file is null";
        public const string WRITNG_DOC_FILE_FAILED_MSG = "Writing document file on site \"{0}\" failed";
        public const string ISSUE_NAME_EMPTY_MSG = "Issue name is empty";
        public const string NOT_HAVE_PERMISSION_CREATE_ISSUE_MSG = "You don't have permission to create new issue on site {0}";
        public const string CREATE_NEW_ISSUE_PAGE_FAILED_MSG = "Creating new issue page on site \"{0}\" failed";
        public const string NOT_HAVE_PERMISSION_CREATE_DOC_MSG = "You don't have permission to create document on site {0}";
        public const string DOC_INFO_NULL_MSG = "Document information is null";
        public const string CREATE_DOC_PAGE_FAILED_MSG = "Creating new document page on site \"{0}\" failed";
        public const string CONTENT_ID_EMPTY_MSG = "Content id is empty";
        /// <summary>
        /// {0} is the content id being checked and {1} the current site id it was compared against.
        /// </summary>
        public const string SITE_ID_CONTENT_NOT_MATCH_CURRENT_SITE_ID_MSG = "The site id of content \"{0}\" doesn't match with current site id \"{1}\"";
        public const string CONTENT_ID_INVALID_MSG = "Content id \"{0}\" is invalid";
        public const string CONTENT_REF_INVALID_MSG = "Content reference \"{0}\" on site \"{1}\" is invalid";
        public const string CONTENT_REF_NULL_MSG = "Content reference \"{0}\" at site \"{1}\" is null";
        public const string SITE_HASNOT_CONTENT_MSG = "The site \"{0}\" hasn't content \"{1}\"";
        public const string NOT_CONFIGURED_ISSUE_PAGE_LIST_MSG = "Issue List Page isn't configured on site \"{0}\"";
        public const string NOT_FOUND_ISSUE_PAGE_LIST_MSG = "Issue List Page isn't found on site \"{0}\"";
        /// <summary>
        /// Both language texts take the content, the site and the language, in that order.
        /// </summary>
        public const string CANNOT_COMPARE_DATA_CHANGE_CAUSE_LANG_DISABLE_MSG = "Cannot compare data change at content \"{0}\" on site \"{1}\" because the language \"{2}\" is disable";
        public const string CANNOT_UPDATE_DATA_CHANGE_CAUSE_LANG_DISABLE_MSG = "Cannot update changes to content data \"{0}\" on site \"{1}\" because the language \"{2}\" is disable";
        /// <summary>
        /// Argument order differs between this text and the next. Here it is content, site, field.
        /// In the next text it is field, content, language, site.
        /// </summary>
        public const string CONTENT_HAS_NOT_FIELD_MSG = "Content \"{0}\" on site \"{1}\" hasn't field \"{2}\"";
        public const string FIELD_CONTENT_IN_LANG_CANNOT_EDITABLE_MSG = "The field \"{0}\" of content \"{1}\" in language \"{2}\" on site \"{3}\" is not editable";
        public const string LANG_ON_SITE_DISABLE_MSG = "Language \"{0}\" on site \"{1}\" is disable";
        public const string WRITING_DOC_FILE_FAILED_MSG = "Writing document file on site \"{0}\" failed";
        public const string TYPE_DOC_CONTENT_INVALID_MSG = "The type of document content \"{0}\" at site \"{1}\" is invalid";
        public const string TYPE_CONTENT_NOT_MEDIA_MSG = "Type of content \"{0}\" at site \"{1}\" isn't media file";
        /// <summary>
        /// {0} is the content and {1} the site, the same order as the media type text above.
        /// </summary>
        public const string BINARY_DATA_CONTENT_NULL = "Binary data of content \"{0}\" at site \"{1}\" is null";
        /// <summary>
        /// The three credential texts take only the site.
        /// </summary>
        public const string MISSING_CREDENTIALS_SITE_MSG = "Missing credentials on site {0}";
        public const string INVALID_CREDENTIALS_SITE_MSG = "Invalid credentials on site {0}";
        public const string INVALID_USERNAME_PASSWORD_SITE_MSG = "Invalid username or password on site {0}";
        /// <summary>
        /// In the permission texts that follow, a create text takes only the site as {0}. A read or
        /// update text of a named item takes that item as {0} and the site as {1}.
        /// </summary>
        public const string NOT_HAVE_PERMISSION_READ_CONTENT_MSG = "You don't have permission to read content data \"{0}\" on site \"{1}\"";
        public const string NOT_HAVE_PERMISSION_UPDATE_CONTENT_MSG = "You don't have permission to update content data \"{0}\" on site \"{1}\"";
        public const string NOT_HAVE_PERMISSION_CREATE_DOC_TEMPLATE_MSG = "You don't have permission to create document template file on site \"{0}\"";
        public const string NOT_HAVE_PERMISSION_UPDATE_DOC_TEMPLATE_MSG = "You don't have permission to update document template file \"{0}\" on site \"{1}\"";
        public const string NOT_HAVE_PERMISSION_READ_ISSUES_MSG = "You don't have permission to read issues on site \"{0}\"";
        public const string NOT_HAVE_PERMISSION_CREATE_DOC_FILE_MSG = "You don't have permission to create document file on site \"{0}\"";
        public const string NOT_HAVE_PERMISSION_UPDATE_DOC_FILE_MSG = "You don't have permission to update document file \"{0}\" on site \"{1}\"";
        public const string NOT_HAVE_PERMISSION_UPDATE_DOC_PAGE_MSG = "You don't have permission to update document page \"{0}\" on site \"{1}\"";
        public const string NOT_HAVE_PERMISSION_CREATE_PAGE_TEMPLATE_FILE_MSG = "You don't have permission to create page template file on site \"{0}\"";
        public const string NOT_HAVE_PERMISSION_UPDATE_PAGE_TEMPLATE_FILE_MSG = "You don't have permission to update page template file \"{0}\" on site \"{1}\"";
        public const string NOT_HAVE_PERMISSION_CREATE_PRINT_PDF_FILE_MSG = "You don't have permission to create print pdf file on site \"{0}\"";
        public const string NOT_HAVE_PERMISSION_UPDATE_PRINT_PDF_FILE_MSG = "You don't have permission to update print pdf file for content \"{0}\" on site \"{1}\"";
        /// <summary>
        /// {0} is the media file and {1} the site.
        /// </summary>
        public const string ACCESS_DENIED_MEDIA_FILE_MSG = "Access denied to media file \"{0}\" on site \"{1}\"";
        #endregion Arguments

        #region Response message
        /// <summary>
        /// NO_RESPONSE_SERVER_MSG takes no arguments. ERROR_RESPONSE_MSG puts the response error
        /// text at {0}.
        /// </summary>
        public const string NO_RESPONSE_SERVER_MSG = "There is no reponses from server";
        public const string ERROR_RESPONSE_MSG = "Response error: {0}";

        /// <summary>
        /// These four client and license texts have no placeholders.
        /// </summary>
        public const string ERROR_CLIENT_ACCESS_DENIED = "Client access denied. Please contact your administrator.";
        public const string ERROR_LICENSE_EXPIRE = "License is expired. Please renew license.";
        public const string ERROR_LIMITED_ACCESS = "Limited access. Please try again later.";
        public const string USER_ALREADY_LOGIN = "User is not already login from other machine.";


        /// <summary>
        /// Both license information texts take the expire date, the user limit and the site limit,
        /// in that order. The invalid form only adds a leading sentence.
        /// </summary>
        public const string LICENSE_INFOMATION_VALID = "Expire Date: {0}, Limited User: {1}, Limited Site: {2}"; 
        public const string LICENSE_INFOMATION_INVALID = "License is invalid. Expire Date: {0}, Limited User: {1}, Limited Site: {2}"; 
        /// <summary>
        /// {0} is the license key that could not be loaded.
        /// </summary>
        public const string LICENSE_LOADING_FAIL = "Loading license is not successful. License key: {0}. missing license config or invalid license key."; 
        public const string LICENSE_DEACTIVE = "system is configured to not allow interactive.";

        /// <summary>
        /// {0} is the content and {1} the site. It reports an update that went through but was not
        /// published.
        /// </summary>
        public const string NOT_YET_PUBLISH_CONTENT_MSG = "The content {0} is updated successfully on site {1} but it hasn't been published yet";
        #endregion

    }
}
