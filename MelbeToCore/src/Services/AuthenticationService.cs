/*
 * Signs a user in against the configured server with HTTP Basic authentication and turns the JSON
 * reply into a User.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using Newtonsoft.Json;
using MelbeTo.Core.Helpers;

namespace MelbeTo.Core.Services
{
	public class AuthenticationService : IAuthenticationService
	{
		/// <summary>
		/// Throws before sending anything when the stored host is unreachable, and throws when the
		/// reply is null or empty. ConfigureAwait(false) lets the deserialization run without
		/// returning to the caller's context.
		/// </summary>
		public async Task<User> Login(string userName, string password, IReachabilityService reachabilityService)
		{
			var host = Helpers.Settings.ServerSettings;
			if (!reachabilityService.IsHostReachable(host))
			{
				throw new Exception("No network available.  Please try again with a better connection");
			}

			var authHeaderBasic = getAuthHeaderBasicWithUserName(userName, password);
			var requestUrl = Constants.MELBETO_USER_URL.Replace("SERVER_URL", host);

			var result = await WebRequestHelper.ExecuteWebRequest(requestUrl,
					"GET",
					"token",
					null,
					authHeaderBasic,
					null).ConfigureAwait(false);

			if (result == null || string.IsNullOrEmpty(result))
			{
				throw new Exception("Invalid mobile user.  Please contact Administrator." );
			}

			// Deserialize the response
			return JsonConvert.DeserializeObject<User>(result);
		}

		public string Base64Encode(string stringToEncode)
		{
			var bytesToEncode = Encoding.UTF8.GetBytes(stringToEncode);
			return Convert.ToBase64String(bytesToEncode);
		}

		/// <summary>
		/// Joins the name and password with a colon and Base64-encodes the UTF-8 bytes. For
		/// example, a and b give a:b, which encodes to YTpi, so the header is Basic YTpi.
		/// </summary>
		private string getAuthHeaderBasicWithUserName(string userName, string password)
		{
			var authStr = string.Format("{0}:{1}", userName, password);
			return string.Format("Basic {0}", Base64Encode(authStr));
		}
	}
}
