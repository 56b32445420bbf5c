/*
 * Defines the page type that lists issues. Editors may create only IssuePage children under it. It
 * holds a teaser image and text, per-language switches for the site header and footer, and a
 * content area for blocks.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Web;

namespace CyveRo.InDesignIntegration.Models.Pages
{
    [ContentType(DisplayName = "Issue List Page", GUID = "{F6714852-6E24-4413-BC20-F561F80259A0}", GroupName = "PELSALIA Join CMS")]
    [AvailableContentTypes(Availability.Specific, Include = new[] { typeof(IssuePage) })]

    public class IssueListPage : PageData
    {
        // This field lacks CultureSpecific, so all language versions share one image, unlike the
        // other fields here.
        [Display(GroupName = SystemTabNames.Content, Order = 100)]
        public virtual ContentReference PageImage { get; set; }

        [Display(GroupName = SystemTabNames.Content, Order = 200)]
        [CultureSpecific]
        [UIHint(UIHint.Textarea)]
        public virtual string TeaserText { get; set; }

        [Display(
            GroupName = SystemTabNames.Settings,
            Order = 200)]
        [CultureSpecific]
        public virtual bool HideSiteHeader { get; set; }


        [Display(
            GroupName = SystemTabNames.Settings,
            Order = 300)]
        [CultureSpecific]
        public virtual bool HideSiteFooter { get; set; }


        [Display(GroupName = SystemTabNames.Content,
            Order = 310)]
        [CultureSpecific]
        public virtual ContentArea MainContentArea { get; set; }
    }
}
