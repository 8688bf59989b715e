using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using PRINORA.Channel.Contract;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.GoogleDrive.Business;
using Net.Tortevik.Client.GoogleDrive.Business.Auth;
using Net.Tortevik.Client.GoogleDrive.Business.Interaction;
using DorneDex.Destination.GoogleDrive.Impl;
using Tortevik.Net.DorneDex.Service.OAuth2;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using ToDesktopData = PRINORA.Channel.Contract.DataContract.Destination.JobDestinationSettings;
using TokenInfo = PRINORA.Channel.Contract.DataContract.Destination.TokenInfo;
using DriveTokenInfo = DorneDex.Destination.GoogleDrive.Impl.TokenInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    /// <summary>
    /// Handles settings for the Google Drive destination: loading, defaults, saving, testing, the
    /// sign-in flow (Google's OAuth 2 code flow with the current application, token version 3) and
    /// the renewal of a token. Written after the other destination handlers here; no file held it.
    /// </summary>
    public class GoogleDriveHandler : BaseDestinationHandler
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public GoogleDriveHandler(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);

            ResponseInfo<BaseJobDestintionInfo> result;

            try
            {
                using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var destinationDataInfo = dbHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));

                    if (destinationDataInfo == null)
                    {
                        Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", nameof(LoadDestinationSettings), destinationId);

                        // When the destination is unknown, the defaults are returned instead of an
                        // error.
                        result = LoadDefaultDestinationSettings(jobId, tag);
                    }
                    else
                    {
                        var destinationGoogleDrive = new JobDestinationGoogleDriveInfo
                            {
                                JobId = jobId,
                                DestinationId = asNew ? (int?)null : destinationId
                            };

                        using (var dataSerializer = new XDataSerializer(true))
                        {
                            // Stored data of any other configuration type is treated as an error
                            // rather than falling back to defaults.
                            if (dataSerializer.ReadDestination(destinationDataInfo) is DriveConfiguration destinationItem)
                            {
                                // If the stored access info is not DriveAccessInfo,
                                // GoogleDriveAccessInfo stays null, and a later save will then keep
                                // whatever access info is stored.
                                if (destinationItem.AccessInfo is DriveAccessInfo destinationDriveInfo)
                                {
                                    destinationGoogleDrive.GoogleDriveAccessInfo = new TokenInfo
                                        {
                                            AccessToken = destinationDriveInfo.TokenInfo?.AccessToken,
                                            RefreshToken = destinationDriveInfo.TokenInfo?.RefreshToken,
                                            ExpiresAt = destinationDriveInfo.TokenInfo?.ExpiresAt,
                                            Version = destinationDriveInfo.TokenInfo?.Version ?? 0,
                                            DislayName = destinationItem.Name
                                        };
                                }

                                // With no job there is no job link to read, so the job-level
                                // settings start from the defaults.
                                if (jobId == null)
                                {
                                    destinationGoogleDrive.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                                }
                                else
                                {
                                    var jobDestinationDataInfo =
                                        dbHandler.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), new DestinationId(destinationId)).FirstOrDefault
                                            ();

                                    // A missing link is only logged, and JobDestinationSettings is
                                    // left unset in the result.
                                    if (jobDestinationDataInfo == null)
                                    {
                                        Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);
                                    }
                                    else
                                    {
                                        var jobDestItem = dataSerializer.Load
                                            <DriveJobDestinationInfo>(jobDestinationDataInfo.Configuration);

                                        destinationGoogleDrive.JobDestinationSettings = new ToDesktopData
                                            {
                                                BackupTypes = jobDestItem.BackupTypes.ToDesktopData(),
                                                IncKeepInfo = jobDestItem.IncKeepInfo.ToDesktopData(),
                                                KeepInfo = jobDestItem.KeepInfo.ToDesktopData(),
                                                GfsKeepInfo = jobDestItem.GfsKeepInfo.ToDesktopData(),
                                                JobDestinationType = jobDestItem.JobDestinationType,
                                                Path = jobDestItem.Path,
                                                ErrorOnFileValidation = jobDestItem.VerificationAfterUploading.ErrorOnFileValidation,
                                                UseCleanupScanMode = jobDestItem.UseCleanupScanMode,
                                                SearchInSubfolders = jobDestItem.SearchInSubfolders,
                                                IsUploadSpeedLimitEnabled = jobDestItem.IsUploadSpeedLimitEnabled,
                                                MaxUploadSpeedKilobytesPerSecond = jobDestItem.MaxUploadSpeedKilobytesPerSecond
                                            };
                                    }
                                }
                            }
                            else
                            {
                                throw new InvalidOperationException("Can't read the instance of DriveConfiguration type.");
                            }

                            // This is worked out after all fields are filled, because the check
                            // compares the finished object with the defaults.
                            destinationGoogleDrive.IsDefaultAdvancedSetting = DefaultGoogleDriveSetting.IsDefaultSettings(destinationGoogleDrive);
                            result = new ResponseInfo<BaseJobDestintionInfo>(destinationGoogleDrive);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is returned inside the response and never thrown to the caller.
                // The same holds for the other entry points below.
                Log.Error(ex, nameof(LoadDestinationSettings));
                result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDestinationSettings), result);

            return result;
        }

        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(LoadDefaultDestinationSettings), jobId);

            ResponseInfo<BaseJobDestintionInfo> result;

            try
            {
                result = new ResponseInfo<BaseJobDestintionInfo>(DefaultGoogleDriveSetting.CreateDefaultSettings());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadDefaultDestinationSettings));
                result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDefaultDestinationSettings), result);

            return result;
        }

        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
        {
            Log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", nameof(DoSaveDestinationSettings), jobDestintionInfo);

            ResponseInfo<JobLinkDestinationShortInfo> result;

            try
            {
                var jobDestinationGoogleDrive = (JobDestinationGoogleDriveInfo)jobDestintionInfo;

                using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // A new destination takes the next local id after the current maximum, so the
                    // first one ever saved gets 1 (0 + 1), and with a maximum of 7 the next is 8.
                    var destId = jobDestinationGoogleDrive.DestinationId
                                 ?? (dbHandler.Destinations.GetMaxDestinationId()?.LocalId ?? 0) + 1;

                    var destinationDataInfo = dbHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destId));

                    using (var dataSerializer = new XDataSerializer(true))
                    {
                        // The destination settings are always an empty DriveConfiguration. Everything
                        // that differs between destinations lives in AccessInfo.
                        var destinationItemSerialize = dataSerializer.Serialize(new DriveConfiguration(), null);
                        string destinationParam;

                        // The id is new or was not found, so there is nothing stored to reuse and
                        // the access info comes only from the request.
                        if (destinationDataInfo == null)
                        {
                            destinationParam = dataSerializer.Serialize((jobDestinationGoogleDrive.ToService()), null);
                        }
                        else
                        {
                            var destinationDriveParam =
                                dataSerializer.Load<DriveAccessInfo>(destinationDataInfo.AccessInfo);

                            // No token info in the request means only the job side changed, so the
                            // stored access info is written back as it is and the account stays
                            // the same.
                            if (jobDestinationGoogleDrive.GoogleDriveAccessInfo == null)
                            {
                                // job data sync
                                destinationParam = dataSerializer.Serialize(destinationDriveParam, null);
                            }
                            else
                            {
                                if (jobDestinationGoogleDrive.DestinationId != null && jobDestinationGoogleDrive.JobId != null)
                                {
                                    dbHandler.Jobs.DeleteJobDestination(new JobId(jobDestinationGoogleDrive.JobId.Value), new DestinationId(jobDestinationGoogleDrive.DestinationId.Value));
                                }

                                // New tokens mean a different account, so the settings are stored
                                // under a fresh id rather than overwriting the old row. The old
                                // job link is removed first so that the job does not keep pointing
                                // at both destinations.
                                destId = (dbHandler.Destinations.GetMaxDestinationId()?.LocalId ?? 0) + 1;

                                destinationParam = dataSerializer.Serialize(jobDestinationGoogleDrive.ToService(), null);
                            }
                        }

                        dbHandler.Destinations.SaveDestination(new DestinationDataInfo
                            {
                                AccessInfo = destinationParam,
                                DestinationId = new DestinationId(destId),
                                DestinationType =
                                    (short)
                                    DestinationType.
                                    GoogleDrive,
                                DestinationSettings = destinationItemSerialize,
                                DestinationName =
                                    jobDestinationGoogleDrive.GoogleDriveAccessInfo?.DislayName ??
                                    destinationDataInfo?.DestinationName,
                                DestinationVersion =
                                    (destinationDataInfo?.DestinationVersion ?? 0) + 1
                            });

                        var destinationString = dataSerializer.Serialize(
                            jobDestinationGoogleDrive.ToJobDestinationService(), null);

                        // JobId is read with .Value without a check, so saving with a null JobId
                        // throws. The catch below turns that into an error response.
                        dbHandler.Jobs.SaveJobDestination(new DestinationId(destId), new JobId(jobDestinationGoogleDrive.JobId.Value), destinationString, jobDestintionInfo.Ord);

                        result = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo
                            {
                                Destination =
                                    new DestinationShortInfo
                                        {
                                            Name =
                                                jobDestinationGoogleDrive.GoogleDriveAccessInfo?.DislayName ??
                                                destinationDataInfo?.DestinationName,
                                            Id = destId,
                                            DestinationType = DestinationType.GoogleDrive
                                        },
                                JobDestination = new JobDestinationShortInfo
                                    {
                                        Path = jobDestinationGoogleDrive.JobDestinationSettings.Path,
                                        IsEmergency = jobDestinationGoogleDrive.JobDestinationSettings.JobDestinationType ==
                                                      global::PRINORA.Channel.Contract.DataContract.Destination.JobDestinationType.Emergency
                                    }
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DoSaveDestinationSettings));
                result = new ResponseInfo<JobLinkDestinationShortInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoSaveDestinationSettings), result);

            return result;
        }

        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
        {
            Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", nameof(DoTestDestination), jobDestinationInfo);

            ResponseInfo<TestResultInfo> result;

            try
            {
                var jobDestinationGoogleDrive = (JobDestinationGoogleDriveInfo)jobDestinationInfo;
                global::Net.Tortevik.DorneDex.Destination.Core.IConfiguration destInfo;

                using (var dataSerializer = new XDataSerializer(true))
                {
                    var jobDestinationItemSerialize =
                        dataSerializer.Serialize(new DriveConfiguration(), null);

                    string destinationParam;

                    // Tokens that arrive with the request take priority over stored ones, so a
                    // freshly authorized account can be tested before it is saved (ToService sets
                    // CreatedAt to now and keeps the token's version).
                    if (jobDestinationGoogleDrive.GoogleDriveAccessInfo != null)
                    {
                        destinationParam = dataSerializer.Serialize(jobDestinationGoogleDrive.ToService(), null);
                    }
                    else
                    {
                        // Without new tokens, a test can only use what is stored for an existing
                        // destination. A missing id or a missing row both end up null and are
                        // rejected below.
                        if (jobDestinationGoogleDrive.DestinationId != null)
                        {
                            using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                            {
                                destinationParam = dbHandler.Destinations.LoadDestinationDataInfo(new DestinationId(jobDestinationGoogleDrive.DestinationId.Value))?.AccessInfo;
                            }
                        }
                        else
                        {
                            destinationParam = null;
                        }
                    }

                    if (destinationParam == null)
                    {
                        throw new InvalidOperationException("The destination must be authorized.");
                    }

                    destInfo = new DestinationDataInfo
                        {
                            DestinationId = jobDestinationGoogleDrive.DestinationId != null ? new DestinationId(jobDestinationGoogleDrive.DestinationId.Value) : null,
                            AccessInfo = destinationParam,
                            DestinationType = (short)DestinationType.GoogleDrive,
                            DestinationSettings = jobDestinationItemSerialize,
                            DestinationName = $"{DestinationType.GoogleDrive}: {jobDestinationGoogleDrive.JobDestinationSettings.Path}"
                        }.ToConfiguration(dataSerializer);
                }

                // A configuration name from the caller replaces the generated "GoogleDrive: path"
                // name. When it is null, the generated name is kept.
                destInfo.Name = jobDestinationGoogleDrive.ConfigurationName ?? destInfo.Name;

                result = RunTest(parameters, jobDestinationGoogleDrive, destInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DoTestDestination));
                result = new ResponseInfo<TestResultInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoTestDestination), result);

            return result;
        }

        /// <summary>
        /// Renews the access token from the refresh token with the sign-in data of the token's
        /// version, then reads the account's name with the new token (which also proves it works).
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo)
        {
            Log.Debug("{0}. Begin. TokenInfo: \"{1}\".", nameof(UpdateTokenInfo), tokenInfo);

            ResponseInfo<TokenInfo> result;

            try
            {
                var renewed = OAuth2LocalHandler.RefreshGoogleDriveToken(new DriveTokenInfo
                    {
                        AccessToken = tokenInfo.AccessToken,
                        RefreshToken = tokenInfo.RefreshToken,
                        ExpiresAt = tokenInfo.ExpiresAt,
                        TokenType = "Bearer",
                        Version = tokenInfo.Version
                    });

                result = new ResponseInfo<TokenInfo>(ToTokenInfo(renewed.AccessToken, renewed.TokenType, renewed.RefreshToken, renewed.ExpiresAt, renewed.Version));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(UpdateTokenInfo));
                result = new ResponseInfo<TokenInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(UpdateTokenInfo), result);

            return result;
        }

        /// <summary>
        /// The endpoint is ignored: Google has one token endpoint.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            return UpdateTokenInfo(tokenInfo);
        }

        public override ResponseInfo<string> GetAuthUrl()
        {
            Log.Debug($"{nameof(GetAuthUrl)}. Begin.");

            ResponseInfo<string> result;

            try
            {
                var authorization = new DriveAuthorization(PrinoraAuthDataGoogleFactory.CreateGoogleAuthData(CurrentTokenVersion));

                // No state is passed: the code comes back to the application's own return address.
                var requestUri = authorization.GetAuthorizationUri(string.Empty);

                result = new ResponseInfo<string>(requestUri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAuthUrl));
                result = new ResponseInfo<string>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetAuthUrl), result);

            return result;
        }

        /// <summary>
        /// The endpoint is ignored, and the link always comes from the current application's data.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            return GetAuthUrl();
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            // Only the length of the code is logged, so the code itself never reaches the log.
            Log.Debug("{0}. Begin. Code.Length: \"{1}\".", nameof(ConfirmAuth), code?.Length);

            ResponseInfo<TokenInfo> result;

            try
            {
                var authorization = new DriveAuthorization(PrinoraAuthDataGoogleFactory.CreateGoogleAuthData(CurrentTokenVersion));

                var token = authorization.ConfirmAuthorization(code).Data;

                result = new ResponseInfo<TokenInfo>(ToTokenInfo(token.AccessToken, token.TokenType, token.RefreshToken, token.ExpiresAt, CurrentTokenVersion));
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ConfirmAuth));
                result = new ResponseInfo<TokenInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(ConfirmAuth), result);

            return result;
        }

        /// <summary>
        /// The endpoint is ignored, and the exchange always uses the current application's data.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            return ConfirmAuth(code);
        }

        /// <summary>
        /// Version of the tokens this handler asks for (2 and 3 share the newer application; an
        /// unset version of a stored token reads as 3 too).
        /// </summary>
        private const int CurrentTokenVersion = 3;

        /// <summary>
        /// The token for the desktop app, named after the drive's owner as the service gives it.
        /// </summary>
        private static TokenInfo ToTokenInfo(string accessToken, string tokenType, string refreshToken, DateTime? expiresAt, int version)
        {
            var token = new DriveTokenInfo
                {
                    AccessToken = accessToken,
                    TokenType = string.IsNullOrEmpty(tokenType) ? "Bearer" : tokenType
                };

            var client = new DriveClient(new ServiceAuthenticator(_ => token, x => new OAuth2HeaderAuthenticator(x)));
            var about = client.Execute(new DriveAboutRequest()).Data;

            return new TokenInfo
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                    ExpiresAt = expiresAt,
                    Version = version,
                    DislayName = about?.Name?.Trim()
                };
        }
    }
}
