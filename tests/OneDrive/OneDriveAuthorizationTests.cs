using System;
using System.Net;
using DorneDex.Stubs.OneDrive;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.Business;
using Net.Tortevik.Client.OneDrive;
using Net.Tortevik.Client.OneDrive.Business.Auth;
using Net.Tortevik.Client.OneDrive.Business.Auth.Graph;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth.Graph;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Tortevik.Net.DorneDex.Service;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination;
using Xunit;

namespace Tests.OneDrive
{
	/// <summary>
	/// The sign-in of both OneDrive destinations (Live Connect, the older business sign-in, the
	/// Microsoft identity platform for Graph) against the stand-in's token endpoints: a code and a
	/// refresh token are traded for tokens; a grant the service refuses throws.
	/// </summary>
	[Collection("CommonTokenSource")]
	public sealed class OneDriveAuthorizationTests : IDisposable
	{
		private sealed class AuthData : IAuthData
		{
			public string ClientId => "client";
			public string ClientSecret => "secret";
			public string RedirectUri => "https://backup-app.example/oauth/skydrive";
			public string Scope => "offline_access files.readwrite";
			public string EndPointResource => "https://contoso-my.sharepoint.com";
		}

		private readonly OneDriveStandIn _service = new OneDriveStandIn();

		/// <summary>
		/// Every client built during a test signs in at the test's service; Dispose sets both URLs
		/// back to null.
		/// </summary>
		public OneDriveAuthorizationTests()
		{
			OneDriveClient.LiveLoginUrl = _service.Url;
			OneDriveClient.MicrosoftLoginUrl = _service.Url;
		}

		public void Dispose()
		{
			OneDriveClient.LiveLoginUrl = null;
			OneDriveClient.MicrosoftLoginUrl = null;
			_service.Dispose();
		}

		/// <summary>Each sign-in as the service's handlers pick them, seen through the business interface.</summary>
		private static IDriveAuthorization Create(string kind)
		{
			// Unknown kinds give null.
			switch (kind)
			{
				case "Business": return new DriveAuthorization(new AuthData());
				case "BusinessGraph": return new DriveGraphAuthorization(new AuthData(), OneDriveForBusinessServiceType.Graph);
				case "BusinessGraph2": return new DriveGraphAuthorization(new AuthData(), OneDriveForBusinessServiceType.Graph2);
				default: return null;
			}
		}

		[Theory]
		[InlineData("Business")]
		[InlineData("BusinessGraph")]
		[InlineData("BusinessGraph2")]
		public void Business_CodeAndRefreshTokenGiveTokens_RefusedGrantThrows(string kind)
		{
			var authorization = Create(kind);

			var confirmed = authorization.ConfirmAuthorization(_service.IssueCode()).Data;
			Assert.False(string.IsNullOrEmpty(confirmed.AccessToken));
			// Access tokens last about an hour, checked within a minute either way.
			Assert.InRange(confirmed.ExpiresAt.Value, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(61));

			// Refreshing issues a new refresh token as well as a new access token.
			var renewed = authorization.RefreshToken(confirmed).Data;
			Assert.NotEqual(confirmed.AccessToken, renewed.AccessToken);
			Assert.NotEqual(confirmed.RefreshToken, renewed.RefreshToken);

			// A refresh token is good once: the used one is refused.
			var error = Assert.Throws<InteractionException>(() => authorization.RefreshToken(confirmed.RefreshToken));
			Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
			Assert.Contains("invalid_grant", error.Message);
			// Only the code exchange and the first refresh grant tokens; the refused refresh adds
			// none.
			Assert.Equal(2, _service.TokensGranted);
		}

		[Theory]
		[InlineData(0)] // Live Connect
		[InlineData(1)] // Graph, confidential client
		[InlineData(2)] // Graph, public client
		public void Personal_RefreshTokenGivesToken_RefusedGrantThrows(int type)
		{
			IOneDriveAuthorization authorization = type == 0 ? new OneDriveAuthorization(new AuthData())
				: type == 1 ? new OneDriveGraphAuthorization(new AuthData()) : (IOneDriveAuthorization)new OneDrivePublicGraphAuthorization(new AuthData());

			var token = authorization.RefreshToken(_service.IssueRefreshToken()).Data;
			Assert.False(string.IsNullOrEmpty(token.AccessToken));
			Assert.Equal(DateTime.UtcNow.AddHours(1), token.ExpiresAt.Value, TimeSpan.FromMinutes(1));

			Assert.Throws<InteractionException>(() => authorization.RefreshToken("unknown"));
			// The sign-in page address is built from the login URL set above.
			Assert.StartsWith(_service.Url, authorization.GetAuthorizationUri("state").AbsoluteUri);
		}

		[Fact]
		public void Personal_SignInConfirmedByTheService_KeepsTheTokensExpiry()
		{
			// The Graph API address is read from this environment variable, so it is cleared
			// afterwards to keep other tests on the default.
			Environment.SetEnvironmentVariable(OneDriveClient.GraphApiUrlVariable, _service.Url + "/v1.0");
			try
			{
				var handler = new OneDriveHandler(new ServiceContext(new DorneDexService(), null));

				var response = handler.ConfirmAuth(_service.IssueCode());
				// The message is shown if the sign-in fails.
				Assert.True(response.IsSuccess, response.Message);
				Assert.Equal(DateTime.UtcNow.AddHours(1), response.Value.ExpiresAt.Value, TimeSpan.FromMinutes(1));
			}
			finally
			{
				Environment.SetEnvironmentVariable(OneDriveClient.GraphApiUrlVariable, null);
			}
		}
	}
}
