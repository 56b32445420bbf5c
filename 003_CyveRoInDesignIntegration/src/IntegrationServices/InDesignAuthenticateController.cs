/*
 * Signs a plug-in user in by checking the user name and password against the ASP.NET Identity user
 * store reached through the "EcfSqlConnection" connection name, and on success returns the
 * available languages. The class has no basic authentication attribute, so the action is reachable
 * without earlier credentials, and only the version filter runs, on both the class and the action.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using EPiServer.Cms.UI.AspNetIdentity;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using PELSALIA.Framework.Models.Services;
using PELSALIA.Framework.ServiceInterfaces;
using CyveRo.InDesignIntegration.Repositories;
using System.Web.Http;
using CyveRo.InDesignIntegration.Filter;
using PELSALIA.Framework.Utils;

namespace CyveRo.InDesignIntegration.IntegrationServices
{
    [RoutePrefix("nisapi")]
    [AddonVersionFilterAttribute]
    public class InDesignAuthenticateController : System.Web.Http.ApiController, IInDesignAuthenticateService
    {       
        
        [Route("{version}/auth/login", Name = "LoginToServer"), AcceptVerbs("POST")]
        [HttpPost]
        [AddonVersionFilterAttribute]
        public HttpResponseMessage LoginToServer([FromBody]AuthenticationInfo userInfo)
        {
            string userName, passWord;
            userName = passWord = string.Empty;

            // Both credentials go through NamingUtils.UTF32ToString, and any exception, such as a
            // null userInfo body, leaves them empty so the check below returns 401.
            try
            {
                userName = NamingUtils.UTF32ToString(userInfo.UserName);
                passWord = NamingUtils.UTF32ToString(userInfo.PassWord);
            }
            catch (System.Exception)
            {
                userName = passWord = string.Empty;
            }


            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(passWord))
                return Request.CreateResponse(HttpStatusCode.Unauthorized, new ResponseContentMessage<string>() { ErrorMessage = "Username/Password is empty" });

            var authenticationManager = Request.GetOwinContext().Authentication;  

            // A new Identity context and user manager are built on every request and disposed
            // once the user is found.
            var userDbContext = new IdentityDbContext<ApplicationUser>("EcfSqlConnection", throwIfV1Schema: false);  
            var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(userDbContext));  
            // Find returns null for an unknown user name or a wrong password, and both cases lead
            // to the same 401 response.
            var user = userManager.Find(userName, passWord);
            userManager.Dispose();
            userDbContext.Dispose();

            if (user != null)
            {
                IPrincipal webPrincipal = PrincipalInfo.CreatePrincipal(userName);
                // The Episerver principal is wrapped in a VirtualRolePrincipal and set on this
                // request's context.
                this.RequestContext.Principal = VirtualRolePrincipal.CreateWrapper(webPrincipal);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.Unauthorized, new ResponseContentMessage<string>() { ErrorMessage = "Username/Password is invalid" });
            }

            // A successful login returns the same payload as GetAvailableLanguages, and the
            // repository comes from the service locator because this controller keeps no
            // repository field.
            return Request.CreateResponse(HttpStatusCode.OK,
                            new ResponseContentMessage<List<LanguageBranchInfo>>(ServiceLocator.Current.GetInstance<IInDesignContentRepository>().GetAvailableLanguages()));
        }        
    }
}
