/*
 * Contract for signing a user in to the server with an AuthenticationInfo.
 */
using System.Net.Http;
using PELSALIA.Framework.Models.Services;

namespace PELSALIA.Framework.ServiceInterfaces
{
    public interface IInDesignAuthenticateService
    {
        HttpResponseMessage LoginToServer(AuthenticationInfo userInfo);
    }
}
