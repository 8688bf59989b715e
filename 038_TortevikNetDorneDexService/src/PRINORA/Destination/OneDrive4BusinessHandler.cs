/*
 * Manages the OneDrive for Business backup destination: it loads and saves destination and
 * job-link settings through the context database, tests a destination, and runs the OAuth2
 * authorization and token-refresh steps against a tenant's SharePoint endpoint. Settings travel
 * between the client-facing contract types and stored serialized XML, with XDataSerializer
 * converting in both directions. The endpoint is stored in full URL form and shown to the client
 * as its short tenant part, via GetShortEndPoint and GetFullEndPoint. The authorization flow runs
 * in order: GetAuthUrl gives the sign-in URL, ConfirmAuth trades the returned code for tokens, and
 * UpdateTokenInfo later refreshes them. Every public operation logs its entry and result and
 * returns failures as an error ResponseInfo instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.Client.OneDrive4Business.Business;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth;
using Net.Tortevik.Client.OneDrive4Business.Business.Model;
using Net.Tortevik.DorneDex.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Job.Ext;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.OAuth2;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;

using ApiType = Net.Tortevik.Client.OneDrive4Business.Business.Model.OneDriveForBusinessServiceType;
using TokenInfo = PRINORA.Channel.Contract.DataContract.Destination.TokenInfo;
using DestinationTokenInfo = Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl.TokenInfo;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.OneDrive4Business.Business.Auth.Graph;
using Net.Tortevik.Client.OneDrive4Business.Business.Interaction;
using Net.Tortevik.DorneDex.Destination.OneDrive.Impl.Graph;
using Net.Tortevik.DorneDex.Destination.OneDrive4Business.Impl;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    /// <summary>
    /// The destination handler for OneDrive for Business. Each public method uses the same pattern:
    /// the result is assigned inside the return statement so the finally block can log it, and any
    /// exception is logged and wrapped in ResponseInfo.
    /// </summary>
    public class OneDrive4BusinessHandler : BaseDestinationHandler
    {
        /// <summary>
        /// The API used for new authorizations. GetAuthUrl and ConfirmAuth both pass it to
        /// GetAuthorization, so they always use the Graph authorization path.
        /// </summary>
        private const ApiType CurrentApiType = ApiType.Graph;

        public OneDrive4BusinessHandler(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        /// <summary>
        /// This is an expression-bodied property, so it asks LogManager for the logger on every
        /// access. The methods read it once into a local at their start.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds the client view of a stored destination and, when jobId is given, of its link to
        /// that job. With asNew set, DestinationId is left null, so a later save of this object
        /// allocates a fresh destination id.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(
            int? jobId,
            int destinationId,
            string tag,
            bool asNew = false)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDefaultDestinationSettings),
                jobId, destinationId);

            ResponseInfo<BaseJobDestintionInfo> result = null;

            try
            {
                using (var dbh = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var destId = new DestinationId(destinationId);
                    var destinationDataInfo = dbh.Destinations.LoadDestinationDataInfo(destId);

                    // An unknown destination id is not an error here. The caller gets the default
                    // settings instead.
                    if (destinationDataInfo == null)
                    {
                        log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".",
                            nameof(LoadDestinationSettings),
                            destinationId);

                        // ReSharper disable once returnDirectly
                        return result = LoadDefaultDestinationSettings(jobId, tag);
                    }

                    // JobId may be null, meaning the destination is being viewed outside any job.
                    var jobDestinationOneDrive4BusinessInfo = new JobDestinationOneDrive4BusinessInfo { JobId = jobId, DestinationId = asNew ? (int?)null : destinationId };

                    using (
                       
                        var serializer = new XDataSerializer(true))
                    {
                        var destinationInfo =
                            serializer.ReadDestination(destinationDataInfo) as OneDrive4BusinessConfiguration;

                        // The stored settings must deserialize to the OneDrive for Business
                        // configuration type. Any other type is reported to the caller as an error
                        // response.
                        if (destinationInfo == null)
                        {
                            throw new InvalidOperationException(
                                "Can't read the instance of OneDrive4BusinessConfiguration type.");
                        }

                        var accessInfo = destinationInfo.AccessInfo as OneDrive4BusinessAccessInfo;

                        // Without stored access info, the token part stays null and the client
                        // sees the destination as not authorized. The token fields are copied
                        // through null-propagation, so a missing TokenInfo gives null tokens
                        // rather than an exception.
                        if (accessInfo != null)
                        {
                            jobDestinationOneDrive4BusinessInfo.OneDrive4BusinessAccessInfo =
                                new TokenInfo
                                {
                                    AccessToken = accessInfo.TokenInfo?.AccessToken,
                                    RefreshToken =
                                        accessInfo.TokenInfo?.RefreshToken,
                                    ExpiresAt = accessInfo.TokenInfo?.ExpiresAt,
                                    DislayName = destinationInfo.Name,
                                    ApiServiceType = (byte)accessInfo.ApiType,
                                };
                        }

                        jobDestinationOneDrive4BusinessInfo.OneDriveForBusinessSettings =
                            new OneDriveForBusinessSettingsInfo
                            {
                                EndPoint =
                                    GetShortEndPoint(destinationInfo.EndPoint),
                            };

                        // With no job, there is no job link to read, so the default per-job
                        // settings are supplied.
                        if (jobId == null)
                        {
                            jobDestinationOneDrive4BusinessInfo.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                        }
                        else
                        {
                            var jobLink = dbh.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), destId).FirstOrDefault();

                            // A missing link is only logged. JobDestinationSettings then stays
                            // unset in the returned object.
                            if (jobLink == null)
                            {
                                log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".",
                                    nameof(LoadDestinationSettings), jobId,
                                    destinationId);
                            }
                            else
                            {
                                // The link's configuration is deserialized and mapped field by
                                // field into the contract type. The retention and backup-type
                                // parts are converted with ToDesktopData.
                                var jobDestinationSettings =
                                    serializer.Load<OneDrive4BusinessJobDestinationInfo>(jobLink.Configuration);

                                jobDestinationOneDrive4BusinessInfo.JobDestinationSettings = new JobDestinationSettings
                                {
                                    BackupTypes = jobDestinationSettings.BackupTypes.ToDesktopData(),
                                    IncKeepInfo = jobDestinationSettings.IncKeepInfo.ToDesktopData(),
                                    KeepInfo = jobDestinationSettings.KeepInfo.ToDesktopData(),
                                    GfsKeepInfo = jobDestinationSettings.GfsKeepInfo.ToDesktopData(),
                                    JobDestinationType = jobDestinationSettings.JobDestinationType,
                                    Path = jobDestinationSettings.Path,
                                    ErrorOnFileValidation =
                                        jobDestinationSettings.VerificationAfterUploading.ErrorOnFileValidation,
                                    UseCleanupScanMode = jobDestinationSettings.UseCleanupScanMode,
                                    SearchInSubfolders = jobDestinationSettings.SearchInSubfolders,

                                    IsUploadSpeedLimitEnabled =
                                        jobDestinationSettings.IsUploadSpeedLimitEnabled,
                                    MaxUploadSpeedKilobytesPerSecond =
                                        jobDestinationSettings.MaxUploadSpeedKilobytesPerSecond
                                };
                            }


                        }

                        // This runs after all fields are filled, because it compares the finished
                        // object with the default settings.
                        jobDestinationOneDrive4BusinessInfo.IsDefaultAdvancedSetting =
                            DefaultOneDrive4BusinessSetting.IsDefaultSettings(jobDestinationOneDrive4BusinessInfo);

                        return result = new ResponseInfo<BaseJobDestintionInfo>(jobDestinationOneDrive4BusinessInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(LoadDestinationSettings));

                return result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }
            finally
            {
                log.Debug("{0}. Return: \"{1}\".", nameof(LoadDestinationSettings), result);
            }
        }

        /// <summary>
        /// Returns the built-in default settings. The jobId and tag arguments are only logged or
        /// not used at all.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(
            int? jobId,
            string tag)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(LoadDefaultDestinationSettings), jobId);

            ResponseInfo<BaseJobDestintionInfo> result = null;

            try
            {
                log.Debug("{0}. Loading the default destination settings...", nameof(LoadDefaultDestinationSettings));

                return result = new ResponseInfo<BaseJobDestintionInfo>(DefaultOneDrive4BusinessSetting.CreateDefaultSettings());
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(LoadDefaultDestinationSettings));

                return result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }
            finally
            {
                log.Debug("{0}. Return: \"{1}\".", nameof(LoadDefaultDestinationSettings), result);
            }
        }

        /// <summary>
        /// Writes the destination record and its job link, then returns a short summary of both.
        /// The argument must be a JobDestinationOneDrive4BusinessInfo, or the cast throws and an
        /// error response is returned. The save also needs a JobId.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(
            BaseJobDestintionInfo jobDestintionInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", nameof(DoSaveDestinationSettings), jobDestintionInfo);

            ResponseInfo<JobLinkDestinationShortInfo> result = null;

            try
            {
                var info = (JobDestinationOneDrive4BusinessInfo)jobDestintionInfo;

                using (var dbh = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // A null DestinationId means a new destination, and it gets the next free id.
                    // The addition binds before the null-coalescing operators, so a stored maximum
                    // LocalId of 7 gives 8, and an empty table gives null and then 1.
                    int destinationId = info.DestinationId ??
                                        dbh.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1;

                    var destinationDataInfo = dbh.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));

                    using (var serializer = new XDataSerializer(true))
                    {
                        // Only the endpoint is stored in the destination settings, expanded back
                        // to its full URL form.
                        var destinationSerialized = serializer.Serialize(new OneDrive4BusinessConfiguration
                        {
                            EndPoint =
                                GetFullEndPoint(info.OneDriveForBusinessSettings.EndPoint)
                        });

                        OneDrive4BusinessAccessInfo accessInfoSerialized;

                        // A new destination takes its access info straight from the tokens the
                        // client sent.
                        if (destinationDataInfo == null)
                        {
                            accessInfoSerialized = info.ToService();
                        }
                        else
                        {
                            var accessInfoOld = serializer.Load<OneDrive4BusinessAccessInfo>(destinationDataInfo.AccessInfo);

                            // With no new tokens from the client, the existing authorization is
                            // kept unchanged.
                            if (info.OneDrive4BusinessAccessInfo == null)
                            {
                                accessInfoSerialized = accessInfoOld;
                            }
                            else
                            {
                                // New tokens for an existing destination mean a re-authorized
                                // account. The old job link is removed, and the destination is
                                // saved under a newly allocated id instead of overwriting the old
                                // record.
                                if (info != null)
                                {
                                    dbh.Jobs.DeleteJobDestination(new JobId(info.JobId.Value), new DestinationId(info.DestinationId.Value));
                                }

                                destinationId = dbh.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1;

                                accessInfoSerialized = info.ToService();
                            }
                        }

                        var accessInfo = serializer.Serialize(accessInfoSerialized);

                        // The name comes from the token's display name and falls back to the
                        // stored name. The version is one more than the previously loaded record's
                        // version, or 1 for a new destination. This is true even when a new id was
                        // just allocated above.
                        dbh.Destinations.SaveDestination(new DestinationDataInfo
                        {
                            AccessInfo = accessInfo,
                            DestinationId = new DestinationId(destinationId),
                            DestinationName = info.OneDrive4BusinessAccessInfo?.DislayName ?? destinationDataInfo?.DestinationName,
                            DestinationType = (short)DestinationType.OneDrive4Business,
                            DestinationSettings = destinationSerialized,
                            DestinationVersion = destinationDataInfo != null ? destinationDataInfo.DestinationVersion + 1 : 1,
                        });

                        var jobLinkConfigurationSerialized =
                            serializer.Serialize(info.ToJobDestinationService());

                        // The link is saved against the final destinationId, which may be the
                        // newly allocated one. Its position comes from the argument's Ord.
                        dbh.Jobs.SaveJobDestination(new DestinationId(destinationId), new JobId(info.JobId.Value),
                            jobLinkConfigurationSerialized, jobDestintionInfo.Ord);

                        // The summary repeats the name fallback used for the saved record. It
                        // marks the link as emergency when the job destination type is Emergency.
                        var res = new JobLinkDestinationShortInfo
                        {
                            Destination = new DestinationShortInfo
                            {
                                Name = info.OneDrive4BusinessAccessInfo?.DislayName ?? destinationDataInfo?.DestinationName,
                                Id = destinationId,
                                DestinationType = DestinationType.OneDrive4Business
                            },
                            JobDestination = new JobDestinationShortInfo
                            {
                                Path = info.JobDestinationSettings.Path,
                                IsEmergency =
                                    info.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency
                            }
                        };

                        return result = new ResponseInfo<JobLinkDestinationShortInfo>(res);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoSaveDestinationSettings));

                return result = new ResponseInfo<JobLinkDestinationShortInfo>(ex);
            }
            finally
            {
                log.Debug("{0}. Return: \"{1}\".", nameof(DoSaveDestinationSettings), result);
            }
        }

        /// <summary>
        /// Builds a temporary destination from the submitted settings without saving it, and runs
        /// the shared test on it. The access info comes from one of two sources: tokens the client
        /// supplied, or, failing that, the access info stored for DestinationId.
        /// </summary>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo,
            Dictionary<string, string> parameters)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", nameof(DoTestDestination), jobDestinationInfo);

            ResponseInfo<TestResultInfo> result = null;

            try
            {
                var info = (JobDestinationOneDrive4BusinessInfo)jobDestinationInfo;

                using (var serializer = new XDataSerializer(true))
                {
                    string accessInfoSerialized;

                    // Client tokens are wrapped as a Bearer token stamped with the current local
                    // time. The API type is taken from the byte sent by the client.
                    if (info.OneDrive4BusinessAccessInfo != null)
                    {
                        OneDrive4BusinessAccessInfo accessInfo = new OneDrive4BusinessAccessInfo();
                        accessInfo.TokenInfo = new DestinationTokenInfo
                        {
                            TokenType = "Bearer",
                            AccessToken = info.OneDrive4BusinessAccessInfo.AccessToken,
                            RefreshToken = info.OneDrive4BusinessAccessInfo.RefreshToken,
                            ExpiresAt = info.OneDrive4BusinessAccessInfo.ExpiresAt,
                            CreatedAt = DateTime.Now
                        };
                        accessInfo.SingleToken = false;
                        accessInfo.ApiType =
                            (OneDriveForBusinessServiceType)info.OneDrive4BusinessAccessInfo.ApiServiceType;

                        accessInfoSerialized = serializer.Serialize(accessInfo);
                    }
                    else if (info.DestinationId != null)
                    {
                        // Only the serialized access info is read here; the stored endpoint is not
                        // used, and the submitted one is used instead. A missing record gives null
                        // through the null-conditional operator.
                        using (var dbh = new ContextDatabaseHandler(ServiceContext.Handler))
                        {
                            accessInfoSerialized = dbh.Destinations
                                .LoadDestinationDataInfo(new DestinationId(info.DestinationId.Value))?.AccessInfo;
                        }
                    }
                    else
                    {
                        accessInfoSerialized = null;
                    }

                    // No tokens and no stored authorization means the test cannot connect, so it
                    // fails early with this message.
                    if (accessInfoSerialized == null)
                    {
                        throw new InvalidOperationException("The destination must be authorized.");
                    }

                    string destinationSettingsSerialized =
                        serializer.Serialize(new OneDrive4BusinessConfiguration
                        {
                            EndPoint =
                                GetFullEndPoint(info.OneDriveForBusinessSettings.EndPoint)
                        });

                    // DestinationId stays null for a destination that has not been saved yet. The
                    // name is built from the type and the job path, for example
                    // "OneDrive4Business: /Backups".
                    var destinationDataInfo = new DestinationDataInfo
                    {
                        DestinationId = info.DestinationId != null
                            ? new DestinationId(info.DestinationId.Value)
                            : null,
                        AccessInfo = accessInfoSerialized,
                        DestinationType = (short)DestinationType.OneDrive4Business,
                        DestinationSettings = destinationSettingsSerialized,

                        DestinationName =
                            $"{DestinationType.OneDrive4Business}: {info.JobDestinationSettings.Path}"
                    };

                    var destinationConfiguration = destinationDataInfo.ToConfiguration(serializer);

                    // A configuration name supplied by the client overrides the generated name.
                    destinationConfiguration.Name = info.ConfigurationName ?? destinationConfiguration.Name;

                    return result = RunTest(parameters, info, destinationConfiguration);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DoTestDestination));

                return result = new ResponseInfo<TestResultInfo>(ex);
            }
            finally
            {
                log.Debug("{0}. Return: \"{1}\".", nameof(DoTestDestination), result);
            }
        }

        /// <summary>
        /// Refreshes the token through the local OAuth2 handler, then calls the drive once with the
        /// new token to read the owner's display name. The returned TokenInfo keeps the caller's
        /// API service type.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            var log = Log;
            log.Debug("{0}. Begin. TokenInfo: \"{1}\"; EndPoint: \"{2}\".", nameof(UpdateTokenInfo),
                tokenInfo, endPoint);

            ResponseInfo<TokenInfo> result = null;

            try
            {
                var newToken = OAuth2LocalHandler.RefreshOneDriveForBusinessToken(new DestinationTokenInfo
                {
                    AccessToken = tokenInfo.AccessToken,
                    RefreshToken = tokenInfo.RefreshToken,
                    ExpiresAt = tokenInfo.ExpiresAt,
                    TokenType = "Bearer"
                }, GetFullEndPoint(endPoint), (ApiType)tokenInfo.ApiServiceType);

                // The authenticator lambda ignores its argument and always returns the freshly
                // refreshed token.
                var cli = new OneDrive4BusinessClient(new DriveAuthenticator(b => newToken), GetFullEndPoint(endPoint));
                var req = new DriveInfoRequest();

                var resp = req.Execute(cli);

                return result = new ResponseInfo<TokenInfo>(
                    new TokenInfo
                    {
                        AccessToken = newToken.AccessToken,
                        RefreshToken = newToken.RefreshToken,
                        ExpiresAt = newToken.ExpiresAt,
                        DislayName = resp.Data?.Owner?.User?.DisplayName,
                        ApiServiceType = tokenInfo.ApiServiceType
                    });
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(UpdateTokenInfo));

                return result = new ResponseInfo<TokenInfo>(ex);
            }
            finally
            {
                log.Debug("{0}. Return: \"{1}\".", nameof(UpdateTokenInfo), result);
            }
        }

        /// <summary>
        /// This handler needs an endpoint to refresh tokens, so the overload without one always
        /// throws. The caller never gets an error response from it.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo)
        {
            throw new InvalidOperationException("Use the overloaded GetAuthUrl method with endPoint argument.");
        }

        /// <summary>
        /// Strips the scheme and the "-my.sharepoint.com" suffix to leave the tenant name. The
        /// endpoint must not be null.
        /// </summary>
        private string GetShortEndPoint(string endpoint)
        {
            return endpoint.Replace("https://", string.Empty).Replace("-my.sharepoint.com", string.Empty);
        }

        private string GetFullEndPoint(string endpoint)
        {
            return !endpoint.Contains("-my.sharepoint.com") ? "https://" + endpoint + "-my.sharepoint.com" : endpoint;
        }

        /// <summary>
        /// Returns the sign-in URL for the tenant. The endpoint may be given in short or full form,
        /// because it is expanded to the full form first.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            var log = Log;
            log.Debug("{0}. Begin. EndPoint: \"{1}\".", nameof(GetAuthUrl), endPoint);

            ResponseInfo<string> result = null;

            try
            {
                // A null endpoint is rejected explicitly here. Without this check, it would fail
                // inside GetFullEndPoint with a less clear exception.
                if (endPoint == null)
                {
                    throw new ArgumentNullException(nameof(endPoint));
                }

                endPoint = GetFullEndPoint(endPoint);

                return result = new ResponseInfo<string>(GetAuthorization(endPoint, CurrentApiType).GetAuthorizationUri().AbsoluteUri);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(GetAuthUrl));

                return result = new ResponseInfo<string>(ex);
            }
            finally
            {
                log.Debug("{0}. Return: \"{1}\".", nameof(GetAuthUrl), result);
            }
        }

        /// <summary>
        /// Exchanges the authorization code for tokens and opens a connection with them to read the
        /// account's display name. Any failure along the way is returned as an error response.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            var log = Log;
            // Only the code's length is logged, not the code itself.
            log.Debug("{0}. Begin. Code.Length: \"{1}\"; EndPoint: \"{2}\".", nameof(ConfirmAuth), code?.Length,
                endPoint);

            ResponseInfo<TokenInfo> result = null;

            try
            {
                endPoint = GetFullEndPoint(endPoint);

                var res = GetAuthorization(endPoint, CurrentApiType).ConfirmAuthorization(code);

                // Success requires response data with an empty Error field. Anything else falls
                // through to the exception below.
                if (res?.Data != null && string.IsNullOrEmpty(res.Data.Error))
                {

                    var t = new DestinationTokenInfo
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        AccessToken = res.Data.AccessToken,
                        RefreshToken = res.Data.RefreshToken,
                        CreatedAt = res.Data.CreatedAt,
                        ExpiresAt = res.Data.ExpiresAt,
                        TokenType = "Bearer",
                    };

                    // The access info records CurrentApiType, so later refreshes and tests use the
                    // same API that issued the tokens.
                    var accessInfo = new OneDrive4BusinessAccessInfo(t) { ApiType = CurrentApiType };

                    var conf = new OneDrive4BusinessConfiguration { AccessInfo = accessInfo };

                    // The destination is disposed by the using block, after the display name has
                    // been read through the open connection.
                    using (var dest = new OneDrive4BusinessDestination(conf))
                    {
                        dest.Connection.Open(true, true);
                    
                        return result = new ResponseInfo<TokenInfo>(
                            new TokenInfo
                            {
                                AccessToken = t.AccessToken,
                                RefreshToken = t.RefreshToken,
                                ExpiresAt = t.ExpiresAt,
                                DislayName = new OneDriveGraphFileHandler(dest, OneDriveEditionType.Business).GetDisplayName(),
                                ApiServiceType = (byte)accessInfo.ApiType
                            });
                    }
                }

                // The error is built from the provider's error code and description. Either part
                // can be empty when the response or its data is null.
                throw new InvalidOperationException(res?.Data?.Error + ": " + res?.Data?.ErrorDescription);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(ConfirmAuth));

                return result = new ResponseInfo<TokenInfo>(ex);
            }
            finally
            {
                log.Debug("{0}. Return: \"{1}\".", nameof(ConfirmAuth), result);
            }
        }

        /// <summary>
        /// Authorization needs a tenant endpoint, so the overloads without one always throw instead
        /// of returning an error response.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl()
        {
            throw new InvalidOperationException("Use the overloaded GetAuthUrl method with endPoint argument.");
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            throw new InvalidOperationException("Use the overloaded ConfirmAuth method with endPoint argument.");
        }

        /// <summary>
        /// Chooses the authorization implementation by API type. The default enum value gets
        /// DriveAuthorization, values above it up to Graph get the Graph implementation, and any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static IDriveAuthorization GetAuthorization(string endPoint, ApiType apiType)
        {
            var authData = new PrinoraAuthDataOneDrive4Business(endPoint, apiType);

            if (apiType == default(ApiType))
            {
                return new DriveAuthorization(authData);
            }

            if (apiType > default(ApiType) && apiType <= ApiType.Graph)
            {
                return new DriveGraphAuthorization(authData, apiType);
            }

            throw new ArgumentOutOfRangeException(nameof(GetAuthorization), apiType, null);
        }
    }
}
