/*
 * Sends HTTP requests built from a base URL, an API path and optional query pairs, and returns the
 * response body read as UTF-8 text. One overload sends a JSON body with a caller-chosen method,
 * adds a warning property, reports failures to App Center Crashes and rethrows. The other always
 * POSTs a ready-made multipart body framed with Boundary and lets exceptions pass straight out.
 * GetAuthenticationToken builds a value that either overload can take as userToken, which is sent
 * as the Authorization header.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Collections.Generic;
using MelbeTo.Common;
using Newtonsoft.Json;
using MelbeTo.Common.Entities;
using Xamarin;
using Microsoft.AppCenter.Crashes;

namespace MelbeTo.Core.Helpers
{
	public class WebRequestHelper
	{
		/// <summary>
		/// The boundary the multipart overload puts in its Content-Type header; callers build the
		/// body with it.
		/// </summary>
		public const string Boundary = "----------V2ymHFg03ehbqgZCaKO6jy";

		public delegate void WebRequestCallback(string json);

		public static async Task<string> ExecuteWebRequest (string baseUrl, string method, string api, Dictionary<string, string> props, string userToken = null, string json = null)
		{
			StringBuilder strUrl = new StringBuilder ();
			strUrl.Append (baseUrl);
			strUrl.Append (api);

			if (props != null) {
				strUrl.Append ("?");
				int count = 0;
				foreach (KeyValuePair<string, string> prop in props) {
					strUrl.AppendFormat ("{0}={1}", prop.Key, prop.Value);
					// Puts "&" after every pair but the last. With 3 pairs, count 0 and 1 pass the
					// test against 2 and the third pair gets none.
					if (count++ < props.Count - 1) {
						strUrl.Append ("&");
					}
				}
			}
			// Turns spaces in the path, keys or values into %20 before the Uri is built. Other
			// characters are left as they are.
			strUrl = strUrl.Replace (" ", "%20");
			var uri = new Uri (strUrl.ToString ());

			var webReq = WebRequest.Create(uri);
			webReq.Method = method;
			webReq.ContentType = "application/json";

			if (!String.IsNullOrEmpty(userToken)) {
				webReq.Headers["Authorization"] = userToken;
			}

			try
			{
				// The request stream is opened only when there is a body, so a GET with no json
				// writes nothing.
				if (!String.IsNullOrEmpty(json))
				{
					using (var stream = await Task<Stream>.Factory.FromAsync(webReq.BeginGetRequestStream, webReq.EndGetRequestStream, null))
					{ 
						var Bytes = Encoding.UTF8.GetBytes(json);
						await stream.WriteAsync(Bytes, 0, Bytes.Length);
					}
				}

				using (var response = await Task<WebResponse>.Factory.FromAsync(webReq.BeginGetResponse, webReq.EndGetResponse, null))
				{
					var data = new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
					return data;
				}
			}
			catch (Exception ex)
			{
                var properties = new Dictionary<string, string>();
                properties.Add("Sevirity", "Warning");
                Crashes.TrackError(ex,properties);
                throw ex;
			}
		}

		/// <summary>
		/// Sends data as it is, so the caller must already have built the multipart parts with
		/// Boundary.
		/// </summary>
		public static async Task<string> ExecuteWebRequest (string baseUrl, string api, Dictionary<string, string> props, string userToken = null, byte[] data = null)
		{
			StringBuilder strUrl = new StringBuilder ();
			strUrl.Append (baseUrl);
			strUrl.Append (api);

			if (props != null) {
				strUrl.Append ("?");
				int count = 0;
				foreach (KeyValuePair<string, string> prop in props) {
					strUrl.AppendFormat ("{0}={1}", prop.Key, prop.Value);
					if (count++ < props.Count - 1) {
						strUrl.Append ("&");
					}
				}
			}

			var uri = new Uri (strUrl.ToString ());

			var webReq = WebRequest.Create(uri);
			webReq.Method = "POST";
			webReq.ContentType = String.Format("multipart/form-data; boundary={0}", Boundary);

			if (!String.IsNullOrEmpty(userToken)) {
				webReq.Headers["Authorization"] = userToken;
			}
			if (data != null) {
				using (var stream = await Task<Stream>.Factory.FromAsync(webReq.BeginGetRequestStream, webReq.EndGetRequestStream, null))
				{ 
					await stream.WriteAsync(data, 0, data.Length);
				}
			}

			using (var response = await Task<WebResponse>.Factory.FromAsync(webReq.BeginGetResponse, webReq.EndGetResponse, null))
			{
				var dataString = new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
				return dataString;
			}
		}

		/// <summary>
		/// Joins the name and password with ":", encodes the result as UTF-8 Base64 and adds the
		/// Basic scheme. For example, "a" and "b" give "a:b" and then "Basic YTpi".
		/// </summary>
		public static string GetAuthenticationToken (string userName, string password)
		{
			string userNamePassword = userName + ":" + password;
			var bytes = Encoding.UTF8.GetBytes (userNamePassword);
			return "Basic " + System.Convert.ToBase64String (bytes);
		}
	}
}
