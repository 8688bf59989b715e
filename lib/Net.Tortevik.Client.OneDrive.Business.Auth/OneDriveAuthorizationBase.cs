using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorneDex.Data.Common.Meta;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.OneDrive.Business.Interaction;
using Net.Tortevik.Client.OneDrive.Business.Service;
using RestSharp;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>
	/// The OAuth 2.0 code flow of a Microsoft sign-in service: builds the sign-in address, trades a
	/// code for tokens and renews tokens with the refresh token. The service's address, resources
	/// and whether the client sends its secret come from the subclass.
	/// </summary>
	public abstract class OneDriveAuthorizationBase : IOneDriveAuthorization
	{
		/// <summary>
		/// Every other member reads AuthData, so a null is refused here rather than on first use.
		/// </summary>
		protected OneDriveAuthorizationBase(IAuthData authData)
		{
			AuthData = authData ?? throw new ArgumentNullException(nameof(authData));
		}

		public IAuthData AuthData { get; }

		protected abstract string LoginUrl { get; }

		protected abstract string AuthorizationResource { get; }

		protected abstract string TokenResource { get; }

		/// <summary>False for a public client, which has no secret.</summary>
		protected abstract bool SendsClientSecret { get; }

		/// <summary>
		/// client_id, scope, response_type and redirect_uri are always added; display, locale and
		/// state only when given.
		/// </summary>
		public Uri GetAuthorizationUri(string state, OneDriveResponseType responseType = OneDriveResponseType.Code, OneDriveDisplayType? displayType = null, string locale = null)
		{
			var request = new RestRequest(AuthorizationResource)
				.AddParameter("client_id", AuthData.ClientId, ParameterType.QueryString)
				.AddParameter("scope", AuthData.Scope, ParameterType.QueryString)
				.AddParameter("response_type", responseType.GetStringValue(), ParameterType.QueryString)
				.AddParameter("redirect_uri", AuthData.RedirectUri, ParameterType.QueryString);
			if (displayType != null)
			{
				request.AddParameter("display", displayType.Value.GetStringValue(), ParameterType.QueryString);
			}
			if (!string.IsNullOrEmpty(locale))
			{
				request.AddParameter("locale", locale, ParameterType.QueryString);
			}
			if (!string.IsNullOrEmpty(state))
			{
				request.AddParameter("state", state, ParameterType.QueryString);
			}
			// A LoginUrl ending in one slash, several or none gives the same base, with exactly
			// one slash before the resource.
			return new RestClient(LoginUrl.TrimEnd('/') + "/").BuildUri(request);
		}

		public OneDriveResponse<OneDriveTokenInfo> ConfirmAuthorization(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				throw new ArgumentException("The code is null or empty.", nameof(code));
			}
			// No refresh token was used, so a code reply without one leaves RefreshToken null.
			return RequestToken(new KeyValuePair<string, string>("code", code), "authorization_code", null);
		}

		public OneDriveResponse<OneDriveTokenInfo> RefreshToken(OneDriveTokenInfo tokenInfo)
		{
			if (tokenInfo == null)
			{
				throw new ArgumentNullException(nameof(tokenInfo));
			}
			return RefreshToken(tokenInfo.RefreshToken);
		}

		public OneDriveResponse<OneDriveTokenInfo> RefreshToken(string refreshToken)
		{
			if (string.IsNullOrEmpty(refreshToken))
			{
				throw new ArgumentException("The refresh token is null or empty.", nameof(refreshToken));
			}
			// The used token is passed on, so it stands in when the reply brings no new one.
			return RequestToken(new KeyValuePair<string, string>("refresh_token", refreshToken), "refresh_token", refreshToken);
		}

		/// <summary>
		/// Posts the token form; a reply without a new refresh token keeps the one just used.
		/// </summary>
		private OneDriveResponse<OneDriveTokenInfo> RequestToken(KeyValuePair<string, string> grant, string grantType, string usedRefreshToken)
		{
			// The form body is encoded by hand with Uri.EscapeDataString; a null value is sent as
			// an empty field. For example, "a b" is sent as "a%20b".
			var fields = new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("client_id", AuthData.ClientId),
				new KeyValuePair<string, string>("redirect_uri", AuthData.RedirectUri),
				grant,
				new KeyValuePair<string, string>("grant_type", grantType)
			};
			// A public client sends no client_secret field at all, not an empty one.
			if (SendsClientSecret)
			{
				fields.Add(new KeyValuePair<string, string>("client_secret", AuthData.ClientSecret));
			}
			// Without a scope the field is left out rather than sent empty.
			if (!string.IsNullOrEmpty(AuthData.Scope))
			{
				fields.Add(new KeyValuePair<string, string>("scope", AuthData.Scope));
			}
			var request = new RestRequest(TokenResource, Method.POST)
				.AddParameter("application/x-www-form-urlencoded",
					string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value ?? string.Empty))),
					ParameterType.RequestBody);
			var client = new RestClient(LoginUrl.TrimEnd('/') + "/") { UserAgent = OneDriveClient.GetUserAgent() };
			// No token getter: the token endpoint takes the client's fields, not a bearer token.
			// Only 200 counts as success.
			var response = RequestHandler.Request<OneDriveTokenInfo>(client, request, null, HttpStatusCode.OK);
			return new OneDriveResponse<OneDriveTokenInfo>(response, t =>
			{
				// The creation time is the moment the reply is read.
				t.SetCurrentCreatedTime();
				if (string.IsNullOrEmpty(t.RefreshToken))
				{
					t.RefreshToken = usedRefreshToken;
				}
			});
		}
	}
}
