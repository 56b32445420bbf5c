/*
 * Server contract for reading field details, content data and the content tree in a given
 * language, for comparing and updating fields, and for listing languages. Every method returns the
 * raw HttpResponseMessage.
 */
using System.Net.Http;
using System.Web.Http;
using PELSALIA.Framework.Models.Services;

namespace PELSALIA.Framework.ServiceInterfaces
{
    public interface IInDesignContentsService
    {
        /// <summary>
        /// The field arrays are marked [FromBody] so ASP.NET Web API reads them from the request
        /// body. The ids and language codes are plain parameters.
        /// </summary>
        HttpResponseMessage GetUpdatedFieldStates([FromBody] FieldDetailsItem[] fieldsIn);

        HttpResponseMessage GetChangedFields([FromBody] FieldDetailsItem[] needCheckedFields);

        HttpResponseMessage UpdateFields([FromBody] FieldDetailsItem[] needUpdatedFields);

        HttpResponseMessage GetFieldDetails(string contentId, string lang);

        HttpResponseMessage GetContentDataAndResources(string contentId, string lang);

        HttpResponseMessage GetContentTree(string rootContentId, string lang);

        HttpResponseMessage UpdateContentData(string contentId);

        HttpResponseMessage GetAvailableLanguages();
    }
}
