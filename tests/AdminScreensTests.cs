/*
 * The admin screens: the Print Templates menu, Manage Style Definitions, Manage Print Layouts with
 * the layout preview of the PrintTemplate store, and the print layout choice of a page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Belongs to the xUnit collection "Site", so its tests never run in parallel with those of the
    /// other classes in that collection. They create, change and delete layouts and style groups on
    /// the one running site.
    /// </summary>
    [Collection("Site")]
    public class AdminScreensTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own
        /// signed-in session, and Html holds the last page that session fetched.
        /// </summary>
        private readonly WebSession _session = WebSession.SignedIn();

        [Fact]
        public void ThePrintTemplatesMenuIsForAdministratorsOnly()
        {
            _session.Get("site/admin");
            Assert.Contains("<a href=\"/EPiServer/Print.Template.System/PrintTemplates\">Manage Print Layouts</a>", _session.Html);
            Assert.Contains("<a href=\"/EPiServer/Print.Template.System/StyleDefinitionGroups\">Manage Style Definitions</a>", _session.Html);

            // A fresh session that never signed in. Its admin page must not mention Print
            // Templates, and opening the style screen directly must give a page asking to sign in.
            var anonymous = new WebSession();
            anonymous.Get("site/admin");
            Assert.DoesNotContain("Print Templates", anonymous.Html);
            anonymous.Get(Screens.StyleDefinitionGroups);
            Assert.Contains("Sign in", anonymous.Html);
        }

        /// <summary>
        /// Posts the group as JSON in the form field styleDefinitionGroup and returns the page the
        /// save answers with, which the caller reads as the list of groups.
        /// </summary>
        private string SaveGroup(object group)
        {
            _session.Post(Screens.StyleDefinitionGroups + "Save", new Dictionary<string, string> { { "styleDefinitionGroup", JsonConvert.SerializeObject(group) } });
            return _session.Html;
        }

        [Fact]
        public void AStyleDefinitionGroupIsCreatedEditedViewedAndDeleted()
        {
            // A GUID in format N gives 32 hex digits without hyphens, so the name is unique even
            // when earlier runs' data remain. It can also go into the regex below without
            // escaping.
            var name = "Group " + Guid.NewGuid().ToString("N");
            _session.Get(Screens.StyleDefinitionGroups + "CreateNewStyleDefintionGroup");
            // The create form must offer the site's fonts; DejaVu Sans is the one the Body style
            // below uses.
            Assert.Contains("<option>DejaVu Sans</option>", _session.Html);
            var styles = new[]
            {
                new { Name = "Body", Color = "#333333", FontFamily = "DejaVu Sans", FontSize = "11px", FontStyle = "Regular", TextAlign = "left", IsDefault = true },
                new { Name = "Title", Color = "#990000", FontFamily = "DejaVu Serif", FontSize = "20px", FontStyle = "Bold", TextAlign = "center", IsDefault = false }
            };
            // An empty ContentReferenceId creates a new group; the later save sends the id found
            // here, so that it changes this same group.
            var list = SaveGroup(new { Name = name, ContentReferenceId = "", StyleDefinitions = styles });
            // Finds the row whose cell holds the name and takes the digits of the first
            // styleDefGroupRef after it. Singleline lets . cross the line breaks between cells,
            // and the lazy .*? stops at that row's link rather than a later row's.
            var id = Regex.Match(list, "<td>" + name + "</td>.*?styleDefGroupRef=(\\d+)", RegexOptions.Singleline).Groups[1].Value;

            _session.Get(Screens.StyleDefinitionGroups + "EditStyleDefinitionGroup?styleDefGroupRef=" + id);
            Assert.Contains("value=\"#990000\"", _session.Html);
            // Both anonymous objects have the same property names and types in the same order, so
            // C# gives them one type and the new Title can replace the old one in the array.
            styles[1] = new { Name = "Title", Color = "#000099", FontFamily = "DejaVu Serif", FontSize = "22px", FontStyle = "Bold Italic", TextAlign = "center", IsDefault = false };
            SaveGroup(new { Name = name, ContentReferenceId = id, StyleDefinitions = styles });

            _session.Get(Screens.StyleDefinitionGroups + "ViewStyleDefinitionGroup?styleDefGroupRef=" + id);
            // The view draws each style as inline CSS. line-height follows font-size (22px), Bold
            // Italic gives both font-weight:bold and font-style:italic, and the Regular Body style
            // gets neither property.
            Assert.Contains("style=\"font-family:DejaVu Serif;font-size:22px;line-height:22px;font-weight:bold;font-style:italic;color:#000099;text-align:center;\"", _session.Html);
            Assert.Contains("style=\"font-family:DejaVu Sans;font-size:11px;line-height:11px;color:#333333;text-align:left;\"", _session.Html);

            // After the delete, the returned list no longer holds the name, while the Default
            // group stays.
            _session.Get(Screens.StyleDefinitionGroups + "Delete?styleDefGroupRef=" + id);
            Assert.DoesNotContain(name, _session.Html);
            Assert.Contains("<td>Default</td>", _session.Html);
        }

        [Fact]
        public void APrintLayoutIsCreatedPreviewedChosenEditedAndDeleted()
        {
            var name = "Layout " + Guid.NewGuid().ToString("N");
            // Two rows, of 40 and 60, where the cell widths of a row add up to 12; the preview
            // shows a width of 6 as 50%. The Heading cell gets style Heading1, the body gets
            // ParaStyle and the image cell gets none.
            var id = Screens.CreatePrintLayout(_session, name, new object[]
            {
                new { Height = 40, Cells = new[] { Screens.Cell("Heading", 6, "LongString", "Heading1"), Screens.Cell("MainImage", 6, "ContentReference") } },
                new { Height = 60, Cells = new[] { Screens.Cell("MainBody", 12, "XhtmlString", "ParaStyle") } }
            });

            // The store answers with a JSON string that holds the preview HTML, so it is
            // deserialized to a string before it is searched.
            var preview = JsonConvert.DeserializeObject<string>(_session.Get("EPiServer/stores/printtemplate/?templateId=" + Uri.EscapeDataString(id)));
            Assert.Contains("<div class=\"row row-template-area\" style=\"height: 40%;\"><div style=\"height:100%;padding:5px;width:50%;\" class=\"row cell-area\">", preview);
            // The Heading cell shows in the Heading1 style: Arial 24px bold in black, left
            // aligned.
            Assert.Contains("font-family:Arial;font-size:24px;line-height:24px;font-weight:bold;color:#000000;text-align:left;\">Heading</div>", preview);
            Assert.Contains(">MainImage</div>", preview);

            // Opening the edit form of content 5 fills the session's page. Its
            // field_PrintTemplateLayout choice must list the new layout by its id and name.
            _session.Get("site/edit?id=5");
            Assert.Contains(Tuple.Create(id, name), _session.Options("field_PrintTemplateLayout"));

            var edit = _session.Get(Screens.PrintTemplates + "EditPrintTemplate?templateName=" + Uri.EscapeDataString(name));
            // The edit page carries the layout as script, var template = {...};. Without
            // Singleline, the greedy (.*) stays on that one line and takes everything up to its
            // last semicolon.
            var template = JObject.Parse(Regex.Match(edit, "var template = (.*);").Groups[1].Value);
            // Margin becomes 20 and the second row is removed, leaving only the 40% row.
            template["Margin"] = 20;
            ((JArray)template["Rows"]).RemoveAt(1);
            _session.Post(Screens.PrintTemplates + "Save", new Dictionary<string, string> { { "printTemplateData", template.ToString() } });
            Assert.Matches("<td>" + name + "</td>\\s*<td>SitePage</td>\\s*<td>1</td>", _session.Html);
            // With Margin 20, the preview's cells now carry padding:10px, where the first preview
            // had 5px.
            Assert.Contains("padding:10px;", JsonConvert.DeserializeObject<string>(_session.Get("EPiServer/stores/printtemplate/?templateId=" + Uri.EscapeDataString(id))));

            _session.Get(Screens.PrintTemplates + "Delete?templateName=" + Uri.EscapeDataString(name));
            Assert.DoesNotContain(name, _session.Html);
            // Once the layout is deleted, the store gives an empty string for its id instead of
            // HTML.
            Assert.Equal("", JsonConvert.DeserializeObject<string>(_session.Get("EPiServer/stores/printtemplate/?templateId=" + Uri.EscapeDataString(id))));
        }
    }
}
