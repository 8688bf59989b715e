/*
 * One schedule point: a backup time and a one-character backup type; IJobEndRecord exposes it as
 * NextScheduledBackup.
 */
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IBackupSchedulePointInfo
    {
        DateTime BackupTime { get; set; }
        char BackupType { get; set; }
    }
}
