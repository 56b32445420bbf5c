/*
 * The content API on the site's start page (content 5, a Site Page in en and sv): the tree, items,
 * field details, field states, changed fields, updates, export and import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// In the Site collection, so it never runs in parallel with the other tests that change the
    /// start page.
    /// </summary>
    [Collection("Site")]
    public class ContentsTests
    {
        /// <summary>
        /// Each test gets a new client with Api.Client's default credentials, the admin's, which
        /// see the start page at access level 63.
        /// </summary>
        private readonly HttpClient _client = Api.Client();

        /// <summary>
        /// The field list of the start page in one language, taken from the Content part of the
        /// answer.
        /// </summary>
        private JArray Fields(string language)
        {
            return (JArray)Api.Json(_client, HttpMethod.Get, "contents/DemoSite_5/" + language + "/fields")["Content"];
        }

        /// <summary>
        /// A field id is the content id and the field name joined by an underscore. First throws
        /// when the field is absent, which fails the test at that point.
        /// </summary>
        private static JToken Field(JArray fields, string name)
        {
            return fields.First(f => (string)f["FieldId"] == "DemoSite_5_" + name);
        }

        [Fact]
        public void LanguagesAreTheEnabledOnes()
        {
            var languages = (JArray)Api.Json(_client, HttpMethod.Get, "contents/languages")["Content"];
            Assert.Equal(new[] { "English", "Svenska" }, languages.Select(l => (string)l["Name"]));
        }

        [Fact]
        public void TheTreeStartsAtTheStartPageAndListsChildren()
        {
            // Single also checks that the tree's root is exactly one item: the start page, with
            // its asset folder DemoSite_9.
            var root = Api.Json(_client, HttpMethod.Get, "root/en/contents")["Content"]["ContentItems"].Single();
            Assert.Equal("[DemoSite] Start", (string)root["ContentName"]);
            Assert.Equal("DemoSite_5", (string)root["ContentId"]);
            Assert.Equal("DemoSite_9", (string)root["ContentAssetId"]);

            // The children of DemoSite_5. Issues is DemoSite_6, and its NavPathContent joins with
            // | a number, the ids from the start page down, and the readable path.
            var children = Api.Json(_client, HttpMethod.Get, "DemoSite_5/en/contents")["Content"]["ContentItems"];
            var issues = children.First(c => (string)c["ContentName"] == "Issues");
            Assert.Equal("PageData", (string)issues["ContentDataType"]);
            Assert.Equal("2|DemoSite_5|DemoSite_6|[DemoSite] Start > Issues", (string)issues["NavPathContent"]);
        }

        [Fact]
        public void AnItemIsFoundByIdInALanguageAndByName()
        {
            // FieldDetails is itself JSON text inside the JSON answer, so it is parsed again;
            // every field of the sv item must be in sv.
            var item = Api.Json(_client, HttpMethod.Get, "contents/DemoSite_5/sv/true")["Content"];
            Assert.Equal("Start (sv)", (string)item["ContentName"]);
            Assert.All(JArray.Parse((string)item["FieldDetails"]), f => Assert.Equal("sv", (string)f["LanguageID"]));

            // Looking up by site, name and language gives the same Issues page as the tree.
            var byName = Api.Json(_client, HttpMethod.Get, "contents/getcontentbyname/DemoSite/Issues/en")["Content"];
            Assert.Equal("DemoSite_6", (string)byName["ContentId"]);
        }

        [Fact]
        public void FieldsSharedByTheLanguagesAreEditableInTheMasterLanguageOnly()
        {
            var english = Fields("en");
            var swedish = Fields("sv");

            // The field ids lose their DemoSite_5_ prefix, so the order can be compared by names
            // alone.
            Assert.Equal(new[] { "Heading", "MainBody", "MainImage", "TeaserImage" }, english.Select(f => ((string)f["FieldId"]).Substring("DemoSite_5_".Length)));
            Assert.Equal("XHTMLString", (string)Field(english, "MainBody")["FieldType"]);
            // MainImage may be edited in English, the master language, but not in Swedish, while
            // Heading stays editable in Swedish.
            Assert.True((bool)Field(english, "MainImage")["Editable"]);
            Assert.False((bool)Field(swedish, "MainImage")["Editable"]);
            Assert.True((bool)Field(swedish, "Heading")["Editable"]);
        }

        [Fact]
        public void FieldStatesReportEachProblem()
        {
            // One field for each check: a good one, a field the content lacks, another site's id,
            // the disabled language de, and an id with no underscores. Only the first is editable,
            // and ErrorMessage has one line for each of the other four, in the same order.
            var fields = new[]
            {
                new { FieldId = "DemoSite_5_Heading", LanguageID = "sv" },
                new { FieldId = "DemoSite_5_Missing", LanguageID = "en" },
                new { FieldId = "Other_5_Heading", LanguageID = "en" },
                new { FieldId = "DemoSite_5_Heading", LanguageID = "de" },
                new { FieldId = "not-an-id", LanguageID = "en" }
            };

            var response = Api.Json(_client, HttpMethod.Post, "contents/fields/state", fields);

            Assert.Equal(new[] { true, false, false, false, false }, response["Content"].Select(f => (bool)f["Editable"]));
            // The server may join the lines with CR LF; turning those into LF keeps the comparison
            // the same on either line ending.
            Assert.Equal(string.Join("\n", new[]
            {
                "Content \"5\" on site \"DemoSite\" hasn't field \"Missing\"",
                "The site id of content \"Other_5_Heading\" doesn't match with current site id \"DemoSite\"",
                "Language \"de\" on site \"DemoSite\" is disable",
                "Format of field id \"not-an-id\" is incorrect"
            }), ((string)response["ErrorMessage"]).Replace("\r\n", "\n"));
        }

        [Fact]
        public void UpdatedFieldsArePublishedAndChangedFieldsFoundAgainstThem()
        {
            // A new heading on each run, so the later asserts can pass only if this update took
            // place.
            var heading = "Heading " + Guid.NewGuid().ToString("N");
            // Heading is set in sv and MainImage in en. Reading MainImage back in sv also gives
            // DemoSite_8, since the value set in English shows in Swedish too.
            var update = new[]
            {
                new { FieldId = "DemoSite_5_Heading", FieldValue = heading, LanguageID = "sv" },
                new { FieldId = "DemoSite_5_MainImage", FieldValue = "DemoSite_8", LanguageID = "en" }
            };

            var result = Api.Json(_client, HttpMethod.Post, "contents/fields", update);

            // Success leaves ErrorMessage empty, not null, and the message names the site.
            Assert.Equal("", (string)result["ErrorMessage"]);
            Assert.Contains("at site DemoSite succeed", (string)result["Message"]);
            Assert.Equal(heading, (string)Field(Fields("sv"), "Heading")["FieldValue"]);
            Assert.Equal("DemoSite_8", (string)Field(Fields("sv"), "MainImage")["FieldValue"]);
            Assert.EndsWith("/Preview_sample.png", (string)Field(Fields("en"), "MainImage")["PreviewUrl"]);

            // The check sends the heading just stored and an outdated image id, DemoSite_3. Only
            // the field whose stored value differs comes back, carrying the stored DemoSite_8.
            var check = new[]
            {
                new { FieldId = "DemoSite_5_Heading", FieldValue = heading, LanguageID = "sv" },
                new { FieldId = "DemoSite_5_MainImage", FieldValue = "DemoSite_3", LanguageID = "sv" }
            };
            var changed = Api.Json(_client, HttpMethod.Post, "contents/fields/changed", check)["Content"].Single();
            Assert.Equal("DemoSite_5_MainImage", (string)changed["FieldId"]);
            Assert.Equal("DemoSite_8", (string)changed["FieldValue"]);
        }

        [Fact]
        public void AUserWithoutEditRightsCannotUpdate()
        {
            var update = new[] { new { FieldId = "DemoSite_5_Heading", FieldValue = "anonymous", LanguageID = "en" } };

            // Api.Client(null) sends no credentials, so the update is answered with a permission
            // error that names content 5 and the site.
            var result = Api.Json(Api.Client(null), HttpMethod.Post, "contents/fields", update);

            Assert.Equal("You don't have permission to update content data \"5\" on site \"DemoSite\"", (string)result["ErrorMessage"]);
        }

        [Fact]
        public void AMalformedContentIdIsRefused()
        {
            // DemoSite-5 has a hyphen where the id needs an underscore; Other_5 is well formed but
            // names another site.
            Assert.Equal("Format of content id \"DemoSite-5\" is incorrect", (string)Api.Json(_client, HttpMethod.Get, "contents/DemoSite-5/en/fields")["ErrorMessage"]);
            Assert.Equal("The site id of content \"Other_5\" doesn't match with current site id \"DemoSite\"", (string)Api.Json(_client, HttpMethod.Get, "contents/Other_5/en/true")["ErrorMessage"]);
        }

        [Fact]
        public void TheExportHoldsTheChosenPrintLayoutAndAnImportUpdatesTheContent()
        {
            // Layouts are made and pages published through the admin screens, so this test signs
            // in a web session as well as using the API client.
            var session = WebSession.SignedIn();
            // The first row is one full-width Heading cell at 30%. The second row has an 8 cell
            // for MainBody and a 4 cell with no field, so the export's second div says cols="2".
            var layoutId = Screens.CreatePrintLayout(session, "Export " + Guid.NewGuid().ToString("N"), new object[]
            {
                new { Height = 30, Cells = new[] { Screens.Cell("Heading", 12, "LongString", "Heading1") } },
                new { Height = 70, Cells = new[] { Screens.Cell("MainBody", 8, "XhtmlString", "ParaStyle"), Screens.Cell("", 4, "") } }
            });
            // MainBody holds a heading, bold text and a table whose cell b spans two columns and
            // two rows. Each of these turns into an element of its own in the export.
            Screens.Publish(session, 5, new Dictionary<string, string>
            {
                { "Heading", "Printed heading" },
                { "MainBody", "<h2>News</h2><p>One <strong>strong</strong> word.</p><table><tr><td>a</td><td colspan=\"2\" rowspan=\"2\">b</td></tr><tr><td>c</td></tr></table>" },
                { "PrintTemplateLayout", layoutId }
            });

            // A GET of the content in a language returns the export XML as text.
            var export = Api.Text(Api.Send(_client, HttpMethod.Get, "contents/DemoSite_5/en"));

            Assert.Contains("<DemoSite_5_Heading type=\"String\" style=\"Heading1\">Printed heading</DemoSite_5_Heading>", export);
            // The h2 becomes heading2_5, with style Heading2 and its text in CDATA; strong becomes
            // strong_5, with a style whose name starts with Bold_.
            Assert.Contains("<heading2_5 style=\"Heading2\"><![CDATA[News]]></heading2_5>", export);
            Assert.Contains("<strong_5 style=\"Bold_", export);
            Assert.Contains("<layout margin=\"10px\" xmlns=\"\"><div width=\"100%\" align=\"left\" height=\"30%\" tagName=\"DemoSite_5_Heading\" textColumns=\"1\"></div><div cols=\"2\">", export);
            Assert.Contains("<style name=\"ParaStyle\"", export);
            // Cell b is the second of its row, so colspan 2 runs it from c2 to c3, and rowspan 2
            // gives morerows 1, one row beyond its own.
            Assert.Contains("<entry colspan=\"2\" rowspan=\"2\" namest=\"c2\" nameend=\"c3\" morerows=\"1\">", export);
            // The Swedish export names the Swedish content and its language.
            Assert.Contains("contentName=\"Start (sv)\" langID=\"sv\"", Api.Text(Api.Send(_client, HttpMethod.Get, "contents/DemoSite_5/sv")));

            // The import uses the export's own form, in sv: tagged elements for the heading,
            // paragraph and bold text, and a table entry given only as namest c2, nameend c3 and
            // morerows 1, with no colspan or rowspan.
            var import = "<?xml version=\"1.0\" encoding=\"utf-8\"?><content contentId=\"DemoSite_5\" langID=\"sv\"><styles /><data>"
                + "<DemoSite_5_MainBody type=\"XHTMLString\"><heading2_5 style=\"Heading2\">Nyheter</heading2_5><parastyle_5 style=\"ParaStyle\">Ett <strong_5>starkt</strong_5> ord.</parastyle_5>"
                + "<table><tgroup cols=\"3\"><row><entry>a</entry><entry namest=\"c2\" nameend=\"c3\" morerows=\"1\">b</entry></row></tgroup></table></DemoSite_5_MainBody>"
                + "<DemoSite_5_Heading type=\"String\">Rubrik</DemoSite_5_Heading>"
                + "</data></content>";
            // The XML goes as the UTF-8 byte body of a PUT to the content's id.
            var result = Api.Json(_client, HttpMethod.Put, "contents/DemoSite_5", Encoding.UTF8.GetBytes(import));

            Assert.StartsWith("Updating content 5_", (string)result["Message"]);
            // The Heading read back from the sv fields is the imported Rubrik.
            Assert.Equal("Rubrik", (string)Field(Fields("sv"), "Heading")["FieldValue"]);
            session.Get("site/edit?id=5&lang=sv");
            // The sv edit form shows MainBody HTML-encoded: heading2_5 came back as h2,
            // parastyle_5 as p and strong_5 as strong.
            Assert.Contains("&lt;h2&gt;Nyheter&lt;/h2&gt;&lt;p&gt;Ett &lt;strong&gt;starkt&lt;/strong&gt; ord.&lt;/p&gt;", session.Html);
            // The entry's c2 to c3 and morerows 1 came back as colspan 2 and rowspan 2.
            Assert.Contains("colspan=&quot;2&quot; rowspan=&quot;2&quot;&gt;b", session.Html);
        }
    }
}
