/*
 * Fills the shared sign-in with Live Connect's settings: its login address, the authorize and
 * token resources under that address, and sending the client secret, which the public Graph client
 * does not.
 */
using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>Sign-in through the Microsoft account service of Live Connect (confidential client).</summary>
	public class OneDriveAuthorization : OneDriveAuthorizationBase
	{
		public OneDriveAuthorization(IAuthData authData)
			: base(authData)
		{
		}

		protected override string LoginUrl => OneDriveClient.LiveLoginUrl;

		protected override string AuthorizationResource => "oauth20_authorize.srf";

		protected override string TokenResource => "oauth20_token.srf";

		protected override bool SendsClientSecret => true;
	}
}
