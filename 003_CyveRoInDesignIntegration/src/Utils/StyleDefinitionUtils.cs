/*
 * Turns a text style definition into a string of inline CSS declarations for a layout cell. The
 * cell overload picks the style whose name matches the cell's style name, but only for string or
 * long string properties. It then hands that style to the single style overload, which appends one
 * declaration group for each field that is filled in. Any cell that doesn't qualify gets an empty
 * string.
 */
using CyveRo.InDesignIntegration.Models;
using System.Linq;
using System.Text;

namespace CyveRo.InDesignIntegration.Utils
{
    public class StyleDefinitionUtils
    {
        /// <summary>
        /// Build Style for Column and Layout
        /// </summary>
        /// <param name="styleDefinitionGroup">The Style definition group</param>
        /// <param name="cell">The cell</param>
        /// <returns></returns>
        public static string BuildStyleForColumnLayout(StyleDefinitionGroup styleDefinitionGroup, CellTemplateData cell)
        {
            // Both the style name and the property type must be present, or an empty string is
            // returned.
            if (!string.IsNullOrEmpty(cell.StyleName)
            && !string.IsNullOrEmpty(cell.PropertyTypeName))
            {
                // The type check ignores case, so "String" and "LONGSTRING" both qualify. Other
                // property types get no inline style.
                if (cell.PropertyTypeName.ToLowerInvariant() == "string"
                    || cell.PropertyTypeName.ToLowerInvariant() == "longstring")
                {
                    // Names are matched ignoring case and the first match wins, so a cell style
                    // "heading" selects a definition named "Heading".
                    var styleDef = styleDefinitionGroup.StyleDefinitions.FirstOrDefault(s => s.Name.ToLowerInvariant() == cell.StyleName.ToLowerInvariant());
                    if (styleDef != null)
                    {
                        return BuildStyleForColumnLayout(styleDef);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Build Style for Column and Layout
        /// </summary>
        /// <param name="styleDef">The Style definition</param>
        /// <returns></returns>
        public static string BuildStyleForColumnLayout(StyleDefinition styleDef)
        {
            // Declarations always come out in this order: font family, size, weight and style,
            // color, then alignment. Values are inserted as written, so they must already be valid
            // CSS values.
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(styleDef.FontFamily))
            {
                sb.Append(string.Format("font-family:{0};", styleDef.FontFamily));
            }

            if (!string.IsNullOrEmpty(styleDef.FontSize))
            {
                // The font size also sets line-height, so "14px" gives
                // font-size:14px;line-height:14px; with no extra leading.
                sb.Append(string.Format("font-size:{0};line-height:{0};", styleDef.FontSize));
            }

            if (!string.IsNullOrEmpty(styleDef.FontStyle))
            {
                // Matching here is exact and case sensitive, so any other font style value, such
                // as "bold" or "Regular", adds nothing.
                if (styleDef.FontStyle == "Bold Italic")
                {
                    sb.Append("font-weight:bold;font-style:italic;");
                }
                else if (styleDef.FontStyle == "Bold")
                {
                    sb.Append("font-weight:bold;");
                }
                else if (styleDef.FontStyle == "Italic")
                {
                    sb.Append("font-style:italic;");
                }
            }

            if (!string.IsNullOrEmpty(styleDef.Color))
            {
                sb.Append(string.Format("color:{0};", styleDef.Color));
            }

            if (!string.IsNullOrEmpty(styleDef.TextAlign))
            {
                sb.Append(string.Format("text-align:{0};", styleDef.TextAlign));
            }
            return sb.ToString();
        }

    }
}
