/*
 * The site's languages: the master language of the start page, and whether a language is enabled.
 */
using System;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;

namespace CyveRo.Core.Utils
{
    public class LanguageUtils
    {
        /// <summary>
        /// Id of the master language of the start page, or of the first enabled language when the
        /// start page has none.
        /// </summary>
        public static string GetMasterLanguage()
        {
            var startPage = ServiceLocator.Current.GetInstance<IContentRepository>().Get<PageData>(ContentReference.StartPage);
            if (startPage != null && startPage.MasterLanguage != null)
            {
                return startPage.MasterLanguage.Name;
            }
            var firstLanguage = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled().FirstOrDefault();
            return firstLanguage == null ? string.Empty : firstLanguage.LanguageID;
        }

        public static bool IsEnableLanguage(string languageId)
        {
            return ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled()
                .Any(l => l.LanguageID.Equals(languageId, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
