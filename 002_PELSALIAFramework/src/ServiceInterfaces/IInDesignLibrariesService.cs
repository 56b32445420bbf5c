/*
 * Server contract for saving print files, creating and updating page and document templates, and
 * reading templates, media files, content and content versions. Every method returns an
 * HttpResponseMessage.
 */
using System.Net.Http;
using System.Web.Http;

namespace PELSALIA.Framework.ServiceInterfaces
{
    public interface IInDesignLibrariesService
    {
        HttpResponseMessage SavePrintFile(string issueNo, string fileName);
        HttpResponseMessage GetTemplates(string parentLink);
        HttpResponseMessage NewPageTemplate(string templateName);
        HttpResponseMessage UpdatePageTemplate(string templateId);
        HttpResponseMessage NewDocumentTemplateFile(string templateName);
        HttpResponseMessage UpdateDocumentTemplateFile(string templateId);
        /// <summary>
        /// Only this method marks its content id [FromBody]. Get takes its id as a plain parameter.
        /// </summary>
        HttpResponseMessage GetContentVersion([FromBody] string contentId);
        HttpResponseMessage Get(string contentId);
        HttpResponseMessage GetMediaFiles(string parentLink);
    }
}
