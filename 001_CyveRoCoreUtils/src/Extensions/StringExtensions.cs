/*
 * Text helpers for values sent to the layout plug-in.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace CyveRo.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text without its HTML tags.
        /// </summary>
        public static string RemoveHtmlTags(this string html)
        {
            return Regex.Replace(html, "<[^>]*>", string.Empty);
        }

        /// <summary>
        /// The text without the characters that XML 1.0 does not allow.
        /// </summary>
        public static string CleanInvalidXmlChars(this string text)
        {
            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    result.Append(text, i++, 2);
                }
                else if (XmlConvert.IsXmlChar(text[i]))
                {
                    result.Append(text[i]);
                }
            }
            return result.ToString();
        }
    }
}
