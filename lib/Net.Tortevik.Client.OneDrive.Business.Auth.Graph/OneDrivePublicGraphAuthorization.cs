using Net.Tortevik.Client.Common.Auth;

namespace Net.Tortevik.Client.OneDrive.Business.Auth.Graph
{
	/// <summary>
	/// The same sign-in as <see cref="OneDriveGraphAuthorization"/> for a public client: no secret
	/// is sent (its auth data has none).
	/// </summary>
	public class OneDrivePublicGraphAuthorization : OneDriveGraphAuthorization
	{
		public OneDrivePublicGraphAuthorization(IAuthData authData)
			: base(authData)
		{
		}

		protected override bool SendsClientSecret => false;
	}
}
