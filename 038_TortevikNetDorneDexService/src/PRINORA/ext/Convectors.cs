using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Quartz;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Box;
using PRINORA.Channel.Contract.DataContract.Destination.Folder;
using PRINORA.Channel.Contract.DataContract.Destination.GoogleDrive;
using PRINORA.Channel.Contract.DataContract.Destination.OneDrive4Business;
using PRINORA.Channel.Contract.DataContract.Destination.YandexDisk;
using PRINORA.Channel.Contract.DataContract.Enum;
using PRINORA.Channel.Contract.DataContract.JobLog;
using PRINORA.Channel.Contract.DataContract.RestoreOnAnotherComputer;
using PRINORA.Channel.Contract.DataContract.ScheduleInfo;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    public static partial class Convectors
    {
        public const string BearerTokenType = "Bearer";
        public const string OAuthTokenType = "OAuth";

        /// <summary>
        /// Derived types must be matched before their base types. An unlisted destination type maps
        /// to Unknown and does not throw.
        /// </summary>
        public static DestinationType ToPrinoraDestinationType(this BaseJobDestintionInfo baseJobDestintionInfo)
        {
            switch (baseJobDestintionInfo)
            {
                case JobDestinationFolderInfo _:
                    return DestinationType.Folder;
                case global::PRINORA.Channel.Contract.DataContract.Destination.Ftp.JobDestinationFtpInfo _:
                    return DestinationType.Ftp;
                case global::PRINORA.Channel.Contract.DataContract.Destination.AmazonS3.JobDestinationAmazonS3Info _:
                    return DestinationType.AmazonS3;
                case global::PRINORA.Channel.Contract.DataContract.Destination.Azure.JobDestinationAzureInfo _:
                    return DestinationType.Azure;
                case global::PRINORA.Channel.Contract.DataContract.Destination.Dropbox.JobDestinationDropboxInfo _:
                    return DestinationType.Dropbox;
                case JobDestinationGoogleDriveInfo _:
                    return DestinationType.GoogleDrive;
                case JobDestinationOneDrive4BusinessInfo _:
                    return DestinationType.OneDrive4Business;
                case global::PRINORA.Channel.Contract.DataContract.Destination.OneDrive.JobDestinationOneDriveInfo _:
                    return DestinationType.OneDrive;
                case JobDestinationBoxInfo _:
                    return DestinationType.Box;
                case global::PRINORA.Channel.Contract.DataContract.Destination.BackBlaze.JobDestinationBackBlazeInfoDto _:
                    return DestinationType.BackBlaze;
                case JobDestinationYandexDiskInfoDto _:
                    return DestinationType.YandexDisk;
                default:
                    return DestinationType.Unknown;
            }
        }

        public static JobBackupResultInfo ToDesktopData(this JobBackupObjectResultRecord value)
        {
            return new JobBackupResultInfo
            {
                ObjectId = value.BackupObjectResultId ?? 0,
                ObjectType = (ObjectType)value.ObjectType,
                ObjectName = value.ObjectName,
                FullObjectName = value.FullObjectName,
                BackupObjectStatus = (BackupObjectStatus)value.ObjectStatus,
            };
        }

        public static JobObjectBaseInfo ToDesktopData(this global::Net.Tortevik.DorneDex.Log.Trace.BackupObjectInfo backupObjectInfo, ContextDatabaseHandler dbHandler)
        {
            var destinationDataInfo = dbHandler.Destinations.LoadDestinationShortDataInfo(backupObjectInfo.DestinationId);
            return new global::PRINORA.Channel.Contract.DataContract.BackupObjectInfo
            {
                // The backup object id is used when present. Otherwise it falls back to Id, which
                // must then have a value.
                ObjectId = backupObjectInfo.BackupObjectId ?? backupObjectInfo.Id.Value,
                ObjectType = (ObjectType)backupObjectInfo.ObjectType,
                ObjectName = backupObjectInfo.OriginalObjectName,
                FullObjectName = backupObjectInfo.FullObjectName,
                DestinationPlacePoint = new DestinationPlacePointInfo
                {
                    DestinationId = backupObjectInfo.DestinationId.LocalId,
                    DestinationType = (DestinationType)destinationDataInfo.DestinationType,
                    Tag = destinationDataInfo.Tag,
                    ConfigurationName = destinationDataInfo.DestinationName,
                    Path = backupObjectInfo.Folder
                },
                ArchiveSize = backupObjectInfo.ArchiveSize,
                Size = backupObjectInfo.Size,
                IsSuccess = backupObjectInfo.IsSuccess,
                BackupAt = backupObjectInfo.BackupAt ?? DateTime.MinValue,
                StringSize = DataTools.GetDataSize(backupObjectInfo.ArchiveSize)
            };
        }

        public static JobExecInfo ToRestoreJobExecInfo(this global::Net.Tortevik.DorneDex.Log.Backup.BackupItemInfo backupItemInfo, Context.ServiceContext serviceContext, global::PRINORA.Channel.Contract.DataContract.Restore.RestoreJobSettingsInfo jobSettingsInfo)
        {
            var job = new JobExecInfo
            {
                Id = backupItemInfo.LocalBackupId ?? 0,
                JobStatus = backupItemInfo.EndTime.HasValue && backupItemInfo.IsSuccess.HasValue ? backupItemInfo.IsSuccess.Value ? JobStatus.Success : JobStatus.Fail : JobStatus.Running,
                ObjectNoSuccess = backupItemInfo.ObjectNoSuccess,
                ObjectSuccess = backupItemInfo.ObjectSuccess,
                StartTime = backupItemInfo.StartTime
            };
            // A stored run type wins. Otherwise the restore type is taken from the job's settings:
            // the Default job type maps to Default, and every other job type maps to Recovery.
            if (backupItemInfo.RestoreRunType.HasValue)
                job.RestoreType = (Tortevik.SqlServerMeta.Restore.RestoreType)backupItemInfo.RestoreRunType.Value;
            else
                job.RestoreType = jobSettingsInfo.RestoreJobInfo.RestoreOptions.RestoreJobType == SqlServerMeta.Restore.RestoreJobType.Default ? SqlServerMeta.Restore.RestoreType.Default : SqlServerMeta.Restore.RestoreType.Recovery;
            return job;
        }

        public static JobExecInfo ToBackupJobExecInfo(this global::Net.Tortevik.DorneDex.Log.Backup.BackupItemInfo backupItemInfo)
        {
            var job = new JobExecInfo
            {
                Id = backupItemInfo.LocalBackupId ?? 0,
                BackupType = backupItemInfo.BackupType.ToDesktopData(),
                JobStatus = !backupItemInfo.IsSuccess.HasValue ? JobStatus.Running : backupItemInfo.IsSuccess.Value ? JobStatus.Success : JobStatus.Fail,
                ObjectNoSuccessResult = backupItemInfo.ObjectNoSuccessResult,
                ObjectSuccessResult = backupItemInfo.ObjectSuccessResult,
                ObjectNoSuccess = backupItemInfo.ObjectNoSuccess,
                ObjectSuccess = backupItemInfo.ObjectSuccess,
                StartTime = backupItemInfo.StartTime,
                Size = backupItemInfo.ArchiveSize
            };
            return job;
        }

        public static JobObjectBaseInfo ToDesktopData(this global::Net.Tortevik.DorneDex.Log.RestoreJob.RestoreObjectInfo restoreObjectInfo, ContextDatabaseHandler dbHandler, RoutinesDatabaseHandler routinesDatabaseHandler)
        {
            // Max over the restore points of this object. On an empty sequence, Max of a
            // non-nullable type throws and Max of a nullable type returns null. Id must have a
            // value, or .Value throws.
            var backupAt = routinesDatabaseHandler.GetRestorePoints(restoreObjectInfo.Id.Value).Select(x => x.BackupAt).Max();
            return new global::PRINORA.Channel.Contract.DataContract.JobLog.RestoreObjectInfo
            {
                ObjectName = restoreObjectInfo.TargetObjectName,
                BackupAt = backupAt,
                RunType = restoreObjectInfo.RunType,
                ObjectState = restoreObjectInfo.RestoreStatus
            };
        }

        public static JobLogRecord ToDesktopData(this JobBackupLogRecord jobBackupLogRecord, bool modifyKnowLeadgeError )
        {
            var messageKey = string.Empty;
            // The lambda writes messageKey as the dictionary is built, so messageKey is only
            // filled after ToDictionary has run. If a record repeats a parameter name,
            // ToDictionary throws. If several records are named "Code", the last one read wins.
            var message = ExceptionUtility.GetMessageText(jobBackupLogRecord.ActionType, jobBackupLogRecord.BackupLogParamRecords.Select(record =>
                {
                    if (record.ParamName == "Code")
                        messageKey = record.ParamValue;
                    return new KeyValuePair<string, string>(record.ParamName, record.ParamValue);
                }).ToDictionary(pair => pair.Key, pair => pair.Value));

            global::PRINORA.Channel.Contract.DataContract.Enum.MessageType severity;
            // Severity codes map as 1 = Ok, 2 = Info, 3 = Warning and 4 = Error. Any other value
            // falls back to Info, so an unknown code never throws.
            switch (jobBackupLogRecord.Severity)
            {
                case 4:
                    severity = global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Error;
                    break;
                case 2:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Info;
                    break;
                case 1:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Ok;
                    break;
                case 3:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Warning;
                    break;
                default:
                    severity =  global::PRINORA.Channel.Contract.DataContract.Enum.MessageType.Info;
                    break;
            }

            // A marker can only occur where the text contains "#[", so this check skips the regex
            // and the Uri work for ordinary messages.
            if (modifyKnowLeadgeError && message.Contains("#["))
            {
                var productUri = new Uri(global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.ProductInfo.ServiceHomePage);
                // Each marker such as "#[abc:12]" or "#[abc:12#3]" becomes "${<kb
                // link>|#[abc:12]}". The id passed to the knowledge base drops the leading '#' and
                // the brackets, so "abc:12#3" is escaped into the query string. The original
                // marker is kept after the '|'.
                message = Regex.Replace(message, @"#\[(?'id'[^\[\]\:#]+\:[0-9]+(#[0-9]+)?)\]", match => "${" + new Uri(productUri, "kb?id=" + Uri.EscapeDataString(match.Value.Remove(0, 1).TrimStart('[').TrimEnd(']'))).AbsoluteUri + "|" + match.Value + "}");
            }

            return new JobLogRecord
            {
                MessageText = message,
                TimeStamp = jobBackupLogRecord.CreatedTime,
                Id = jobBackupLogRecord.LocalId,
                MessageType = severity,
                MessageKey = messageKey
            };
        }

        /// <summary>
        /// 'f', 'd' and 'l' are accepted in either case, but 'i' and 'u' only in lower case. '\0'
        /// and 'u' both map to Unknown. Any other character throws, so an unexpected code in a log
        /// fails the whole conversion.
        /// </summary>
        public static BackupType ToDesktopData(this char backupType)
        {
            switch (backupType)
            {
                case 'f':
                case 'F':
                    return BackupType.Full;
                case 'd':
                case 'D':
                    return BackupType.Diff;
                case 'L':
                case 'l':
                    return BackupType.LogTran;
                case 'i':
                    return BackupType.Inc;
                case '\0':
                case 'u':
                    return BackupType.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof (backupType), (object) backupType, "Can't convert to backup type. Class: \"" + typeof (Convectors).FullName + "\".");
            }
        }

        public static RestoreOnAnother ToDesktopData(this JobTriggerDataInfo jobTriggerDataInfo)
        {
            return new RestoreOnAnother
            {
                AgentName = jobTriggerDataInfo.TriggerSettings
            };
        }

        /// <summary>
        /// The shown body returns the value unchanged, so the two JobType types must convert to
        /// each other without an explicit cast.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.Enum.JobType ToDesktopData(this global::Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType jobType)
        {
            return jobType;
        }

        /// <summary>
        /// A day counts as a business day if any entry in the collection has that weekday, so
        /// duplicate entries do no harm.
        /// </summary>
        public static BusinessDays ToDesktopData(this ICollection<BusinessDay> businessDays)
        {
            return new BusinessDays
            {
                Monday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Monday),
                Friday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Friday),
                Saturday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Saturday),
                Sunday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Sunday),
                Thursday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Thursday),
                Tuesday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Tuesday),
                Wednesday = businessDays.Any(day => day.DayOfWeek == global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Wednesday)
            };
        }

        public static BackupInfo ToDesktopData(this Tortevik.NET.DorneDex.Job.Sql.Impl.ScheduleBackupOptions backupInfo)
        {
            return new BackupInfo
            {
                Interval = backupInfo.Interval,
                Enabled = backupInfo.Enabled,
                ScheduleType = backupInfo.ScheduleType
            };
        }

        /// <summary>
        /// The default is every day of the week with no days of the month. Intervals are in
        /// seconds: a full backup every 1440 minutes × 60 = 86400 s (one day), a differential every
        /// 12 h = 43200 s, and log and incremental backups every 3600 s. Only the full backup is
        /// enabled.
        /// </summary>
        public static global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo GetDefaultScheduleValue()
        {
            return new global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo
            {
                BusinessDays = new BusinessDays
                {
                    Monday = true,
                    Saturday = true,
                    Thursday = true,
                    Wednesday = true,
                    Sunday = true,
                    Tuesday = true,
                    Friday = true,
                },
                DaysOfMonth = new DaysOfMonthInfo
                {
                    IsEnabled = false,
                    Days = string.Empty
                },
                FullBackup = new BackupInfo
                {
                    Enabled = true,
                    Interval = 1 * 1440 * 60,
                    ScheduleType = ScheduleType.Interval
                },
                DiffBackup = new BackupInfo
                {
                    Enabled = false,
                    Interval = 12 * 60 * 60,
                    ScheduleType = ScheduleType.Interval
                },
                LogTranBackup = new BackupInfo
                {
                    Enabled = false,
                    Interval = 60 * 60,
                    ScheduleType = ScheduleType.Interval
                },
                IncBackup = new BackupInfo
                {
                    Enabled = false,
                    Interval = 60 * 60,
                    ScheduleType = ScheduleType.Interval
                }
            };
        }

        public static global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo ToDesktopData(this global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo scheduleInfo, JobId jobId, IScheduler scheduler)
        {
            var desktopSheduleInfo = new global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo
            {
                // StartAt is turned into local time for the client. A DateTime whose Kind is
                // Unspecified is treated as UTC by ToLocalTime.
                StartAt = scheduleInfo.StartAt.ToLocalTime(),
                FullBackup = ToDesktopData(scheduleInfo.FullBackupOptions),
                DiffBackup = ToDesktopData(scheduleInfo.DiffBackupOptions),
                LogTranBackup = ToDesktopData(scheduleInfo.LogTranBackupOptions),
                IncBackup = ToDesktopData(scheduleInfo.IncBackupOptions),
                Enabled = scheduleInfo.Enabled,
                BusinessDays = ToDesktopData(scheduleInfo.BusinessDays),
                DaysOfMonth = new DaysOfMonthInfo
                {
                    IsEnabled = scheduleInfo.MonthDaysEnabled,
                    Days = scheduleInfo.MonthDays
                },
                AllowedDailyBusinessTime = scheduleInfo.DailyBulinessTime.Count > 0,
                RunMissedBackup = scheduleInfo.RunMissedBackup,

            };
            if (desktopSheduleInfo.Enabled)
            {
                // Next run times are worked out only for an enabled schedule. For a disabled one,
                // each BackupInfo keeps whatever next-run value the conversion gave it.
                var backupList = BackupJob.CorrectBackupList(BackupJob.GetNextJobExecutionList(scheduler, jobId), jobId, scheduler, scheduleInfo.DailyBulinessTime);
                SetTimeNextExecution(desktopSheduleInfo.FullBackup, backupList, BackupType.Full);

                SetTimeNextExecution(desktopSheduleInfo.DiffBackup, backupList, BackupType.Diff);

                SetTimeNextExecution(desktopSheduleInfo.LogTranBackup, backupList, BackupType.LogTran);

                SetTimeNextExecution(desktopSheduleInfo.IncBackup, backupList, BackupType.Inc);
            }

            // With no daily business time, start and end are both set to today at 12:00. This is a
            // zero-length window for display, not a real range.
            if (desktopSheduleInfo.AllowedDailyBusinessTime)
            {

                var time = scheduleInfo.DailyBulinessTime.FirstOrDefault();
                // Only the time of day is taken from BeginAt and EndAt. The date is always today
                // in local time, so a window that crosses midnight shows an end before its start.
                if (time != null && time.BeginAt != null)
                    desktopSheduleInfo.DailyBusinessTimeStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.BeginAt.Value.Hours, time.BeginAt.Value.Minutes, time.BeginAt.Value.Seconds);
                // With exactly two entries, the window runs from the start of the first to the end
                // of the last. In every other case, start and end both come from the first entry.
                if (scheduleInfo.DailyBulinessTime.Count == 2)
                {
                    var t2 = scheduleInfo.DailyBulinessTime.Last();
                    if (t2.EndAt != null)
                        desktopSheduleInfo.DailyBusinessTimeEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, t2.EndAt.Value.Hours, t2.EndAt.Value.Minutes, t2.EndAt.Value.Seconds);
                }
                else
                {
                    if (time?.EndAt != null)
                        desktopSheduleInfo.DailyBusinessTimeEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.EndAt.Value.Hours, time.EndAt.Value.Minutes, time.EndAt.Value.Seconds);
                }
            }
            else
            {
                desktopSheduleInfo.DailyBusinessTimeStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 00, 0);
                desktopSheduleInfo.DailyBusinessTimeEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 0, 0);
            }

            return desktopSheduleInfo;
        }


    }
}
