using System;
using System.Collections.Generic;
using System.Net.Http;
using Net.Tortevik.Client.Common.Auth;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.YandexDisk.Business.Auth
{
	/// <summary>
	/// The OAuth2 sign-in of the application with Yandex: the address the user signs in at, the
	/// exchange of the code it gives back and the renewal of a token; a refusal throws. The address
	/// is the setting DORNEDEX_YANDEXDISK_OAUTH_URL, by default the public service's.
	/// </summary>
	public class YDAuthorization
	{
		public const string OAuthUrlVariable = "DORNEDEX_YANDEXDISK_OAUTH_URL";

		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };

		private readonly IAuthData _authData;

		public YDAuthorization(IAuthData authData)
		{
			_authData = authData ?? throw new ArgumentNullException(nameof(authData));
		}

		private static string OAuthUrl => YandexDiskClient.Setting(OAuthUrlVariable, "https://oauth.yandex.ru").TrimEnd('/');

		public Uri GetAuthorizationUri(string state)
		{
			var query = "response_type=code&client_id=" + Uri.EscapeDataString(_authData.ClientId ?? string.Empty);
			if (!string.IsNullOrEmpty(_authData.RedirectUri))
				query += "&redirect_uri=" + Uri.EscapeDataString(_authData.RedirectUri);
			if (!string.IsNullOrEmpty(_authData.Scope))
				query += "&scope=" + Uri.EscapeDataString(_authData.Scope);
			if (!string.IsNullOrEmpty(state))
				query += "&state=" + Uri.EscapeDataString(state);
			return new Uri(OAuthUrl + "/authorize?" + query);
		}

		public YDAuthTokenInfo ConfirmAuthorization(string code)
		{
			return RequestToken(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code ?? string.Empty });
		}

		public YDAuthTokenInfo RefreshToken(string refreshToken)
		{
			return RequestToken(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken ?? string.Empty });
		}

		private YDAuthTokenInfo RequestToken(Dictionary<string, string> form)
		{
			form["client_id"] = _authData.ClientId;
			form["client_secret"] = _authData.ClientSecret;
			using (var content = new FormUrlEncodedContent(form))
			using (var response = Http.PostAsync(OAuthUrl + "/token", content).GetAwaiter().GetResult())
			{
				var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
					throw YandexDiskClient.ToError(response.StatusCode, text);
				return JsonConvert.DeserializeObject<YDAuthTokenInfo>(text);
			}
		}
	}
}
