/*
 * Builds a flat, ordered list of layout script files found under a fixed folder path in the site's
 * global assets, for display as an indented tree. The public entry walks from the global assets
 * root to the configured cloud folder and then to its Scripts child. The private overload then
 * recurses depth first, adding each folder's script files before its subfolders. Depth is shown by
 * the Separated prefix, which grows by one strSymbol per level.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using PELSALIA.Framework.Models.Services;
using CyveRo.Core.Configuration;
using CyveRo.Core.Extensions;
using CyveRo.InDesignIntegration.Models.InDesignMedia;
using System.Collections.Generic;
using System.Linq;

namespace CyveRo.InDesignIntegration.Utils
{
    public class ScriptUtil
    {
        /// <summary>
        /// Indent unit for one level of nesting. A script directly in Scripts gets Separated "---",
        /// and one in a subfolder of Scripts gets "------".
        /// </summary>
        string strSymbol="---";
        /// <summary>
        /// Appends to the caller's list, so entries already in it stay at the front. Folder names
        /// are trimmed before comparison, and the comparison is exact and case sensitive.
        /// </summary>
        public void GetScripts(ref List<ScriptInfo> lstScriptInfo)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            IEnumerable<ContentFolder> lstFolderCloud = contentRepository.GetChildren<ContentFolder>(SiteDefinition.Current.GlobalAssetsRoot);
            foreach (ContentFolder folder in lstFolderCloud)
            {
                if (folder.Name.Trim().Equals(AppConfig.Instance.CmsIndesignCloudFolder))
                {
                    IEnumerable<ContentFolder> lstFolderScript = contentRepository.GetChildren<ContentFolder>(folder.ContentLink);
                    foreach (ContentFolder scriptFolder in lstFolderScript)
                    {
                        if (scriptFolder.Name.Trim().Equals("Scripts"))
                        {
                            // The Scripts folder itself becomes a header entry with an empty id,
                            // url and prefix.
                            lstScriptInfo.Add(new ScriptInfo
                            {
                                ContentId = "",
                                Name = scriptFolder.Name,
                                Url = "",
                                Separated = ""
                            });
                            GetScripts(ref lstScriptInfo, contentRepository, scriptFolder, strSymbol);
                            return;
                        }
                    }
                    // Only the first folder that matches the configured name is searched. If it
                    // has no Scripts child, the list is left unchanged.
                    return;
                }
            }
        }



        void GetScripts(ref List<ScriptInfo> lstScriptInfo, IContentRepository contentRepository, ContentFolder folder,string strSeparated)
        {
            // Only children that are IdScriptFile are listed, and other media in the folder is
            // skipped.
            IEnumerable<MediaData> children = contentRepository.GetChildren<MediaData>(folder.ContentLink);
            foreach(var child in children)
            {
                var file = child as IdScriptFile;
                if (file != null)
                {
                    ScriptInfo scriptInfo = new ScriptInfo
                    {
                        ContentId = file.ContentLink.ID.ToString(),
                        Name = file.Name,
                        Url = file.ContentLink.PublicUrl(),
                        Separated = strSeparated
                    };

                    // Contains uses ScriptInfo's Equals, so whether repeated files are dropped
                    // depends on how that type compares entries.
                    if (!lstScriptInfo.Contains(scriptInfo))
                    {
                        lstScriptInfo.Add(scriptInfo);
                    }

                }
            }
            IEnumerable<ContentFolder> subFolders = contentRepository.GetChildren<ContentFolder>(folder.ContentLink);
            foreach(ContentFolder item in subFolders)
            {
                // Subfolders are added as entries with no id or url, at the current prefix, ahead
                // of their own contents.
                lstScriptInfo.Add(new ScriptInfo
                {
                    ContentId="",
                    Name=item.Name,
                    Url="",
                    Separated=strSeparated
                });
                // The prefix is lengthened for the child's contents and cut back after the call,
                // so later siblings keep this folder's depth. For example, "---" becomes "------"
                // and then returns to "---".
                strSeparated += strSymbol;
                GetScripts(ref lstScriptInfo, contentRepository,item, strSeparated);
                strSeparated = strSeparated.Substring(0, strSeparated.Length- strSymbol.Length);
            }
        }

    }
}
