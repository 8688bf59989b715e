/*
 * Mutable record of a job end: outcome, status, sizes, end time, mail settings, next scheduled
 * point, full backup types and a maximum keep span.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;
    using Net.Tortevik.DorneDex.Log.Trace;

    public class JobEndRecord : IJobEndRecord
    {
        public JobId JobId { get; set; }

        public string JobName { get; set; }

        public bool IsSuccess { get; set; }

        public BackupStatus Status { get; set; }
        
        public long Size { get; set; }

        public long ArchiveSize { get; set; }

        public DateTime? EndAt { get; set; }

        public IBackupMailLogInfo BackupMailLogInfo { get; set; }

        public IBackupSchedulePointInfo NextScheduledBackup { get; set; }

        /// <summary>
        /// An array of backup type characters that stays null unless set, so check it before
        /// searching it.
        /// </summary>
        public char[] FullBackupTypes { get; set; }

        public TimeSpan? MaxKeepTimeSpan { get; set; }
    }
}
