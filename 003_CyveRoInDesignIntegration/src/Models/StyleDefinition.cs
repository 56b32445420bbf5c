/*
 * Describes one text style by font family, size, style, colour and alignment, all kept as strings.
 * Whether it is a character style is derived from its name. GetSerializeInfo turns the formatting
 * values into a lowercase key, and Clone copies them, optionally without the alignment.
 */
namespace CyveRo.InDesignIntegration.Models
{
    public class StyleDefinition
    {
        private bool _isCharacterStyle;

        public string Name { get; set; }
        public string FontFamily { get; set; }
        public string FontSize { get; set; }
        public string FontStyle { get; set; }
        public string Color { get; set; }        
        public string TextAlign { get; set; }
        public bool IsDefault { get; set; }

        public bool IsCharacterStyle
        {
            get
            {
                // The getter overwrites the backing field on every read, so a value set earlier is
                // replaced. "Bold" or "CharStyle" in any case give true and "Heading" gives false;
                // Name must not be null here.
                if (Name.ToLowerInvariant() == "charstyle" || Name.ToLowerInvariant() == "bold" || Name.ToLowerInvariant() == "italic")
                {
                    _isCharacterStyle = true;
                }
                else
                {
                    _isCharacterStyle = false;
                }
                return _isCharacterStyle;
            }
            set
            {
                _isCharacterStyle = value;
            }
        }
        
        public string GetSerializeInfo()
        {            
            // Family "Arial", size "12", style "Bold", colour "#FF0000" and align "left" give
            // "arial_12_bold_#ff0000left"; colour and alignment have no separator between them,
            // and null parts become empty.
            return string.Format("{0}_{1}_{2}_{3}{4}", FontFamily, FontSize, FontStyle, Color, TextAlign).ToLowerInvariant();
        }

        /// <summary>
        /// IsDefault is not copied, so a clone is always false there; with ignoreTextAlign its key
        /// ends right after the colour.
        /// </summary>
        public StyleDefinition Clone(bool ignoreTextAlign = false)
        {
            return new StyleDefinition
            {
                TextAlign = ignoreTextAlign ? string.Empty : TextAlign,
                FontFamily = FontFamily,
                FontSize = FontSize,
                Color = Color,
                FontStyle = FontStyle,
                Name = Name
            };
        }

    }
}
