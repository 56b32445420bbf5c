/*
 * Each helper checks that the request is authenticated and that the current principal belongs to
 * one fixed role name. An unauthenticated request yields false without any role check.
 */
using System.Web;
using EPiServer.Security;

namespace CyveRo.InDesignIntegration.Extensions
{
	public static class AuthenticationExtensions
	{
		public static bool IsInDesignPublisher(this HttpRequest request)
		{
			return request.IsAuthenticated && PrincipalInfo.CurrentPrincipal.IsInRole("InDesignPublishers");
		}

		public static bool IsInDesignEditor(this HttpRequest request)
		{
			return request.IsAuthenticated && PrincipalInfo.CurrentPrincipal.IsInRole("InDesignEditors");
		}
	}
}
