/*
 * Authenticates Web API requests from Basic Authorization headers and leaves the credential check
 * itself to a subclass. AuthenticateAsync decodes the header through ExtractUserNameAndPassword
 * and tries a UTF-32 decoding of both parts, falling back to the raw values. It then awaits the
 * abstract AuthenticateAsync overload and sets either context.Principal or context.ErrorResult.
 * Requests without a Basic header pass through untouched, so later filters or authorization decide
 * their outcome. ChallengeAsync adds nothing to the response.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using PELSALIA.Framework.Utils;
using CyveRo.InDesignIntegration.ActionResults;

namespace CyveRo.InDesignIntegration.Atributes
{
	/// <summary>
	/// Implements basic authentication by using the Authorization header with the Basic scheme.
	/// </summary>
	/// <remarks>
	///
	/// According to RFC 2617 (http://www.ietf.org/rfc/rfc2617.txt), the Basic authentication scheme is not considered to be a secure
	/// method of user authentication, unless used in conjunction with some external secure systems such as SSL.
	///
	/// The Basic authentication scheme is based on the model that the client must authenticate itself with a user-ID and
	/// a password for each realm. The realm value should be considered an opaque string which can only be compared for
	/// equality with other realms on that server. The server will service the request only if it can validate the user-ID
	/// and password for the protection space of the Request-URI. There are no optional authentication parameters.
	///
	/// Upon receipt of an unauthorized request for a URI within the protection space, the origin server MAY respond with
	/// a challenge like the following:
	///
	///      WWW-Authenticate: Basic realm="WallyWorld"
	///
	/// Where "WallyWorld" is the string assigned by the server to identify the protection space of the Request-URI.
	///
	/// To receive authorization, the client sends the userid and password, separated by a single colon (":") character,
	/// within a base64 encoded string in the credentials.
	///
	///      basic-credentials = "Basic" SP basic-cookie
	///
	/// </remarks>
	public abstract class BasicAuthenticationAttribute : Attribute, IAuthenticationFilter
	{
		/// <summary>
		/// False means Web API applies at most one instance of this filter per action; subclasses
		/// may override it.
		/// </summary>
		public virtual bool AllowMultiple
		{
			get { return false; }
		}

		public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
		{
			HttpRequestMessage request = context.Request;
			AuthenticationHeaderValue authorization = request.Headers.Authorization;

			// A missing header, or a non-Basic scheme below, sets neither principal nor error, so
			// the request continues unauthenticated.
			if (authorization == null)
			{
				return;
			}

			if (authorization.Scheme != "Basic")
			{
				return;
			}

			// A Basic scheme with no parameter is an explicit failure rather than a pass-through.
			if (String.IsNullOrEmpty(authorization.Parameter))
			{
				context.ErrorResult = new AuthenticationFailureResult(
					string.Format("Missing credentials on site {0}", request.RequestUri.Host), request);
				return;
			}

			// Null here covers bad Base64, non-ASCII bytes, empty text and a missing colon.
			Tuple<string, string> userNameAndPasword = ExtractUserNameAndPassword(authorization.Parameter);
			if (userNameAndPasword == null)
			{
				context.ErrorResult = new AuthenticationFailureResult(
					string.Format("Invalid credentials on site {0}", request.RequestUri.Host), request);
				return;
			}

			//First, we try to extract user name and password assuming the string has been utf-32 encoded.
			//Because we use trick to encode with utf-32 on javascript (using charCode and 255)
			//Why we do this in reason: Javascript doesn't provide the function that support for encoding utf-32 such as:
			//escape, encodeURI, encodeURIComponent.
			//Because utf-32 includes 4 bytes for per character, it is necessary to encode string before transfer through internet.
			//Without encoding, it is possible to make weird chars.
			string userName = string.Empty;
			string password = string.Empty;
			// NamingUtils.UTF32ToString is applied to both parts. Any exception resets both to
			// empty, so the raw values are used below.
			try
			{
				userName = NamingUtils.UTF32ToString(userNameAndPasword.Item1);
				password = NamingUtils.UTF32ToString(userNameAndPasword.Item2);
			}
			catch (Exception)
			{
				userName = string.Empty;
				password = string.Empty;
			}
			//if user name and password has not been utf-32 encoded (For backward compatiblity)
			if (String.IsNullOrEmpty(userName)  || String.IsNullOrEmpty(password))
			{
				// If either decoded part is empty, both are replaced by the raw pair, never just
				// one of them.
				userName = userNameAndPasword.Item1;
				password = userNameAndPasword.Item2;
			}

			// An empty user name or password in the final pair fails without calling the subclass.
			if (String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(password))
			{
				context.ErrorResult = new AuthenticationFailureResult(
					string.Format("Invalid username or password on site {0}", request.RequestUri.Host), request);
			}
			else
			{
				
				// Any non-null principal from the subclass is accepted as is.
				IPrincipal principal = await AuthenticateAsync(userName, password, cancellationToken);
				if (principal == null)
				{
					context.ErrorResult = new AuthenticationFailureResult(
						string.Format("Invalid username or password on site {0}", request.RequestUri.Host), request);
				}

				// Based on the above result set the principal.
				else
				{
					context.Principal = principal;
				}
			}
		}

		/// <summary>
		/// Implemented by subclasses to validate credentials and build the principal; a null result
		/// is reported as an invalid username or password.
		/// </summary>
		protected abstract Task<IPrincipal> AuthenticateAsync(string userName, string password,
			CancellationToken cancellationToken);

		public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
		{
			// Returns a completed task with no change to the response, so no WWW-Authenticate
			// challenge is added.
			return Task.FromResult(0);
		}

		/// <summary>
		/// Returns null instead of throwing for every malformed input, so the caller needs only one
		/// check.
		/// </summary>
		private static Tuple<string, string> ExtractUserNameAndPassword(string authorizationParameter)
		{
			byte[] credentialBytes;

			try
			{
				//In basic authentication, username and password is encoded with Base64.
				//In order to decode Base64 strings, we call FromBase64String method:
				credentialBytes = Convert.FromBase64String(authorizationParameter);
			}
			catch (FormatException)
			{
				return null;
			}

			//In order to convert byte to string, we need to clone encoding ASCII
			//so that its decoder fallback can be changed.
			Encoding encoding = (Encoding)Encoding.ASCII.Clone();

			//Characters that cannot be decoded as ASCII raise an exception instead of being replaced with '?'.
			encoding.DecoderFallback = DecoderFallback.ExceptionFallback;
			string decodedCredentials;

			try
			{
				//GetString returns the result that has been decoded with specific encoding
				decodedCredentials = encoding.GetString(credentialBytes);
			}
			catch (DecoderFallbackException)
			{
				return null;
			}

			if (String.IsNullOrEmpty(decodedCredentials))
			{
				return null;
			}

			int colonIndex = decodedCredentials.IndexOf(':');

			if (colonIndex == -1)
			{
				return null;
			}

			// Splits at the first colon, so the password may contain colons. 'user:pa:ss' gives
			// 'user' and 'pa:ss', and ':x' gives an empty user name that the caller rejects.
			string userName = decodedCredentials.Substring(0, colonIndex);
			string password = decodedCredentials.Substring(colonIndex + 1);
			return new Tuple<string, string>(userName, password);
		}
	}
}
