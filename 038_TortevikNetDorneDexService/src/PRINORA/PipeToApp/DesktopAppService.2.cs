using NLog;
using Tortevik.Desktop.Foundations.AgentMonitoring;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo.Attributes;
using PRINORA.Channel.Contract.DataContract.ServiceState;
using PRINORA.Channel.Contract.OperationContract;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Maintenance;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.Client.Common.DatabaseIndexing;
using Net.Tortevik.Client.Common.DestinationProvider;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.Net.DorneDex.Service.Client.Content;
using Tortevik.Net.DorneDex.Service.Client.Job;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.State;
using Tortevik.Net.DorneDex.Service.State.States;
using System;
using System.Linq;
using System.ServiceModel;
using DorneDex.Destination.Provider.Data;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    public partial class DesktopAppService : IDesktopAppService
    {
        #region Job

        public ResponseInfo<int> SaveBackupJobInfo(int? jobId, BackupJobInfo jobInfo)
        {
            ServerType serverType = jobInfo.JobCredentialsInfo?.ServerType ?? ServerType.Unknown;

            Log.Debug("{0}. Begin. JobId: \"{1}\"; ServerType: \"{2}\".", nameof(this.SaveBackupJobInfo), jobId, serverType);

            try
            {
                if (serverType == ServerType.Unknown)
                {
                    if (jobId.HasValue)
                    {
                        ServerType? jobServerType;

                        using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                        {
                            var jobShortInfo = handler.Jobs.LoadJobShortInfo(new JobId(jobId.Value));

                            jobServerType = jobShortInfo?.ServerType;
                        }

                        if (jobServerType.HasValue)
                        {
                            serverType = jobServerType.Value;
                        }
                    }

                    if (serverType == ServerType.Unknown)
                    {
                        using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                        {
                            var lastJobInfoResult = handler.Jobs.LoadLastJobInfo();

                            var jobShortInfo2 = handler.Jobs.LoadJobShortInfo(new JobId(lastJobInfoResult.jobId));

                            ServerType? lastServerType = jobShortInfo2?.ServerType;

                            if (lastServerType.HasValue)
                            {
                                serverType = lastServerType.Value;
                            }
                        }

                        if (serverType == ServerType.Unknown)
                        {
                            serverType = ServerType.MSSQL;
                        }
                    }
                }

                var jobInfoAbs = jobInfo.ToServiceData(serverType);

                string serializedJob;

                using (var ser = new XDataSerializer(true))
                {
                    serializedJob = ser.Serialize(jobInfoAbs);
                }

                int newJobId;

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    JobId newJobIdObj = jobId switch {null => null, _ => new JobId(jobId.Value)};

                    newJobId = handler.Jobs.SaveJobInfo(newJobIdObj, serializedJob, JobType.Backup);

                    if (newJobIdObj != null)
                    {
                        try
                        {
                            var jobDatabases = jobInfoAbs.DatabaseBackupInfo?.GetDatabasesForBackup();

                            Log.Debug("{0}. Cleanup job databases. DbsCount: \"{1}\".", nameof(SaveBackupJobInfo), jobDatabases?.Length);

                            if (jobDatabases?.Length > 0)
                            {
                                handler.ObjectBackup.CleanupJobDatabases(newJobIdObj, jobInfoAbs.DatabaseBackupInfo.GetDatabasesForBackup());
                            }
                        }
                        catch (Exception cleanupEx)
                        {
                            Log.Error(cleanupEx, "{0}. Failed to cleanup the job databases. JobId: \"{1}\".", nameof(this.SaveBackupJobInfo), newJobIdObj);
                        }
                    }
                }

                if (jobInfo.EmailInfo?.EmailAdvancedSettingsInfo?.EmailOauth != null)
                {
                    ApplyEmailTokenInfo(newJobId, jobInfo.EmailInfo?.EmailAdvancedSettingsInfo?.EmailType, jobInfo.EmailInfo?.EmailAdvancedSettingsInfo?.EmailOauth);
                }

                var result = new ResponseInfo<int>(newJobId);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveBackupJobInfo), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.SaveBackupJobInfo));

                var result = new ResponseInfo<int>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveBackupJobInfo), result);

                return result;
            }
        }

        public ResponseInfo<bool> DeleteJob(int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(this.DeleteJob), jobId);

            try
            {
                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    handler.Jobs.DeleteJob(new JobId(jobId));
                }

                var result = new ResponseInfo<bool>(true);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.DeleteJob), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.DeleteJob));

                var result = new ResponseInfo<bool>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.DeleteJob), result);

                return result;
            }
        }

        public ResponseInfo<bool> SaveScheduleInfo(int jobId, ScheduleInfo scheduleInfo)
        {
            Log.Debug("{0}. Begin. ScheduleInfo: \"{1}\".", nameof(this.SaveScheduleInfo), scheduleInfo);

            try
            {
                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                    {
                        global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo schedule = scheduleInfo.ToServiceData();

                        string serializedData;

                        using (var ser = new XDataSerializer(true))
                        {
                            serializedData = ser.Serialize(schedule);
                        }

                        handler.Jobs.SaveScheduleInfo(new JobId(jobId), serializedData, scheduleInfo.Enabled);
                    }
                

                var result = new ResponseInfo<bool>(true);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveScheduleInfo), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.SaveScheduleInfo));

                var result = new ResponseInfo<bool>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveScheduleInfo), result);

                return result;
            }
        }

    #region Job common settings

    public ResponseInfo<bool> SaveJobCommonInfo(JobCommonSettingsInfo jobCommonInfo)
    {
        Log.Debug("{0}. Begin. JobCommonInfo: \"{1}\".", nameof(this.SaveJobCommonInfo), jobCommonInfo);

        try
        {
            using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
            {
                AgentProfile settings = handler.Profile.LoadAgentProfile();

                if (settings.WorkingDir != jobCommonInfo.TempFolder)
                {
                    settings.WorkingDir = jobCommonInfo.TempFolder;

                    handler.Profile.SaveAgentProfile(settings, false);
                }
            }

            var result = new ResponseInfo<bool>(true);

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveJobCommonInfo), result);

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, nameof(this.SaveJobCommonInfo));

            var result = new ResponseInfo<bool>(ex);

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.SaveJobCommonInfo), result);

            return result;
        }
    }

    public ResponseInfo<JobCommonSettingsInfo> GetJobCommonInfo()
    {
        Log.Debug("{0}. Begin.", nameof(this.GetJobCommonInfo));

        try
        {
            var result = new ResponseInfo<JobCommonSettingsInfo>(DesktopAppHandler.GetJobCommonInfo(this.ServiceContext));

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetJobCommonInfo), result);

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, nameof(this.GetJobCommonInfo));

            var result = new ResponseInfo<JobCommonSettingsInfo>(ex);

            Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetJobCommonInfo), result);

            return result;
        }
    }

    #endregion

        public ResponseInfo<BaseJobSettingsInfo> LoadJobSettings(int jobId)
        {
            Log.Debug("{0}. Begin. JobId: \"{1}\".", nameof(this.LoadJobSettings), jobId);

            try
            {
                var currentJobId = new JobId(jobId);

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    Log.Debug("{0}. Loading job data info... JobId: \"{1}\".", nameof(this.LoadJobSettings), jobId);

                    JobDataInfo currentJobDataInfo = handler.Jobs.LoadJobDataInfo(currentJobId);

                    if (currentJobDataInfo == null)
                    {
                        Log.Warn("{0}. JobData is null.", nameof(this.LoadJobSettings));

                        return new ResponseInfo<BaseJobSettingsInfo>(new JobSettingInfo
                        {
                            HasValue = false
                        });
                    }

                    Log.Debug("{0}. JobData loaded. Loading the job settings. JobType: \"{1}\".", nameof(this.LoadJobSettings), currentJobDataInfo.JobType);

                    BaseJobSettingsInfo result;

                    switch ((global::PRINORA.Channel.Contract.DataContract.Enum.JobType) currentJobDataInfo.JobType)
                    {
                        case global::PRINORA.Channel.Contract.DataContract.Enum.JobType.Backup:
                            result = DesktopAppHandler.LoadBackupJobSettings(this.ServiceContext, currentJobDataInfo, handler, currentJobId);

                            break;
                        case global::PRINORA.Channel.Contract.DataContract.Enum.JobType.Restore:
                            result = DesktopAppHandler.LoadRestoreJobSettingsInfo(this.ServiceContext, currentJobDataInfo, handler, currentJobId);

                            break;
                        case global::PRINORA.Channel.Contract.DataContract.Enum.JobType.Maintenance:
                            result = DesktopAppHandler.LoadMaintenanceJobSettingsInfo(this.ServiceContext, currentJobDataInfo, handler, currentJobId);

                            break;
                        default:
                            throw new InvalidOperationException($"Invalid job type: {(global::PRINORA.Channel.Contract.DataContract.Enum.JobType) currentJobDataInfo.JobType}.");
                    }

                    var response = new ResponseInfo<BaseJobSettingsInfo>(result);

                    Log.Debug("{0}. Return: \"{1}\".", nameof(this.LoadJobSettings), response);

                    return response;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.LoadJobSettings));

                return new ResponseInfo<BaseJobSettingsInfo>(ex);
            }
        }

        public ResponseInfo<SystemCredentialsInfo> LoadSystemCredentials(int jobId)
        {
            Log.Debug("{0}. JobId: \"{1}\"", nameof(this.LoadSystemCredentials), jobId);

            try
            {
                global::Net.Tortevik.DorneDex.Job.Core.SystemCredentials credentials;

                using (var handler = new ContextDatabaseHandler(this.ContextHandler))
                {
                    credentials = handler.Jobs.LoadJobSysCredentials(new JobId(jobId));
                }

                var response = new ResponseInfo<SystemCredentialsInfo>(credentials?.ToDesktopData());

                return response;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.LoadSystemCredentials));

                return new ResponseInfo<SystemCredentialsInfo>(ex);
            }
        }

        public ResponseInfo<BackupJobInfo> LoadLastJobInfo()
        {
            Log.Debug("{0}. Begin.", nameof(this.LoadLastJobInfo));

            try
            {
                (string serializedJobInfo, int jobId) result;

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    result = handler.Jobs.LoadLastJobInfo();
                }

                var jobId2 = new JobId(result.jobId);

                var response = new ResponseInfo<BackupJobInfo>(DesktopAppHandler.GetJobInfo(this.ServiceContext, jobId2, result.serializedJobInfo).ToDesktopData(this.ServiceContext));

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.LoadLastJobInfo), response);

                return response;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.LoadLastJobInfo));

                var response = new ResponseInfo<BackupJobInfo>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.LoadLastJobInfo), response);

                return response;
            }
        }

        public ResponseInfo<JobShortInfo[]> GetAllJobs(string password)
        {
            Log.Debug("{0}. Begin.", nameof(this.GetAllJobs));

            try
            {
                PrinoraAgentSettingsState mexServiceSettings = (this.ContextHandler.ServiceContext as ServiceContext).ServiceStates.PrinoraAgentSettingsStateManager.StateObject;

                string currentPassword = mexServiceSettings?.IsAppPasswordEnabled == true ? mexServiceSettings.AppPassword : null;

                ResponseInfo<JobShortInfo[]> result;

                if (!string.IsNullOrEmpty(currentPassword) && !Equals(currentPassword, password))
                {
                    result = new ResponseInfo<JobShortInfo[]>(Array.Empty<JobShortInfo>())
                    {
                        Code = string.IsNullOrEmpty(password) ? ResponseCode.MissingPassword : ResponseCode.InvalidCredentials
                    };
                }
                else
                {
                    result = new ResponseInfo<JobShortInfo[]>(ClientContentHandler.ListJobs(this.ServiceContext));
                }

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobs), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetAllJobs));

                var result = new ResponseInfo<JobShortInfo[]>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobs), result);

                return result;
            }
        }

        private (int backupId, JobStatus jobStatus) GetBackupStatus(long backupId, RoutinesDatabaseHandler handler = null)
        {
            Log.Debug("{0}. Begin. BackupId: \"{1}\"; Handler: \"{2}\".", nameof(this.GetBackupStatus), backupId, handler);

            try
            {
                JobBackupHeaderRecord backupHeader;

                using (var rdbHandler = handler == null ? new RoutinesDatabaseHandler(this.ServiceContext.Handler) : null)
                {
                    backupHeader = (handler ?? rdbHandler).LoadJobBackupHeaderRecord(backupId);
                }

                if (backupHeader == null)
                {
                    Log.Debug("{0}. Backup header is null.", nameof(this.GetBackupStatus));

                    Log.Debug("{0}. Return. JobId: \"{1}\"; JobStatus: \"{2}\".", nameof(this.GetBackupStatus), 0, JobStatus.Unknown);

                    return (0, JobStatus.Unknown);
                }

                var result = (backupHeader.LocalId, backupHeader.EndTime == null ? JobStatus.Active : backupHeader.IsSuccess ? JobStatus.Success : JobStatus.Fail);

                Log.Debug("{0}. Return. JobId: \"{1}\"; JobStatus: \"{2}\".", nameof(this.GetBackupStatus), result.LocalId, result.Item2);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetBackupStatus));

                throw;
            }
        }

        #endregion

        #region Service

        public ResponseInfo<ServiceCredentialsInfo> GetServiceCredentials()
        {
            Log.Debug("{0}. Begin.", nameof(this.GetServiceCredentials));

            try
            {
                string credentials = DesktopAppHandler.GetUserName();

                var result = new ResponseInfo<ServiceCredentialsInfo>(new ServiceCredentialsInfo
                {
                    UserName = credentials
                });

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetServiceCredentials), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetServiceCredentials));

                var result = new ResponseInfo<ServiceCredentialsInfo>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetServiceCredentials), result);

                return result;
            }
        }

        public ResponseInfo<CredentialsShortInfo[]> GetAllJobShortCredentials()
        {
            Log.Debug("{0}. Begin.", nameof(this.GetAllJobShortCredentials));

            try
            {
                JobCredentialsShortInfo[] credentials;

                using (var handler = new ContextDatabaseHandler(this.ServiceContext.Handler))
                {
                    credentials = handler.ClientContent.LoadAllJobCredentialsShortInfo();
                }

                var elements = credentials.Select(x => new CredentialsShortInfo
                {
                    Id = new CredentialsId
                    {
                        LocalId = x.Id?.LocalId,
                        GlobalId = x.Id?.GlobalId
                    },
                    ServerType = x.ServerType,
                    Name = x.Name
                })
                .ToArray();

                var windowsCredentials = SqlEnvironment.GetSqlServers()
                    .Where(x => !elements.Any(x1 => x1.ServerType == ServerType.MSSQL && (x1.Name ?? string.Empty).Equals(x)))
                    .Select(x => new CredentialsShortInfo
                    {
                        Name = x,
                        ServerType = ServerType.MSSQL
                    });

                var result = new ResponseInfo<CredentialsShortInfo[]>(elements.Union(windowsCredentials).ToArray());

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobShortCredentials), result);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(this.GetAllJobShortCredentials));

                var result = new ResponseInfo<CredentialsShortInfo[]>(ex);

                Log.Debug("{0}. Return: \"{1}\".", nameof(this.GetAllJobShortCredentials), result);

                return result;
            }
        }

        #endregion
    }
}
