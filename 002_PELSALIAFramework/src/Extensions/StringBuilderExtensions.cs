/*
 * Adds a StringBuilder extension that joins values line by line, putting a newline before each
 * appended value except the first.
 */
using System.Text;

namespace PELSALIA.Framework.Extensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the specified string AND a new line issue.
        /// </summary>
        /// <param name="stringBuilder">The string builder.</param>
        /// <param name="value">The value.</param>
        public static void AppendLineIfNotEmpty(this StringBuilder stringBuilder, string value)
        {
            if (stringBuilder == null)
            {
                stringBuilder = new StringBuilder();
                stringBuilder.Append(value);
                return;
            }
            // An empty builder gets no leading newline. Appending "a" and then "b" gives "a",
            // Environment.NewLine, "b".
            if (stringBuilder.Length == 0)
            {
                stringBuilder.Append(value);
                return;
            }
            stringBuilder.AppendLine();
            stringBuilder.Append(value);
        }
    }
}
