/*
 * Shared constants: regex patterns that combined field and content ids must match, the underscore
 * that joins their parts, the root keyword, and the configuration section name.
 */
namespace PELSALIA.Framework.Common
{
    /// <summary>
    /// Encapsulate the constants to be used in the code
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Matches a field id such as "site1_42_Title". The middle part must be digits.
        /// </summary>
        public const string FieldIdFormatPattern = @"^\w+(_)\d+(_)\w+$";
        /// <summary>
        /// Matches a content id such as "site1_42" or "site1_root". After the last separator it
        /// accepts only digits or the literal root.
        /// </summary>
        public const string ContentIdFormatPattern = @"^\w+(_)(\d+|root)$";
        public const string SeparatorCharacter = "_";
        public const string RootQueryString = "root";

        /// <summary>
        /// Configuration of module
        /// </summary>
        public static class Configuration
        {
            /// <summary>
            /// Name of config section
            /// </summary>
            public const string Name = "braranix";
        }
    }
}
