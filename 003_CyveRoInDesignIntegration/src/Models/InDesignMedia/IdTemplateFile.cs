/*
 * Media type for indt template uploads that records two script names, one for each run target,
 * each picked through the same custom editor hint.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.DataAnnotations;

namespace CyveRo.InDesignIntegration.Models.InDesignMedia
{
    [ContentType(GUID = "{BF68DE87-6DAB-4920-A61A-1A5A27A5B874}")]
    [MediaDescriptor(ExtensionString = "indt")]
    public class IdTemplateFile : MediaData
    {
        /// <summary>
        /// Both properties share the IDSScriptsChoice hint and store only a name string, which
        /// stays null until an editor picks one.
        /// </summary>
        [UIHint("IDSScriptsChoice")]
        [Display(Name = "Script for InDesign Desktop")]
        public virtual string RunningScriptNameFromInDesignDesktop { get; set; }

        [UIHint("IDSScriptsChoice")]
        [Display(Name = "Script for InDesign Server")]
        public virtual string RunningScriptNameFromInDesignServer { get; set; }
    }
}
