/*
 * Defines the issue page type. It can be created only under an IssueListPage, may hold only
 * SubjectPage children, and keeps a media link that editors cannot change.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Web;

namespace CyveRo.InDesignIntegration.Models.Pages
{
    [ContentType(DisplayName = "Issue Page", GUID = "{082E6A9C-9A01-4075-8F62-8429A911E1F4}", GroupName = "PELSALIA Join CMS")]
    [AvailableContentTypes(
        Availability.Specific,
        Include = new[] { typeof(SubjectPage) },
        IncludeOn = new[] { typeof(IssueListPage) }
    )]


    public class IssuePage : PageData
    {
        /// <summary>
        /// MainContentArea
        /// </summary>
        [Display(
            GroupName = SystemTabNames.Content,
            Order = 310)]
        [CultureSpecific]
        public virtual ContentArea MainContentArea { get; set; }

        // Editable(false) keeps this out of the edit form, so code must set it. The MediaFile hint
        // presents it as a media reference, shared across languages.
        [UIHint(UIHint.MediaFile)]
        [Editable(false)]
        public virtual ContentReference ProjectLink { get; set; }


    }
}
