/*
 * Groups a project's languages with the content items for one language, plus a nullable flag for
 * whether the current language is disabled.
 */
using System.Collections.Generic;

namespace PELSALIA.Framework.Models.Services
{
    public class ContentListModel
    {
        public bool? IsDisableCurrentLanguage { get; set; }

        /// <summary>
        /// Available languages of project
        /// </summary>
        public List<LanguageBranchInfo> Languages { get; set; }

        /// <summary>
        /// Content items filtered by language
        /// </summary>
        public List<ContentItem> ContentItems { get; set; }
    }
}
