/*
 * Runs the OAuth 2.0 authorization-code flow for a Gmail account over HttpWebRequest. It builds
 * the consent URL, exchanges the returned code for access and refresh tokens, renews the access
 * token, and reads the account's address from the userinfo endpoint. Both token calls post a
 * form-encoded body to authData.EndPointResource and parse the JSON reply with Newtonsoft; the
 * consent and userinfo addresses come from DriveClient. The refresh token that RefreshToken needs
 * is the one issued by ExchangeCodeForTokens. The class keeps no state besides its logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using NLog;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.DorneDex.Messages.Data.Job.Email;
using Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.oauth;
using Newtonsoft.Json.Linq;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Rest.Gmail.oauth
{
	/// <summary>
	/// Handle OAuth 2.0 authentication for Gmail.
	/// </summary>
	public class GmailOauthHandler : IEmailOauthHandler
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		// Google's API address and sign-in page as the Google Drive client reads them (settings
		// DORNEDEX_GOOGLEDRIVE_API_URL, DORNEDEX_GOOGLE_AUTHORIZE_URL).
		private static string UserInfoEndpoint => DriveClient.ApiUrl.TrimEnd('/') + "/oauth2/v2/userinfo";

		/// <summary>
		/// Generate authorization URL for Google OAuth.
		/// </summary>
		public string GetAuthorizationUrl(IAuthData authData, string state = null)
		{
			Log.Debug($"{nameof(GetAuthorizationUrl)}. Begin");
			if (authData is null)
			{
				throw new ArgumentNullException(nameof(authData));
			}

			// Without a caller-supplied state, a random GUID in 32-hex-digit "N" form is used; a
			// generated state can be seen only inside the returned URL.
			state = state ?? Guid.NewGuid().ToString("N");

			// Client id, redirect URI and scope are percent-escaped. access_type=offline with
			// prompt=consent asks Google to issue a refresh token at the exchange, and
			// response_type=code selects the authorization-code flow.
			var authUrl = $"{DriveClient.AuthorizeUrl}?client_id={Uri.EscapeDataString(authData.ClientId)}&redirect_uri={Uri.EscapeDataString(authData.RedirectUri)}&response_type=code&scope={Uri.EscapeDataString(authData.Scope)}&access_type=offline&prompt=consent&state={state}";

			Log.Debug($"{nameof(GetAuthorizationUrl)}. Return: \"{authUrl}\"");
			return authUrl;
		}

		/// <summary>
		/// Exchange authorization code for access token and refresh token.
		/// </summary>
		public EmailOauthTokenInfo ExchangeCodeForTokens(IAuthData authData, string authorizationCode)
		{
			Log.Debug($"{nameof(ExchangeCodeForTokens)}. Begin");

			// The body carries the authorization_code grant, with client_secret sent as a form
			// field rather than in an Authorization header.
			var postData = new Dictionary<string, string>
			{
				{"code", authorizationCode},
				{"client_id", authData.ClientId},
				{"client_secret", authData.ClientSecret},
				{"redirect_uri", authData.RedirectUri},
				{"grant_type", "authorization_code"}
			};

			// Each key and value is escaped with Uri.EscapeDataString and the pairs are joined
			// with '&'; for example, a code of "4/a b" becomes code=4%2Fa%20b.
			var postDataString = string.Join("&", postData.Select(kvp => $"{Uri.EscapeDataString(kvp.Key)}={Uri.EscapeDataString(kvp.Value)}"));
			var postBytes = Encoding.UTF8.GetBytes(postDataString);

			var request = (HttpWebRequest) WebRequest.Create(authData.EndPointResource);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// ContentLength is set from the UTF-8 byte count, which differs from the string length
			// once any value holds non-ASCII characters; HttpWebRequest checks the bytes written
			// against it.
			request.ContentLength = postBytes.Length;

			HttpWebResponse response = null;

			try
			{
				using (var requestStream = request.GetRequestStream())
				{
					requestStream.Write(postBytes, 0, postBytes.Length);
				}

				// GetResponse throws WebException for HTTP error statuses, so only successful
				// replies reach the parsing below.
				response = (HttpWebResponse) request.GetResponse();
				string responseString;
				using (var stream = response.GetResponseStream())
				{
					if (stream == null)
					{
						throw new InvalidOperationException("Failed to get response stream");
					}

					using (var reader = new StreamReader(stream))
					{
						responseString = reader.ReadToEnd();
					}
				}

				var jsonResponse = JObject.Parse(responseString);

				// A missing access_token or refresh_token leaves that property null instead of
				// failing. A missing expires_in gives an expiry 15 minutes from now; expires_in
				// 3599 gives an ExpiresAt about one hour after the call.
				var tokenInfo = new EmailOauthTokenInfo
				{
					AccessToken = jsonResponse["access_token"]?.ToString(),
					RefreshToken = jsonResponse["refresh_token"]?.ToString(),
					ExpiresAt = jsonResponse["expires_in"] != null
						? DateTime.UtcNow.AddSeconds(jsonResponse["expires_in"].Value<int>())
						: DateTime.UtcNow.AddMinutes(15)
				};

				Log.Debug($"{nameof(ExchangeCodeForTokens)}. Return");
				return tokenInfo;
			}
			catch (WebException ex)
			{
				// An error reply such as 400 still carries a body, which is read so the status and
				// body text appear in both the log and the rethrown InvalidOperationException.
				// Other exceptions, such as JSON parse errors, pass through unchanged.
				var errorResponse = string.Empty;
				if (ex.Response != null)
				{
					using (var stream = ex.Response.GetResponseStream())
					{
						if (stream != null)
						{
							using (var reader = new StreamReader(stream))
							{
								errorResponse = reader.ReadToEnd();
							}
						}
					}
				}

				// The HTTP status is used when a response exists; otherwise the transport-level
				// WebExceptionStatus, such as a name-resolution failure, is used.
				var status = ex.Response != null ? ((HttpWebResponse) ex.Response).StatusCode.ToString() : ex.Status.ToString();

				Log.Error(ex, $"{nameof(ExchangeCodeForTokens)}. Failed to exchange code for tokens: {status}\n{errorResponse}");
				throw new InvalidOperationException($"Failed to exchange code for tokens: {status}\n{errorResponse}", ex);
			}
			finally
			{
				// Closing in finally releases the connection on both the success path and the
				// failure path.
				response?.Close();
			}
		}

		/// <summary>
		/// Refresh access token using refresh token.
		/// </summary>
		public EmailOauthTokenInfo RefreshToken(IAuthData authData, string refreshToken)
		{
			Log.Debug($"{nameof(RefreshToken)}. Begin");

			// A refresh grant sends neither code nor redirect_uri; the encoding and endpoint are
			// the same as for the exchange.
			var postData = new Dictionary<string, string>
			{
				{"refresh_token", refreshToken},
				{"client_id", authData.ClientId},
				{"client_secret", authData.ClientSecret},
				{"grant_type", "refresh_token"}
			};

			var postDataString = string.Join("&", postData.Select(kvp => $"{Uri.EscapeDataString(kvp.Key)}={Uri.EscapeDataString(kvp.Value)}"));
			var postBytes = Encoding.UTF8.GetBytes(postDataString);

			var request = (HttpWebRequest) WebRequest.Create(authData.EndPointResource);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = postBytes.Length;

			HttpWebResponse response = null;

			try
			{
				using (var requestStream = request.GetRequestStream())
				{
					requestStream.Write(postBytes, 0, postBytes.Length);
				}

				response = (HttpWebResponse) request.GetResponse();
				string responseString;
				using (var stream = response.GetResponseStream())
				{
					if (stream == null)
					{
						throw new InvalidOperationException("Failed to get response stream");
					}

					using (var reader = new StreamReader(stream))
					{
						responseString = reader.ReadToEnd();
					}
				}

				var jsonResponse = JObject.Parse(responseString);

				var expiresInToken = jsonResponse["expires_in"];
				// A missing expires_in and a value of 0 are treated alike: a warning is logged and
				// the expiry falls back to 15 minutes. A negative value takes the same fallback
				// without the warning.
				var expiresIn = expiresInToken != null ? expiresInToken.Value<int>() : 0;
				if (expiresIn == 0)
				{
					Log.Warn($"{nameof(RefreshToken)}. 'expires_in' not found in token response. Setting ExpiresAt to 15 minutes from now.");
				}

				var expiresAt = expiresIn > 0 ? DateTime.UtcNow.AddSeconds(expiresIn) : DateTime.UtcNow.AddMinutes(15);

				// The reply is not read for a new refresh_token; the caller's refresh token is
				// copied into the result unchanged.
				var tokenInfo = new EmailOauthTokenInfo
				{
					AccessToken = jsonResponse["access_token"]?.ToString(),
					RefreshToken = refreshToken,
					ExpiresAt = expiresAt
				};

				Log.Debug($"{nameof(RefreshToken)}. Return");
				return tokenInfo;
			}
			catch (WebException ex)
			{
				var errorResponse = string.Empty;
				if (ex.Response != null)
				{
					using (var stream = ex.Response.GetResponseStream())
					{
						if (stream != null)
						{
							using (var reader = new StreamReader(stream))
							{
								errorResponse = reader.ReadToEnd();
							}
						}
					}
				}

				var status = ex.Response != null ? ((HttpWebResponse) ex.Response).StatusCode.ToString() : ex.Status.ToString();

				Log.Error(ex, $"{nameof(RefreshToken)}. Failed to refresh token: {status}\n{errorResponse}");
				throw new InvalidOperationException($"Failed to refresh token: {status}\n{errorResponse}", ex);
			}
			finally
			{
				response?.Close();
			}
		}

		/// <summary>
		/// Get user email or user name using access token.
		/// </summary>
		public string GetUserEmail(string accessToken)
		{
			Log.Debug($"{nameof(GetUserEmail)}. Begin");

			string email = null;

			if (string.IsNullOrEmpty(accessToken))
			{
				Log.Warn($"{nameof(GetUserEmail)}. Access token is null or empty");
				return null;
			}

			// Everything in this try, including the InvalidOperationExceptions thrown below, ends
			// in the outer catch, which only logs. The method then returns null, so null covers an
			// empty token, a reply with neither email nor name, a non-OK status, and a failed
			// request.
			try
			{
				var request = (HttpWebRequest) WebRequest.Create(UserInfoEndpoint);
				request.Method = "GET";
				request.Headers.Add("Authorization", $"Bearer {accessToken}");

				HttpWebResponse response = null;
				try
				{
					response = (HttpWebResponse) request.GetResponse();

					string responseString;
					using (var stream = response.GetResponseStream())
					{
						if (stream == null)
						{
							throw new InvalidOperationException("Failed to get response stream");
						}

						using (var reader = new StreamReader(stream))
						{
							responseString = reader.ReadToEnd();
						}
					}

					// The status is checked even though error codes already throw, so a non-OK
					// success code such as 204 still reaches the else branch.
					if (response.StatusCode == HttpStatusCode.OK)
					{
						var jsonResponse = JObject.Parse(responseString);
						var emailToken = jsonResponse["email"];

						var emailValue = emailToken?.ToString();

						if (!string.IsNullOrEmpty(emailValue))
						{
							Log.Debug($"{nameof(GetUserEmail)}. Return: \"{emailValue}\"");
							email = emailValue;
						}
						//Sometimes the user email is not returned, so we return the user name
						else
						{
							var nameToken = jsonResponse["name"];
							var name = nameToken?.ToString();
							if (!string.IsNullOrEmpty(name))
							{
								Log.Debug($"{nameof(GetUserEmail)}. Return (name): \"{name}\"");
								return name; // user name
							}

							throw new InvalidOperationException("Email or user name not found in user info response");
						}
					}
					else
					{
						Log.Warn($"{nameof(GetUserEmail)}. Unexpected response status: {response.StatusCode}");
						throw new InvalidOperationException($"Unexpected response status: {response.StatusCode}");
					}
				}
				catch (WebException ex)
				{
					var errorResponse = string.Empty;
					HttpStatusCode? statusCode = null;

					if (ex.Response != null)
					{
						statusCode = ((HttpWebResponse) ex.Response).StatusCode;
						using (var stream = ex.Response.GetResponseStream())
						{
							if (stream != null)
							{
								using (var reader = new StreamReader(stream))
								{
									errorResponse = reader.ReadToEnd();
								}
							}
						}
					}

					// The HTTP status from the error response is preferred; the WebExceptionStatus
					// is used when there is no response.
					var status = statusCode?.ToString() ?? ex.Status.ToString();

					throw new InvalidOperationException($"Failed to get user email/name. Status: {status}; Error: {errorResponse}", ex);
				}
				finally
				{
					response?.Close();
				}
			}
			catch (Exception ex)
			{
				//catch any unexpected exceptions
				Log.Error(ex, $"{nameof(GetUserEmail)}. Unexpected error");
			}

			Log.Debug($"{nameof(GetUserEmail)}. Return: {email}");
			return email;
		}
	}
}
