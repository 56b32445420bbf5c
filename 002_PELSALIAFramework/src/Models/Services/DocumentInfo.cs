/*
 * Names the issue a new document belongs to, along with the document's content id and name.
 * CreateNewDocument on IInDesignProjectsService receives it.
 */
namespace PELSALIA.Framework.Models.Services
{
    public class DocumentInfo
    {
        /// <summary>
        /// Issue content id that document belong to
        /// </summary>
        public string ParentIssueId { get; set; }

        /// <summary>
        /// Content id of document content
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Name of document content
        /// </summary>
        public string DocumentName { get; set; }
    }
}
