/*
 * The site's screens as the tests use them: the property edit page and Manage Print Layouts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tests.Support
{
    public static class Screens
    {
        public const string PrintTemplates = "EPiServer/Print.Template.System/PrintTemplates/";
        public const string StyleDefinitionGroups = "EPiServer/Print.Template.System/StyleDefinitionGroups/";

        /// <summary>
        /// Sets the fields on the content's edit page and publishes it; gives the page's message.
        /// </summary>
        public static string Publish(WebSession session, int contentId, IDictionary<string, string> fields, string language = null)
        {
            var path = "site/edit?id=" + contentId + (language == null ? "" : "&lang=" + language);
            session.Get(path);
            var form = fields.ToDictionary(f => "field_" + f.Key, f => f.Value);
            form["publish"] = "Publish";
            session.Post(path, form);
            return Regex.Match(session.Html, "<span id=\"message\">([^<]*)</span>").Groups[1].Value;
        }

        /// <summary>
        /// Saves a print layout for the site's page type from Manage Print Layouts; gives its id.
        /// </summary>
        public static string CreatePrintLayout(WebSession session, string name, object[] rows, string styleGroupId = "")
        {
            var html = session.Get(PrintTemplates + "CreateNewPrintTemplate");
            var pageTypes = JArray.Parse(Regex.Match(html, "var pageTypes = (.*);").Groups[1].Value);
            var template = new
            {
                TemplateName = name,
                ModelType = (int)pageTypes.First(t => (string)t["Name"] == "SitePage")["Id"],
                ModelTypeName = "SitePage",
                Margin = 10,
                StyleDefinitionGroupId = styleGroupId,
                Rows = rows
            };
            session.Post(PrintTemplates + "Save", new Dictionary<string, string> { { "printTemplateData", JsonConvert.SerializeObject(template) } });
            return Regex.Match(session.Html, "<td>" + Regex.Escape(name) + "</td>.*?preview\\('([^']+)'\\)", RegexOptions.Singleline).Groups[1].Value;
        }

        public static object Cell(string property, int width, string typeName, string style = "")
        {
            return new { Width = width, Align = "left", PropertyName = property, PropertyTypeName = typeName, Height = 100, StyleName = style, TextColumns = 1 };
        }
    }
}
