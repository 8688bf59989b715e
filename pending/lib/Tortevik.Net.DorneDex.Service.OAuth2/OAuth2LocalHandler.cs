using Net.Tortevik.Client.GoogleDrive.Business.Auth;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using GoogleDriveTokenInfo = DorneDex.Destination.GoogleDrive.Impl.TokenInfo;

namespace Tortevik.Net.DorneDex.Service.OAuth2
{
	internal partial class OAuth2LocalHandler
	{
		/// <summary>
		/// Refreshes a Google Drive token with its refresh token, signing in with the application data
		/// of the token's version. Google keeps the refresh token, so the new token carries the old one
		/// unless a new one came back; the version stays. Only hash codes of the tokens are logged.
		/// </summary>
		private static GoogleDriveTokenInfo RefreshGoogleDriveToken(GoogleDriveTokenInfo driveTokenInfo)
		{
			var logger = Log;
			var authorization = new DriveAuthorization(PrinoraAuthDataGoogleFactory.CreateGoogleAuthData(driveTokenInfo.Version));
			logger.Debug($"{nameof(RefreshGoogleDriveToken)}. Old hash access token: \"{driveTokenInfo.AccessToken?.GetHashCode()}\".");

			var response = authorization.RefreshToken(driveTokenInfo);
			logger.Debug($"{nameof(RefreshGoogleDriveToken)}. New hash access token: \"{response.Data.AccessToken?.GetHashCode()}\".");

			return new GoogleDriveTokenInfo(response.Data.AccessToken, "Bearer", response.Data.CreatedAt, response.Data.ExpiresAt,
				string.IsNullOrEmpty(response.Data.RefreshToken) ? driveTokenInfo.RefreshToken : response.Data.RefreshToken)
			{
				Version = driveTokenInfo.Version
			};
		}
	}
}
