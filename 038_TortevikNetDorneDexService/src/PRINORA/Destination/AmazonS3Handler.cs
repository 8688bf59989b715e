/*
 * Reads, saves and tests Amazon S3 backup destinations for the service, moving each one between
 * the database rows and the contract objects the channel exchanges. Loading reads the destination
 * row and, when a job is given, that job's link row, then merges both into one
 * JobDestinationAmazonS3Info. Saving splits that object again: the destination row is written
 * first, then the job link row that refers to its id. Testing builds the same serialized
 * configuration in memory only and hands it to the base class test runner. Each public operation
 * opens and disposes its own ContextDatabaseHandler and XDataSerializer, and turns exceptions into
 * error responses rather than throwing, except the authorization methods at the end.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Ext;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    /// <summary>
    /// Destination handler for S3 storage; the settings objects it reads and writes are cast to
    /// JobDestinationAmazonS3Info, so any other BaseJobDestintionInfo type fails with a cast error
    /// that the catch blocks turn into an error response.
    /// </summary>
    public class AmazonS3Handler : BaseDestinationHandler
    {
        #region Properties
        /// <summary>
        /// Fetches the class logger from NLog on every access rather than caching it in a field.
        /// </summary>
        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The context's Handler is what every method below passes to ContextDatabaseHandler to
        /// reach the database.
        /// </summary>
        public AmazonS3Handler(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        /// <summary>
        /// Merges the destination row and, when jobId is given, the job link row into one settings
        /// object. When the destination row is missing it falls back to
        /// LoadDefaultDestinationSettings. Any exception, including a failed cast or
        /// deserialization, is caught below and returned as an error response.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int?jobId, int destinationId, string tag, bool asNew = false)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", "LoadDestinationSettings", jobId, destinationId);
            ResponseInfo<BaseJobDestintionInfo> returnData;

            try
            {
                using (ContextDatabaseHandler databaseHandler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    // The same id object is reused for the destination lookup and for the job link
                    // lookup further down.
                    global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId id = new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId);
                    DestinationDataInfo destinationDataInfo = databaseHandler.Destinations.LoadDestinationDataInfo(id);
                    if (destinationDataInfo == null)
                    {
                        Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", "LoadDestinationSettings", destinationId);
                        // The fallback can call LoadDestinationSettings again, this time for the
                        // most recently modified S3 destination and with asNew set.
                        returnData = this.LoadDefaultDestinationSettings(jobId, tag);
                    }
                    else
                    {
                        JobDestinationAmazonS3Info jobDestinationAmazonS3Info = new JobDestinationAmazonS3Info
                        {
                            JobId = jobId,
                            DestinationId = asNew ? default(int?) : destinationId
                        };
                        using (XDataSerializer serializer = new XDataSerializer(true))
                        {
                            // The row is deserialized through the shared destination reader; a
                            // result of another configuration type gives null from the as-cast and
                            // is handled next.
                            S3Configuration amazonConfiguration = serializer.ReadDestination(destinationDataInfo) as S3Configuration;
                            if (amazonConfiguration == null)
                            {
                                // Thrown inside the try, so the caller receives an error response
                                // with this message, not an exception.
                                throw new InvalidOperationException("Can't read the instance of S3Configuration type.");
                            }

                            // When the stored access info is not an S3AccessInfo, AmazonAccessInfo
                            // is simply not assigned and no error is raised.
                            S3AccessInfo amazonAccessInfo = amazonConfiguration.AccessInfo as S3AccessInfo;
                            if (amazonAccessInfo != null)
                            {
                                jobDestinationAmazonS3Info.AmazonAccessInfo = new AmazonS3AccessInfo
                                {
                                    AccessKey = amazonAccessInfo.AccessKey,
                                    SecretKey = amazonAccessInfo.SecretKey
                                };
                            }
                            // The per-job thread count and transfer acceleration set here are only
                            // overwritten further down when a job link row is found.
                            jobDestinationAmazonS3Info.AmazonSettingsInfo = amazonConfiguration.ToAmazonDestinationSettingsInfo();

                            if (!jobId.HasValue)
                            {
                                // With no job, the job-specific part comes from the factory
                                // defaults instead of the database.
                                jobDestinationAmazonS3Info.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                            }
                            else
                            {
                                // FirstOrDefault keeps only the first link row for this job and
                                // destination. When there is none, the warning is logged and
                                // JobDestinationSettings is not assigned on this path.
                                JobDestinationDataInfo jobDestinationDataInfo = databaseHandler.Jobs.LoadJobDestinationDataInfos(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(jobId.Value), id).FirstOrDefault();
                                if (jobDestinationDataInfo == null)
                                {
                                    Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".", "LoadDestinationSettings", jobId, destinationId);
                                }
                                else
                                {
                                    // The link row stores its own serialized configuration,
                                    // separate from the destination row, and is loaded with the
                                    // same serializer instance.
                                    S3JobDestinationInfo amazonJobDestinationInfo = serializer.Load<S3JobDestinationInfo>(jobDestinationDataInfo.Configuration);
                                    jobDestinationAmazonS3Info.JobDestinationSettings = new global::PRINORA.Channel.Contract.DataContract.Destination.JobDestinationSettings
                                    {
                                        BackupTypes = amazonJobDestinationInfo.BackupTypes.ToDesktopData(),
                                        IncKeepInfo = amazonJobDestinationInfo.IncKeepInfo.ToDesktopData(),
                                        KeepInfo = amazonJobDestinationInfo.KeepInfo.ToDesktopData(),
                                        GfsKeepInfo = amazonJobDestinationInfo.GfsKeepInfo.ToDesktopData(),
                                        JobDestinationType = amazonJobDestinationInfo.JobDestinationType,
                                        Path = amazonJobDestinationInfo.Path,
                                        ErrorOnFileValidation = amazonJobDestinationInfo.VerificationAfterUploading.ErrorOnFileValidation,
                                        UseCleanupScanMode = amazonJobDestinationInfo.UseCleanupScanMode,
                                        SearchInSubfolders = amazonJobDestinationInfo.SearchInSubfolders,
                                        IsUploadSpeedLimitEnabled = amazonJobDestinationInfo.IsUploadSpeedLimitEnabled,
                                        MaxUploadSpeedKilobytesPerSecond = amazonJobDestinationInfo.MaxUploadSpeedKilobytesPerSecond
                                    };
                                    // A stored null for the concurrent upload count falls back to
                                    // 1, so an unset value means one upload at a time; a stored 4
                                    // gives 4.
                                    jobDestinationAmazonS3Info.AmazonSettingsInfo.MultipleParallelThread = amazonJobDestinationInfo.MaxConcurrentUploads.GetValueOrDefault(1);
                                    // A null TransferAcceleration in the destination configuration
                                    // becomes false.
                                    jobDestinationAmazonS3Info.AmazonSettingsInfo.TransferAcceleration = amazonConfiguration.TransferAcceleration.GetValueOrDefault();
                                }
                            }
                            jobDestinationAmazonS3Info.JobId = jobId;
                            jobDestinationAmazonS3Info.DestinationId = destinationId;
                            // Computed only after every field above is filled, so it compares the
                            // complete object with the defaults; moving it earlier would judge a
                            // half-built object.
                            jobDestinationAmazonS3Info.IsDefaultAdvancedSetting = DefaultAmazonSetting.IsDefaultSettings(jobDestinationAmazonS3Info);
                            returnData = new ResponseInfo<BaseJobDestintionInfo>(jobDestinationAmazonS3Info);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "LoadDestinationSettings");
                returnData = new ResponseInfo<BaseJobDestintionInfo>(exception);
            }

            Log.Debug("{0}. Return: \"{1}\".", "LoadDestinationSettings", returnData);
            return returnData;
        }

        /// <summary>
        /// Chooses starting values for a new S3 destination: a copy of the most recently modified
        /// destination of type 3 when one exists, otherwise factory defaults.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int?jobId, string tag)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", "LoadDefaultDestinationSettings", jobId);
            ResponseInfo<BaseJobDestintionInfo> returnData;
            
            try
            {
                JobShortDestinationDataInfo lastModifedDestinationDataInfo;
                using (ContextDatabaseHandler databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // The handler is disposed before LoadDestinationSettings runs, since that
                    // method opens its own.
                    lastModifedDestinationDataInfo = databaseHandler.Destinations.LoadLastModifedDestinationDataInfo(3);
                }
                if (lastModifedDestinationDataInfo == null)
                {
                    Log.Debug("{0}. Create the default destination settings...", "LoadDefaultDestinationSettings");
                    // Used when the database has no destination of this type yet.
                    returnData = new ResponseInfo<BaseJobDestintionInfo>(DefaultAmazonSetting.CreateDefaultSettings());
                }
                else
                {
                    Log.Debug("{0}. Loading the destination settings... DestinationId: \"{1}\".", 
                        "LoadDefaultDestinationSettings", lastModifedDestinationDataInfo.DestinationData.DestinationId);

                    // When the copied destination has no job, JobId?.LocalId is null, so the copy
                    // takes the default job-settings branch of LoadDestinationSettings.
                    returnData = LoadDestinationSettings(
                        lastModifedDestinationDataInfo.JobId?.LocalId,
                        lastModifedDestinationDataInfo.DestinationData.DestinationId.LocalId, tag, true);
                    // LoadDestinationSettings always writes the source id back into DestinationId,
                    // even with asNew set, so it is cleared here. Without this, saving the
                    // returned defaults would overwrite the copied destination instead of
                    // allocating a new id. The copy is returned for the caller's job; an error
                    // response has no value and is returned as it is.
                    if (returnData.Value != null)
                    {
                        returnData.Value.DestinationId = null;
                        returnData.Value.JobId = jobId;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "LoadDefaultDestinationSettings");
                returnData = new ResponseInfo<BaseJobDestintionInfo>(exception);
            }

            Log.Debug("{0}. Return: \"{1}\".", "LoadDefaultDestinationSettings", returnData);
            return returnData;
        }

        /// <summary>
        /// Writes the destination row and then the job link row, and returns the short description
        /// the caller shows. Errors are recorded on the response created up front through SetError.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
        {
            Log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", "DoSaveDestinationSettings", jobDestintionInfo);
            ResponseInfo<JobLinkDestinationShortInfo> returnData = new ResponseInfo<JobLinkDestinationShortInfo>();
            
            try
            {
                JobDestinationAmazonS3Info modifiedBackBlazeInfo = (JobDestinationAmazonS3Info)jobDestintionInfo;
                using (ContextDatabaseHandler databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // An existing id is kept; a new destination gets one past the largest stored
                    // id, e.g. a maximum of 7 gives 8. With no destinations at all the chain
                    // yields null and the id becomes 1.
                    int destinationId = modifiedBackBlazeInfo.DestinationId ??
                                        (databaseHandler.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1);

                    // Read only to find the current version number of an existing row.
                    DestinationDataInfo destinationDataInfo = databaseHandler.Destinations.LoadDestinationDataInfo(new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId));
                    using (XDataSerializer serializer = new XDataSerializer(true))
                    {
                        // The configuration and the keys are serialized separately; the keys go
                        // into the AccessInfo column and everything else into DestinationSettings.
                        string amazonConfiguration = serializer.Serialize(modifiedBackBlazeInfo.ToAmazonConfiguration());
                        string accessInfo = serializer.Serialize(new S3AccessInfo
                        {
                            SecretKey = modifiedBackBlazeInfo.AmazonAccessInfo.SecretKey,
                            AccessKey = modifiedBackBlazeInfo.AmazonAccessInfo.AccessKey
                        });

                        // The version climbs by one on each save of the same id, e.g. a stored 4
                        // becomes 5, and a new row starts at 1. The bucket name doubles as the
                        // destination name. Type 3 must match the value used when loading defaults
                        // and testing.
                        databaseHandler.Destinations.SaveDestination(new DestinationDataInfo
                        {
                            AccessInfo = accessInfo,
                            DestinationId = new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId),
                            DestinationType = 3,
                            DestinationSettings = amazonConfiguration,
                            DestinationName = modifiedBackBlazeInfo.AmazonSettingsInfo.Bucket,
                            DestinationVersion = destinationDataInfo != null ? destinationDataInfo.DestinationVersion + 1 : 1
                        });

                        // JobId.Value throws when JobId is null; the destination row above has
                        // already been written by then, and the error is returned through the
                        // catch.
                        string amazonJobDestinationService = serializer.Serialize(modifiedBackBlazeInfo.ToJobDestinationService());
                        databaseHandler.Jobs.SaveJobDestination(
                            new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(destinationId), 
                            new global::Net.Tortevik.Client.Common.SyncToGlobalDB.JobId(modifiedBackBlazeInfo.JobId.Value), 
                            amazonJobDestinationService,
                            jobDestintionInfo.Ord);

                        // Returns the id actually used, so a caller that saved a new destination
                        // learns the allocated id.
                        returnData.Value = new JobLinkDestinationShortInfo
                        {
                            Destination = new DestinationShortInfo
                            {
                                Name = modifiedBackBlazeInfo.AmazonSettingsInfo.Bucket,
                                Id = destinationId,
                                DestinationType = DestinationType.AmazonS3
                            },
                            JobDestination = new JobDestinationShortInfo
                            {
                                Path = modifiedBackBlazeInfo.JobDestinationSettings.Path,
                                IsEmergency = modifiedBackBlazeInfo.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency
                            }
                        };
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "DoSaveDestinationSettings");
                returnData.SetError(exception);
            }

            Log.Debug("{0}. Return: \"{1}\".", "DoSaveDestinationSettings", returnData);
            return returnData;
        }

        /// <summary>
        /// Builds the destination exactly as a save would but keeps it in memory, converts it to an
        /// IConfiguration and runs the shared test with the caller's parameters; nothing is written
        /// to the database.
        /// </summary>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
        {
            Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", "DoTestDestination", jobDestinationInfo);
            ResponseInfo<TestResultInfo> returnData;

            try
            {
                JobDestinationAmazonS3Info modifiedBackBlazeInfo = (JobDestinationAmazonS3Info)jobDestinationInfo;
                IConfiguration iconfiguration;
                using (XDataSerializer serializer = new XDataSerializer(true))
                {
                    string amazonConfiguration = serializer.Serialize(modifiedBackBlazeInfo.ToAmazonConfiguration());
                    // This constructor takes the access key first and the secret key second.
                    string accessInfo = serializer.Serialize(new S3AccessInfo(modifiedBackBlazeInfo.AmazonAccessInfo.AccessKey, modifiedBackBlazeInfo.AmazonAccessInfo.SecretKey));
                    // Unlike a save, the name here comes from the job path, and a destination that
                    // has not been saved yet gets a null id.
                    iconfiguration = (new DestinationDataInfo
                    {
                        AccessInfo = accessInfo,
                        DestinationId = modifiedBackBlazeInfo.DestinationId.HasValue ? new global::Net.Tortevik.Client.Common.SyncToGlobalDB.DestinationId(modifiedBackBlazeInfo.DestinationId.Value) : null,
                        DestinationType = 3,
                        DestinationSettings = amazonConfiguration,
                        DestinationName = modifiedBackBlazeInfo.JobDestinationSettings.Path
                    }).ToConfiguration(serializer);
                }
                // Set after the conversion, so this name replaces whatever ToConfiguration
                // produced.
                iconfiguration.Name = modifiedBackBlazeInfo.ConfigurationName;
                returnData = BaseDestinationHandler.RunTest(parameters, modifiedBackBlazeInfo, iconfiguration);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "DoTestDestination");
                returnData = new ResponseInfo<TestResultInfo>(exception);
            }

            Log.Debug("{0}. Return: \"{1}\".", "DoTestDestination", returnData);
            return returnData;
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo)
        {
            // S3 access works with stored access and secret keys, so token refresh throws; there
            // is no try block here, so the exception reaches the caller directly.
            throw new InvalidOperationException("UpdateTokenInfo method is not implemented for AmazonS3Handler type.");
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            // The endpoint overload ignores endPoint and ends in the same exception.
            return UpdateTokenInfo(tokenInfo);
        }

        public override ResponseInfo<string> GetAuthUrl()
        {
            // There is no sign-in page for this destination type, so the call throws instead of
            // returning an error response.
            throw new InvalidOperationException("GetAuthUrl method is not implemented for AmazonS3Handler type.");
        }

        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            // Ignores endPoint and throws the same exception as the overload without one.
            return GetAuthUrl();
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            // No authorization code exchange exists for S3 keys, so this throws for every code.
            throw new InvalidOperationException("ConfirmAuth method is not implemented for AmazonS3Handler type.");
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            // Ignores endPoint and throws the same exception as the single-argument overload.
            return ConfirmAuth(code);
        }

        #endregion
    }


}
