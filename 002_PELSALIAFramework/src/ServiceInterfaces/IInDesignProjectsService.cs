/*
 * Server contract for listing projects, saving a document file, and creating issues and documents.
 * The issue name and DocumentInfo come from the request body.
 */
using System.Net.Http;
using System.Web.Http;
using PELSALIA.Framework.Models.Services;

namespace PELSALIA.Framework.ServiceInterfaces
{
    public interface IInDesignProjectsService
    {
        HttpResponseMessage GetAllProjects();
        HttpResponseMessage SaveDocumentFile(string desDocId, string docFileName);
        HttpResponseMessage CreateNewIssue([FromBody] string issueName);
        HttpResponseMessage CreateNewDocument([FromBody] DocumentInfo docInfo);
    }
}
