using global::Net.Tortevik.Client.GoogleDrive.Business.Auth;
using global::Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using GoogleDriveTokenInfo = global::DorneDex.Destination.GoogleDrive.Impl.TokenInfo;

namespace Tortevik.Net.DorneDex.Service.OAuth2
{
    /// <summary>
    /// The piece of the service's OAuth2 handler that 038's OAuth2LocalHandler.cs names ("the
    /// RefreshGoogleDriveToken overload declared elsewhere in this partial class") and no file held.
    /// </summary>
    internal partial class OAuth2LocalHandler
    {
        /// <summary>
        /// Renews a Google Drive token from its refresh token, with the application's sign-in data
        /// of the token's version (1: the older app, 2 and 3: the newer one). The refresh token and
        /// the version are kept; the type is "Bearer".
        /// </summary>
        public static GoogleDriveTokenInfo RefreshGoogleDriveToken(GoogleDriveTokenInfo tokenInfo)
        {
            var authorization = new DriveAuthorization(PrinoraAuthDataGoogleFactory.CreateGoogleAuthData(tokenInfo.Version));
            var response = authorization.RefreshToken(tokenInfo);
            return new GoogleDriveTokenInfo(response.Data.AccessToken, "Bearer", response.Data.CreatedAt, response.Data.ExpiresAt, response.Data.RefreshToken)
            {
                Version = tokenInfo.Version
            };
        }
    }
}
