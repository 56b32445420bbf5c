/*
 * Carries one field's id, names, raw and display values, type, language and editable flag. The
 * contents service takes arrays of these to check and update fields.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class FieldDetailsItem
    {
        public string FieldId { get; set; }
        public string DisplayName { get; set; }
        public string FieldValue { get; set; }
        public string FieldType { get; set; }
        public string DisplayFieldValue { get; set; }
        public string LanguageID { get; set; }
        public string PreviewUrl { get; set; }
        /// <summary>
        /// Indicate the field could be edited or not
        /// </summary>
        public bool Editable { get; set; }
    }
}
