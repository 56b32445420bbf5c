/*
 * Defines the subject page type, the leaf of the list, issue and subject tree. It can be created
 * only under an IssuePage, and because Include is empty it allows no child pages.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Web;

namespace CyveRo.InDesignIntegration.Models.Pages
{
    [ContentType(DisplayName = "Subject Page", GUID = "{25147D47-EF1D-4147-8EF3-5C56626E567E}", GroupName = "PELSALIA Join CMS")]
    [AvailableContentTypes(
        Availability.Specific,
        IncludeOn = new[] { typeof(IssuePage) }
    )]


    public class SubjectPage : PageData
    {
        /// <summary>
        /// MainContentArea
        /// </summary>
        [Display(
            GroupName = SystemTabNames.Content,
            Order = 310)]
        [CultureSpecific]
        public virtual ContentArea MainContentArea { get; set; }

        // Like IssuePage.ProjectLink, editors cannot change this media reference, so code must
        // fill it. It lacks CultureSpecific, so all languages share it.
        [UIHint(UIHint.MediaFile)]
        [Editable(false)]
        public virtual ContentReference ModuleLink { get; set; }


    }
}
