/*
 * Loads, saves and tests FTP destination settings, converting between serialized destination rows
 * in the context database and the JobDestinationFtpInfo contract object. LoadDestinationSettings
 * reads a destination and its job link. When the destination is missing it falls back to
 * LoadDefaultDestinationSettings. That method either clones the most recently modified FTP
 * destination through LoadDestinationSettings with asNew set, or builds built-in defaults.
 * DoSaveDestinationSettings writes the destination row and then the job link, while
 * DoTestDestination builds the same serialized data in memory and passes it to RunTest. The load,
 * save and test methods return failures inside ResponseInfo, but the token and authorization
 * members throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using FtpConfiguration = Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpConfiguration;
using FtpAccessInfo = Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpAccessInfo;
using FtpJobDestinationInfo = Net.Tortevik.DorneDex.Destination.Ftp.Impl.FtpJobDestinationInfo;
using FtpAccessDataInfo = PRINORA.Channel.Contract.DataContract.Destination.Ftp.FtpAccessInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    public class FtpHandler : BaseDestinationHandler
    {
        #region Properties

        /// <summary>
        /// Asks NLog for the class logger on every access, so each method reads it once into a
        /// local and reuses that for all its log calls.
        /// </summary>
        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion

        #region .ctor

        /// <summary>
        /// ServiceContext is kept by the base class, and its Handler is what every
        /// database-touching method here opens a ContextDatabaseHandler on.
        /// </summary>
        public FtpHandler(ServiceContext serviceContext) : base(serviceContext)
        {
        }

        #endregion

        #region Overrides of BaseDestinationHandler

        /// <summary>
        /// Builds a JobDestinationFtpInfo in three layers: connection settings and credentials from
        /// the destination row, then job-specific settings from the job link (or defaults when
        /// jobId is null), then the IsDefaultAdvancedSetting flag. With asNew true the result
        /// carries no DestinationId, so saving it allocates a fresh destination instead of
        /// overwriting the source.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);

            ResponseInfo<BaseJobDestintionInfo> responseInfo;

            try
            {
                // The handler stays open across the fallback call below, which opens its own
                // handler for its lookup.
                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var handlerDestinations = handler.Destinations;
                    var destinationLongId = new DestinationId(destinationId);
                    var destinationDataInfo = handlerDestinations.LoadDestinationDataInfo(destinationLongId);

                    if (destinationDataInfo == null)
                    {
                        logger.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", nameof(LoadDestinationSettings),
                            destinationId);
                        responseInfo = LoadDefaultDestinationSettings(jobId, tag);
                    }
                    else
                    {
                        var jobDestinationFtpInfo = new JobDestinationFtpInfo
                        {
                            JobId = jobId,
                            DestinationId = asNew ? (int?)null : destinationId,
                        };
                        // Disposed in the finally block rather than a using, so it is released
                        // even when the type check below throws.
                        var serializer = new XDataSerializer(true);

                        try
                        {
                            // The as cast yields null when the stored settings deserialize to
                            // another destination type. The throw below turns that into an error
                            // response via the outer catch.
                            var ftpConfiguration = serializer.ReadDestination(destinationDataInfo) as FtpConfiguration;

                            if (ftpConfiguration == null)
                            {
                                throw new InvalidOperationException("Can't read the instance of FtpConfiguration type.");
                            }

                            var ftpAccessInfo = ftpConfiguration.AccessInfo as FtpAccessInfo;

                            // If the access info is absent or of another type, FtpAccessInfo is
                            // left unassigned on the result. The enum cast maps by numeric value,
                            // so both authentication enums must keep matching underlying values.
                            if (ftpAccessInfo != null)
                            {
                                jobDestinationFtpInfo.FtpAccessInfo = new FtpAccessDataInfo
                                {
                                    AuthenticationMethod = (global::PRINORA.Channel.Contract.DataContract.Network.AuthenticationMethod)ftpAccessInfo.SFtpAuthenticationMethod,
                                    Login = ftpAccessInfo.UserName,
                                    Password = ftpAccessInfo.Password,
                                    SshPrivateKey = ftpAccessInfo.SshPrivateKey
                                };
                            }

                            // Assigned before the job link is read because the keep-alive Interval
                            // and KeepAlive on this object are then overwritten with the per-job
                            // values.
                            jobDestinationFtpInfo.FtpDestinationSettingsInfo = ftpConfiguration.ToFtpDestinationSettingsInfo();

                            // With no job there is no job link to read, so generic job settings
                            // are used and the keep-alive values keep what the destination
                            // configuration gave.
                            if (!jobId.HasValue)
                            {
                                jobDestinationFtpInfo.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                            }
                            else
                            {
                                // Only the first link for this job and destination pair is used if
                                // several come back.
                                var destinations = handler.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), destinationLongId);
                                var destination = destinations.FirstOrDefault();

                                if (destination != null)
                                {
                                    var jobDestinationService = serializer.Load<FtpJobDestinationInfo>(destination.Configuration);
                                    jobDestinationFtpInfo.FtpDestinationSettingsInfo.Interval = jobDestinationService.KeepAliveDuringTransferInterval;
                                    jobDestinationFtpInfo.FtpDestinationSettingsInfo.KeepAlive = jobDestinationService.KeepAliveDuringTransfer;

                                    jobDestinationFtpInfo.JobDestinationSettings = new JobDestinationSettings
                                    {
                                        BackupTypes = jobDestinationService.BackupTypes.ToDesktopData(),
                                        IncKeepInfo = jobDestinationService.IncKeepInfo.ToDesktopData(),
                                        KeepInfo = jobDestinationService.KeepInfo.ToDesktopData(),
                                        GfsKeepInfo = jobDestinationService.GfsKeepInfo.ToDesktopData(),
                                        JobDestinationType = jobDestinationService.JobDestinationType,
                                        Path = jobDestinationService.Path,
                                        ErrorOnFileValidation = jobDestinationService.VerificationAfterUploading.ErrorOnFileValidation,
                                        UseCleanupScanMode = jobDestinationService.UseCleanupScanMode,
                                        SearchInSubfolders = jobDestinationService.SearchInSubfolders,
                                        IsUploadSpeedLimitEnabled = jobDestinationService.IsUploadSpeedLimitEnabled,
                                        MaxUploadSpeedKilobytesPerSecond = jobDestinationService.MaxUploadSpeedKilobytesPerSecond
                                    };
                                }
                                else
                                {
                                    // In this branch JobDestinationSettings is not assigned here,
                                    // and the keep-alive values stay as read from the destination
                                    // configuration.
                                    logger.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".", nameof(LoadDestinationSettings),
                                        jobId, destinationId);
                                }
                            }

                            // Evaluated last so the comparison sees the fully populated object,
                            // including the job-level settings.
                            jobDestinationFtpInfo.IsDefaultAdvancedSetting = DefaultFtpSetting.IsDefaultSettings(jobDestinationFtpInfo);
                            responseInfo = new ResponseInfo<BaseJobDestintionInfo>(jobDestinationFtpInfo);
                        }
                        finally
                        {
                            serializer.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure (database, deserialization, missing configuration) is logged and
                // returned as an error response, so callers never receive an exception from this
                // method.
                logger.Error(e, nameof(LoadDestinationSettings));
                responseInfo = new ResponseInfo<BaseJobDestintionInfo>(e);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(LoadDestinationSettings), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Produces settings for a new FTP destination by copying the most recently modified stored
        /// FTP destination, or by falling back to DefaultFtpSetting.CreateDefaultSettings when none
        /// exists.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
        {
            var logger = Log;
            logger.Debug("{0}. Beign. JobId: \"{1}\".", nameof(LoadDefaultDestinationSettings), jobId);

            ResponseInfo<BaseJobDestintionInfo> responseInfo;

            try
            {
                JobShortDestinationDataInfo jobDestinationInfo;

                using (var handler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // The handler is disposed before the nested LoadDestinationSettings call,
                    // which opens its own.
                    jobDestinationInfo = handler.Destinations.LoadLastModifedDestinationDataInfo((short)DestinationType.Ftp);
                }

                // The null-conditional covers both cases: no FTP destination stored at all, and a
                // record without destination data.
                if (jobDestinationInfo?.DestinationData == null)
                {
                    logger.Debug("{0}. Loading the default destination settings...", nameof(LoadDefaultDestinationSettings));
                    responseInfo = new ResponseInfo<BaseJobDestintionInfo>(DefaultFtpSetting.CreateDefaultSettings());
                }
                else
                {
                    var destinationData = jobDestinationInfo.DestinationData;
                    logger.Debug("{0}. Loading the destination... DestinationId: \"{1}\".", nameof(LoadDefaultDestinationSettings),
                        destinationData.DestinationId);
                    // The most recently modified FTP destination is reused as a template. It
                    // passes asNew = true so its id is dropped. That call cannot loop back here,
                    // because the destination was just found. The copy is returned for the
                    // caller's job.
                    responseInfo = LoadDestinationSettings(jobDestinationInfo.JobId?.LocalId,
                        destinationData.DestinationId.LocalId, tag, true);
                    // The copy was loaded under the template's job id, so the caller's jobId
                    // (possibly null) replaces it. The guard skips this when the nested load
                    // produced no value.
                    if (responseInfo.Value != null)
                        responseInfo.Value.JobId = jobId;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(LoadDefaultDestinationSettings));
                responseInfo = new ResponseInfo<BaseJobDestintionInfo>(e);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(LoadDefaultDestinationSettings), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Persists the destination row and then the job link in the same database handler, and
        /// returns a short summary built from the saved values. A non-FTP argument fails the cast
        /// and comes back as an error response.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", nameof(DoSaveDestinationSettings), jobDestintionInfo);

            ResponseInfo<JobLinkDestinationShortInfo> responseInfo;

            try
            {
                var jobDestinationFtpInfo = (JobDestinationFtpInfo)jobDestintionInfo;

                using (var databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // An existing id is reused. Otherwise the next id is the current maximum plus
                    // one, and the ?? operand evaluates as 1 - 1, which is 0. For example, with a
                    // maximum of 5 the new id is 6, and with no destinations stored it is 1.
                    var destinationId = jobDestinationFtpInfo.DestinationId ?? (databaseHandler.Destinations.GetMaxDestinationId()?.LocalId ?? 1 - 1) + 1;
                    // Loaded only to learn whether the row exists and what version it has, so the
                    // version can be bumped below.
                    var destination = databaseHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));

                    using (var serializer = new XDataSerializer(true))
                    {
                        // Settings and credentials are serialized separately because the
                        // destination row stores them in distinct AccessInfo and
                        // DestinationSettings fields.
                        string serialized = serializer.Serialize(jobDestinationFtpInfo.ToFtpConfigurtion());
                        string accessInfo = serializer.Serialize(new FtpAccessInfo
                        {
                            SFtpAuthenticationMethod = (global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.SFtpAuthenticationMethod)jobDestinationFtpInfo.FtpAccessInfo.AuthenticationMethod,
                            Password = jobDestinationFtpInfo.FtpAccessInfo.Password,
                            UserName = jobDestinationFtpInfo.FtpAccessInfo.Login,
                            SshPrivateKey = jobDestinationFtpInfo.FtpAccessInfo.SshPrivateKey
                        });
                        // The version starts at 1 for a new row and is incremented on each save,
                        // for example from 3 to 4. The host name doubles as the destination's
                        // display name.
                        var destinationInfo = new DestinationDataInfo
                        {
                            AccessInfo = accessInfo,
                            DestinationId = new DestinationId(destinationId),
                            DestinationType = (short)DestinationType.Ftp,
                            DestinationSettings = serialized,
                            DestinationName = jobDestinationFtpInfo.FtpDestinationSettingsInfo.HostName,
                            DestinationVersion = destination != null ? destination.DestinationVersion + 1 : 1
                        };

                        databaseHandler.Destinations.SaveDestination(destinationInfo);

                        // JobId must be set. Nullable.Value throws when it is not, and that
                        // happens after the destination row above has been saved; the exception
                        // then becomes an error response.
                        string serializedString = serializer.Serialize(jobDestinationFtpInfo.ToJobDestinationService());
                        databaseHandler.Jobs.SaveJobDestination(new DestinationId(destinationId),
                            new JobId(jobDestinationFtpInfo.JobId.Value), serializedString, jobDestintionInfo.Ord);
                    }

                    // IsEmergency is true only when the job destination type is Emergency. The
                    // name and id mirror what was just written.
                    responseInfo = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo
                    {
                        Destination = new DestinationShortInfo
                        {
                            Name = jobDestinationFtpInfo.FtpDestinationSettingsInfo.HostName,
                            Id = destinationId,
                            DestinationType = DestinationType.Ftp
                        },
                        JobDestination = new JobDestinationShortInfo
                        {
                            Path = jobDestinationFtpInfo.JobDestinationSettings.Path,
                            IsEmergency = jobDestinationFtpInfo.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency
                        }
                    });
                }
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(DoSaveDestinationSettings));
                responseInfo = new ResponseInfo<JobLinkDestinationShortInfo>(e);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoSaveDestinationSettings), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Builds the same serialized settings and credentials as a save, but only in memory. It
        /// converts them to an IConfiguration and hands that to RunTest, so the database is never
        /// written. An unsaved destination passes a null DestinationId.
        /// </summary>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", nameof(DoTestDestination), jobDestinationInfo);

            ResponseInfo<TestResultInfo> responseInfo;

            try
            {
                var jobDestinationFtpInfo = (JobDestinationFtpInfo)jobDestinationInfo;
                IConfiguration configuration;

                using (var serializer = new XDataSerializer(true))
                {
                    string serialized = serializer.Serialize(jobDestinationFtpInfo.ToFtpConfigurtion());
                    string accessInfo = serializer.Serialize(new FtpAccessInfo
                    {
                        SFtpAuthenticationMethod = (global::Net.Tortevik.DorneDex.Destination.Ftp.Impl.SFtpAuthenticationMethod)jobDestinationFtpInfo.FtpAccessInfo.AuthenticationMethod,
                        Password = jobDestinationFtpInfo.FtpAccessInfo.Password,
                        UserName = jobDestinationFtpInfo.FtpAccessInfo.Login,
                        SshPrivateKey = jobDestinationFtpInfo.FtpAccessInfo.SshPrivateKey
                    });
                    var destinationInfo = new DestinationDataInfo
                    {
                        DestinationId = jobDestinationInfo.DestinationId != null ? new DestinationId(jobDestinationInfo.DestinationId.Value) : null,
                        AccessInfo = accessInfo,
                        DestinationType = (short)DestinationType.Ftp,
                        DestinationSettings = serialized,
                        DestinationName = jobDestinationInfo.ConfigurationName
                    };

                    configuration = destinationInfo.ToConfiguration(serializer);
                }

                // The configuration name is assigned again on the converted object, so the test
                // runs under the caller's ConfigurationName.
                configuration.Name = jobDestinationInfo.ConfigurationName;
                // Errors from RunTest are caught below like any other failure and returned in the
                // response.
                responseInfo = RunTest(parameters, jobDestinationFtpInfo, configuration);
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(DoTestDestination));
                responseInfo = new ResponseInfo<TestResultInfo>(e);
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(DoTestDestination), responseInfo);
            return responseInfo;
        }

        /// <summary>
        /// Unlike the load, save and test methods, this throws straight to the caller instead of
        /// returning an error response.
        /// </summary>
        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo)
        {
            throw new InvalidOperationException($"{nameof(UpdateTokenInfo)} method is not implemented for {nameof(FtpHandler)} type.");
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            // Delegates to the single-argument overload, so it throws the same exception; the
            // endpoint is ignored.
            return UpdateTokenInfo(tokenInfo);
        }

        /// <summary>
        /// Throws InvalidOperationException directly rather than wrapping it in a ResponseInfo.
        /// </summary>
        public override ResponseInfo<string> GetAuthUrl()
        {
            throw new InvalidOperationException($"{nameof(GetAuthUrl)} method is not implemented for {nameof(FtpHandler)} type.");
        }

        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            // Ignores the endpoint and throws through the parameterless overload.
            return GetAuthUrl();
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            // Throws InvalidOperationException straight to the caller, like the other
            // authorization members.
            throw new InvalidOperationException($"{nameof(ConfirmAuth)} method is not implemented for {nameof(FtpHandler)} type.");
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            // Discards the endpoint and throws through the single-argument overload.
            return ConfirmAuth(code);
        }

        #endregion
    }
}
