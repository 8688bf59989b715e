/*
 * Contract shared by DriveAuthorization and DriveGraphAuthorization: build the sign-in URI,
 * exchange a code for tokens, and refresh from a stored token or a bare refresh token.
 */
#region Usings

using System;
using Net.Tortevik.Client.OneDrive4Business.Business.Interaction;

#endregion

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth
{
	public interface IDriveAuthorization
	{
		#region Methods

		/// <summary>
		/// Calls made through this interface take these default values.
		/// </summary>
		Uri GetAuthorizationUri(String state = null, DriveResponseType responseType = DriveResponseType.Code, DriveDisplayType? displayType = null, String locale = null);

		OneDrive4BusinessResponse<DriveTokenInfo> ConfirmAuthorization(String code);

		OneDrive4BusinessResponse<DriveTokenInfo> RefreshToken(DriveTokenInfo tokenInfo);
		OneDrive4BusinessResponse<DriveTokenInfo> RefreshToken(String refreshToken);
		#endregion
	}
}
