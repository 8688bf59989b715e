/*
 * Manages Yandex Disk backup destinations. It reads stored destination records and
 * job-to-destination links from the context database, deserializes them and turns them into client
 * DTOs. It writes DTOs back as a destination record plus a job link, builds a configuration from a
 * DTO to run a connection test, and carries out the OAuth authorization-code exchange that
 * produces tokens and a display name. Every public operation opens its own ContextDatabaseHandler
 * and XDataSerializer in using blocks, logs on entry and exit, and reports failures as a
 * ResponseInfo built from the caught exception. The UpdateTokenInfo overloads are the exception:
 * they throw instead of returning.
 */
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using PRINORA.Channel.Contract;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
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
using Net.Tortevik.Client.YandexDisk;
using Net.Tortevik.Client.YandexDisk.Business.Auth;
using Net.Tortevik.Client.YandexDisk.Business.Interaction;
using Net.Tortevik.DorneDex.Destination.YandexDisk.Impl;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.AuthData;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using ToDesktopData = PRINORA.Channel.Contract.DataContract.Destination.JobDestinationSettings;
using YDTokenInfo = Net.Tortevik.DorneDex.Destination.YandexDisk.Impl.YDTokenInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    /// <summary>
    /// Yandex Disk implementation of BaseDestinationHandler; every database call goes through
    /// ServiceContext.Handler, which is passed to the base constructor.
    /// </summary>
    public class YandexDiskHandler : BaseDestinationHandler
    {
        /// <summary>
        /// The expression-bodied property calls GetCurrentClassLogger on every access rather than
        /// caching a logger in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public YandexDiskHandler(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        /// <summary>
        /// Builds a JobDestinationYandexDiskInfoDto for one destination. When jobId is given, the
        /// job's link settings are added; when the destination record is missing, default settings
        /// are returned instead. With asNew set, DestinationId is left null, so a later
        /// DoSaveDestinationSettings treats the DTO as new and gives it the next free id.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);

            ResponseInfo<BaseJobDestintionInfo> result;

            try
            {
                using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // A null record is a normal outcome here, not an error. It leads to the
                    // defaults path rather than to an exception.
                    var destinationDataInfo = dbHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));

                    if (destinationDataInfo == null)
                    {
                        Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", nameof(LoadDestinationSettings), destinationId);

                        result = LoadDefaultDestinationSettings(jobId, tag);
                    }
                    else
                    {
                        // JobId is copied even when it is null. A null JobId selects the default
                        // job settings further down.
                        var destinationYandexDisk = new JobDestinationYandexDiskInfoDto
                            {
                                JobId = jobId,
                                DestinationId = asNew ? (int?)null : destinationId
                            };

                        using (var dataSerializer = new XDataSerializer(true))
                        {
                            // Any stored destination that does not deserialize to YDConfiguration
                            // throws below. The catch then turns that into an error response, so
                            // no partial DTO is returned.
                            if (dataSerializer.ReadDestination(destinationDataInfo) is YDConfiguration destinationItem)
                            {
                                // If AccessInfo is not a YDAccessInfo, YandexDiskAccessInfo stays
                                // unset. If TokenInfo is null, each token field becomes null
                                // through the ?. operators. DislayName always comes from the
                                // stored destination name, not from the token.
                                if (destinationItem.AccessInfo is YDAccessInfo destinationYandexDiskInfo)
                                {
                                    destinationYandexDisk.YandexDiskAccessInfo = new TokenInfo
                                        {
                                            AccessToken = destinationYandexDiskInfo.TokenInfo?.AccessToken,
                                            RefreshToken = destinationYandexDiskInfo.TokenInfo?.RefreshToken,
                                            ExpiresAt = destinationYandexDiskInfo.TokenInfo?.ExpiresAt,
                                            DislayName = destinationItem.Name
                                        };
                                }

                                // With no job, the advanced settings come from the shared defaults
                                // rather than from any stored link.
                                if (jobId == null)
                                {
                                    destinationYandexDisk.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                                }
                                else
                                {
                                    // Only the first link for this job and destination pair is
                                    // used. Any further matches are ignored.
                                    var jobDestinationDataInfo =
                                        dbHandler.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), new DestinationId(destinationId)).FirstOrDefault
                                            ();

                                    // A missing link is only logged. JobDestinationSettings is
                                    // left as the DTO's initial value and the method still
                                    // succeeds.
                                    if (jobDestinationDataInfo == null)
                                    {
                                        Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);
                                    }
                                    else
                                    {
                                        // The link's Configuration string holds a serialized
                                        // YDJobDestinationInfo, which is read back with the same
                                        // serializer instance.
                                        var jobDestItem = dataSerializer.Load
                                            <YDJobDestinationInfo>(jobDestinationDataInfo.Configuration);

                                        // Retention and backup-type blocks are converted with
                                        // ToDesktopData extensions, while the scalar fields are
                                        // copied one to one. ErrorOnFileValidation is read through
                                        // VerificationAfterUploading, so that object must be
                                        // present in the stored link.
                                        destinationYandexDisk.JobDestinationSettings = new ToDesktopData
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
                                throw new InvalidOperationException("Can't read the instance of YDConfiguration type.");
                            }

                            // This must run after all settings are filled in, because
                            // IsDefaultSettings compares the finished DTO against the defaults.
                            destinationYandexDisk.IsDefaultAdvancedSetting = DefaultYandexDiskSetting.IsDefaultSettings(destinationYandexDisk);
                            result = new ResponseInfo<BaseJobDestintionInfo>(destinationYandexDisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Deserialization, database and cast failures all end up here and are returned as
                // a failed ResponseInfo instead of being rethrown.
                Log.Error(ex, nameof(LoadDestinationSettings));
                result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDestinationSettings), result);

            return result;
        }

        /// <summary>
        /// Wraps DefaultYandexDiskSetting.CreateDefaultSettings in a ResponseInfo. The jobId
        /// argument only appears in the log line.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(LoadDefaultDestinationSettings), jobId);

            ResponseInfo<BaseJobDestintionInfo> result;

            try
            {
                result = new ResponseInfo<BaseJobDestintionInfo>(DefaultYandexDiskSetting.CreateDefaultSettings());
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadDefaultDestinationSettings));
                result = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDefaultDestinationSettings), result);

            return result;
        }

        /// <summary>
        /// Stores a Yandex Disk DTO as a destination record and a job link in three steps. First it
        /// picks the destination id, then it writes the destination with its access info and a
        /// bumped version, and finally it writes the job link and returns a short summary. A DTO of
        /// any other type fails the cast, and that failure is returned as an error response.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
        {
            Log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", nameof(DoSaveDestinationSettings), jobDestintionInfo);

            ResponseInfo<JobLinkDestinationShortInfo> result;

            try
            {
                var jobDestinationYandexDisk = (JobDestinationYandexDiskInfoDto)jobDestintionInfo;

                using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // An existing DestinationId is reused. Otherwise the next id is the largest
                    // LocalId plus one: a largest id of 4 gives 5, and an empty table gives 0 + 1
                    // = 1.
                    var destId = jobDestinationYandexDisk.DestinationId
                                 ?? (dbHandler.Destinations.GetMaxDestinationId()?.LocalId ?? 0) + 1;

                    var destinationDataInfo = dbHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destId));

                    using (var dataSerializer = new XDataSerializer(true))
                    {
                        // DestinationSettings always receives a freshly serialized, empty
                        // YDConfiguration, whatever was stored before.
                        var destinationItemSerialize = dataSerializer.Serialize(new YDConfiguration(), null);
                        string destinationParam;

                        if (destinationDataInfo == null)
                        {
                            // No stored record exists for this id, so the access info comes
                            // entirely from the DTO through ToService.
                            destinationParam = dataSerializer.Serialize((jobDestinationYandexDisk.ToService()), null);
                        }
                        else
                        {
                            // The stored access info is deserialized so it can be written back
                            // unchanged when the DTO carries no new tokens.
                            var destinationYDParam =
                                dataSerializer.Load<YDAccessInfo>(destinationDataInfo.AccessInfo);

                            if (jobDestinationYandexDisk.YandexDiskAccessInfo == null)
                            {
                                // job data sync
                                destinationParam = dataSerializer.Serialize(destinationYDParam, null);
                            }
                            else
                            {
                                // New tokens were supplied for an existing destination. The old
                                // job link is removed before a new destination id is allocated, so
                                // the job ends up linked only to the new record.
                                if (jobDestinationYandexDisk.DestinationId != null && jobDestinationYandexDisk.JobId != null)
                                {
                                    dbHandler.Jobs.DeleteJobDestination(new JobId(jobDestinationYandexDisk.JobId.Value), new DestinationId(jobDestinationYandexDisk.DestinationId.Value));
                                }

                                // The existing record is left in place and the new tokens go to a
                                // fresh id. Because destinationDataInfo still points at the old
                                // record, the new record's version becomes the old version plus
                                // one, and its name can fall back to the old name.
                                destId = (dbHandler.Destinations.GetMaxDestinationId()?.LocalId ?? 0) + 1;

                                destinationParam = dataSerializer.Serialize(jobDestinationYandexDisk.ToService(), null);
                            }
                        }

                        // The version is the previous version plus one, so a brand-new destination
                        // starts at 1. The name prefers the DTO's display name and otherwise keeps
                        // the stored name.
                        dbHandler.Destinations.SaveDestination(new DestinationDataInfo
                            {
                                AccessInfo = destinationParam,
                                DestinationId = new DestinationId(destId),
                                DestinationType =
                                    (short)
                                    DestinationType.
                                    YandexDisk,
                                DestinationSettings = destinationItemSerialize,
                                DestinationName =
                                    jobDestinationYandexDisk.YandexDiskAccessInfo?.DislayName ??
                                    destinationDataInfo?.DestinationName,
                                DestinationVersion =
                                    (destinationDataInfo?.DestinationVersion ?? 0) + 1
                            });

                        var destinationString = dataSerializer.Serialize(
                            jobDestinationYandexDisk.ToJobDestinationService(), null);

                        // JobId.Value requires a non-null JobId. A null JobId makes the Nullable
                        // access throw after the destination has already been saved, and the catch
                        // reports that as an error.
                        dbHandler.Jobs.SaveJobDestination(new DestinationId(destId), new JobId(jobDestinationYandexDisk.JobId.Value), destinationString, jobDestintionInfo.Ord);

                        // The summary repeats the name fallback used for the saved record and
                        // flags the link as emergency when the job destination type is Emergency.
                        result = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo
                            {
                                Destination =
                                    new DestinationShortInfo
                                        {
                                            Name =
                                                jobDestinationYandexDisk.YandexDiskAccessInfo?.DislayName ??
                                                destinationDataInfo?.DestinationName,
                                            Id = destId,
                                            DestinationType = DestinationType.YandexDisk
                                        },
                                JobDestination = new JobDestinationShortInfo
                                    {
                                        Path = jobDestinationYandexDisk.JobDestinationSettings.Path,
                                        IsEmergency = jobDestinationYandexDisk.JobDestinationSettings.JobDestinationType ==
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

        /// <summary>
        /// Builds a destination configuration without saving anything and hands it to RunTest.
        /// Tokens are taken from the DTO when it has them; otherwise they are read from the stored
        /// destination.
        /// </summary>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
        {
            Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", nameof(DoTestDestination), jobDestinationInfo);

            ResponseInfo<TestResultInfo> result;

            try
            {
                var jobDestinationYandexDisk = (JobDestinationYandexDiskInfoDto)jobDestinationInfo;
                global::Net.Tortevik.DorneDex.Destination.Core.IConfiguration destInfo;

                using (var dataSerializer = new XDataSerializer(true))
                {
                    var jobDestinationItemSerialize =
                        dataSerializer.Serialize(new YDConfiguration(), null);

                    string destinationParam;

                    // Fresh tokens from the DTO are wrapped as a Bearer YDTokenInfo, with
                    // CreatedAt set to the current UTC time and SingleToken set to false.
                    if (jobDestinationYandexDisk.YandexDiskAccessInfo != null)
                    {
                        var yandexDiskAccessInfo = new YDAccessInfo
                            {
                                TokenInfo = new YDTokenInfo
                                    {
                                        TokenType = "Bearer",
                                        AccessToken = jobDestinationYandexDisk.YandexDiskAccessInfo.AccessToken,
                                        RefreshToken = jobDestinationYandexDisk.YandexDiskAccessInfo.RefreshToken,
                                        ExpiresAt = jobDestinationYandexDisk.YandexDiskAccessInfo.ExpiresAt,
                                        CreatedAt = DateTime.UtcNow
                                    },
                                SingleToken = false
                            };

                        destinationParam = dataSerializer.Serialize(yandexDiskAccessInfo, null);
                    }
                    else
                    {
                        // Without tokens, the stored record is the only source. A missing record
                        // yields null through ?. and ends in the authorization error below.
                        if (jobDestinationYandexDisk.DestinationId != null)
                        {
                            using (var dbHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                            {
                                destinationParam = dbHandler.Destinations.LoadDestinationDataInfo(new DestinationId(jobDestinationYandexDisk.DestinationId.Value))?.AccessInfo;
                            }
                        }
                        else
                        {
                            destinationParam = null;
                        }
                    }

                    if (destinationParam == null)
                    {
                        // This is reached both when the destination has no id and when its stored
                        // record is missing or has no AccessInfo.
                        throw new InvalidOperationException("The destination must be authorized.");
                    }

                    // An unsaved destination gets a null DestinationId. The provisional name is
                    // the enum name plus the path, for example "YandexDisk: /backups".
                    destInfo = new DestinationDataInfo
                        {
                            DestinationId = jobDestinationYandexDisk.DestinationId != null ? new DestinationId(jobDestinationYandexDisk.DestinationId.Value) : null,
                            AccessInfo = destinationParam,
                            DestinationType = (short)DestinationType.YandexDisk,
                            DestinationSettings = jobDestinationItemSerialize,
                            DestinationName = $"{DestinationType.YandexDisk}: {jobDestinationYandexDisk.JobDestinationSettings.Path}"
                        }.ToConfiguration(dataSerializer);
                }

                // A ConfigurationName set on the DTO replaces the provisional name; otherwise the
                // name produced by ToConfiguration is kept.
                destInfo.Name = jobDestinationYandexDisk.ConfigurationName ?? destInfo.Name;

                result = RunTest(parameters, jobDestinationYandexDisk, destInfo);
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
        /// This throws directly instead of returning a failed ResponseInfo, so callers receive the
        /// exception itself.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo)
        {
            throw new InvalidOperationException($"{nameof(UpdateTokenInfo)} method is not implemented for {nameof(YandexDiskHandler)} type.");
        }

        /// <summary>
        /// The endPoint argument is not used. The call goes to the overload above and therefore
        /// throws as well.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            return UpdateTokenInfo(tokenInfo);
        }

        /// <summary>
        /// Builds the authorization URI from PrinoraAuthDataYandexDisk, passing an empty string to
        /// GetAuthorizationUri, and returns it as an absolute URI string.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl()
        {
            Log.Debug($"{nameof(GetAuthUrl)}. Begin.");

            ResponseInfo<string> result;

            try
            {
                var authData = new PrinoraAuthDataYandexDisk();

                var yandexDiskClient = new YDAuthorization(authData);

                var requestUri = yandexDiskClient.GetAuthorizationUri(string.Empty);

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
        /// The endPoint argument is not used; the result is the same as the parameterless overload.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            return GetAuthUrl();
        }

        /// <summary>
        /// Exchanges the authorization code for tokens and then calls the disk-info request with
        /// the new access token to get a display name. A failure in either step is returned as an
        /// error response, so tokens are only handed back once the disk-info call has also
        /// succeeded.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            // Only the length of the code is logged, never its value.
            Log.Debug("{0}. Begin. Code.Length: \"{1}\".", nameof(ConfirmAuth), code?.Length);

            ResponseInfo<TokenInfo> result;

            try
            {
                var tokenInf = new PrinoraAuthDataYandexDisk();
                var yandexDiskClient = new YDAuthorization(tokenInf);

                var tokenInfo = yandexDiskClient.ConfirmAuthorization(code);

                var yandexApiClient = new YandexDiskClient(tokenInfo.AccessToken, tokenInfo.TokenType);
                var infoRequest = new YDGetDiskInfoRequest();

                var diskInfo = yandexApiClient.Execute(infoRequest);

                // The display name is the trimmed DisplayName, falling back to Login only when
                // DisplayName is null. A whitespace-only DisplayName trims to an empty string and
                // does not fall back. If User is null, DislayName ends up null.
                var tokenInfoResult = new TokenInfo
                    {
                        AccessToken = tokenInfo.AccessToken,
                        RefreshToken = tokenInfo.RefreshToken,
                        ExpiresAt = tokenInfo.ExpiresAt,
                        DislayName = diskInfo.Data.User?.DisplayName?.Trim() ?? diskInfo.Data.User?.Login
                    };

                result = new ResponseInfo<TokenInfo>(tokenInfoResult);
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
        /// The endPoint argument is not used; the code goes to the single-argument overload.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            return ConfirmAuth(code);
        }
    }
}
