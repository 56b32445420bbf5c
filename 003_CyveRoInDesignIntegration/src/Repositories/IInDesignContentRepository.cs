/*
 * The content side of the layout plug-in's API: ids of the current site, the content tree, field
 * details and updates, export and import of content data, languages, versions and permissions.
 * InDesignContentRepository implements it.
 */
using System.Collections.Generic;
using PELSALIA.Framework.Models.Services;

namespace CyveRo.InDesignIntegration.Repositories
{
    public interface IInDesignContentRepository
    {
        string GetCurrentSiteId();
        string GetCurrentSiteAddress();
        bool CheckValidContentId(string contentId, out string pureContentId, out string errMessage, bool ignoreRootQuery);
        bool CreateNewDocumentPage(string issueContentId, string documentName, out string errMessage);
        bool CreateNewIssuePage(string issueName, out string issueRef, out string errMessage);
        string GetUpdatedFieldStates(FieldDetailsItem[] fieldsList);
        List<FieldDetailsItem> GetChangedFields(FieldDetailsItem[] needCheckedFields, out string errorMessage);
        string UpdateFields(FieldDetailsItem[] needUpdatedFields, out string errorMessage);
        List<FieldDetailsItem> GetFieldDetails(string contentId, string lang, out string errorMessage);
        bool GetContentDataAndResourcesByXmlFormat(string contentId, string lang, out string resultXmlFilePath, out string errorMessage);
        ContentListModel GetContentItems(string parentContentId, string lang, out string errorMessage);
        ContentItem GetContentItem(string contentId, string lang, bool isGetFieldDetails, out string errorMessage);
        ContentItem GetContentItemByName(string contentName, string lang, out string errorMessage);
        bool UpdateContentDataFromXmlData(string inputXmlFilePath, string contentId, out string message, out string errorMessage);
        List<LanguageBranchInfo> GetAvailableLanguages();
        int GetContentVersion(string contentId);
        void CreateDefaultContentSecurityDescriptor(string contentId);
    }
}
