/*
 * Reads the issue list page id from the site configuration and turns it into a content reference
 * for callers.
 */
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer;
using CyveRo.InDesignIntegration.Models.Pages;
using CyveRo.Core.Configuration;

namespace CyveRo.InDesignIntegration.Utils
{
    public class IssueUtils
    {
        public static ContentReference GetIssueListPageLink()
        {
            var issueListPageId = AppConfig.Instance.IssueListPageId;
            ContentReference parentLink;
            // An empty setting or one that TryParse rejects gives null rather than an exception,
            // so callers must check for null.
            if (!string.IsNullOrEmpty(issueListPageId) && ContentReference.TryParse(issueListPageId, out parentLink))
            {
                return parentLink;
            }
            return null;
        }
    }
}
