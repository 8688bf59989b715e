using System;
using System.Collections.Generic;
using System.Net.Http;
using Net.Tortevik.Client.Box.Core.Provider;
using Net.Tortevik.Client.Common.Auth;
using Newtonsoft.Json;

namespace Net.Tortevik.Client.Box.Business.Auth
{
	/// <summary>
	/// The OAuth2 sign-in of the application with Box: the address the user signs in at, the
	/// exchange of the code it gives back, and the renewal of a token by its refresh token. The
	/// sign-in address is the setting DORNEDEX_BOX_AUTHORIZE_URL (by default Box's own), the token
	/// endpoint is under <see cref="BoxClient.DefaultApiUrl"/> (setting DORNEDEX_BOX_API_URL).
	/// </summary>
	public class BoxAuthorization
	{
		public const string AuthorizeUrl = "https://account.box.com/api/oauth2/authorize";
		public const string AuthorizeUrlVariable = "DORNEDEX_BOX_AUTHORIZE_URL";

		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };

		private readonly IAuthData _authData;

		public BoxAuthorization(IAuthData authData)
		{
			_authData = authData ?? throw new ArgumentNullException(nameof(authData));
		}

		public Uri GetAuthorizationUri(string state)
		{
			var query = "response_type=code&client_id=" + Uri.EscapeDataString(_authData.ClientId ?? string.Empty);
			if (!string.IsNullOrEmpty(_authData.RedirectUri))
				query += "&redirect_uri=" + Uri.EscapeDataString(_authData.RedirectUri);
			if (!string.IsNullOrEmpty(state))
				query += "&state=" + Uri.EscapeDataString(state);
			return new Uri(BoxClient.Setting(AuthorizeUrlVariable, AuthorizeUrl) + "?" + query);
		}

		/// <summary>Exchanges the code; a refused code comes back in Error/ErrorDescription, not as an exception.</summary>
		public BoxResponse<BoxAuthTokenInfo> ConfirmAuthorization(string code)
		{
			return RequestToken(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code ?? string.Empty });
		}

		/// <summary>Renews the tokens (Box hands out a new refresh token each time); a refusal throws.</summary>
		public BoxResponse<BoxAuthTokenInfo> RefreshToken(string refreshToken)
		{
			var response = RequestToken(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken ?? string.Empty });
			if (!string.IsNullOrEmpty(response.Data.Error))
				throw new BoxServiceException(response.Data.Error, response.Data.ErrorDescription, response.StatusCode, null);
			return response;
		}

		private BoxResponse<BoxAuthTokenInfo> RequestToken(Dictionary<string, string> form)
		{
			form["client_id"] = _authData.ClientId;
			form["client_secret"] = _authData.ClientSecret;
			using (var content = new FormUrlEncodedContent(form))
			using (var response = Http.PostAsync(BoxClient.DefaultApiUrl.TrimEnd('/') + "/oauth2/token", content).GetAwaiter().GetResult())
			{
				var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				BoxAuthTokenInfo data;
				try
				{
					data = JsonConvert.DeserializeObject<BoxAuthTokenInfo>(text);
				}
				catch (JsonException)
				{
					data = null;
				}
				if (data == null || (!response.IsSuccessStatusCode && string.IsNullOrEmpty(data.Error)))
					data = new BoxAuthTokenInfo { Error = ((int)response.StatusCode).ToString(), ErrorDescription = text };
				return new BoxResponse<BoxAuthTokenInfo>(response.StatusCode, data);
			}
		}
	}
}
