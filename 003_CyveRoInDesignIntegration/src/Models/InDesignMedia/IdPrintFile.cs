/*
 * Media type for uploaded PDF files. It also stores an issue reference, a cover image reference,
 * and a publish date and time split into six integer fields. Nothing here combines these fields or
 * checks their ranges.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(GUID = "{E05D55C6-8F81-43A4-82FA-9816780D289E}")]
    [MediaDescriptor(ExtensionString = "pdf")]
    public class IdPrintFile : MediaData
    {
        /// <summary>
        /// Despite its display name this holds a content reference, not a number, pointing at other
        /// content.
        /// </summary>
        [Display(Name = "Issue Number", GroupName = SystemTabNames.Content, Order = 1)]
        public virtual ContentReference IssueNo { get; set; }

        /// <summary>
        /// Each date part is a separate int that reads 0 until set. For 5 March 2021 the day, month
        /// and year fields hold 5, 3 and 2021.
        /// </summary>
        [Display(Name = "Published Day", GroupName = SystemTabNames.Content, Order = 6)]
        public virtual int PublishedDay { get; set; }

        [Display(Name = "Published Month", GroupName = SystemTabNames.Content, Order = 7)]
        public virtual int PublishedMonth { get; set; }

        [Display(Name = "Publish Year", GroupName = SystemTabNames.Content, Order = 8)]
        public virtual int PublishedYear { get; set; }


        /// <summary>
        /// Hour, minute and second follow the same pattern and come after the date parts in the
        /// editor, by their Order values 9 to 11.
        /// </summary>
        [Display(Name = "Publish Hour", GroupName = SystemTabNames.Content, Order = 9)]
        public virtual int PublishedHour { get; set; }

        [Display(Name = "Publish Minute", GroupName = SystemTabNames.Content, Order = 10)]
        public virtual int PublishedMinute { get; set; }

        [Display(Name = "Publish Second", GroupName = SystemTabNames.Content, Order = 11)]
        public virtual int PublishedSecond { get; set; }

        [Display(Name = "Cover Image", GroupName = SystemTabNames.Content, Order = 12)]
        public virtual ContentReference CoverImage { get; set; }
    }
}
