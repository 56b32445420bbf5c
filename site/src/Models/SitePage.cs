/*
 * The site's page type: the fields the add-on reads and writes (printing properties), the print
 * layout choice, and the template properties that the publish handler runs scripts for.
 */
using System.ComponentModel.DataAnnotations;
using CyveRo.Core.Attributes;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;

namespace Site.Models
{
    /// <summary>
    /// Page type whose content fields are marked PrintingProperty for the add-on to read and write.
    /// Its settings tab holds the print layout choice and plain string template fields. Heading and
    /// MainBody can differ per language, while the image fields are shared by all language
    /// versions. The type is keyed by its GUID, so changing the GUID makes the CMS treat it as a
    /// different content type.
    /// </summary>
    [ContentType(DisplayName = "Site Page", GUID = "{3D0C5D58-52D5-4B3E-8E69-0E3C3C8F0A11}")]
    public class SitePage : PageData
    {
        /// <summary>
        /// CultureSpecific lets each language version hold its own heading, as the sv start page
        /// made in SiteSetup does; without it all languages would share one value.
        /// </summary>
        [CultureSpecific]
        [PrintingProperty]
        [Display(Name = "Heading", GroupName = SystemTabNames.Content, Order = 10)]
        public virtual string Heading { get; set; }

        [CultureSpecific]
        [PrintingProperty]
        [Display(Name = "Main body", GroupName = SystemTabNames.Content, Order = 20)]
        public virtual XhtmlString MainBody { get; set; }

        /// <summary>
        /// Not culture specific, so the en and sv versions of a page point at the same image.
        /// </summary>
        [PrintingProperty]
        [UIHint(EPiServer.Web.UIHint.Image)]
        [Display(Name = "Main image", GroupName = SystemTabNames.Content, Order = 30)]
        public virtual ContentReference MainImage { get; set; }

        [PrintingProperty]
        [Display(Name = "Teaser image link", GroupName = SystemTabNames.Content, Order = 35)]
        public virtual Url TeaserImage { get; set; }

        /// <summary>
        /// When an editor descriptor registered for this UI hint gives a selection factory,
        /// EditPage shows the field as a dropdown of those selections instead of a text box.
        /// </summary>
        [UIHint("SelectPrintTemplates")]
        [Display(Name = "Print layout", GroupName = SystemTabNames.Settings, Order = 40)]
        public virtual string PrintTemplateLayout { get; set; }

        [Display(Name = "Template", GroupName = SystemTabNames.Settings, Order = 50)]
        public virtual string Template { get; set; }

        [Display(Name = "Naming card", GroupName = SystemTabNames.Settings, Order = 60)]
        public virtual string NamingCard { get; set; }

        [Display(Name = "Catalogue template", GroupName = SystemTabNames.Settings, Order = 70)]
        public virtual string PELSALIATemplate { get; set; }

        [Display(Name = "Catalogue", GroupName = SystemTabNames.Settings, Order = 80)]
        public virtual string catalogueUrl { get; set; }
    }
}
