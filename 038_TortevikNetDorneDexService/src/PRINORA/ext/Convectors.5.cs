using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl;
using DorneDex.Job.PostgreSql.Impl;
using DorneDex.Job.PostgreSql.Impl.Local;
using BackupObjectType = Net.Tortevik.DorneDex.Destination.Core.BackupObjectType;
using BaseJobInfo = PRINORA.Channel.Contract.DataContract.JobInfo.BaseJobInfo;
using IBackupObjectType = Net.Tortevik.DorneDex.Destination.Core.IBackupObjectType;
using JobInfoBase = Net.Tortevik.DorneDex.Job.Business.Base.JobInfoBase;
using JobType = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobType;
using RestoreJobInfo = PRINORA.Channel.Contract.DataContract.Restore.RestoreJobInfo;
using ServiceFolderBackupInfo = Net.Tortevik.DorneDex.Job.Business.Common.Folder.FolderBackupInfo;
using ServiceFolderInfo = Net.Tortevik.DorneDex.Job.Business.Common.Folder.FolderSource;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
    public static partial class Convectors
    {
        /// <summary>
        /// Adds one entry per flag that is set, always in the order Full, Diff, Tran, Inc, Folder.
        /// No flags gives an empty collection.
        /// </summary>
        public static Collection<IBackupObjectType> ToBackupObject(this global::PRINORA.Channel.Contract.DataContract.BackupTypes backupItems)
        {
            var items = new List<IBackupObjectType>();
            if (backupItems.Full)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Full });
            if (backupItems.Diff)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Diff });
            if (backupItems.Tran)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Tran });
            if (backupItems.Inc)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Inc });
            if (backupItems.Folder)
                items.Add(new BackupObjectType { BackupType = (byte)global::Net.Tortevik.DorneDex.Job.Business.Common.Backup.BackupType.Folder });
            return new Collection<IBackupObjectType>(items);
        }

        /// <summary>
        /// Copies the enabled flag and both script lists. The Order of each entry is kept as
        /// received and not sorted here.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Core.Scripting.IJobScripts ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.Scripts.ScriptsInfo scriptsInfo)
        {
            var jobInfo = new global::Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.JobScripts { Enabled = scriptsInfo.IsEnabled };

            // A missing After or Before list leaves that side of the scripts unset rather than
            // empty.
            if (scriptsInfo.After != null)
                jobInfo.ScriptsAfter = scriptsInfo.After.Select(info=> new global::Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.ScriptEntry { Script = info.Script, Order = info.Order}).ToArray();

            if (scriptsInfo.Before != null)
                jobInfo.ScriptsBefore = scriptsInfo.Before.Select(info => new global::Net.Tortevik.DorneDex.Job.Business.Common.JobScripting.ScriptEntry { Script = info.Script, Order = info.Order }).ToArray();
            return jobInfo;
        }

        public static global::Net.Tortevik.DorneDex.Job.Business.Interface.IFolderBackupInfo ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.FolderBackup.FolderBackupInfo folderBackupInfo)
        {
            return new ServiceFolderBackupInfo
            {
                Folders = folderBackupInfo.FolderInfos.Where(info => !string.IsNullOrEmpty(info.Path))
                .Select(info => new ServiceFolderInfo { Name = GetFolderObjectName(info.Path), Path = info.Path }).ToArray(),
                ExcludeMasks = folderBackupInfo.ExcludeMask,
                IncludeMasks = folderBackupInfo.IncludeMask,
                BackupTypes = new ObservableCollection<IBackupObjectType>(folderBackupInfo.BackupTypes.Select(x =>
                    new BackupObjectType { BackupType = (byte)x})),
                Enabled = folderBackupInfo.Enabled,
            };
        }

        /// <summary>
        /// For a path ending in a separator, GetFileName returns an empty string. The name then
        /// comes from DirectoryInfo, so "C:\Data\" yields "Data".
        /// </summary>
        static string GetFolderObjectName(string path)
        {
            var name = System.IO.Path.GetFileName(path);
            if (!string.IsNullOrEmpty(name))
                return name;
            return new System.IO.DirectoryInfo(path).Name;
        }

        /// <summary>
        /// Converts a received restore request into the service restore job definition, filling
        /// defaults for options that were not sent.
        /// </summary>
        public static global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobInfo ToServiceData(this RestoreJobInfo jobInfo)
        {
            var result = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobInfo
            {
                // Every field that can be absent is read through null-conditional access, so a
                // sparse restore request still converts.
                JobType = JobType.Restore,
                RestoreOperationType = jobInfo.RestoreOpperationType,
                RetoreJobInfos = jobInfo.RestoreItemInfos?.Select(info=> new Tortevik.NET.DorneDex.Job.Sql.Impl.Restore.RestoreJobItemInfo
                    {
                        DateTime = info.TimeStamp,
                        ObjectName = info.RestoreObjectName,
                        RenameTo = info.RenameTo,
                        IsUseRenaming = info.IsUseRenaming
                    }).ToList<global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.IRestoreJobItemInfo>(),
                RestoreSingleInfo = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreSingleInfo
                {
                    ObjectName = jobInfo.RestoreJobSingleInfo?.ObjectName,
                    PathToFile = jobInfo.RestoreJobSingleInfo?.PathToFile,
                    IsUseRenaming = jobInfo.RestoreJobSingleInfo?.IsUseRenaming ?? false,
                    RenameTo = jobInfo.RestoreJobSingleInfo?.RenameTo
                },
                IsPublishWebLog = ((global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common.CommonJobOptionsInfo)jobInfo.RestoreOptions)?.PublishWebLog ?? true,
                EmailInfo = ((BaseJobInfo)jobInfo).EmailInfo?.ToServiceData(),
                DecryptionInfo = jobInfo.DecryptionInfo?.ToService(),
                JobScripts = jobInfo.ScriptsInfo?.ToServiceData(),
                RestoreJobOptions = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption.RestoreJobOptions()
                {
                    // A missing restore option falls back to the Default restore type.
                    RestoreJobType = (Tortevik.SqlServerMeta.Restore.RestoreJobType)(jobInfo.RestoreOptions?.RestoreJobType ?? Tortevik.SqlServerMeta.Restore.RestoreJobType.Default),
                    RestoreJobLogShippingOptions = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption.RestoreJobLogShippingOptionsInfo
                    {
                        LogShippingType = jobInfo.RestoreOptions?.RestoreJobLogShippingOptionsInfo?.LogShippingType  ?? Tortevik.SqlServerMeta.Restore.LogShippingType.Default,
                        NotifyMe = jobInfo.RestoreOptions?.RestoreJobLogShippingOptionsInfo?.NotifyMe ?? false,
                        NotifyMeInterval = jobInfo.RestoreOptions?.RestoreJobLogShippingOptionsInfo?.NotifyMeInterval ?? TimeSpan.FromMinutes(30)
                    },
                    RestoreJobScheduleOptions = new global::Net.Tortevik.DorneDex.Job.Core.RestoreJob.RestoreJobOption.RestoreJobScheduleOptionsInfo
                    {
                        KeepFilesLocal = jobInfo.RestoreOptions?.RestoreJobScheduleOptionsInfo?.KeepFilesLocal ?? false
                    }
                }
            };

            return result;
        }

        /// <summary>
        /// Uses the same mapping from server type to job class as the backup conversion. Only
        /// scripts, e-mail and the web-log flag are copied, and JobType is forced to Maintenance.
        /// </summary>
        public static JobInfoBase ToServiceData(this global::PRINORA.Channel.Contract.DataContract.Maintenance.MaintenanceJobInfo jobInfo,Tortevik.SqlServerMeta.ServerType serverType)
        {
            JobInfoBase serviceMaintenanceJobInfo;

            switch (serverType)
            {
                // All four SQL Server variants share one job class.
                case Tortevik.SqlServerMeta.ServerType.MSSQLServer:
                case Tortevik.SqlServerMeta.ServerType.MSSQLExpress:
                case Tortevik.SqlServerMeta.ServerType.MSSQLLocalDB:
                case Tortevik.SqlServerMeta.ServerType.SqlAzure:
                    serviceMaintenanceJobInfo = new JobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySqlPhpMyAdmin:
                    serviceMaintenanceJobInfo = new PhpMyAdminJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySql:
                    serviceMaintenanceJobInfo = new MySqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSql:
                    serviceMaintenanceJobInfo = new PostgreSqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSqlLocal:
                    serviceMaintenanceJobInfo = new LocalPostgreSqlJobInfo();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("serverType", serverType, String.Format("Can't convert the maintenance job. Server type is not supported. Class: {0}.", typeof(Convectors)));
            }
            
            // ScriptsInfo, EmailInfo and MaintenanceOption are dereferenced without null checks,
            // so each must be present.
            serviceMaintenanceJobInfo.JobScripts = jobInfo.ScriptsInfo.ToServiceData();
            serviceMaintenanceJobInfo.EmailInfo = ((BaseJobInfo)jobInfo).EmailInfo.ToServiceData();
            serviceMaintenanceJobInfo.JobType = JobType.Maintenance;
            serviceMaintenanceJobInfo.IsPublishWebLog = jobInfo.MaintenanceOption.PublishWebLog;
            return serviceMaintenanceJobInfo;
        }

        /// <summary>
        /// Picks the service job class from the server type, then fills in compression, scripts,
        /// e-mail, database, folder and storage settings. Any server type not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static JobInfoBase ToServiceData(this global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupJobInfo jobInfo, Tortevik.SqlServerMeta.ServerType serverType)
        {
            JobInfoBase serviceJobInfo;

            switch (serverType)
            {
                case Tortevik.SqlServerMeta.ServerType.MSSQLServer:
                case Tortevik.SqlServerMeta.ServerType.MSSQLExpress:
                case Tortevik.SqlServerMeta.ServerType.MSSQLLocalDB:
                case Tortevik.SqlServerMeta.ServerType.SqlAzure:
                    serviceJobInfo = new JobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySqlPhpMyAdmin:
                    serviceJobInfo = new PhpMyAdminJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.MySql:
                    serviceJobInfo = new MySqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSql:
                    serviceJobInfo = new PostgreSqlJobInfo();
                    break;
                case Tortevik.SqlServerMeta.ServerType.PostgreSqlLocal:
                    serviceJobInfo = new LocalPostgreSqlJobInfo();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("serverType", serverType, String.Format("Can't convert the backup job. Server type is not supported. Class: {0}.", typeof(Convectors)));
            }

            // The received compression object is also cast to EncryptionInfo. If it is not that
            // type at runtime, the cast throws InvalidCastException.
            serviceJobInfo.CompressionInfo = new CompressionInfo
            {
                CompressionLevel = jobInfo.CompressionInfo.CompressionLevel.ToServiceData(),
                Priority = jobInfo.CompressionInfo.CompressionPriority.ToServiceData(),
                EncryptionMethod = ((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).EncryptionMethod.ToServiceData(),
                Method =  ToServiceArchiveMethod(jobInfo.CompressionInfo.CompressionMethod),
                Engine = ToArchiveEngine(jobInfo.CompressionInfo.CompressionMethod),
                Password = ((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).Password,
                EncryptionStrength =((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).EncryptionStrength,
                IsEncryptionEnabled =((global::PRINORA.Channel.Contract.DataContract.JobInfo.Compression.EncryptionInfo)jobInfo.CompressionInfo).IsEncryptionEnabled,
                IsCompressionEnabled = jobInfo.CompressionInfo.Enabled,
                CommandLineOptions = jobInfo.CompressionInfo.CommandLine,
                MaxFileSize = jobInfo.CompressionInfo.MaxFileSize
            };

            // Unlike the restore conversion, the backup conversion does not null-check its parts.
            // CommonBackupOptionsInfo, ScriptsInfo, EmailInfo, DataBackupInfo and FolderBackupInfo
            // must all be present.
            serviceJobInfo.OutputFileNameFormat = jobInfo.CommonBackupOptionsInfo.BackupFileFormat;
            serviceJobInfo.JobScripts = jobInfo.ScriptsInfo.ToServiceData();
            serviceJobInfo.EmailInfo = ((BaseJobInfo)jobInfo).EmailInfo.ToServiceData();
            // The database part is built from both the data backup info and the backup options, so
            // both must be non-null.
            serviceJobInfo.DatabaseBackupInfo = jobInfo.DataBackupInfo.ToServiceData(jobInfo.BackupOptionsInfo);
            serviceJobInfo.FolderBackupInfo = jobInfo.FolderBackupInfo.ToServiceData();
            serviceJobInfo.LocalStorageMethod = jobInfo.CommonBackupOptionsInfo.LocalStorageMethod;
            serviceJobInfo.IsBackupToSubFolders = jobInfo.CommonBackupOptionsInfo.IsBackuptoSubFolder;
            // PublishWebLog is passed on only when the application has the web log enabled.
            // Otherwise it is null, which is distinct from false.
            serviceJobInfo.IsPublishWebLog = global::Net.Tortevik.PRINORA.Defs.Def.AboutApp.IsWebLogEnabled ? (bool?)((global::PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common.CommonJobOptionsInfo)jobInfo.CommonBackupOptionsInfo).PublishWebLog : null;

            return serviceJobInfo;
        }
        
        public static ScheduleBackupOptions ToServiceData(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.BackupInfo backupInfo)
        {
            // Only the enabled flag and the interval are carried into the schedule options.
            return new ScheduleBackupOptions(backupInfo.Enabled, backupInfo.Interval);
        }
        /// <summary>
        /// Wraps each selected weekday in a BusinessDay, keeping the Sunday-first order.
        /// </summary>
        public static List<global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.BusinessDay> ToServiceData(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.BusinessDays businessDays)
        {
            return new List<global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.BusinessDay>(businessDays.GetBusinessDays().Select(d => new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.BusinessDay(d)));
        }

        /// <summary>
        /// Days are produced from Sunday to Saturday no matter how they were set. No flags gives an
        /// empty sequence.
        /// </summary>
        static IEnumerable<global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek> GetBusinessDays(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.BusinessDays businessDays)
        {
            if (businessDays.Sunday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Sunday;
            if (businessDays.Monday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Monday;
            if (businessDays.Tuesday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Tuesday;
            if (businessDays.Wednesday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Wednesday;
            if (businessDays.Thursday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Thursday;
            if (businessDays.Friday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Friday;
            if (businessDays.Saturday)
                yield return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.DayOfWeek.Saturday;
        }

        public static global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo ToServiceData(this global::PRINORA.Channel.Contract.DataContract.ScheduleInfo.ScheduleInfo scheduleInfo)
        {
            var result = new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo
            {
                // StartAt is stored in UTC. If the incoming value has Kind Unspecified,
                // ToUniversalTime treats it as local time.
                StartAt = scheduleInfo.StartAt.ToUniversalTime(),
                FullBackupOptions = scheduleInfo.FullBackup?.ToServiceData(),
                DiffBackupOptions = scheduleInfo.DiffBackup?.ToServiceData(),
                LogTranBackupOptions = scheduleInfo.LogTranBackup?.ToServiceData(),
                IncBackupOptions = scheduleInfo.IncBackup?.ToServiceData(),
                Enabled = scheduleInfo.Enabled,
                BusinessDays = scheduleInfo.BusinessDays?.ToServiceData(),
                MonthDaysEnabled = scheduleInfo.DaysOfMonth?.IsEnabled ?? false,
                MonthDays = scheduleInfo.DaysOfMonth?.Days,
                RunMissedBackup = scheduleInfo.RunMissedBackup
            };

            // Business hours are added only when the flag is set. Otherwise DailyBulinessTime
            // keeps whatever the constructor gave it.
            if (scheduleInfo.AllowedDailyBusinessTime)
            {
                // Only hour, minute and second are copied, so the date part and any fractional
                // seconds of the received values are dropped.
                var timeStart = new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(scheduleInfo.DailyBusinessTimeStart.Hour,
                    scheduleInfo.DailyBusinessTimeStart.Minute, scheduleInfo.DailyBusinessTimeStart.Second);
                var timeEnd = new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(scheduleInfo.DailyBusinessTimeEnd.Hour,
                    scheduleInfo.DailyBusinessTimeEnd.Minute, scheduleInfo.DailyBusinessTimeEnd.Second);

                // When the start is later than the end, the window crosses midnight and is split
                // into two intervals. For example, 22:00-06:00 becomes 22:00-23:59:59 and
                // 00:00-06:00.
                if (timeStart.CompareTo(timeEnd) > 0)
                {
                    // The first half runs from the start to the last second of the day. The second
                    // half runs from midnight to the end time.
                    result.DailyBulinessTime.Add(new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.TimeInterval(timeStart, new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(23, 59, 59)));
                    result.DailyBulinessTime.Add(new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.TimeInterval(new global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.Time(0, 0, 0), timeEnd));
                }
                else
                {
                    // Equal start and end times land here and produce a single zero-length
                    // interval.
                    result.DailyBulinessTime.Add(new global::Net.Tortevik.DorneDex.Job.Business.Common.Job.TimeInterval(timeStart, timeEnd));
                }
            }

            return result;
        }
    }
}
