/*
 * Refreshes OAuth tokens for cloud-storage destinations whose credentials are kept in the local
 * context database. The internal RefreshToken dispatcher opens a ContextDatabaseHandler and reads
 * the destination's type. It then passes the stored access info to a private per-provider method.
 * Each private method deserializes the access info and returns null when no access token is
 * stored. Otherwise it calls the matching public token-level refresh, which talks to the
 * provider's authorization client. It then writes the refreshed token, including the new refresh
 * token, back into the database. Callers receive a LocalTokenInfo that holds only the access
 * token, token type and times.
 */
using System;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using LocalTokenInfo = Net.Tortevik.DorneDex.Log.OAuth.TokenInfo;
using OneDrive4BusinessTokenInfo = Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.TokenInfo;
using OneDriveDestinationTokenInfo = Net.Tortevik.DorneDex.Destination.OneDrive.Impl.TokenInfo;
using BoxTokenInfo = Net.Tortevik.DorneDex.Destination.Box.Impl.BoxTokenInfo;
using YDTokenInfo = Net.Tortevik.DorneDex.Destination.YandexDisk.Impl.YDTokenInfo;
using DropboxBusinessTokenInfo = DorneDex.Destination.Dropbox.Business.TokenInfo;
using DriveTokenInfo = Net.Tortevik.Client.OneDrive4Business.Business.Auth.DriveTokenInfo;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl;
using Net.Tortevik.DorneDex.Destination.Box.Impl;
using Net.Tortevik.DorneDex.Destination.YandexDisk.Impl;
using DorneDex.Destination.GoogleDrive.Impl;
using DorneDex.Destination.Dropbox.Impl;
using DorneDex.Destination.Dropbox.Business;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using PRINORA.Channel.Contract.DataContract.Enum;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.OneDrive.Business.Auth;
using Net.Tortevik.Client.OneDrive.Business.Model;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.Client.Box.Business.Auth;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using Net.Tortevik.Client.YandexDisk.Business.Auth;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.DorneDex.Log.OAuth;
using Net.Tortevik.DorneDex.Messages.Data.Destination;

