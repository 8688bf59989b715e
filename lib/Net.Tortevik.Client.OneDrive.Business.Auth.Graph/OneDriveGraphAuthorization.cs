using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.OneDrive.Business.Auth.Graph
{
	/// <summary>
	/// Sign-in through the Microsoft identity platform (v2.0 endpoints) for Microsoft Graph, as a
	/// confidential client that sends its secret.
	/// </summary>
	public class OneDriveGraphAuthorization : OneDriveAuthorizationBase
	{
		public OneDriveGraphAuthorization(IAuthData authData)
			: base(authData)
		{
		}

		protected override string LoginUrl => OneDriveClient.MicrosoftLoginUrl;

		protected override string AuthorizationResource => "common/oauth2/v2.0/authorize";

		protected override string TokenResource => "common/oauth2/v2.0/token";

		protected override bool SendsClientSecret => true;
	}
}
