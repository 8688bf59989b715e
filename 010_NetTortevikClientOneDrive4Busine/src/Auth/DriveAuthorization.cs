/*
 * Runs the OAuth sign-in flow against the login service: it builds the sign-in URI, trades an
 * authorization code for tokens, and refreshes tokens. All three methods use one RestClient rooted
 * at the login location, created on first use by AccountClient. The caller sends the user to the
 * URI from GetAuthorizationUri, passes the returned code to ConfirmAuthorization, and later calls
 * RefreshToken with the stored refresh token. Each token reply is wrapped in
 * OneDrive4BusinessResponse with a callback that stamps the creation time and derives the expiry.
 */
#region Usings

using System;
using System.Net;
using System.Text;
using NLog;
using Net.Tortevik.Client.Common.Auth;
using RestSharp;
using DorneDex.Data.Common.Meta;
using Net.Tortevik.Client.OneDrive4Business.Business.Defs;
using Net.Tortevik.Client.OneDrive4Business.Business.Interaction;
using Net.Tortevik.Client.OneDrive4Business.Business.Service;
using Net.Tortevik.DorneDex.Client.Resources.Data;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth
{
	public class DriveAuthorization  : IDriveAuthorization 
	{
		#region Public Properties

		/// <summary>
		/// Client id, redirect URI and endpoint resource are read from here on every call, so each
		/// request uses whatever these hold at that moment.
		/// </summary>
		public IAuthData AuthData { get; }

		#endregion


		#region Ctor

		public DriveAuthorization(IAuthData authData)
		{
			// The lock in AccountClient depends on this object, so it must be set before any
			// method can run.
			_syncRoot = new object();

			AuthData = authData;
		}

		#endregion


		#region IDriveAuthorization Members

		/// <summary>
		/// No network call is made; only the URI is built. client_id, response_type and
		/// redirect_uri are always added, while display, locale and state are added only when
		/// supplied, so a null state leaves the state parameter out entirely.
		/// </summary>
		public Uri GetAuthorizationUri(String state, DriveResponseType responseType = DriveResponseType.Code, DriveDisplayType? displayType = null, String locale = null)
		{
			IAuthData authData = AuthData;

			String responseTypeStr = responseType.GetStringValue();

			IRestRequest request =
				new RestRequest(ServiceDefs.Auth.AuthorizationResource)
					.AddParameter(ServiceDefs.Auth.ClientIdParameterName, authData.ClientId, ParameterType.QueryString)
					.AddParameter(ServiceDefs.Auth.ResponseTypeParameterName, responseTypeStr, ParameterType.QueryString)
					.AddParameter(ServiceDefs.Auth.RedirectUriParameterName, authData.RedirectUri, ParameterType.QueryString);

			if (displayType != null)
			{
				String displayTypeStr = displayType.Value.GetStringValue();
				request.AddParameter(ServiceDefs.Auth.DisplayParameterName, displayTypeStr, ParameterType.QueryString);
			}

			if (!String.IsNullOrEmpty(locale))
			{
				request.AddParameter(ServiceDefs.Auth.LocaleParameterName, locale, ParameterType.QueryString);
			}

			if (!String.IsNullOrEmpty(state))
			{
				request.AddParameter(ServiceDefs.Auth.StateParameterName, state, ParameterType.QueryString);
			}

			// RestSharp's BuildUri joins the client's base URL, the "common/oauth2/authorize"
			// resource and the query parameters into an absolute URI without sending anything.
			Uri uri = AccountClient.BuildUri(request);

			return uri;
		}

		/// <summary>
		/// An empty or null code throws before any request is sent.
		/// </summary>
		public OneDrive4BusinessResponse<DriveTokenInfo> ConfirmAuthorization(String code)
		{
			if (String.IsNullOrEmpty(code))
			{
				throw new ArgumentException(String.Format(Strings.StringArgumentNullOrEmptyError1, "code"), "code");
			}

			Logger log = Log;
			// Only the length of the code is logged, never the code itself.
			log.Debug("{0}. Code.Length: \"{1}\".", "ConfirmAuthorization", code.Length);

			IAuthData authData = AuthData;

			String grantTypeStr = DriveGrantType.AuthorizationCode.GetStringValue();

			// The form body is built by hand; the redirect address and code are URL-encoded, so
			// '&' or '=' in them cannot split into extra fields.
			IRestRequest request =
				new RestRequest(ServiceDefs.Auth.TokenResource, Method.POST)
					.AddParameter(new Parameter(null, null, ParameterType.RequestBody)
									{
										Type = ParameterType.RequestBody,
										Name = "application/x-www-form-urlencoded",
										Value = new StringBuilder()
														.AppendFormat("{0}={1}", ServiceDefs.Auth.ClientIdParameterName, authData.ClientId)
														.Append("&")
														.AppendFormat("{0}={1}", ServiceDefs.Auth.RedirectUriParameterName, WebUtility.UrlEncode(authData.RedirectUri))
														.Append("&")
														.AppendFormat("{0}={1}", ServiceDefs.Auth.CodeParameterName, WebUtility.UrlEncode(code))
														.Append("&")
														.AppendFormat("{0}={1}", ServiceDefs.Auth.GrantTypeParameterName, grantTypeStr)
														.Append("&")
														.AppendFormat("{0}={1}", "resource", authData.EndPointResource)
														.ToString()
									});

			IRestResponse<DriveTokenInfo> response = RequestHandler.Request<DriveTokenInfo>(AccountClient, request, null, HttpStatusCode.OK);

			// The callback sets CreatedAt to now and ExpiresAt to now plus ExpiresIn seconds, so
			// ExpiresIn 3600 gives an expiry one hour after the reply arrives.
			var result = new OneDrive4BusinessResponse<DriveTokenInfo>(response, t => t.SetCurrentCreatedTime());

			// The null-conditional reads let a reply without Data be logged as empty values
			// instead of throwing.
			log.Debug("{0}. Return. AuthenticationToken.Length: \"{1}\"; AccessToken.Length: \"{2}\"; CreatedAt: \"{3}\"; ExpiresIn: \"{4}\"; ExpiresAt: \"{5}\"; RefreshToken.Length: \"{6}\".",
					  "ConfirmAuthorization", result.Data?.AuthenticationToken?.Length, result.Data?.AccessToken?.Length, result.Data?.CreatedAt, result.Data?.ExpiresIn, result.Data?.ExpiresAt, result.Data?.RefreshToken?.Length);

			return result;
		}

		/// <summary>
		/// A null tokenInfo throws ArgumentNullException here, and a tokenInfo whose RefreshToken
		/// is empty throws ArgumentException from the string overload.
		/// </summary>
		public OneDrive4BusinessResponse<DriveTokenInfo> RefreshToken(DriveTokenInfo tokenInfo)
		{
			if (tokenInfo == null)
			{
				throw new ArgumentNullException("tokenInfo");
			}

			return RefreshToken(tokenInfo.RefreshToken);
		}

		public OneDrive4BusinessResponse<DriveTokenInfo> RefreshToken(string refreshToken)
		{
			if (String.IsNullOrEmpty(refreshToken))
			{
				throw new ArgumentException(String.Format(Strings.StringArgumentNullOrEmptyError1, "refreshToken"), "refreshToken");
			}

			IAuthData authData = AuthData;

			String grantTypeStr = DriveGrantType.RefreshToken.GetStringValue();

			// This uses RestSharp's name-value-type overload, where a RequestBody parameter's name
			// acts as the content type. The body matches the one ConfirmAuthorization sends,
			// except that refresh_token replaces code.
			IRestRequest request =
				new RestRequest(ServiceDefs.Auth.TokenResource, Method.POST)
					.AddParameter("application/x-www-form-urlencoded",
									String.Format("{0}={1}&{2}={3}&{4}={5}&{6}={7}&{8}={9}",
														ServiceDefs.Auth.ClientIdParameterName, authData.ClientId,
														ServiceDefs.Auth.RedirectUriParameterName, WebUtility.UrlEncode(authData.RedirectUri),
														ServiceDefs.Auth.RefreshTokenParameterName, WebUtility.UrlEncode(refreshToken),
														ServiceDefs.Auth.GrantTypeParameterName, grantTypeStr,
														"resource", authData.EndPointResource),
									ParameterType.RequestBody);

			IRestResponse<DriveTokenInfo> response = RequestHandler.Request<DriveTokenInfo>(AccountClient, request, null, HttpStatusCode.OK);
			return new OneDrive4BusinessResponse<DriveTokenInfo>(response, t =>
			{
				t.SetCurrentCreatedTime();

				// When the reply carries no new refresh token, the old one is kept, so the
				// returned token can still be refreshed later.
				if (String.IsNullOrEmpty(t.RefreshToken))
				{
					t.RefreshToken = refreshToken;
				}
			});
		}
#endregion


		#region Private Fields

		/// <summary>
		/// volatile makes a client assigned inside the lock visible to threads that read it outside
		/// the lock.
		/// </summary>
		private volatile IRestClient _accountClient;
		private readonly Object _syncRoot;

		#endregion


		#region Protected Properties

		/// <summary>
		/// Double-checked locking: the outer check skips the lock once the client exists, and the
		/// inner check stops two threads that both saw null from each creating a client.
		/// </summary>
		protected IRestClient AccountClient
		{
			get
			{
				if (_accountClient == null)
				{
					lock (_syncRoot)
					{
						if (_accountClient == null)
						{
							// NOTE! We specifically do not add "/common" to the base URL; the resources carry it.
							_accountClient = new RestClient(ServiceDefs.Auth.OAuthLocation) { UserAgent = OneDrive4BusinessClient.GetUserAgent() };
						}
					}
				}

				return _accountClient;
			}
		}

		#endregion


		#region Private Properties

		private static Logger Log
		{
			// The logger is looked up again on each access, which is why ConfirmAuthorization
			// keeps it in a local.
			get { return LogManager.GetCurrentClassLogger(); }
		}

		#endregion
	}
}