namespace Tortevik.Net.DorneDex.Service.OAuth2
{
    internal partial class OAuth2LocalHandler
    {
        /// <summary>
        /// Resolves the class logger on every access, so each method reads it once into a local
        /// variable.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A null context is rejected here because the instance RefreshToken overload relies on
        /// ServiceContext.Handler.
        /// </summary>
        public OAuth2LocalHandler(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        public ServiceContext ServiceContext { get; }

        #region RefreshToken

        /// <summary>
        /// Builds a client-side DriveTokenInfo from the destination token, asks the provider to
        /// refresh it, and wraps the response in a new destination token. Any exception from the
        /// provider call reaches the caller.
        /// </summary>
        public static OneDrive4BusinessTokenInfo RefreshOneDriveForBusinessToken(OneDrive4BusinessTokenInfo driveTokenInfo, string endPoint,
            OneDriveForBusinessServiceType driveServiceType)
        {
            // The authorization object depends on both the endpoint from the destination settings
            // and the service type stored with the token.
            var authorization = OneDrive4BusinessHandler.GetAuthorization(endPoint, driveServiceType);
            // Only the access token, creation time and refresh token are carried into the request.
            // ExpiresAt is left unset and TokenType is fixed to Bearer.
            var localInfo = new DriveTokenInfo
            {
                AccessToken = driveTokenInfo.AccessToken,
                CreatedAt = driveTokenInfo.CreatedAt,
                RefreshToken = driveTokenInfo.RefreshToken,
                TokenType = "Bearer"
            };
            var response = authorization.RefreshToken(localInfo);
            // The result carries the refresh token returned by the provider. The private overload
            // persists this token in place of the old one.
            return new OneDrive4BusinessTokenInfo(response.Data.AccessToken, "Bearer", response.Data.CreatedAt, response.Data.ExpiresAt, response.Data.RefreshToken);
        }

        /// <summary>
        /// Follows the same pattern as the OneDrive for Business refresh, but the authorization
        /// depends only on the stored API type.
        /// </summary>
        public static OneDriveDestinationTokenInfo RefreshOneDriveToken(OneDriveDestinationTokenInfo driveTokenInfo, OneDriveServiceType acInfoApiType)
        {
            IOneDriveAuthorization authorization = OneDriveHandler.GetOneDriveAuthorization(acInfoApiType);
            OneDriveTokenInfo localInfo = new OneDriveTokenInfo
            {
                AccessToken = driveTokenInfo.AccessToken,
                CreatedAt = driveTokenInfo.CreatedAt,
                RefreshToken = driveTokenInfo.RefreshToken,
                TokenType = "Bearer"
            };
            var response = authorization.RefreshToken(localInfo);
            return new OneDriveDestinationTokenInfo(response.Data.AccessToken, "Bearer", response.Data.CreatedAt, response.Data.ExpiresAt, response.Data.RefreshToken);
        }

        /// <summary>
        /// Refreshes a Box token from its refresh-token string alone, using fixed auth data rather
        /// than any per-destination settings.
        /// </summary>
        public static BoxTokenInfo RefreshBoxToken(BoxTokenInfo driveTokenInfo)
        {
            var logger = Log;
            
            IAuthData authData = new PrinoraAuthDataBox();
            var authorization = new BoxAuthorization(authData);
            // Only hash codes of the old and new tokens reach the debug log, not the token
            // strings. Comparing the two lines shows whether the provider issued new values.
            logger.Debug($"{nameof(RefreshBoxToken)}. Old hash access token: \"{driveTokenInfo.AccessToken.GetHashCode()}\"; " +
                               $"Old hash refresh token: \"{driveTokenInfo.RefreshToken.GetHashCode()}\".");
            
            var response = authorization.RefreshToken(driveTokenInfo.RefreshToken);
            logger.Debug($"{nameof(RefreshBoxToken)}. New hash access token: \"{response.Data.AccessToken.GetHashCode()}\"; " +
                               $"New hash refresh token: \"{response.Data.RefreshToken.GetHashCode()}\".");
            
            // The token type is fixed to Bearer and the new refresh token is kept for the caller
            // to store.
            return new BoxTokenInfo(response.Data.AccessToken, "Bearer", response.Data.CreatedAt, response.Data.ExpiresAt, response.Data.RefreshToken);
        }

        /// <summary>
        /// Unlike the other private overloads, this one takes the full DestinationDataInfo. It
        /// needs DestinationSettings for the endpoint as well as AccessInfo for the token.
        /// </summary>
        private static LocalTokenInfo RefreshOneDriveForBusinessToken(DestinationDataInfo destinationInfo, ContextDatabaseHandler dbHandler)
        {
            LocalTokenInfo tokenInfo;
            // The serializer stays open for both loading and re-serializing, and it is disposed
            // only after the database save.
            using (var xSerializer = new XDataSerializer(true))
            {
                var driveAccessInfo = xSerializer.Load<OneDrive4BusinessAccessInfo>(destinationInfo.AccessInfo);

                // When TokenInfo is null or its access token is empty, no refresh is attempted,
                // nothing is saved, and null is returned to the dispatcher.
                if (string.IsNullOrEmpty(driveAccessInfo.TokenInfo?.AccessToken))
                {
                    tokenInfo = null;
                }
                else
                {
                    var oneDriveConfiguration = xSerializer.Load<OneDrive4BusinessConfiguration>(destinationInfo.DestinationSettings);

                    var tknInfo = RefreshOneDriveForBusinessToken(driveAccessInfo.TokenInfo, oneDriveConfiguration.EndPoint, driveAccessInfo.ApiType);

                    tokenInfo = new LocalTokenInfo
                                {
                                    TokenType = "Bearer",
                                    AccessToken = tknInfo.AccessToken,
                                    CreatedAt = tknInfo.CreatedAt,
                                    ExpiresAt = tknInfo.ExpiresAt
                                };

                    // The whole access-info object is re-serialized with the refreshed token. This
                    // keeps the other stored fields while replacing the old refresh token.
                    driveAccessInfo.TokenInfo = tknInfo;
                    var accessInfo = xSerializer.Serialize(driveAccessInfo);
                    // Updating destinationInfo keeps the in-memory object matching what is saved
                    // next.
                    destinationInfo.AccessInfo = accessInfo;
                    // The save runs only after a successful refresh. If the provider call throws,
                    // this line is skipped and the stored access info stays unchanged.
                    dbHandler.Destinations.SaveDestinationAccessInfo(destinationInfo.DestinationId.LocalId, accessInfo);
                }
            }
            return tokenInfo;
        }

        /// <summary>
        /// Receives access info already loaded as a string by the dispatcher, and saves by the
        /// local destination id.
        /// </summary>
        private static LocalTokenInfo RefreshOneDriveToken(int destinationId, string accessInfo, ContextDatabaseHandler dbHandler)
        {
            LocalTokenInfo tokenInfo;
            using (var xSerializer = new XDataSerializer(true))
            {
                var driveAccessInfo = xSerializer.Load<OneDriveAccessInfo>(accessInfo);

                if (string.IsNullOrEmpty(driveAccessInfo.TokenInfo?.AccessToken))
                {
                    tokenInfo = null;
                }
                else
                {
                    var serverTknInfo = RefreshOneDriveToken(driveAccessInfo.TokenInfo, driveAccessInfo.ApiType);

                    // The returned local token has no refresh token. The refresh token lives only
                    // in the stored access info.
                    tokenInfo = new LocalTokenInfo
                                {
                                    TokenType = "Bearer",
                                    AccessToken = serverTknInfo.AccessToken,
                                    CreatedAt = serverTknInfo.CreatedAt,
                                    ExpiresAt = serverTknInfo.ExpiresAt
                                };

                    driveAccessInfo.TokenInfo = serverTknInfo;
                    var updatedAccessInfo = xSerializer.Serialize(driveAccessInfo);
                    dbHandler.Destinations.SaveDestinationAccessInfo(destinationId, updatedAccessInfo);
                }
            }
            return tokenInfo;
        }

        /// <summary>
        /// Follows the same load, check, refresh and save sequence as the OneDrive overload, using
        /// Box's access-info type.
        /// </summary>
        private static LocalTokenInfo RefreshBoxToken(int destinationId, string accessInfo, ContextDatabaseHandler dbHandler)
        {
            LocalTokenInfo tokenInfo;
            using (var xSerializer = new XDataSerializer(true))
            {
                var boxAccessInfo = xSerializer.Load<BoxAccessInfo>(accessInfo);

                if (string.IsNullOrEmpty(boxAccessInfo.TokenInfo?.AccessToken))
                {
                    tokenInfo = null;
                }
                else
                {
                    var tknInfo = RefreshBoxToken(boxAccessInfo.TokenInfo);

                    tokenInfo = new LocalTokenInfo
                                {
                                    TokenType = "Bearer",
                                    AccessToken = tknInfo.AccessToken,
                                    CreatedAt = tknInfo.CreatedAt,
                                    ExpiresAt = tknInfo.ExpiresAt
                                };

                    boxAccessInfo.TokenInfo = tknInfo;
                    var updatedAccessInfo = xSerializer.Serialize(boxAccessInfo);
                    dbHandler.Destinations.SaveDestinationAccessInfo(destinationId, updatedAccessInfo);
                }
            }
            return tokenInfo;
        }

        /// <summary>
        /// Unlike the Box and OneDrive refreshes, the token type is taken from the provider's
        /// response rather than fixed to Bearer.
        /// </summary>
        public static YDTokenInfo RefreshYandexDiskToken(YDTokenInfo tokenInfo)
        {
            var logger = Log;

            IAuthData authData = new PrinoraAuthDataYandexDisk();
            var authorization = new YDAuthorization(authData);
            logger.Debug($"{nameof(RefreshYandexDiskToken)}. Old hash access token: \"{tokenInfo?.AccessToken?.GetHashCode()}\"; " +
                               $"Old hash refresh token: \"{tokenInfo?.RefreshToken?.GetHashCode()}\".");
            
            // This client's RefreshToken returns the token fields directly rather than wrapped in
            // a Data property.
            var response = authorization.RefreshToken(tokenInfo.RefreshToken);
            logger.Debug($"{nameof(RefreshBoxToken)}. New hash access token: \"{response.AccessToken.GetHashCode()}\"; " +
                               $"New hash refresh token: \"{response.RefreshToken.GetHashCode()}\".");
            
            return new YDTokenInfo(response.AccessToken, response.TokenType, response.CreatedAt, response.ExpiresAt, response.RefreshToken);
        }

        /// <summary>
        /// Copies the provider's token type into the local token, so it reflects whatever the
        /// Yandex Disk response reported.
        /// </summary>
        private static LocalTokenInfo RefreshYandexDiskToken(int destinationId, string accessInfo, ContextDatabaseHandler dbHandler)
        {
            LocalTokenInfo tokenInfo;
            using (var xSerializer = new XDataSerializer(true))
            {
                var ydAccessInfo = xSerializer.Load<YDAccessInfo>(accessInfo);

                if (string.IsNullOrEmpty(ydAccessInfo.TokenInfo?.AccessToken))
                {
                    tokenInfo = null;
                }
                else
                {
                    var tknInfo = RefreshYandexDiskToken(ydAccessInfo.TokenInfo);

                    tokenInfo = new LocalTokenInfo
                                {
                                    TokenType = tknInfo.TokenType,
                                    AccessToken = tknInfo.AccessToken,
                                    CreatedAt = tknInfo.CreatedAt,
                                    ExpiresAt = tknInfo.ExpiresAt
                                };

                    ydAccessInfo.TokenInfo = tknInfo;
                    var updatedAccessInfo = xSerializer.Serialize(ydAccessInfo);
                    dbHandler.Destinations.SaveDestinationAccessInfo(destinationId, updatedAccessInfo);
                }
            }
            return tokenInfo;
        }

        /// <summary>
        /// Same sequence as the other per-provider methods, applied to the Google Drive access-info
        /// type.
        /// </summary>
        private static LocalTokenInfo RefreshGoogleDriveToken(int destinationId, string accessInfo, ContextDatabaseHandler dbHandler)
        {
            LocalTokenInfo tokenInfo;
            using (var xSerializer = new XDataSerializer(true))
            {
                var driveAccessInfo = xSerializer.Load<DriveAccessInfo>(accessInfo);
                if (string.IsNullOrEmpty(driveAccessInfo.TokenInfo?.AccessToken))
                {
                    tokenInfo = null;
                }
                else
                {
                    // Calls the token-level overload of the same name with the stored token. The
                    // returned type must be assignable back to driveAccessInfo.TokenInfo for the
                    // save below.
                    var tknInfo = RefreshGoogleDriveToken(driveAccessInfo.TokenInfo);

                    tokenInfo = new LocalTokenInfo
                                {
                                    TokenType = "Bearer",
                                    AccessToken = tknInfo.AccessToken,
                                    CreatedAt = tknInfo.CreatedAt,
                                    ExpiresAt = tknInfo.ExpiresAt
                                };

                    driveAccessInfo.TokenInfo = tknInfo;
                    var updatedAccessInfo = xSerializer.Serialize(driveAccessInfo);
                    dbHandler.Destinations.SaveDestinationAccessInfo(destinationId, updatedAccessInfo);
                }
            }
            return tokenInfo;
        }

        /// <summary>
        /// Converts the stored Dropbox token into the business token type expected by
        /// DropboxAuthorization and refreshes it for a fixed application type. The Uid is passed
        /// through both ways so the stored token keeps its account identifier.
        /// </summary>
        public static DropboxTokenInfo RefreshDropboxToken(DropboxTokenInfo dropboxTokenInfo)
        {
            var info = DropboxAuthorization.RefreshToken(new DropboxBusinessTokenInfo(dropboxTokenInfo.AccessToken, dropboxTokenInfo.TokenType, dropboxTokenInfo.Uid, dropboxTokenInfo.RefreshToken, dropboxTokenInfo.ExpiresAt), ApplicationType.SQLBackupAndFtp);
            return new DropboxTokenInfo(info.AccessToken, info.TokenType, info.Uid, null, info.RefreshToken, info.ExpiresAt);
        }

        /// <summary>
        /// Same sequence as the other per-provider methods, with Dropbox access info.
        /// </summary>
        private static LocalTokenInfo RefreshDropboxToken(int destinationId, string accessInfo, ContextDatabaseHandler dbHandler)
        {
            LocalTokenInfo tokenInfo;
            using (var xSerializer = new XDataSerializer(true))
            {
                var dbAccessInfo = xSerializer.Load<DropboxAccessInfo>(accessInfo);
                if (string.IsNullOrEmpty(dbAccessInfo.TokenInfo?.AccessToken))
                {
                    tokenInfo = null;
                }
                else
                {
                    var tknInfo = RefreshDropboxToken(dbAccessInfo.TokenInfo);

                    tokenInfo = new LocalTokenInfo
                                {
                                    TokenType = tknInfo.TokenType,
                                    AccessToken = tknInfo.AccessToken,
                                    CreatedAt = DateTime.UtcNow,
                                    ExpiresAt = tknInfo.ExpiresAt
                                };

                    dbAccessInfo.TokenInfo = tknInfo;
                    var updatedAccessInfo = xSerializer.Serialize(dbAccessInfo);
                    dbHandler.Destinations.SaveDestinationAccessInfo(destinationId, updatedAccessInfo);
                }
            }
            return tokenInfo;
        }

        /// <summary>
        /// Instance entry point that uses the context handler held by this object.
        /// </summary>
        public LocalTokenInfo RefreshToken(DestinationId destinationId)
        {
            return RefreshToken(ServiceContext.Handler, destinationId);
        }


        /// <summary>
        /// Returns null in three cases: the destination has no stored type, its type is not an
        /// OAuth provider, or it has no access token. A non-null result means the refreshed token
        /// was already saved to the database.
        /// </summary>
        internal static LocalTokenInfo RefreshToken(ContextHandler contextHandler, DestinationId destinationId)
        {
            var logger = Log;
            logger.Debug($"{nameof(RefreshToken)}. Begin. DestinationId: \"{destinationId}\".");

            LocalTokenInfo tokenInfo;

            // The database handler lives for the whole lookup, refresh and save, and is disposed
            // before the result is logged.
            using (ContextDatabaseHandler dbHandler = new ContextDatabaseHandler(contextHandler))
            {
                var destType = dbHandler.Destinations.LoadDestinationType(destinationId.LocalId);
               
                // A missing type, for example an unknown local id, yields null without contacting
                // any provider.
                if (destType == null)
                {
                    tokenInfo = null;
                }
                else
                {
                    // The stored numeric type is cast to the enum. Values with no case below fall
                    // to the default branch and give null.
                    var destinationType = (DestinationType) destType.Value;
                    logger.Debug($"{nameof(RefreshToken)}. DestinationType: \"{destinationType}\".");
                    
                    switch (destinationType)
                    {
                        // These five types share one way of loading credentials: the raw
                        // access-info string by local id.
                        case DestinationType.Dropbox:
                        case DestinationType.GoogleDrive:
                        case DestinationType.OneDrive:
                        case DestinationType.Box:
                        case DestinationType.YandexDisk:
                            var accessInfo = dbHandler.Destinations.LoadDestinationAccessInfo(destinationId.LocalId);
                            switch (destinationType)
                            {
                                case DestinationType.Dropbox:
                                    tokenInfo = RefreshDropboxToken(destinationId.LocalId, accessInfo, dbHandler);
                                    break;

                                case DestinationType.GoogleDrive:
                                    tokenInfo = RefreshGoogleDriveToken(destinationId.LocalId, accessInfo, dbHandler);
                                    break;

                                case DestinationType.OneDrive:
                                    tokenInfo = RefreshOneDriveToken(destinationId.LocalId, accessInfo, dbHandler);
                                    break;

                                case DestinationType.Box:
                                    tokenInfo = RefreshBoxToken(destinationId.LocalId, accessInfo, dbHandler);
                                    break;

                                case DestinationType.YandexDisk:
                                    tokenInfo = RefreshYandexDiskToken(destinationId.LocalId, accessInfo, dbHandler);
                                    break;

                                default:
                                    tokenInfo = null;
                                    break;
                            }
                            break;

                        // This type is loaded as full DestinationDataInfo, because its refresh
                        // also needs the endpoint stored in the destination settings.
                        case DestinationType.OneDrive4Business:
                            tokenInfo = RefreshOneDriveForBusinessToken(dbHandler.Destinations.LoadDestinationDataInfo(destinationId), dbHandler);
                            break;

                        default:
                            tokenInfo = null;
                            break;
                    }
                }
            }
              
            // Logs the result through its string form, which may be empty when the result is null.
            logger.Debug($"{nameof(RefreshToken)}. Return: \"{tokenInfo}\".");
            return tokenInfo;
        }
        #endregion
    }
}
