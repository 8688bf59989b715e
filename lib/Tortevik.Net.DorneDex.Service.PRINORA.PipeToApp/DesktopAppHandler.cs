using System;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Cli.Business.Ext;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.Restore;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.Shell.Helpers;
using Tortevik.SqlServerMeta;
using ServiceRestoreJobInfo = Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp
{
    /// <summary>
    /// What the desktop app's pages read about the stored jobs (DesktopAppService, ClientContentHandler,
    /// the web log collector): a job's state, its settings as the app's contracts carry them, the
    /// common job settings, the account the service runs under.
    /// </summary>
    public static class DesktopAppHandler
    {
        /// <summary>
        /// Running while a command line process runs the job or its last run has not ended; else
        /// the result of its last run (Success or Fail); Unknown when the job never ran.
        /// </summary>
        public static JobStatus GetJobStatus(ServiceContext serviceContext, JobId jobId, RoutinesDatabaseHandler routinesDatabaseHandler)
        {
            if (jobId == null) throw new ArgumentNullException(nameof(jobId));
            if (DuplexJobHelper.FindDuplexJob(jobId).DuplexProcess != null)
                return JobStatus.Running;

            var last = routinesDatabaseHandler.LoadAllBakups(0, 1, jobId.LocalId).FirstOrDefault();
            if (last == null)
                return JobStatus.Unknown;
            if (last.EndTime == null || last.IsSuccess == null)
                return JobStatus.Running;
            return last.IsSuccess.Value ? JobStatus.Success : JobStatus.Fail;
        }

        /// <summary>The jobs' working (temporary) folder of the agent's profile, and whether 7-Zip is installed.</summary>
        public static JobCommonSettingsInfo GetJobCommonInfo(ServiceContext serviceContext)
        {
            using (var handler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                return new JobCommonSettingsInfo
                {
                    TempFolder = handler.Profile.LoadAgentProfile()?.WorkingDir,
                    IsInstalled7Zip = Zip7ArchiverHandler.Is7ZipInstalled
                };
            }
        }

        /// <summary>The account the service runs under (DOMAIN\user).</summary>
        public static string GetUserName()
        {
            return string.IsNullOrEmpty(Environment.UserDomainName)
                ? Environment.UserName
                : Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// The stored job's settings as the service's job classes hold them (by its server type), or
        /// null when the job is not stored.
        /// </summary>
        public static IJobInfo GetJobInfo(ServiceContext serviceContext, JobId jobId)
        {
            using (var handler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                var data = handler.Jobs.LoadJobDataInfo(jobId);
                return data == null ? null : ToJobInfo(handler, data);
            }
        }

        /// <summary>
        /// The job's settings from their serialized form (as LoadLastJobInfo reads them), with the
        /// stored job's server type, schedule and destinations; a job that is not stored is read as
        /// a SQL Server job.
        /// </summary>
        public static JobInfoBase GetJobInfo(ServiceContext serviceContext, JobId jobId, string serializedJobInfo)
        {
            using (var handler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                var data = (jobId != null && jobId.LocalId != 0 ? handler.Jobs.LoadJobDataInfo(jobId) : null)
                           ?? new JobDataInfo { JobId = jobId, ServerType = ServerType.LocalSqlServer, JobDestinations = new JobDestinationDataInfo[0] };
                data.JobInfo = serializedJobInfo;
                return (JobInfoBase)ToJobInfo(handler, data);
            }
        }

        /// <summary>The settings page of the job (backup, restore or maintenance), or one without value when it is not stored.</summary>
        public static BaseJobSettingsInfo LoadJobSettings(ServiceContext serviceContext, JobId jobId)
        {
            using (var handler = new ContextDatabaseHandler(serviceContext.Handler))
            {
                var data = handler.Jobs.LoadJobDataInfo(jobId);
                if (data == null)
                    return new JobSettingInfo { HasValue = false };

                switch ((JobType)data.JobType)
                {
                    case JobType.Restore:
                        return LoadRestoreJobSettingsInfo(serviceContext, data, handler, jobId);
                    case JobType.Maintenance:
                        return LoadMaintenanceJobSettingsInfo(serviceContext, data, handler, jobId);
                    default:
                        return LoadBackupJobSettings(serviceContext, data, handler, jobId);
                }
            }
        }

        /// <summary>
        /// A backup job as the job page shows it: name and type, settings, schedule, connection, the
        /// system account it runs under, its destinations in their order and its notification channels.
        /// </summary>
        public static BaseJobSettingsInfo LoadBackupJobSettings(ServiceContext serviceContext, JobDataInfo jobDataInfo, ContextDatabaseHandler handler, JobId jobId)
        {
            var jobInfo = (JobInfoBase)ToJobInfo(handler, jobDataInfo);
            var result = LoadCommonSettings(serviceContext, jobDataInfo, handler, jobId, jobInfo);
            result.JobInfo = jobInfo.ToDesktopData(serviceContext);
            var mail = result.JobInfo.EmailInfo?.EmailAdvancedSettingsInfo;
            // The provider's sign-in as the mail window shows it: the account and expiry, not the tokens.
            if (mail?.EmailType == global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.EmailType.Provider)
                mail.EmailOauth = handler.Jobs.LoadEmailOauthToken(jobId, global::Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType.GmailOAuth).ToEmailOauthInfo().ToMaskedEmailOauthInfo();
            result.Destinations = ToDestinations(handler, jobInfo);
            return result;
        }

        /// <summary>
        /// A maintenance job: its name and type, schedule, connection and system account; its job
        /// part (scripts, e-mail) as the backup job's contract carries it when the stored job has
        /// the database part that contract needs, and its destinations when it has any.
        /// </summary>
        public static BaseJobSettingsInfo LoadMaintenanceJobSettingsInfo(ServiceContext serviceContext, JobDataInfo jobDataInfo, ContextDatabaseHandler handler, JobId jobId)
        {
            var jobInfo = ToJobInfo(handler, jobDataInfo);
            var result = LoadCommonSettings(serviceContext, jobDataInfo, handler, jobId, jobInfo);
            if (jobInfo is JobInfoBase jobInfoBase && jobInfoBase.DatabaseBackupInfo != null)
                result.JobInfo = jobInfoBase.ToDesktopData(serviceContext);
            result.Destinations = ToDestinations(handler, jobInfo);
            return result;
        }

        private static JobLinkDestinationShortInfo[] ToDestinations(ContextDatabaseHandler handler, IJobInfo jobInfo)
        {
            var links = (jobInfo.Destinations ?? new global::Net.Tortevik.DorneDex.Job.Business.Common.Destination.JobDestinationData[0])
                .Where(x => x.Configuration != null && x.JobDestinationInfo != null)
                .ToArray();
            if (links.Length == 0)
                return new JobLinkDestinationShortInfo[0];
            var destinations = handler.Jobs.LoadAllDestination();
            return links.Select(x => x.ToShortInfo(destinations)).ToArray();
        }

        /// <summary>A restore job: what it restores, from which backups, with which options, scripts and e-mail, and its connection.</summary>
        public static BaseJobSettingsInfo LoadRestoreJobSettingsInfo(ServiceContext serviceContext, JobDataInfo jobDataInfo, ContextDatabaseHandler handler, JobId jobId)
        {
            ServiceRestoreJobInfo restore;
            using (var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true))
            {
                restore = string.IsNullOrEmpty(jobDataInfo.JobInfo)
                    ? new ServiceRestoreJobInfo()
                    : serializer.Load<ServiceRestoreJobInfo>(jobDataInfo.JobInfo);
            }

            var options = restore.RestoreJobOptions;
            return new RestoreJobSettingsInfo
            {
                HasValue = true,
                Credentials = handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = jobId })?.ToDesktopData(),
                RestoreJobInfo = new RestoreJobInfo
                {
                    RestoreOpperationType = restore.RestoreOperationType,
                    RestoreItemInfos = restore.RetoreJobInfos?.Select(x => new RestoreItemInfo
                    {
                        RestoreObjectName = x.ObjectName,
                        TimeStamp = x.DateTime ?? default(DateTime),
                        IsUseRenaming = x.IsUseRenaming ?? false,
                        RenameTo = x.RenameTo
                    }).ToArray() ?? new RestoreItemInfo[0],
                    RestoreJobSingleInfo = restore.RestoreSingleInfo == null ? null : new RestoreJobSingleInfo
                    {
                        ObjectName = restore.RestoreSingleInfo.ObjectName,
                        PathToFile = restore.RestoreSingleInfo.PathToFile,
                        IsUseRenaming = restore.RestoreSingleInfo.IsUseRenaming ?? false,
                        RenameTo = restore.RestoreSingleInfo.RenameTo
                    },
                    RestoreOptions = new RestoreOptionsInfo
                    {
                        PublishWebLog = restore.IsPublishWebLog ?? true,
                        RestoreJobType = options?.RestoreJobType ?? global::Tortevik.SqlServerMeta.Restore.RestoreJobType.Restore,
                        RestoreJobLogShippingOptionsInfo = options?.RestoreJobLogShippingOptions == null ? null : new RestoreJobLogShippingOptionsInfo
                        {
                            LogShippingType = options.RestoreJobLogShippingOptions.LogShippingType,
                            NotifyMe = options.RestoreJobLogShippingOptions.NotifyMe,
                            NotifyMeInterval = options.RestoreJobLogShippingOptions.NotifyMeInterval
                        },
                        RestoreJobScheduleOptionsInfo = options?.RestoreJobScheduleOptions == null ? null : new RestoreJobScheduleOptionsInfo
                        {
                            KeepFilesLocal = options.RestoreJobScheduleOptions.KeepFilesLocal
                        }
                    },
                    DecryptionInfo = restore.DecryptionInfo?.ToDesktopData(),
                    ScriptsInfo = restore.JobScripts?.ToDesktopData(),
                    EmailInfo = restore.EmailInfo?.ToDesktopData()
                }
            };
        }

        /// <summary>
        /// An example of the command line of the server's own client that connects with these
        /// credentials (the password is never shown).
        /// </summary>
        public static string GetCommantLineExample(CredentialsShortInfo credentials)
        {
            if (credentials == null) throw new ArgumentNullException(nameof(credentials));
            switch (credentials)
            {
                case LocalSqlCredentialsInfo local:
                    return local.IsIntegratedSecurity ? "sqlcmd -S . -E" : $"sqlcmd -S . -U \"{local.GetFullUserName()}\" -P ****";
                case RemoteSqlCredentialsInfo remote:
                    return remote.IsIntegratedSecurity ? $"sqlcmd -S \"{remote.ServerName}\" -E" : $"sqlcmd -S \"{remote.ServerName}\" -U \"{remote.UserName}\" -P ****";
                case AzureSqlCredentialsInfo azure:
                    return $"sqlcmd -S \"{azure.ServerName}\" -U \"{azure.UserName}\" -P ****";
                case LocalMySqlCredentialsInfo mySql:
                    return $"mysqldump --host={mySql.HostName} --port={mySql.MySqlPort} --user={mySql.UserName} --password=**** --all-databases";
                case PostgreSqlCredentialsInfo postgreSql:
                    return $"pg_dump --host={postgreSql.ServerName} --port={postgreSql.Port} --username={postgreSql.UserName} --dbname={postgreSql.DefaultDatabaseName}";
                case PhpMyAdminCredentialsInfo phpMyAdmin:
                    return phpMyAdmin.HostName;
                default:
                    throw new ArgumentOutOfRangeException(nameof(credentials), credentials.ServerType, "The server type has no command line.");
            }
        }

        private static JobSettingInfo LoadCommonSettings(ServiceContext serviceContext, JobDataInfo jobDataInfo, ContextDatabaseHandler handler, JobId jobId, IJobInfo jobInfo)
        {
            var credentials = handler.ClientContent.LoadJobCredentialsInfo(new JobCredentialsRequest { JobId = jobId });
            var systemCredentials = handler.Jobs.LoadJobSysCredentials(jobId);
            return new JobSettingInfo
            {
                HasValue = true,
                JobMetaInfo = new JobMetaInfo { Name = jobDataInfo.JobName, JobType = (JobType)jobDataInfo.JobType },
                ScheduleInfo = (jobInfo.ScheduleInfo as global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo)
                    ?.ToDesktopData(jobId, serviceContext.Scheduler.Scheduler),
                Credentials = credentials?.ToDesktopData(),
                SystemCredentials = systemCredentials?.ToDesktopData(),
                NotificationChannels = handler.Jobs.LoadJobNotificationChannelDataInfos(jobId)
                    .Select(x => new { Link = x, Channel = handler.Jobs.LoadNotificationChannelDataInfo(x.NotificationChannelId) })
                    .Where(x => x.Channel != null)
                    .Select(x => x.Link.ToDesktopData(x.Channel))
                    .ToArray()
            };
        }

        private static IJobInfo ToJobInfo(ContextDatabaseHandler handler, JobDataInfo data)
        {
            if (data.Destinations == null && data.JobDestinations != null && data.JobDestinations.Length > 0)
            {
                var ids = data.JobDestinations.Select(x => x.DestinationId?.LocalId).ToArray();
                data.Destinations = handler.Jobs.LoadAllDestination().Where(x => ids.Contains(x.DestinationId?.LocalId)).ToArray();
            }
            return data.ToJobInfo();
        }
    }
}
