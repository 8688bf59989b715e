/*
 * Lists the sign-in steps in their order of use: build the sign-in page's address, trade the code
 * it returns for a token, then renew that token.
 */
using System;
using Net.Tortevik.Client.OneDrive.Business.Interaction;

namespace Net.Tortevik.Client.OneDrive.Business.Auth
{
	/// <summary>The sign-in steps of the personal OneDrive, whichever service issues the tokens.</summary>
	public interface IOneDriveAuthorization
	{
		/// <summary>
		/// responseType defaults to Code; displayType and locale may stay null.
		/// </summary>
		Uri GetAuthorizationUri(string state, OneDriveResponseType responseType = OneDriveResponseType.Code, OneDriveDisplayType? displayType = null, string locale = null);

		OneDriveResponse<OneDriveTokenInfo> ConfirmAuthorization(string code);

		OneDriveResponse<OneDriveTokenInfo> RefreshToken(OneDriveTokenInfo tokenInfo);

		OneDriveResponse<OneDriveTokenInfo> RefreshToken(string refreshToken);
	}
}
