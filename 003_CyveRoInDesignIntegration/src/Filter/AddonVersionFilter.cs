/*
 * Checks the add-on version that a Web API call carries in its 'version' route value before the
 * action runs. A missing value, or one that ConfigUtils.ValidateVersion rejects, makes the filter
 * set a response. Setting a response stops the action from running and returns that response
 * instead. The status is 200 in both cases, so callers can tell a rejection apart only by the
 * message text.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using PELSALIA.Framework.Utils;

namespace CyveRo.InDesignIntegration.Filter
{
	/// <summary>
	/// The attribute to use with action which is intended for checking validation of request addon version and current addon version.
	/// </summary>
	public class AddonVersionFilterAttribute : ActionFilterAttribute
	{
		/// <summary>
		/// Check validation of request addon version and current addon version.
		/// </summary>
		/// <param name="actionContext"></param>
		public override void OnActionExecuting(HttpActionContext actionContext)
		{
			//Read addon version from route data
			var version = actionContext.ControllerContext.RouteData.Values["version"];

			if (version != null)
			{
				bool isValidRequest = ConfigUtils.ValidateVersion(version.ToString());
				if (!isValidRequest)
				{
					actionContext.Response = new HttpResponseMessage(HttpStatusCode.OK);
					actionContext.Response.Content = new StringContent("Invalid Version: requesting add-on version '" + version + "' and current add-on version '" + ConfigUtils.Version + "'. Please update the current add-on.");
				}
			}
			else
			{
				actionContext.Response = new HttpResponseMessage(HttpStatusCode.OK);
				actionContext.Response.Content = new StringContent("Invalid Version: requesting add-on version is empty");
			}
			base.OnActionExecuting(actionContext);
		}
	}
}
