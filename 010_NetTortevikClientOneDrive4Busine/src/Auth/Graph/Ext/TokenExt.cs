/*
 * Copies token fields both ways between DriveTokenInfo and OneDriveTokenInfo, so the Graph path
 * can use OneDrive's authorization types and still return DriveTokenInfo. Both directions copy the
 * access and refresh tokens, authentication token, creation and expiry times, token type, lifetime
 * and error fields.
 */
using Net.Tortevik.Client.OneDrive.Business.Auth;

namespace Net.Tortevik.Client.OneDrive4Business.Business.Auth.Graph.Ext
{
	public static class TokenExt
	{
		public static OneDriveTokenInfo ToOneDriveTokenInfo(this DriveTokenInfo driveTokenInfo)
		{
			var oneDriveTokenInfo = new OneDriveTokenInfo();

			((OneDriveTokenShortInfo)oneDriveTokenInfo).AccessToken = driveTokenInfo.AccessToken;
			// CreatedAt and ExpiresAt are copied as they are, not recomputed, so the expiry still
			// counts from the original issue time.
			oneDriveTokenInfo.RefreshToken = driveTokenInfo.RefreshToken;
			oneDriveTokenInfo.CreatedAt = driveTokenInfo.CreatedAt;
			oneDriveTokenInfo.AuthenticationToken = driveTokenInfo.AuthenticationToken;
			oneDriveTokenInfo.ExpiresAt = driveTokenInfo.ExpiresAt;
			((OneDriveTokenShortInfo)oneDriveTokenInfo).TokenType = driveTokenInfo.TokenType;
			oneDriveTokenInfo.Error = driveTokenInfo.Error;
			oneDriveTokenInfo.ExpiresIn = driveTokenInfo.ExpiresIn;
			oneDriveTokenInfo.ErrorDescription = driveTokenInfo.ErrorDescription;

			return oneDriveTokenInfo;
		}

		/// <summary>
		/// Error and error are both set from the same source value, as are ErrorDescription and
		/// error_description, so either member reads the same. CreatedAt overwrites the time the
		/// constructor stamped.
		/// </summary>
		public static DriveTokenInfo ToDriveTokenInfo(this OneDriveTokenInfo oneDriveTokenInfo)
		{
			return new DriveTokenInfo
			{
				AccessToken = ((OneDriveTokenShortInfo)oneDriveTokenInfo).AccessToken,
				RefreshToken = oneDriveTokenInfo.RefreshToken,
				CreatedAt = oneDriveTokenInfo.CreatedAt,
				AuthenticationToken = oneDriveTokenInfo.AuthenticationToken,
				ExpiresAt = oneDriveTokenInfo.ExpiresAt,
				TokenType = ((OneDriveTokenShortInfo)oneDriveTokenInfo).TokenType,
				Error = oneDriveTokenInfo.Error,
				error = oneDriveTokenInfo.Error,
				ExpiresIn=oneDriveTokenInfo.ExpiresIn,
				ErrorDescription = oneDriveTokenInfo.ErrorDescription,
				error_description = oneDriveTokenInfo.ErrorDescription
			};
		}
	}
}
