/*
 * Converts folder backup destinations between stored destination records and the contract objects
 * the PRINORA channel exchanges. Loading reads a record by id, deserializes its folder path and
 * credentials and, for a given job, the job-to-destination link settings; when the record is
 * missing it falls back to the most recently modified folder destination or to built-in defaults.
 * Saving serializes path and credentials into a record, allocates an id when none is given, raises
 * the version and writes the job link. Testing builds the same record only in memory and passes
 * its configuration to the inherited test runner. The load, save and test methods log failures and
 * return them inside a ResponseInfo instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.JobInfo.Email;
using DorneDex.Destination.Provider.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Destination.Folder;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Job.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.Ext;
using Tortevik.Net.DorneDex.Service.PRINORA.Destination.DefaultSetting;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using NLog;
using DestinationType = PRINORA.Channel.Contract.DataContract.Enum.DestinationType;
using FolderAccessInfo = Net.Tortevik.DorneDex.Destination.Folder.FolderAccessInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Destination
{
    /// <summary>
    /// Folder destinations have no token or authorization flow, so the auth-related overrides at
    /// the end throw instead of returning a response.
    /// </summary>
    public class FolderHandler : BaseDestinationHandler
    {
        /// <summary>
        /// Calls NLog's GetCurrentClassLogger on every access rather than caching the logger in a
        /// field.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        public FolderHandler(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        /// <summary>
        /// Here the job whose link settings are read and the job the result is assigned to are the
        /// same; the private overload lets LoadDefaultDestinationSettings keep them apart.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew = false)
        {
            return LoadDestinationSettings(jobId, destinationId, tag, asNew, jobId);
        }

        /// <summary>
        /// jobId chooses which job's link settings are read, while resultJobId is only copied into
        /// the result's JobId. asNew clears DestinationId in the result, so saving it creates a new
        /// destination instead of overwriting the source one.
        /// </summary>
        private ResponseInfo<BaseJobDestintionInfo> LoadDestinationSettings(int? jobId, int destinationId, string tag, bool asNew, int? resultJobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\"; DestinationId: \"{2}\".", "LoadDestinationSettings", jobId, destinationId);

            ResponseInfo<BaseJobDestintionInfo> result;

            try
            {
                // The database handler and the serializer below are scoped to this call by using
                // blocks.
                using (var contextDataHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    var id = new DestinationId(destinationId);
                    var destinationDataInfo = contextDataHandler.Destinations.LoadDestinationDataInfo(id);
                    // A missing record is not treated as an error: the call falls through to the
                    // template or default settings path.
                    if (destinationDataInfo == null)
                    {
                        Log.Warn("{0}. Destination not found. Loading default settings... DestinationId: \"{1}\".", "LoadDestinationSettings", destinationId);
                        result = LoadDefaultDestinationSettings(jobId, tag);
                    }
                    else
                    {
                        // Example: loading destination 5 with asNew true gives DestinationId null,
                        // so DoSaveDestinationSettings later allocates max id + 1 instead of
                        // rewriting record 5.
                        var folderJobDestinationInfo = new JobDestinationFolderInfo { JobId = resultJobId, DestinationId = asNew ? null : (int?)destinationId };
                        using (var dataSerializer = new XDataSerializer(true))
                        {
                            // The as-cast yields null when the stored record deserializes to some
                            // other configuration type.
                            var fileDestinationConfiguration = dataSerializer.ReadDestination(destinationDataInfo) as FolderConfiguration;
                            if (fileDestinationConfiguration == null)
                            {
                                // Thrown so that the catch below turns it into an error response.
                                throw new InvalidOperationException("Can't read the instance of FolderConfiguration type.");
                            }
                            // Credentials are optional: if AccessInfo is not a folder access
                            // object, the result's FolderAccessInfo stays unset. The stored
                            // UserName becomes the contract's Login.
                            var fileAccessInfo = fileDestinationConfiguration.AccessInfo as FolderAccessInfo;
                            if (fileAccessInfo != null)
                            {
                                folderJobDestinationInfo.FolderAccessInfo = new global::PRINORA.Channel.Contract.DataContract.Destination.Folder.FolderAccessInfo { Password = fileAccessInfo.Password, Login = fileAccessInfo.UserName };
                            }
                            folderJobDestinationInfo.FolderDestinationSettingsInfo = new global::PRINORA.Channel.Contract.DataContract.Destination.Folder.FolderDestinationSettingsInfo { Path = fileDestinationConfiguration.Path };
                            // With no job there is no link to read, so the advanced job settings
                            // come from the defaults factory.
                            if (!jobId.HasValue)
                            {
                                folderJobDestinationInfo.JobDestinationSettings = DefaultJobDestinationSettings.CreateDefaultJobDestionationSettings();
                            }
                            else
                            {
                                // If several links match this job and destination pair, only the
                                // first is used.
                                var jobDestinationDataInfo = contextDataHandler.Jobs.LoadJobDestinationDataInfos(new JobId(jobId.Value), id).FirstOrDefault();
                                if (jobDestinationDataInfo != null)
                                {
                                    // Retention and backup-type values are converted with
                                    // ToDesktopData, and ErrorOnFileValidation is taken from the
                                    // nested VerificationAfterUploading object.
                                    var jobDestintion = dataSerializer.Load<FolderJobDestinationInfo>(jobDestinationDataInfo.Configuration);
                                    folderJobDestinationInfo.JobDestinationSettings = new global::PRINORA.Channel.Contract.DataContract.Destination.JobDestinationSettings
                                    {
                                        BackupTypes = jobDestintion.BackupTypes.ToDesktopData(),
                                        IncKeepInfo = jobDestintion.IncKeepInfo.ToDesktopData(),
                                        KeepInfo = jobDestintion.KeepInfo.ToDesktopData(),
                                        GfsKeepInfo = jobDestintion.GfsKeepInfo.ToDesktopData(),
                                        JobDestinationType = jobDestintion.JobDestinationType,
                                        ErrorOnFileValidation = jobDestintion.VerificationAfterUploading.ErrorOnFileValidation,
                                        UseCleanupScanMode = jobDestintion.UseCleanupScanMode,
                                        SearchInSubfolders = jobDestintion.SearchInSubfolders,
                                        IsUploadSpeedLimitEnabled = jobDestintion.IsUploadSpeedLimitEnabled,
                                        MaxUploadSpeedKilobytesPerSecond = jobDestintion.MaxUploadSpeedKilobytesPerSecond,
                                    };
                                }
                                else
                                {
                                    // The result is still returned with path and credentials;
                                    // JobDestinationSettings keeps whatever value the new object
                                    // was created with.
                                    Log.Warn("{0}. JobDestination link not found. JobId: \"{1}\" DestinationId: \"{2}\".", "LoadDestinationSettings", jobId, destinationId);
                                }
                            }
                            // Computed last, because the comparison needs the path, credentials
                            // and job settings already filled in.
                            folderJobDestinationInfo.IsDefaultAdvancedSetting = DefaultSetting.DefaultFolderSetting.IsDefaultSettings(folderJobDestinationInfo);

                            result = new ResponseInfo<BaseJobDestintionInfo>(folderJobDestinationInfo);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "LoadDestinationSettings");

                result = new ResponseInfo<BaseJobDestintionInfo>(exception);
            }
            return result;
        }

        /// <summary>
        /// Uses the most recently modified folder destination as a template for new settings; if
        /// none is stored it returns factory defaults.
        /// </summary>
        public override ResponseInfo<BaseJobDestintionInfo> LoadDefaultDestinationSettings(int? jobId, string tag)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", "LoadDefaultDestinationSettings", jobId);

            ResponseInfo<BaseJobDestintionInfo> result;

            try
            {
                JobShortDestinationDataInfo jobShortDestinationData;
                using (var contextDataHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // The type is passed as its short code, the same form in which
                    // DoSaveDestinationSettings stores it.
                    jobShortDestinationData = contextDataHandler.Destinations.LoadLastModifedDestinationDataInfo((short)DestinationType.Folder, null);
                }

                if (jobShortDestinationData == null)
                {
                    Log.Debug("{0}. Loading the default destination settings...", "LoadDefaultDestinationSettings");
                    result = new ResponseInfo<BaseJobDestintionInfo>(DefaultFolderSetting.CreateDefaultSettings());
                }
                else
                {
                    Log.Debug("{0}. Loading the destination... DestinationId: \"{1}\".", "LoadDefaultDestinationSettings", jobShortDestinationData.DestinationData.DestinationId);
                    // Reads link settings from the template's own job (null if it has none),
                    // passes asNew true so the copy has no DestinationId, and passes the caller's
                    // jobId as resultJobId. Example: caller job 12 and template destination 4
                    // linked to job 3 give settings from the 3/4 link, returned with JobId 12 and
                    // DestinationId null.
                    result = LoadDestinationSettings(jobShortDestinationData.JobId?.LocalId, jobShortDestinationData.DestinationData.DestinationId.LocalId, tag, true, jobId);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "LoadDefaultDestinationSettings");

                result = new ResponseInfo<BaseJobDestintionInfo>(exception);
            }
            Log.Debug("{0}. Return: \"{1}\".", "LoadDefaultDestinationSettings", result);
            return result;
        }

        /// <summary>
        /// The argument must be a JobDestinationFolderInfo whose JobId,
        /// FolderDestinationSettingsInfo, FolderAccessInfo and JobDestinationSettings are set; a
        /// wrong type or a missing part raises an exception that the catch turns into an error
        /// response.
        /// </summary>
        protected override ResponseInfo<JobLinkDestinationShortInfo> DoSaveDestinationSettings(BaseJobDestintionInfo jobDestintionInfo)
        {
            Log.Debug("{0}. Begin. JobDestintionInfo: \"{1}\".", "DoSaveDestinationSettings", jobDestintionInfo);

            ResponseInfo<JobLinkDestinationShortInfo> result;

            try
            {
                // The explicit cast throws InvalidCastException for any other destination info
                // type.
                var box_jobDestintionInfo = (JobDestinationFolderInfo)jobDestintionInfo;
                using (var contextDataHandler = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    // Reuses the given id, or else allocates one past the highest stored id.
                    // Example: DestinationId null with max stored id 7 gives 8; null with no
                    // destinations stored gives 1.
                    var destinationId = (int)(box_jobDestintionInfo.DestinationId ?? (contextDataHandler.Destinations.GetMaxDestinationId()?.LocalId + 1 ?? 1));
                    // The existing record, if any, is read only to work out the next version
                    // number.
                    var dataInfo = contextDataHandler.Destinations.LoadDestinationDataInfo(new DestinationId(destinationId));
                    using (var dataSerializer = new XDataSerializer(true))
                    {
                        var modifiedDestinationConfiguration =
                               dataSerializer.Serialize(
                                   new FolderConfiguration
                                   {
                                       Path = box_jobDestintionInfo.FolderDestinationSettingsInfo.Path
                                   });

                        // Login is stored as UserName, the reverse of the mapping in
                        // LoadDestinationSettings.
                        var accessInfo =
                            dataSerializer.Serialize(
                                 new FolderAccessInfo
                                 {
                                     Password = box_jobDestintionInfo.FolderAccessInfo.Password,
                                     UserName = box_jobDestintionInfo.FolderAccessInfo.Login,
                                 });

                        // The folder path also serves as the destination's name. The version
                        // starts at 1 for a new record and otherwise goes up by one from the
                        // stored record, for example 3 becomes 4.
                        contextDataHandler.Destinations.SaveDestination(new DestinationDataInfo
                        {
                            AccessInfo = accessInfo,
                            DestinationId = new DestinationId(destinationId),
                            DestinationType = (short)DestinationType.Folder,
                            DestinationSettings = modifiedDestinationConfiguration,
                            DestinationName = box_jobDestintionInfo.FolderDestinationSettingsInfo.Path,
                            DestinationVersion = dataInfo == null ? 1 : dataInfo.DestinationVersion + 1
                        });

                        // The job-side settings are converted with ToJobDestinationService and
                        // serialized separately from the destination record.
                        var jobDestinationData = dataSerializer.Serialize(((JobDestinationFolderInfo)jobDestintionInfo).ToJobDestinationService());

                        // JobId.Value throws InvalidOperationException when JobId is null, so a
                        // job is required for saving. Ord is stored with the link.
                        contextDataHandler.Jobs.SaveJobDestination(new DestinationId(destinationId), new JobId(box_jobDestintionInfo.JobId.Value), jobDestinationData, jobDestintionInfo.Ord);

                        // The short info returned to the caller uses the folder path both as the
                        // destination name and as the job destination path.
                        result = new ResponseInfo<JobLinkDestinationShortInfo>(
                                     new JobLinkDestinationShortInfo
                                     {
                                         Destination = new DestinationShortInfo
                                                             {
                                                                 Name = box_jobDestintionInfo.FolderDestinationSettingsInfo.Path,
                                                                 Id = destinationId,
                                                                 DestinationType = DestinationType.Folder
                                                             },
                                         JobDestination = new global::PRINORA.Channel.Contract.DataContract.JobDestinationShortInfo
                                         {
                                             // IsEmergency is true only when the job destination
                                             // type is Emergency.
                                             Path = box_jobDestintionInfo.FolderDestinationSettingsInfo.Path,
                                             IsEmergency = (box_jobDestintionInfo.JobDestinationSettings.JobDestinationType == global::PRINORA.Channel.Contract.DataContract.Destination.JobDestinationType.Emergency)
                                         }
                                     });
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "DoSaveDestinationSettings");

                result = new ResponseInfo<JobLinkDestinationShortInfo>(exception);
            }
            Log.Debug("{0}. Return: \"{1}\".", "DoSaveDestinationSettings", result);
            return result;
        }

        /// <summary>
        /// Nothing is written to the database: the record is only assembled in memory so it can be
        /// turned into a configuration object for the test.
        /// </summary>
        protected override ResponseInfo<TestResultInfo> DoTestDestination(BaseJobDestintionInfo jobDestinationInfo, Dictionary<string, string> parameters)
        {
            Log.Debug("{0}. Begin. JobDestinationInfo: \"{1}\".", "DoTestDestination", jobDestinationInfo);

            ResponseInfo<TestResultInfo> result;

            try
            {
                // As in saving, the cast and the FolderDestinationSettingsInfo and
                // FolderAccessInfo parts must be valid, or the catch returns an error response.
                var jobDestintionInfo = (JobDestinationFolderInfo)jobDestinationInfo;
                IConfiguration config;
                using (var dataSerializer = new XDataSerializer(true))
                {
                    var modifiedDestinationConfiguration =
                           dataSerializer.Serialize(
                               new FolderConfiguration
                               {
                                   Path = jobDestintionInfo.FolderDestinationSettingsInfo.Path
                               });

                    var accessInfo =
                        dataSerializer.Serialize(
                             new FolderAccessInfo
                             {
                                 Password = jobDestintionInfo.FolderAccessInfo.Password,
                                 UserName = jobDestintionInfo.FolderAccessInfo.Login,
                             });

                    // No DestinationVersion is set because this record is never saved, and
                    // DestinationId stays null for a destination that has no id yet.
                    var info = new DestinationDataInfo
                    {
                        AccessInfo = accessInfo,
                        DestinationId = jobDestintionInfo.DestinationId == null ? null : new DestinationId(jobDestintionInfo.DestinationId.Value),
                        DestinationType = (short)DestinationType.Folder,
                        DestinationSettings = modifiedDestinationConfiguration,
                        DestinationName = jobDestintionInfo.FolderDestinationSettingsInfo.Path
                    };

                    // The configuration is built while the serializer is still alive, since
                    // ToConfiguration receives it as an argument.
                    config = info.ToConfiguration(dataSerializer);
                }

                // The configuration name comes from the contract's ConfigurationName, not from the
                // folder path used as DestinationName above.
                config.Name = jobDestintionInfo.ConfigurationName;
                // The test itself is delegated to RunTest together with the caller's parameters.
                result = RunTest(parameters, jobDestintionInfo, config);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "DoTestDestination");

                result = new ResponseInfo<TestResultInfo>(exception);
            }
            Log.Debug("{0}. Return: \"{1}\".", "DoTestDestination", result);
            return result;
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo jobDestinationInfo)
        {
            // Thrown outside any try block, so it reaches the caller as an exception instead of an
            // error response.
            throw new InvalidOperationException("UpdateTokenInfo method is not implemented for FolderHandler type.");
        }

        public override ResponseInfo<TokenInfo> UpdateTokenInfo(TokenInfo tokenInfo, string endPoint)
        {
            // endPoint is ignored, so this overload ends in the same exception.
            return UpdateTokenInfo(tokenInfo);
        }

        public override ResponseInfo<string> GetAuthUrl()
        {
            // Folder destinations have no authorization URL; the exception goes straight to the
            // caller.
            throw new InvalidOperationException("GetAuthUrl method is not implemented for FolderHandler type.");
        }

        public override ResponseInfo<string> GetAuthUrl(string endPoint)
        {
            // endPoint is ignored, so this overload throws in the same way.
            return GetAuthUrl();
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code)
        {
            // There is no authorization code to confirm for a folder, so the exception goes
            // straight to the caller.
            throw new InvalidOperationException("ConfirmAuth method is not implemented for FolderHandler type.");
        }

        public override ResponseInfo<TokenInfo> ConfirmAuth(string code, string endPoint)
        {
            // code is passed on and endPoint is ignored, so this overload throws in the same way.
            return ConfirmAuth(code);
        }
    }
}
