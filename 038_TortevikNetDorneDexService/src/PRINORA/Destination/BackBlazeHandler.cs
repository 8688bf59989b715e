/*
 * Serves BackBlaze backup destinations for the service by turning stored destination records into
 * client DTOs, writing edited DTOs back, and building a configuration for connection tests.
 * Loading reads the destination row and, when a job is given, that job's first link to the
 * destination. Both are deserialized with XDataSerializer. Saving does the reverse: it serializes
 * the configuration, access info and job link settings and writes the destination row before the
 * job link. Load, save and test catch every exception and return it inside a ResponseInfo, while
 * the token and authorization members throw InvalidOperationException because this destination
 * type does not support them.
 */
using System;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.BackBlaze;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using DorneDex.Destination.BackBlaze.Impl;
using DorneDex.Destination.Provider.Data;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    public class BackBlazeHandler : BaseDestinationHandler
    {
        public BackBlazeHandler(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        /// <summary>
        /// Builds a JobDestinationBackBlazeInfoDto from the database, or returns the default
        /// settings when the destination row does not exist. When asNew is true the DTO carries no
        /// DestinationId, so a later save through DoSaveDestinationSettings allocates a fresh id
        /// instead of overwriting this destination.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", "LoadDestinationSettings", jobId, destinationId);
            ResponseInfo<BaseJobDestintionInfo> result;
            try
            {
                using (var dbx = new ContextDatabaseHandler(ServiceContext.Handler))
                {

                    // The same id object is used both to look up the destination row and to filter
                    // the job links further down.
                    var destId = new DestinationId(destinationId);

                    var destination = dbx.Destinations.LoadDestinationDataInfo(destId);

                    // A missing destination is not treated as an error; the caller gets a
                    // successful response holding default settings.
                    if (destination == null)
                    {
                        log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", "LoadDestinationSettings", destinationId);
                        result = LoadDefaultDestinationSettings(jobId, tag);
                    }
                    else
                    {

                        // A null DestinationId here is what makes the save path derive a new id
                        // from the current maximum.
                        var destinationSettings = new JobDestinationBackBlazeInfoDto
                        {
                            JobId = jobId,
                            DestinationId = asNew ? null : (int?)destinationId
                        };

                        using (var serializer = new XDataSerializer())
                        {
                            // The "as" cast yields null for a stored configuration of another
                            // type, and the resulting exception is turned into an error response
                            // by the catch block below.
                            var realConf = serializer.ReadDestination(destination) as BackBlazeConfiguration;
                            if (realConf == null)
                            {
                                throw new InvalidOperationException("Can't read the instance of BackBlazeConfiguration type.");
                            }
                            // Access info is optional: if the stored object is not
                            // BackBlazeAccessInfo, BackBlazeAccessInfo on the DTO is left unset
                            // rather than failing the load.
                            var accessInfo = realConf.AccessInfo as BackBlazeAccessInfo;
                            if (accessInfo != null)
                            {
                                destinationSettings.BackBlazeAccessInfo = new BackBlazeAccessInfoDto
                                {
                                    AccountId = accessInfo.AccountId,
                                    ApplicationKey = accessInfo.ApplicationKey
                                };
                            }
                            destinationSettings.BackBlazeSettingsInfo = realConf.ToBackBlazeDestinationSettingsInfo();

                            // With no job there is no link to read, so the job-level settings come
                            // from the defaults.
                            if (jobId == null)
                            {
                                destinationSettings.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                            }
                            else
                            {
                                var allJobDestinationLinks = dbx.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), destId);

                                // Only the first link returned is used. If there is none, a
                                // warning is logged and JobDestinationSettings stays unset, but
                                // the response is still a success.
                                JobDestinationDataInfo jobLink = allJobDestinationLinks.FirstOrDefault();
                                if (jobLink == null)
                                {
                                    log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".", "LoadDestinationSettings", jobId, destinationId);
                                }
                                else
                                {
                                    // The link's Configuration string holds the serialized
                                    // job-level settings, which are mapped field by field into the
                                    // desktop DTO shape.
                                    var jobDestSettings = serializer.Load<BackBlazeJobDestinationInfo>(jobLink.Configuration);

                                    destinationSettings.JobDestinationSettings = new JobDestinationSettings
                                    {
                                        BackupTypes = jobDestSettings.BackupTypes.ToDesktopData(),
                                        IncKeepInfo = jobDestSettings.IncKeepInfo.ToDesktopData(),
                                        KeepInfo = jobDestSettings.KeepInfo.ToDesktopData(),
                                        GfsKeepInfo = jobDestSettings.GfsKeepInfo.ToDesktopData(),
                                        JobDestinationType = jobDestSettings.JobDestinationType,
                                        Path = jobDestSettings.Path,
                                        ErrorOnFileValidation = jobDestSettings.VerificationAfterUploading.ErrorOnFileValidation,
                                        UseCleanupScanMode = jobDestSettings.UseCleanupScanMode,
                                        SearchInSubfolders = jobDestSettings.SearchInSubfolders,
                                        IsUploadSpeedLimitEnabled = jobDestSettings.IsUploadSpeedLimitEnabled,
                                        MaxUploadSpeedKilobytesPerSecond = jobDestSettings.MaxUploadSpeedKilobytesPerSecond
                                    };
                                }
                            }

                            // Evaluated only after every section of the DTO has been filled, so
                            // the comparison against the defaults sees the final values.
                            destinationSettings.IsDefaultAdvancedSetting = DefaultBackBlazeSetting.IsDefaultSettings(destinationSettings);

                            result = new ResponseInfo<BaseJobDestintionInfo>(destinationSettings);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including an unreadable configuration or a database error, reaches
                // the caller as an error response rather than an exception.
                log.Error(e, "LoadDestinationSettings");
                result = new ResponseInfo<BaseJobDestintionInfo>(e);
            }
            return result;
        }

        /// <summary>
        /// Returns DefaultBackBlazeSetting.CreateDefaultSettings() wrapped in a response. Any
        /// exception it raises is logged and returned as an error response.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobId: \"{1}\".", "LoadDefaultDestinationSettings", jobId);
            ResponseInfo<BaseJobDestintionInfo> result;
            try
            {
                log.Debug("{0}. Loading the default destination settings...", "LoadDefaultDestinationSettings");
                result = new ResponseInfo<BaseJobDestintionInfo>(DefaultBackBlazeSetting.CreateDefaultSettings());
            }
            catch (Exception e)
            {
                log.Error(e, "LoadDefaultDestinationSettings");
                result = new ResponseInfo<BaseJobDestintionInfo>(e);
            }
            log.Debug("{0}. Return: \"{1}\".", "LoadDefaultDestinationSettings", result);
            return result;
        }

        /// <summary>
        /// Persists the destination row and its link to the job in one database context, then
        /// returns a short summary for the client list.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", "DoSaveDestinationSettings", jobDestintionInfo);
            ResponseInfo<JobLinkDestinationShortInfo> result;
            try
            {
                // A DTO of another destination type makes this cast throw, which ends up as an
                // error response.
                var destinationInfo = (JobDestinationBackBlazeInfoDto)jobDestintionInfo;

                using (var dbx = new ContextDatabaseHandler(ServiceContext.Handler))
                {

                    // An existing id is kept. Otherwise the new id is the highest local id plus
                    // one; for example, a maximum of 7 gives 8, and an empty table gives 1. The
                    // maximum is queried twice.
                    int newDestinationId = destinationInfo.DestinationId ?? (dbx.Destinations.GetMaxDestinationId() == null ? 1 : (dbx.Destinations.GetMaxDestinationId().LocalId + 1));

                    // Looked up only to decide the version number of the row written below.
                    var exsBackBlazeDestination = dbx.Destinations.LoadDestinationDataInfo(new DestinationId(newDestinationId));

                    using (var serializer = new XDataSerializer())
                    {
                        // BackBlazeAccessInfo must be set on the DTO; a null value throws here and
                        // is reported as an error response.
                        var strSettings = serializer.Serialize(destinationInfo.ToBackBlazeConfiguration());
                        var strAccessInfo = serializer.Serialize(new BackBlazeAccessInfo
                        {
                            AccountId = destinationInfo.BackBlazeAccessInfo.AccountId,
                            ApplicationKey = destinationInfo.BackBlazeAccessInfo.ApplicationKey
                        });

                        // The bucket name doubles as the destination's display name. The version
                        // increments on each save of an existing row, so version 3 becomes 4, and
                        // a new row starts at 1.
                        dbx.Destinations.SaveDestination(new DestinationDataInfo
                        {
                            AccessInfo = strAccessInfo,
                            DestinationId = new DestinationId(newDestinationId),
                            DestinationType = (short)DestinationType.BackBlaze,
                            DestinationSettings = strSettings,
                            DestinationName = destinationInfo.BackBlazeSettingsInfo.BucketName,
                            DestinationVersion = exsBackBlazeDestination != null ? exsBackBlazeDestination.DestinationVersion + 1 : 1
                        }
                        );


                        // The job link is written after the destination so that it refers to the
                        // id just saved. JobId.Value requires a job id, and a null one throws.
                        var strJobDestinationSettings = serializer.Serialize(destinationInfo.ToJobDestinationService());

                        dbx.Jobs.SaveJobDestination(new DestinationId(newDestinationId), new JobId(destinationInfo.JobId.Value),
                            strJobDestinationSettings, jobDestintionInfo.Ord);

                        // IsEmergency is true only when the job destination type is Emergency.
                        result = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo
                        {
                            Destination = new DestinationShortInfo
                            {
                                Name = destinationInfo.BackBlazeSettingsInfo.BucketName,
                                Id = newDestinationId,
                                DestinationType = DestinationType.BackBlaze
                            },
                            JobDestination = new JobDestinationShortInfo
                            {
                                Path = destinationInfo.JobDestinationSettings.Path,
                                IsEmergency = destinationInfo.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e, "DoSaveDestinationSettings");
                result = new ResponseInfo<JobLinkDestinationShortInfo>(e);
            }
            log.Debug("{0}. Return: \"{1}\".", "DoSaveDestinationSettings", result);
            return result;
        }

        /// <summary>
        /// Builds an in-memory configuration from the unsaved DTO and hands it to RunTest, so a
        /// destination can be tested before anything is written to the database.
        /// </summary>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, System.Collections.Generic.Dictionary<string, string> parameters)
        {
            var log = Log;
            log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", "TestDestination", jobDestinationInfo);
            ResponseInfo<TestResultInfo> result;
            try
            {
                var destinationInfo = (JobDestinationBackBlazeInfoDto)jobDestinationInfo;

                IConfiguration configuration;
                // Unlike load and save, this serializer is created with the argument true.
                using (var serializer = new XDataSerializer(true))
                {
                    var strSettings = serializer.Serialize(destinationInfo.ToBackBlazeConfiguration());

                    var strAccessInfo = serializer.Serialize(new BackBlazeAccessInfo(destinationInfo.BackBlazeAccessInfo.AccountId, destinationInfo.BackBlazeAccessInfo.ApplicationKey));

                    // DestinationId stays null for a destination that has not been saved yet. Here
                    // the name is taken from the job path, whereas saving uses the bucket name.
                    configuration = (new DestinationDataInfo
                        {
                            DestinationId = destinationInfo.DestinationId != null ? new DestinationId(destinationInfo.DestinationId.Value) : null,
                            AccessInfo = strAccessInfo,
                            DestinationType = (short)DestinationType.BackBlaze,
                            DestinationSettings = strSettings,
                            DestinationName = destinationInfo.JobDestinationSettings.Path
                        }).ToConfiguration(serializer)
                    ;
                }

                // Set after ToConfiguration returns, so this name is the one RunTest sees.
                configuration.Name = destinationInfo.ConfigurationName;
                result = RunTest(parameters, destinationInfo, configuration);
            }
            catch (Exception e)
            {
                log.Error(e, "DoTestDestination");
                result = new ResponseInfo<TestResultInfo>(e);
            }
            log.Debug("{0}. Return: \"{1}\".", "DoTestDestination", result);
            return result;
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo)
        {
            // Thrown outside any try block, so the caller receives an exception instead of an
            // error response.
            throw new InvalidOperationException("UpdateTokenInfo method is not implemented for BackBlazeHandler type.");
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            // The endPoint argument is ignored; this overload just forwards to the one that
            // throws.
            return UpdateTokenInfo(tokenInfo);
        }

        public override ResponseInfo<string> GetAuthUrl()
        {
            // Authorization URLs do not apply to this destination type; the exception propagates
            // to the caller.
            throw new InvalidOperationException("GetAuthUrl method is not implemented for BackBlazeHandler type.");
        }

        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            // Forwards without using endPoint.
            return GetAuthUrl();
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            // Same unsupported path as the other authorization members.
            throw new InvalidOperationException("ConfirmAuth method is not implemented for BackBlazeHandler type.");
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            // Forwards without using endPoint.
            return ConfirmAuth(code);
        }

        /// <summary>
        /// Resolves the logger through LogManager on every access, which is why each method reads
        /// it once into a local variable.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }
}
