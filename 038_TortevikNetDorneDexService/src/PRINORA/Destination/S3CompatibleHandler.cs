/*
 * Handles S3-compatible storage destinations: it loads stored settings into job destination data
 * contracts, saves them back and tests them before use. Loading reads the destination record and,
 * when a job is given, the job's link to it, through ContextDatabaseHandler. Both are deserialized
 * with XDataSerializer and mapped onto a JobDestinationS3CompatibleInfo. Loading defaults reuses
 * the most recently modified S3-compatible destination as a template, matched by tag when one is
 * given, or falls back to built-in defaults. Saving serializes the configuration and access keys,
 * writes the destination with a raised version, then links it to the job. Failures in loading by
 * id, saving and testing are logged and returned inside ResponseInfo instead of being thrown.
 */
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.AmazonS3;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using PRINORA.Channel.Contract.DataContract.Destination.S3Compatible;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.Net.DorneDex.Service.Context;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINORA.Channel.Contract.DataContract.Enum;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    class S3CompatibleHandler : BaseDestinationHandler
    {
        /// <summary>
        /// Every access asks NLog for the class logger again rather than caching one in a field.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        public S3CompatibleHandler(ServiceContext serviceContext) :
            base(serviceContext)
        {
        }

        /// <summary>
        /// This destination type has no token-based authorization, so the auth and token members
        /// throw InvalidOperationException directly instead of returning an error inside
        /// ResponseInfo.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            throw new InvalidOperationException("ConfirmAuth method is not implemented for S3CompatibleHandler type.");
        }

        /// <summary>
        /// The endpoint is ignored; delegating to the parameterless overload makes this throw the
        /// same exception.
        /// </summary>
        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            return ConfirmAuth(code);
        }

        public override ResponseInfo<string> GetAuthUrl()
        {
            throw new InvalidOperationException("GetAuthUrl method is not implemented for S3CompatibleHandler type.");
        }

        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            return GetAuthUrl();
        }

        /// <summary>
        /// Returns a template for a new destination rather than an existing one. When jobId is null
        /// the template gets no job link.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; Tag: \"{2}\".", nameof(LoadDefaultDestinationSettings), jobId, tag);
            ResponseInfo<BaseJobDestintionInfo> sResult;

            JobShortDestinationDataInfo mostRecentJob;
            using (var data = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                // An empty or null tag passes null. Otherwise the tag is wrapped into a pattern;
                // for example, tag Wasabi gives %PresetType="Wasabi"%. The database context is
                // disposed before any further loading.
                mostRecentJob = data.Destinations.LoadLastModifedDestinationDataInfo((short)DestinationType.S3Compatible, string.IsNullOrEmpty(tag) ? null : $"%PresetType=\"{tag}\"%");
            }

            if (null == mostRecentJob)
            {
                Log.Debug("{0}. Create the default destination settings...", nameof(LoadDefaultDestinationSettings));
                // No earlier S3-compatible destination matched, so the result comes from built-in
                // defaults and makes no further database call.
                sResult = new ResponseInfo<BaseJobDestintionInfo>(DefaultSetting.DefaultS3CompatibleSetting.CreateDefaultSettings());


            }
            else
            {
                Log.Debug("{0}. Loading the destination settings... DestinationId: \"{1}\".", nameof(LoadDefaultDestinationSettings), mostRecentJob.DestinationData.DestinationId);
                // Reuses the full loader with the template's own job and destination, so its
                // job-specific transfer settings are copied too. asNew is passed as true. If that
                // loader fails, the ResponseInfo carries the exception and Value is null, which
                // the check below allows for.
                sResult = LoadDestinationSettings(mostRecentJob.JobId?.LocalId, mostRecentJob.DestinationData.DestinationId.LocalId, tag, true);
                // Without this reset, saving the template would overwrite the existing destination
                // instead of creating a new one. The copy is returned for the caller's job.
                if (null != sResult.Value)
                {
                    sResult.Value.DestinationId = null;
                    sResult.Value.JobId = jobId;
                }
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDefaultDestinationSettings), sResult);

            return sResult;
        }

        /// <summary>
        /// Builds the contract from the destination record and, when jobId is given, from that
        /// job's link to it. If the destination id is unknown, the method falls through to
        /// LoadDefaultDestinationSettings, which can call back into this method with the most
        /// recent destination. Any exception, including a failed cast or deserialization, becomes
        /// an error ResponseInfo.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);
            ResponseInfo<BaseJobDestintionInfo> sResult;
            try
            {
                using (var data = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var sDestinationIdService = new DestinationId(destinationId);
                    var sDestDataInfo = data.Destinations.LoadDestinationDataInfo(sDestinationIdService);

                    if (null == sDestDataInfo)
                    {
                        Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", nameof(LoadDestinationSettings), destinationId);
                        sResult = LoadDefaultDestinationSettings(jobId, tag);
                    }
                    else
                    {

                        // asNew only affects this initial value. The PropagateValue block below
                        // assigns DestinationId again from the parameter.
                        var sJobS3CompResult = new JobDestinationS3CompatibleInfo()
                        {
                            JobId = jobId,
                            DestinationId = !asNew ? destinationId : (int?)null
                        };

                        using (var s = new XDataSerializer(true))
                        {
                            // The as cast yields null when the stored record deserializes to a
                            // different configuration type. The throw that follows is then caught
                            // below and returned as an error response.
                            var sCompatibleConfiguration = s.ReadDestination(sDestDataInfo) as S3CompatibleConfiguration;

                            if (null == sCompatibleConfiguration)
                                throw new InvalidOperationException("Can't read the instance of S3Configuration type.");


                            // Access keys are copied only when the stored access info is an
                            // S3AccessInfo. Otherwise S3AccessInfo keeps whatever the new
                            // contract's initializer left.
                            var sS3AccessInfo = sCompatibleConfiguration.AccessInfo as S3AccessInfo;

                            if (null != sS3AccessInfo)
                                sJobS3CompResult.S3AccessInfo = new AmazonS3AccessInfo()
                                {
                                    AccessKey = sS3AccessInfo.AccessKey,
                                    SecretKey = sS3AccessInfo.SecretKey
                                };




                            // Must run before the jobId branch, because both branches then
                            // overwrite MultipleParallelThread on this object.
                            sJobS3CompResult.S3SettingsInfo = sCompatibleConfiguration.ToS3DestinationSettingsInfo();

                            // Without a job there is no link record to read, so the job-level
                            // settings come from the shared defaults.
                            if (null == jobId)
                            {
                                sJobS3CompResult.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                                sJobS3CompResult.S3SettingsInfo.MultipleParallelThread = 4;
                            }
                            else
                            {
                                // Only the first link for this job and destination pair is used.
                                // If no link exists, only a warning is logged, and
                                // JobDestinationSettings and MultipleParallelThread stay as set
                                // earlier.
                                var sJobDestination = data.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), sDestinationIdService).FirstOrDefault();

                                if (null == sJobDestination)
                                {
                                    Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".", nameof(LoadDestinationSettings), jobId, destinationId);
                                }
                                else
                                {
                                    // The link's Configuration holds the serialized per-job
                                    // transfer settings (retention, path, speed limit,
                                    // concurrency), which are mapped field by field onto the
                                    // desktop contract.
                                    var sTransfer = s.Load<S3CompatibleJobDestinationInfo>(sJobDestination.Configuration);

                                    sJobS3CompResult.JobDestinationSettings = new JobDestinationSettings()
                                    {
                                        BackupTypes = sTransfer.BackupTypes.ToDesktopData(),
                                        IncKeepInfo = sTransfer.IncKeepInfo.ToDesktopData(),
                                        KeepInfo = sTransfer.KeepInfo.ToDesktopData(),
                                        GfsKeepInfo = sTransfer.GfsKeepInfo.ToDesktopData(),
                                        JobDestinationType = sTransfer.JobDestinationType,
                                        Path = sTransfer.Path,
                                        ErrorOnFileValidation = sTransfer.VerificationAfterUploading.ErrorOnFileValidation,
                                        UseCleanupScanMode = sTransfer.UseCleanupScanMode,
                                        SearchInSubfolders = sTransfer.SearchInSubfolders,
                                        IsUploadSpeedLimitEnabled = sTransfer.IsUploadSpeedLimitEnabled,
                                        MaxUploadSpeedKilobytesPerSecond = sTransfer.MaxUploadSpeedKilobytesPerSecond
                                    };


                                    // A stored concurrency of zero is shown as one upload thread;
                                    // for example, 0 gives 1 and 5 stays 5.
                                    sJobS3CompResult.S3SettingsInfo.MultipleParallelThread = sTransfer.MaxConcurrentUploads == 0 ? (byte)1 : sTransfer.MaxConcurrentUploads;
                                }
                            }

                            #region PropagateValue

                            // LoadDefaultDestinationSettings later clears DestinationId and
                            // replaces JobId on the copy it returns.
                            sJobS3CompResult.JobId = jobId;
                            sJobS3CompResult.DestinationId = destinationId;
                            // Must come last, after every field above is filled, because the
                            // comparison against the default advanced settings reads the finished
                            // contract.
                            sJobS3CompResult.IsDefaultAdvancedSetting = DefaultSetting.DefaultS3CompatibleSetting.IsDefaultAdvancedSettings(sJobS3CompResult);
                            #endregion
                            sResult = new ResponseInfo<BaseJobDestintionInfo>(sJobS3CompResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "LoadDestinationSettings");
                sResult = new ResponseInfo<BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(LoadDestinationSettings), sResult);

            return sResult;
        }


        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo jobDestinationInfo)
        {
            throw new InvalidOperationException("UpdateTokenInfo method is not implemented for S3CompatibleHandler type.");
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            return UpdateTokenInfo(tokenInfo);
        }



        /// <summary>
        /// Creates or updates one destination record and the job's link to it, then returns a short
        /// summary for the caller. A non-S3-compatible argument becomes null through the as cast;
        /// the first member access then throws, and the catch turns that into an error response.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo baseJobDestintionInfo)
        {
            Log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", nameof(DoSaveDestinationSettings), baseJobDestintionInfo);
            ResponseInfo<JobLinkDestinationShortInfo> sResult;
            try
            {
                var sJobDestinationS3CompatibleInfo = baseJobDestintionInfo as JobDestinationS3CompatibleInfo;

                using (var data = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // An existing DestinationId is kept. Otherwise the next id is the current
                    // maximum plus one, or 1 when no destination exists yet; for example, a
                    // maximum of 7 gives 8.
                    var destId = sJobDestinationS3CompatibleInfo.DestinationId ?? data.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1;
                    // Read only to learn the current version; a new id finds nothing here.
                    var sCurrentDestination = data.Destinations.LoadDestinationDataInfo(new DestinationId(destId));

                    using (var serializer = new XDataSerializer(true))
                    {
                        // The bucket, endpoint and related options and the access keys are
                        // serialized separately, matching the separate DestinationSettings and
                        // AccessInfo columns that LoadDestinationSettings reads back.
                        var destinationSettings = serializer.Serialize(sJobDestinationS3CompatibleInfo.ToS3Configuration());
                        var accessInfo = serializer.Serialize(new S3AccessInfo
                        {
                            SecretKey = sJobDestinationS3CompatibleInfo.S3AccessInfo.SecretKey,
                            AccessKey = sJobDestinationS3CompatibleInfo.S3AccessInfo.AccessKey
                        });

                        // The version grows by one on each save: an existing version 3 is written
                        // as 4, and a new record starts at 1. The bucket name doubles as the
                        // destination's display name.
                        data.Destinations.SaveDestination(new DestinationDataInfo
                        {
                            AccessInfo = accessInfo,
                            DestinationId = new DestinationId(destId),
                            DestinationType = (short)DestinationType.S3Compatible,
                            DestinationSettings = destinationSettings,
                            DestinationName = sJobDestinationS3CompatibleInfo.S3SettingsInfo.Bucket,
                            DestinationVersion = (sCurrentDestination?.DestinationVersion + 1 ?? 1)
                        });

                        var sSettings = serializer.Serialize(sJobDestinationS3CompatibleInfo.ToJobDestinationService());

                        // JobId.Value throws when the contract has no job. That exception is
                        // caught below, after the destination record has already been saved. Ord
                        // is taken from the base argument and keeps the job's destination
                        // ordering.
                        data.Jobs.SaveJobDestination(new DestinationId(destId), new JobId(sJobDestinationS3CompatibleInfo.JobId.Value), sSettings, baseJobDestintionInfo.Ord);

                        // The returned summary mirrors what was saved. The tag is the preset
                        // type's name, and the destination is flagged as emergency only for that
                        // job destination type.
                        sResult = new ResponseInfo<JobLinkDestinationShortInfo>(new JobLinkDestinationShortInfo
                        {
                            Destination = new DestinationShortInfo
                            {
                                Name = sJobDestinationS3CompatibleInfo.S3SettingsInfo.Bucket,
                                Id = destId,
                                DestinationType = DestinationType.S3Compatible,
                                Tag = sJobDestinationS3CompatibleInfo.S3SettingsInfo.PresetType.ToString()
                            },
                            JobDestination = new JobDestinationShortInfo
                            {
                                Path = sJobDestinationS3CompatibleInfo.JobDestinationSettings.Path,
                                IsEmergency = sJobDestinationS3CompatibleInfo.JobDestinationSettings.JobDestinationType == JobDestinationType.Emergency
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DoSaveDestinationSettings));
                sResult = new ResponseInfo<JobLinkDestinationShortInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoSaveDestinationSettings), sResult);
            return sResult;
        }

        /// <summary>
        /// Выполнение теста с хранилищем, для определения, сможет ли задача загрузит файлы туда.
        /// </summary>
        /// <param name="jobDestinationInfo">
        /// Параметры задачи и хранилища.
        /// </param>
        /// <param name="parameters">
        /// Параметры запроса.
        /// </param>
        /// <returns>
        /// Результаты выполнения запроса.
        /// </returns>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
        {
            // Builds the destination configuration entirely in memory from the contract, without
            // saving anything, so unsaved settings can be checked before they are stored.
            Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".",
                nameof(DoTestDestination), jobDestinationInfo);
            ResponseInfo<TestResultInfo> retVal;
            try
            {
                // A direct cast, so a contract of another type throws InvalidCastException, which
                // is caught below and returned as an error response.
                var s3CompatibleJi = (JobDestinationS3CompatibleInfo)jobDestinationInfo;

                IConfiguration destinationInfo;
                using (var sXDataSerializer = new XDataSerializer(true))
                {

                    var s3AccesSettings = sXDataSerializer.Serialize(s3CompatibleJi.ToS3Configuration());

                    var accessInfo = sXDataSerializer.Serialize(new S3AccessInfo(s3CompatibleJi.S3AccessInfo.AccessKey,
                        s3CompatibleJi.S3AccessInfo.SecretKey));

                    // DestinationId stays null for a destination that has never been saved. The
                    // job path stands in as the name here, and the configuration name is applied
                    // after conversion.
                    var sJobDestinationInfo = new DestinationDataInfo
                    {
                        DestinationId = s3CompatibleJi.DestinationId != null ? new DestinationId(s3CompatibleJi.DestinationId.Value) : null,
                        AccessInfo = accessInfo,
                        DestinationType = (short)DestinationType.S3Compatible,
                        DestinationSettings = s3AccesSettings,
                        DestinationName = s3CompatibleJi.JobDestinationSettings.Path
                    };

                    // Only the path and upload concurrency are carried over; retention and
                    // speed-limit settings play no part in the test.
                    var configurationTransfer = new S3CompatibleJobDestinationInfo
                    {
                        Path = s3CompatibleJi.JobDestinationSettings.Path,
                        MaxConcurrentUploads = s3CompatibleJi.S3SettingsInfo.MultipleParallelThread,
                    };

                    destinationInfo = sJobDestinationInfo.ToConfiguration(configurationTransfer, false);
                }
                // Set after the serializer is disposed, because the configuration is already built
                // and no longer needs it.
                destinationInfo.Name = s3CompatibleJi.ConfigurationName;

                // The base class's RunTest performs the actual check with the request parameters,
                // the original contract and the built configuration.
                retVal = RunTest(parameters, s3CompatibleJi, destinationInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(DoTestDestination));
                retVal = new ResponseInfo<TestResultInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".",
                nameof(DoTestDestination), retVal);

            return retVal;
        }
    }
}
