/*
 * Describes one language a project offers: its id, its display name, and whether it is the master
 * language.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class LanguageBranchInfo
    {
        /// <summary>
        /// Language id
        /// </summary>
        public string LanguageID { get; set; }

        /// <summary>
        /// Name of language
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Determine the language is master language or not.
        /// </summary>
        public bool IsMasterLanguage { get; set; }
    }
}
