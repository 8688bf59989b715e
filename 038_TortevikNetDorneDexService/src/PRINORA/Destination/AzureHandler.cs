/*
 * Converts Azure storage destination settings between the contract objects used by callers and the
 * serialized records kept in the context database, and tests a configuration without saving it.
 * Loading reads the destination record and, when a job is given, its job link, deserializes both
 * and merges them into one JobDestinationAzureInfo. If the destination is missing,
 * LoadDestinationSettings falls back to LoadDefaultDestinationSettings, which in turn calls
 * LoadDestinationSettings again with asNew set to copy the most recently modified Azure
 * destination. Saving runs the same conversion the other way and writes the destination record
 * first, then the job link that points to it. Each public operation catches its own exceptions and
 * returns them inside a ResponseInfo, except the authorization members, which throw.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NLog;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using DorneDex.Destination.AzureStorage2.Impl;
using Net.Tortevik.DorneDex.Destination.Core;
using DorneDex.Destination.Provider.Data;
using PrinoraContractDataContract = PRINORA.Channel.Contract.DataContract;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Tortevik.Net.DorneDex.Service.Context;
using PRINORA.Channel.Contract.DataContract.Destination.Azure;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Enum;

using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    /// <summary>
    /// Handler for the Azure destination type; the token and authorization members exist only to
    /// satisfy the base contract and are not supported here.
    /// </summary>
    public class AzureHandler : BaseDestinationHandler
    {
        #region Constructor

        public AzureHandler(ServiceContext serviceContext):base(serviceContext)
        {
        }
        #endregion

        #region IDestinationHandler Members

        /// <summary>
        /// Builds the full settings for one destination, merged with the job-specific link settings
        /// when jobId is given. When asNew is true the result carries no DestinationId, so a later
        /// save assigns a fresh id instead of overwriting this destination.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
        {
            Log.Debug("{0}. JobId: \"{1}\"; DestinationId: \"{2}\"",nameof(LoadDestinationSettings), jobId, destinationId);

            try
            {
                // The database handler is disposed when the method returns, so every read,
                // including the job link lookup below, happens inside this block.
                using (var jdb = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var destinationIdClass = new DestinationId(destinationId);
                    var destination = jdb.Destinations.LoadDestinationDataInfo(destinationIdClass);
                    if (destination == null)
                    {
                        Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\"", nameof(LoadDestinationSettings), destinationId);
                        // The fallback copies the last modified Azure destination or builds
                        // built-in defaults, so a missing id still yields a usable result rather
                        // than an error.
                        return LoadDefaultDestinationSettings(jobId, tag);
                    }

                    // A null DestinationId marks the result as a copy: with asNew, destination 5
                    // is read but returned with DestinationId null.
                    var jobDestinationAzureInfo = new JobDestinationAzureInfo
                    {
                        JobId = jobId,
                        DestinationId = asNew ? (int?)null : destinationId
                    };

                    using (var serializer = new XDataSerializer(true))
                    {
                        // The stored settings must deserialize to StorageConfiguration; any other
                        // type is treated as corrupt data and ends up as an error response through
                        // the catch.
                        var azureConfiguration = serializer.ReadDestination(destination) as StorageConfiguration;
                        if (azureConfiguration == null)
                        {
                            throw new InvalidOperationException("Can't read the instance of StorageConfiguration type.");
                        }

                        // Credentials are copied only when the access info is a StorageAccessInfo;
                        // otherwise AzureAccessInfo is not assigned.
                        var storageAccessInfo = azureConfiguration.AccessInfo as StorageAccessInfo;
                        if (storageAccessInfo != null)
                        {
                            jobDestinationAzureInfo.AzureAccessInfo = new AzureAccessInfo
                            {        
                                AccountName = storageAccessInfo.AccountName,
                                AccountKey = storageAccessInfo.AccountKey
                            };
                        }

                        jobDestinationAzureInfo.AzureSettingsInfo = azureConfiguration.ToAzureDestinationSettingsInfo();

                        // Without a job there is no link to read, so generic per-job settings are
                        // used.
                        if (!jobId.HasValue)
                        {
                            jobDestinationAzureInfo.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                        }
                        else
                        {
                            // Only the first link for this job and destination pair is used.
                            var jobDestination = jdb.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), destinationIdClass).FirstOrDefault();
                            if (jobDestination == null)
                            {
                                // The result is still returned, but no JobDestinationSettings is
                                // assigned to it.
                                Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\"", nameof(LoadDestinationSettings), jobId, destinationId);
                            }
                            else
                            {
                                // The link configuration holds retention, path, verification and
                                // upload-limit values, which are converted to their contract forms
                                // below.
                                var jobDestinationInfo = serializer.Load<StorageJobDestinationInfo>(jobDestination.Configuration);

                                jobDestinationAzureInfo.JobDestinationSettings = new PrinoraContractDataContract.Destination.JobDestinationSettings
                                {
                                    BackupTypes = jobDestinationInfo.BackupTypes.ToDesktopData(),
                                    IncKeepInfo = jobDestinationInfo.IncKeepInfo.ToDesktopData(),
                                    KeepInfo = jobDestinationInfo.KeepInfo.ToDesktopData(),
                                    GfsKeepInfo = jobDestinationInfo.GfsKeepInfo.ToDesktopData(),
                                    JobDestinationType = jobDestinationInfo.JobDestinationType,
                                    Path = jobDestinationInfo.Path,
                                    ErrorOnFileValidation = jobDestinationInfo.VerificationAfterUploading.ErrorOnFileValidation,
                                    UseCleanupScanMode = jobDestinationInfo.UseCleanupScanMode,
                                    SearchInSubfolders = jobDestinationInfo.SearchInSubfolders,
                                    IsUploadSpeedLimitEnabled = jobDestinationInfo.IsUploadSpeedLimitEnabled,
                                    MaxUploadSpeedKilobytesPerSecond = jobDestinationInfo.MaxUploadSpeedKilobytesPerSecond,
                                };

                                // The concurrent upload count is stored per job link but shown on
                                // AzureSettingsInfo, so it is written after that object is built
                                // and overrides the value it was built with.
                                jobDestinationAzureInfo.AzureSettingsInfo.MaxConcurrentUploads = jobDestinationInfo.MaxConcurrentUploads;
                            }
                        }

                        // Computed last because it compares the fully populated object, including
                        // the job settings and the upload count set above, against the defaults.
                        jobDestinationAzureInfo.IsDefaultAdvancedSetting = DefaultAzureSetting.IsDefaultSettings(jobDestinationAzureInfo);

                        return new PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.BaseJobDestintionInfo>(jobDestinationAzureInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and returned in the response rather than rethrown.
                Log.Error(ex, nameof(LoadDestinationSettings));
                return new PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.BaseJobDestintionInfo>(ex);
            }
        }

        /// <summary>
        /// Gives settings for a new Azure destination: a copy of the most recently modified Azure
        /// destination when one exists, otherwise built-in defaults.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(LoadDefaultDestinationSettings), jobId);
            PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.BaseJobDestintionInfo> result;
            try
            {
                JobShortDestinationDataInfo jobShortDestinationInfo;
                using (var cdh = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // The handler is released before the nested load below, which opens its own
                    // database handler.
                    jobShortDestinationInfo = cdh.Destinations.LoadLastModifedDestinationDataInfo((short)DestinationType.Azure);
                }

                // When no Azure destination has been stored yet, the result comes from
                // DefaultAzureSetting rather than the database.
                if (jobShortDestinationInfo == null)
                {
                    Log.Debug("{0}. Loading the default destination settings...", nameof(LoadDefaultDestinationSettings));
                    result = new PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.BaseJobDestintionInfo>(DefaultAzureSetting.CreateDefaultSettings());
                }
                else
                {
                    Log.Debug("{0}. Loading the destination... DestinationId: \"{1}\".", nameof(LoadDefaultDestinationSettings), jobShortDestinationInfo.DestinationData.DestinationId);
                    // Loads the found destination with its own job's link settings and asNew set,
                    // so the copy keeps the retention and path choices but has no DestinationId.
                    result = LoadDestinationSettings(jobShortDestinationInfo.JobId?.LocalId, jobShortDestinationInfo.DestinationData.DestinationId.LocalId, tag, true);
                    // The copy is returned for the caller's job.
                    if (result.Value != null)
                        result.Value.JobId = jobId;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(LoadDefaultDestinationSettings));
                result = new PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.BaseJobDestintionInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".",nameof(LoadDefaultDestinationSettings), result);
            return result;
        }

        /// <summary>
        /// Persists an Azure destination and its link to a job, returning the short info callers
        /// use to list the link. A null DestinationId creates a new destination; otherwise the
        /// existing record with that id is replaced.
        /// </summary>
        protected override PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.JobLinkDestinationShortInfo> DoSaveDestinationSettings(PrinoraContractDataContract.Destination.BaseJobDestintionInfo jobDestintionInfo)
        {
            Log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".",nameof(DoSaveDestinationSettings), jobDestintionInfo);
            PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.JobLinkDestinationShortInfo> result;
            try
            {
                // A wrong runtime type raises InvalidCastException, which the catch turns into an
                // error response.
                var azureDestinationInfo = (JobDestinationAzureInfo)jobDestintionInfo;

                using (var cdh = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // New ids are one past the current maximum: with a largest stored id of 7 the
                    // new destination gets 8, and with no destinations at all it gets 1.
                    var destinationId = azureDestinationInfo.DestinationId ?? ((cdh.Destinations.GetMaxDestinationId()?.LocalId ?? 0) + 1);
                    // Read before saving only to compute the next version number.
                    var oldDestinationInfo = cdh.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));

                    using (var dataSerializer = new XDataSerializer(true))
                    {
                        // The settings and the credentials are serialized separately because the
                        // destination record keeps them in separate fields.
                        var configurationXml = dataSerializer.Serialize(azureDestinationInfo.ToAzureConfiguration());

                        var accessInfoXml = dataSerializer.Serialize(new StorageAccessInfo
                        {
                            AccountKey = azureDestinationInfo.AzureAccessInfo.AccountKey,
                            AccountName = azureDestinationInfo.AzureAccessInfo.AccountName
                        });

                        // The version increases on every save: a record at version 3 becomes 4,
                        // and a new record starts at 1. The container name doubles as the display
                        // name.
                        cdh.Destinations.SaveDestination(new DestinationDataInfo
                        {
                            AccessInfo = accessInfoXml,
                            DestinationId = new DestinationId(destinationId),
                            DestinationType = (short)DestinationType.Azure,
                            DestinationSettings = configurationXml,
                            DestinationName = azureDestinationInfo.AzureSettingsInfo.Container,
                            DestinationVersion = oldDestinationInfo != null ? oldDestinationInfo.DestinationVersion + 1 : 1
                        });

                        // The per-job settings are serialized into their own document and saved as
                        // the job link below.
                        var configurationJobDestinationXml = dataSerializer.Serialize(azureDestinationInfo.ToJobDestinationService());

                        // The link is written after the destination so it references a saved
                        // destination id. JobId must have a value; if it is null, reading Value
                        // throws and the catch returns that exception in the response.
                        cdh.Jobs.SaveJobDestination(new DestinationId(destinationId), new JobId(azureDestinationInfo.JobId.Value), configurationJobDestinationXml, jobDestintionInfo.Ord);

                        // Path and the emergency flag come from the job settings, so
                        // JobDestinationSettings must be set for the response to be built.
                        result = new PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.JobLinkDestinationShortInfo>(
                            new PrinoraContractDataContract.JobLinkDestinationShortInfo
                            {
                                Destination = new PrinoraContractDataContract.DestinationShortInfo
                                {
                                    Name = azureDestinationInfo.AzureSettingsInfo.Container,
                                    Id = destinationId,
                                    DestinationType = DestinationType.Azure
                                },
                                JobDestination = new PrinoraContractDataContract.JobDestinationShortInfo
                                {
                                    Path = azureDestinationInfo.JobDestinationSettings.Path,
                                    IsEmergency = azureDestinationInfo.JobDestinationSettings.JobDestinationType == PrinoraContractDataContract.Destination.JobDestinationType.Emergency
                                }
                            });
                    }
                }


            }
            catch (Exception ex)
            {
                // Nothing here undoes a destination already saved when the later link save fails.
                Log.Error(ex, nameof(DoSaveDestinationSettings));
                result = new PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.JobLinkDestinationShortInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".",nameof(DoSaveDestinationSettings), result);
            return result;
        }

        /// <summary>
        /// Checks a configuration before it is stored: it builds the same record a save would
        /// write, keeps it only in memory and passes it to RunTest with the caller's parameters.
        /// </summary>
        protected override PrinoraContractDataContract.ResponseInfo<TestResultInfo> DoTestDestination(PrinoraContractDataContract.Destination.BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
        {
            Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", nameof(DoTestDestination), jobDestinationInfo);
            PrinoraContractDataContract.ResponseInfo<TestResultInfo> result;
            try
            {
                // As in saving, a non-Azure object raises InvalidCastException and is returned as
                // an error.
                var azureDestinationInfo = (JobDestinationAzureInfo)jobDestinationInfo;

                IConfiguration destinationService;
                // ToConfiguration takes the serializer as an argument, so the conversion must
                // finish before the using block disposes it.
                using (var dataSerializer = new XDataSerializer(true))
                {
                    var configurationXml = dataSerializer.Serialize(azureDestinationInfo.ToAzureConfiguration());
                    var accessXml = dataSerializer.Serialize(new StorageAccessInfo
                    {
                        AccountKey = azureDestinationInfo.AzureAccessInfo.AccountKey,
                        AccountName = azureDestinationInfo.AzureAccessInfo.AccountName
                    });

                    // Unlike saving, the name here is the job path rather than the container, and
                    // a missing DestinationId stays null instead of being assigned a new id.
                    destinationService = new DestinationDataInfo
                    {
                        DestinationId = azureDestinationInfo.DestinationId.HasValue ? new DestinationId(azureDestinationInfo.DestinationId.Value) : null,
                        AccessInfo = accessXml,
                        DestinationType = (short)DestinationType.Azure,
                        DestinationSettings = configurationXml,
                        DestinationName = azureDestinationInfo.JobDestinationSettings.Path
                    }.ToConfiguration(dataSerializer);
                }

                // Set after conversion, so it replaces whatever name ToConfiguration produced from
                // DestinationName.
                destinationService.Name = azureDestinationInfo.ConfigurationName;

                // The outcome, success or failure, comes from RunTest; only exceptions raised
                // while building the configuration are caught here.
                result = RunTest(parameters, azureDestinationInfo, destinationService);
            }
            catch (Exception ex)
            {
                // Exceptions during the conversion or the test run are logged and returned as an
                // error response.
                Log.Error(ex, nameof(DoTestDestination));
                result = new PrinoraContractDataContract.ResponseInfo<TestResultInfo>(ex);
            }

            Log.Debug("{0}. Return: \"{1}\".",nameof(DoTestDestination), result);
            return result;
        }

        #endregion

        #region IAzureService Members

        /// <summary>
        /// Azure storage uses an account name and key, so token refresh is unsupported; the
        /// exception propagates instead of being wrapped in a ResponseInfo.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.TokenInfo> UpdateTokenInfo(PrinoraContractDataContract.Destination.TokenInfo tokenInfo)
        {
            throw new InvalidOperationException("UpdateTokenInfo method is not implemented for AzureHandler type.");
        }

        /// <summary>
        /// The endpoint is ignored and the call delegates, so this overload throws as well.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.TokenInfo> UpdateTokenInfo(PrinoraContractDataContract.Destination.TokenInfo tokenInfo, string endPoint)
        {
            return UpdateTokenInfo(tokenInfo);
        }

        /// <summary>
        /// No authorization URL exists for key-based Azure access; calling this throws rather than
        /// returning an error response.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<string> GetAuthUrl()
        {
            throw new InvalidOperationException("GetAuthUrl method is not implemented for AzureHandler type.");
        }

        /// <summary>
        /// Delegates to the parameterless overload, so it always throws and the endpoint is never
        /// used.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            return GetAuthUrl();
        }

        /// <summary>
        /// Confirming an authorization code is unsupported for this destination type and throws.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.TokenInfo> ConfirmAuth(string code)
        {
            throw new InvalidOperationException("ConfirmAuth method is not implemented for AzureHandler type.");
        }

        /// <summary>
        /// The endpoint is discarded and the call delegates to the throwing overload.
        /// </summary>
        public override PrinoraContractDataContract.ResponseInfo<PrinoraContractDataContract.Destination.TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            return ConfirmAuth(code);
        }

        #endregion

        /// <summary>
        /// Each access calls LogManager.GetCurrentClassLogger again rather than caching the logger
        /// in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
