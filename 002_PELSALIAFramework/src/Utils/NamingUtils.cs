/*
 * Builds combined ids by joining a site id, a content id and optionally a field name with
 * underscores, then splits them back after checking them against the patterns in Constants. The
 * Combine methods check nothing. On a failed match, the TryGet methods leave their outputs empty,
 * put a formatted MessageContants text in errorMessage, and return false. UTF32ToString decodes
 * the client's encoding of names and passwords.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using PELSALIA.Framework.Common;

namespace PELSALIA.Framework.Utils
{
    /// <summary>
    /// Class contains methods to serve naming functionality
    /// </summary>
    public class NamingUtils
    {
        #region -- Combine fields and content id with saite id --

        /// <summary>
        /// Combine the site id with field name
        /// </summary>
        /// <param name="currentSiteId">Current site id</param>
        /// <param name="contentId">Content id</param>
        /// <param name="fieldName">Field name</param>
        /// <returns>Combined field name</returns>
        public static string CombineFieldIdWithCurrentSiteId(string currentSiteId, string contentId, string fieldName)
        {
            // ("site1", "42", "Title") gives "site1_42_Title", which TryGetRealFieldName splits
            // back into the same three parts.
            return string.Format("{0}_{1}_{2}", currentSiteId, contentId, fieldName);
        }

        /// <summary>
        /// Combine the site id with content id
        /// </summary>
        /// <param name="currentSiteId">Current site id</param>
        /// <param name="contentId">Content id</param>
        public static string CombineContentIdWithCurrentSiteId(string currentSiteId, string contentId)
        {
            // ("site1", "42") gives "site1_42". A content id of root gives "site1_root", which
            // ContentIdFormatPattern also accepts.
            return string.Format("{0}_{1}", currentSiteId, contentId);
        }

        #endregion -- Combine fields and content id with saite id --

        #region -- Get field name and content id --

        /// <summary>
        /// Get real field name, content id and site c combined name
        /// </summary>
        /// <param name="combinedFieldId">Combined field name</param>
        /// <param name="fieldName">Field name</param>
        /// <param name="contentId">Content id</param>
        /// <param name="siteId">Site id</param>
        /// <param name="errorMessage">Message error</param>
        /// <returns>True if is valid combined name, other else</returns>
        public static bool TryGetRealFieldName(string combinedFieldId, out string fieldName, out string contentId, out string siteId, out string errorMessage)
        {
            // Every output starts empty, so callers see empty strings rather than nulls after a
            // false result.
            fieldName = string.Empty;
            contentId = string.Empty;
            siteId = string.Empty;
            errorMessage = string.Empty;

            // Regex.IsMatch throws ArgumentNullException for null input, so a null id ends in an
            // exception rather than false.
            var isValid = Regex.IsMatch(combinedFieldId, Constants.FieldIdFormatPattern);

            if (!isValid)
            {
                errorMessage = string.Format(MessageContants.FORMAT_FIELD_ID_INVALID_MSG, combinedFieldId);
                return false;
            }

            // The split reverses the combine only when the site id and content id contain no
            // underscore, because every underscore splits the string and just the first three
            // tokens are read. RemoveEmptyEntries drops the empty pieces that doubled underscores
            // would leave.
            var tokens = combinedFieldId.Split(new[] { Constants.SeparatorCharacter }, System.StringSplitOptions.RemoveEmptyEntries);

            siteId = tokens[0];
            contentId = tokens[1];
            fieldName = tokens[2];

            return true;
        }

        /// <summary>
        /// Get content and site id from combined name
        /// </summary>
        /// <param name="combinedContentId">Combined content name</param>
        /// <param name="contentId">Content id</param>
        /// <param name="siteId">Site id</param>
        /// <param name="errorMessage">Message error</param>
        /// <returns>True if is valid, false else</returns>
        public static bool TryGetRealContentIdAndSiteId(string combinedContentId, out string contentId, out string siteId, out string errorMessage)
        {
            errorMessage = string.Empty;
            contentId = string.Empty;
            siteId = string.Empty;

            // The last part must be digits or root. "site1_42" and "site1_root" pass, while
            // "site1_abc" fails with FORMAT_CONTENT_ID_INVALID_MSG.
            var isValidFormat = Regex.IsMatch(combinedContentId, Constants.ContentIdFormatPattern);

            if (!isValidFormat)
            {
                errorMessage = string.Format(MessageContants.FORMAT_CONTENT_ID_INVALID_MSG, combinedContentId);
                return false;
            }

            var tokens = combinedContentId.Split(new[] { Constants.SeparatorCharacter }, System.StringSplitOptions.RemoveEmptyEntries);

            siteId = tokens[0];
            contentId = tokens[1];

            return true;
        }

        /// <summary>
        /// Get site id from combined name
        /// </summary>
        /// <param name="combinedName">Combined name</param>
        /// <param name="siteId">Site id</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>True if combined name is valid, false else</returns>
        public static bool TryGetSiteId(string combinedName, out string siteId, out string errorMessage)
        {
            siteId = string.Empty;
            errorMessage = string.Empty;

            // Either pattern is enough, because both id forms begin with the site id.
            // "site1_42_Title" and "site1_root" both give "site1", while "site1" alone fails.
            var isContentIdValid = Regex.IsMatch(combinedName, Constants.ContentIdFormatPattern);
            var isFieldNameValid = Regex.IsMatch(combinedName, Constants.FieldIdFormatPattern);

            //If the combined content is valid
            if (isContentIdValid || isFieldNameValid)
            {
                var tokens = combinedName.Split(new[] { Constants.SeparatorCharacter }, System.StringSplitOptions.RemoveEmptyEntries);

                siteId = tokens[0];
                return true;
            }

            errorMessage = string.Format(MessageContants.FORMAT_INPUT_ID_INVALID_MSG, combinedName);
            return false;
        }
        #endregion -- Get field name and content id --

        #region -- Decode utf-32 string --

        /// <summary>
        /// Decode a value that the client has encoded with utf-32: the bytes of every code unit,
        /// low byte first (charCode &amp; 255, then the next bytes), each written as two
        /// hexadecimal digits, e.g. "a" is "61000000".
        /// </summary>
        /// <param name="encodedValue">Encoded value</param>
        /// <returns>Decoded value</returns>
        public static string UTF32ToString(string encodedValue)
        {
            if (encodedValue.Length % 8 != 0)
            {
                throw new FormatException("The value is not utf-32 encoded");
            }

            var bytes = new byte[encodedValue.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(encodedValue.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }

            return new UTF32Encoding(false, false, true).GetString(bytes);
        }

        #endregion -- Decode utf-32 string --
    }
}
