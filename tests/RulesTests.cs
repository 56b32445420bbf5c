/*
 * The rules that the jobs rest on, in this process: combined ids, the decoding of encoded names,
 * the inline styles of a layout cell, the publish date of a print, and the template info that the
 * scheduled job accepts.
 */
using System;
using System.Globalization;
using CyveRo.InDesignIntegration.Extensions;
using CyveRo.InDesignIntegration.InDesignServerScripts.Schedule;
using CyveRo.InDesignIntegration.Models;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using CyveRo.InDesignIntegration.Utils;
using PELSALIA.Framework.Utils;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls the library code directly in this process, with no running site needed.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void CombinedIdsSplitBackIntoTheirParts()
        {
            string field, content, site, error;

            // Round trip: a combined field id splits back into its site, content id and field
            // name.
            Assert.True(NamingUtils.TryGetRealFieldName(NamingUtils.CombineFieldIdWithCurrentSiteId("Site1", "42", "Heading"), out field, out content, out site, out error));
            Assert.Equal(new[] { "Site1", "42", "Heading" }, new[] { site, content, field });
            // A content part of "root" is accepted, as well as a number.
            Assert.True(NamingUtils.TryGetRealContentIdAndSiteId("Site1_root", out content, out site, out error));
            Assert.Equal("root", content);
            // From a three-part id, only the first part is given as the site id.
            Assert.True(NamingUtils.TryGetSiteId("Site1_42_Heading", out site, out error));
            Assert.Equal("Site1", site);
        }

        /// <summary>
        /// A non-numeric content part and a missing field name both fail, and the message quotes
        /// the whole id.
        /// </summary>
        [Theory]
        [InlineData("Site1_x_Heading", "Format of field id \"Site1_x_Heading\" is incorrect")]
        [InlineData("Site1_42", "Format of field id \"Site1_42\" is incorrect")]
        public void AFieldIdNeedsANumericContentIdAndAName(string fieldId, string message)
        {
            string field, content, site, error;
            Assert.False(NamingUtils.TryGetRealFieldName(fieldId, out field, out content, out site, out error));
            Assert.Equal(message, error);
            // On failure the content id out value is the empty string, not null.
            Assert.Equal("", content);
        }

        [Fact]
        public void AContentIdEndsInANumberOrRoot()
        {
            string content, site, error;
            // A content part that is neither a number nor "root" is refused. An id without any
            // separator fails the site-id lookup as well.
            Assert.False(NamingUtils.TryGetRealContentIdAndSiteId("Site1_home", out content, out site, out error));
            Assert.Equal("Format of content id \"Site1_home\" is incorrect", error);
            Assert.False(NamingUtils.TryGetSiteId("Site1", out site, out error));
            Assert.Equal("Format of input id \"Site1\" is incorrect", error);
        }

        [Fact]
        public void EncodedNamesAreDecodedAndPlainOnesRefused()
        {
            // A round trip through Api.Encode's hex UTF-32 form keeps non-ASCII characters intact.
            Assert.Equal("Årets nummer 文.indd", NamingUtils.UTF32ToString(Api.Encode("Årets nummer 文.indd")));
            // Text that is not in the hex form throws FormatException.
            Assert.Throws<FormatException>(() => NamingUtils.UTF32ToString("admin"));
            Assert.Throws<FormatException>(() => NamingUtils.UTF32ToString("password"));
            // Hex input that cannot be decoded ends in ArgumentException or a subclass, not
            // FormatException.
            Assert.ThrowsAny<ArgumentException>(() => NamingUtils.UTF32ToString("ffffffff"));
        }

        [Fact]
        public void ACellOfATextPropertyGetsItsStyleByNameIgnoringCase()
        {
            var group = new StyleDefinitionGroup();
            group.StyleDefinitions.Add(new StyleDefinition { Name = "Heading1", FontFamily = "Arial", FontSize = "24px", FontStyle = "Bold Italic", Color = "#111", TextAlign = "center" });

            // The style name matches regardless of case. Line-height repeats the font size, and
            // "Bold Italic" is split into font-weight and font-style.
            Assert.Equal("font-family:Arial;font-size:24px;line-height:24px;font-weight:bold;font-style:italic;color:#111;text-align:center;",
                StyleDefinitionUtils.BuildStyleForColumnLayout(group, new CellTemplateData { StyleName = "heading1", PropertyTypeName = "LongString" }));
            // Rich-text cells and style names not in the group both get an empty string.
            Assert.Equal("", StyleDefinitionUtils.BuildStyleForColumnLayout(group, new CellTemplateData { StyleName = "Heading1", PropertyTypeName = "XhtmlString" }));
            Assert.Equal("", StyleDefinitionUtils.BuildStyleForColumnLayout(group, new CellTemplateData { StyleName = "Missing", PropertyTypeName = "String" }));
        }

        [Fact]
        public void APrintPublishedTodayIsHotUnderADayFirstCulture()
        {
            // A day-first culture is set for the date check, and the finally block restores the
            // previous one so other tests are unaffected.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                var today = DateTime.Now;
                // Today's date counts as hot, and the same day one year earlier does not.
                Assert.True(new IdPrintFile { PublishedYear = today.Year, PublishedMonth = today.Month, PublishedDay = today.Day }.IsHotPublishedIssue());
                Assert.False(new IdPrintFile { PublishedYear = today.Year - 1, PublishedMonth = today.Month, PublishedDay = today.Day }.IsHotPublishedIssue());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheJobSkipsTemplateInfoWithoutItsSevenFields()
        {
            // Empty template info fails with this message.
            Assert.Equal("Template file has to be selected before running the job", DoScriptScheduleJobOnCMS.RunTemplateForContentOnInDesignServer("", "10", "11").ErrorString);
            // Info with six fields, or with seven where the last one is empty, makes the job
            // return null instead of a result.
            Assert.Null(DoScriptScheduleJobOnCMS.RunTemplateForContentOnInDesignServer("Site1|42|Cover|/c.indt|7|Run.jsx", "10", "11"));
            Assert.Null(DoScriptScheduleJobOnCMS.RunTemplateForContentOnInDesignServer("Site1|42|Cover|/c.indt|7|Run.jsx|", "10", "11"));
        }
    }
}
