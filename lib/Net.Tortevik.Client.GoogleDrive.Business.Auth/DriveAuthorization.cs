using System;
using System.Collections.Generic;
using System.Net.Http;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.GoogleDrive.Business.Interaction;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Client.GoogleDrive.Business.Auth
{
	/// <summary>
	/// Google's OAuth 2 for an application (its id, secret, return address and scope in the auth
	/// data): the page where the user lets the application in, the exchange of the code it gives
	/// for a token, and the renewal of an access token from the refresh token. The page is
	/// <see cref="DriveClient.AuthorizeUrl"/>, the token endpoint <see cref="DriveClient.TokenUrl"/>.
	/// </summary>
	public class DriveAuthorization
	{
		public const string AuthorizeUrl = "https://accounts.google.com/o/oauth2/v2/auth";

		private readonly IAuthData _authData;

		public DriveAuthorization(IAuthData authData)
		{
			_authData = authData ?? throw new ArgumentNullException(nameof(authData));
		}

		/// <summary>
		/// The sign-in page (code flow); offline access with consent, so the code gives a refresh
		/// token as well.
		/// </summary>
		public Uri GetAuthorizationUri(string state)
		{
			string query = string.Join("&",
				"client_id=" + Uri.EscapeDataString(_authData.ClientId),
				"redirect_uri=" + Uri.EscapeDataString(_authData.RedirectUri),
				"scope=" + Uri.EscapeDataString(_authData.Scope),
				"response_type=code",
				"access_type=offline",
				"prompt=consent");
			if (!string.IsNullOrEmpty(state)) query += "&state=" + Uri.EscapeDataString(state);
			return new Uri(DriveClient.AuthorizeUrl + "?" + query);
		}

		/// <summary>The token for the code the sign-in page gave.</summary>
		public DriveResponse<DriveTokenInfo> ConfirmAuthorization(string code)
		{
			if (string.IsNullOrEmpty(code)) throw new ArgumentException("The authorization code is empty.", nameof(code));
			return RequestToken(new Dictionary<string, string>
			{
				["code"] = code,
				["redirect_uri"] = _authData.RedirectUri,
				["grant_type"] = "authorization_code"
			}, null);
		}

		/// <summary>
		/// A new access token for the refresh token of tokenInfo. Google keeps the refresh token, so
		/// the answer carries the one given unless the endpoint sent a new one. A refused refresh
		/// (revoked or unknown refresh token) throws <see cref="InteractionException"/>.
		/// </summary>
		public DriveResponse<DriveTokenInfo> RefreshToken(ITokenInfo tokenInfo)
		{
			if (string.IsNullOrEmpty(tokenInfo?.RefreshToken)) throw new ArgumentException("A refresh token is needed.", nameof(tokenInfo));

			return RequestToken(new Dictionary<string, string>
			{
				["refresh_token"] = tokenInfo.RefreshToken,
				["grant_type"] = "refresh_token"
			}, tokenInfo.RefreshToken);
		}

		private DriveResponse<DriveTokenInfo> RequestToken(Dictionary<string, string> form, string refreshToken)
		{
			form["client_id"] = _authData.ClientId;
			form["client_secret"] = _authData.ClientSecret;
			DateTime now = DateTime.UtcNow;
			using (var client = new HttpClient())
			using (var content = new FormUrlEncodedContent(form))
			using (HttpResponseMessage response = client.PostAsync(DriveClient.TokenUrl, content).GetAwaiter().GetResult())
			{
				string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					string error = null;
					try { error = (string)JObject.Parse(text)["error_description"] ?? (string)JObject.Parse(text)["error"]; }
					catch (Exception) { }
					throw new InteractionException($"The token was not renewed: {error ?? response.ReasonPhrase}.", response.StatusCode, text);
				}
				JObject answer = JObject.Parse(text);
				long? expiresIn = (long?)answer["expires_in"];
				return new DriveResponse<DriveTokenInfo>(new DriveTokenInfo
				{
					AccessToken = (string)answer["access_token"],
					TokenType = (string)answer["token_type"] ?? "Bearer",
					CreatedAt = now,
					ExpiresAt = expiresIn.HasValue ? now.AddSeconds(expiresIn.Value) : (DateTime?)null,
					RefreshToken = (string)answer["refresh_token"] ?? refreshToken
				});
			}
		}
	}
}
