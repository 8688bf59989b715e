using System;
using System.Collections.Generic;
using System.Net.Http;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.DorneDex.Tools;
using Newtonsoft.Json.Linq;

namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>
	/// Dropbox's OAuth 2 for the registered app (<see cref="AppData"/>): the page where the user lets
	/// the app in, the exchange of the code it gives for a token, and the renewal of a token from
	/// its refresh token. The token endpoint is {DORNEDEX_DROPBOX_API_URL}/oauth2/token, the page the
	/// setting DORNEDEX_DROPBOX_AUTHORIZE_URL (by default the public service's).
	/// </summary>
	public static class DropboxAuthorization
	{
		public const string AuthorizeUrl = "https://www.dropbox.com/oauth2/authorize";
		public const string AuthorizeUrlVariable = "DORNEDEX_DROPBOX_AUTHORIZE_URL";

		/// <summary>
		/// The authorization page. The desktop app's code flow has no address to come back to: the
		/// user copies the code the page shows. The token asked for is an offline one (with a refresh
		/// token).
		/// </summary>
		public static Uri GetAuthorizationUri(AuthResponseType responseType, string state, ApplicationType applicationType)
		{
			var query = new List<string>
			{
				"client_id=" + Uri.EscapeDataString(AppData.GetAppKey()),
				"response_type=" + (responseType == AuthResponseType.Code ? "code" : "token"),
				"token_access_type=offline"
			};
			if (responseType == AuthResponseType.Token || applicationType != ApplicationType.Desktop)
			{
				query.Add("redirect_uri=" + Uri.EscapeDataString(AppData.GetRedirectUri()));
			}
			if (!string.IsNullOrEmpty(state))
			{
				query.Add("state=" + Uri.EscapeDataString(state));
			}
			return new Uri(Setting(AuthorizeUrlVariable, AuthorizeUrl) + "?" + string.Join("&", query));
		}

		/// <summary>The token for the code the authorization page gave.</summary>
		public static TokenInfo ConfirmAuthorizationCode(string code, ApplicationType applicationType)
		{
			if (string.IsNullOrEmpty(code)) throw new ArgumentException("The authorization code is empty.", nameof(code));
			var form = new Dictionary<string, string> { ["code"] = code, ["grant_type"] = "authorization_code" };
			if (applicationType != ApplicationType.Desktop)
			{
				form["redirect_uri"] = AppData.GetRedirectUri();
			}
			return RequestToken(form, null);
		}

		/// <summary>
		/// A new access token from the refresh token of tokenInfo; Dropbox keeps the refresh token, so
		/// the answer carries the one given. A refused refresh throws <see cref="InteractionException"/>.
		/// </summary>
		public static TokenInfo RefreshToken(TokenInfo tokenInfo, ApplicationType applicationType)
		{
			if (string.IsNullOrEmpty(tokenInfo?.RefreshToken)) throw new ArgumentException("A refresh token is needed.", nameof(tokenInfo));
			var form = new Dictionary<string, string> { ["refresh_token"] = tokenInfo.RefreshToken, ["grant_type"] = "refresh_token" };
			return RequestToken(form, tokenInfo);
		}

		private static TokenInfo RequestToken(Dictionary<string, string> form, TokenInfo current)
		{
			form["client_id"] = AppData.GetAppKey();
			form["client_secret"] = AppData.GetAppSecret();
			string address = Setting(DropboxClient.ApiUrlVariable, "https://api.dropboxapi.com").TrimEnd('/') + "/oauth2/token";
			DateTime now = DateTime.UtcNow;
			using (var client = new HttpClient())
			using (var content = new FormUrlEncodedContent(form))
			using (HttpResponseMessage response = client.PostAsync(address, content).GetAwaiter().GetResult())
			{
				string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					string error = null;
					try { error = (string)JObject.Parse(text)["error_description"] ?? (string)JObject.Parse(text)["error"]; }
					catch (Exception) { }
					throw new InteractionException($"Dropbox gave no token: {error ?? response.ReasonPhrase}.", response.StatusCode, text);
				}
				JObject answer = JObject.Parse(text);
				long? expiresIn = (long?)answer["expires_in"];
				return new TokenInfo(
					(string)answer["access_token"],
					(string)answer["token_type"] ?? "bearer",
					(string)answer["account_id"] ?? (string)answer["uid"] ?? current?.Uid,
					(string)answer["refresh_token"] ?? current?.RefreshToken,
					expiresIn.HasValue ? now.AddSeconds(expiresIn.Value) : (DateTime?)null);
			}
		}

		private static string Setting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
		}
	}
}
