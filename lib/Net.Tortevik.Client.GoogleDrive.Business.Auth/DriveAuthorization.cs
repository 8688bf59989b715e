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
	/// Google's OAuth 2 token endpoint for an application (its id and secret in the auth data):
	/// renews an access token from the refresh token. The endpoint is
	/// <see cref="DriveClient.TokenUrl"/>.
	/// </summary>
	public class DriveAuthorization
	{
		private readonly IAuthData _authData;

		public DriveAuthorization(IAuthData authData)
		{
			_authData = authData ?? throw new ArgumentNullException(nameof(authData));
		}

		/// <summary>
		/// A new access token for the refresh token of tokenInfo. Google keeps the refresh token, so
		/// the answer carries the one given unless the endpoint sent a new one. A refused refresh
		/// (revoked or unknown refresh token) throws <see cref="InteractionException"/>.
		/// </summary>
		public DriveResponse<DriveTokenInfo> RefreshToken(ITokenInfo tokenInfo)
		{
			if (string.IsNullOrEmpty(tokenInfo?.RefreshToken)) throw new ArgumentException("A refresh token is needed.", nameof(tokenInfo));

			var form = new Dictionary<string, string>
			{
				["client_id"] = _authData.ClientId,
				["client_secret"] = _authData.ClientSecret,
				["refresh_token"] = tokenInfo.RefreshToken,
				["grant_type"] = "refresh_token"
			};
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
					RefreshToken = (string)answer["refresh_token"] ?? tokenInfo.RefreshToken
				});
			}
		}
	}
}
