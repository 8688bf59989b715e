/*
 * Read-write outcome of a job, passed to ILogger.EndJob beside a separate backup key string:
 * success flag and BackupStatus, sizes, optional end time, mail log info, the next schedule point,
 * full backup type chars and an optional maximum keep span.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Trace;
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IJobEndRecord
    {
        JobId JobId { get; set; }
        string JobName { get; set; }
        bool IsSuccess { get; set; }
        BackupStatus Status { get; set; }
        long Size { get; set; }
        long ArchiveSize { get; set; }
        DateTime? EndAt{ get; set; }
        IBackupMailLogInfo BackupMailLogInfo { get; set; }
        IBackupSchedulePointInfo NextScheduledBackup { get; set; }
        char[] FullBackupTypes { get; set; }
        TimeSpan? MaxKeepTimeSpan { get; set; }
    }
}
