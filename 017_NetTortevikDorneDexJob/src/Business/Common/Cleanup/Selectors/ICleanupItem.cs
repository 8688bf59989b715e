/*
 * Smallest view of a backup that cleanup selectors work with: a byte type code and the backup
 * time.
 */
using System;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors
{
    public interface ICleanupItem
    {
        byte BackupType { get; }
        DateTime BackupAt { get; }
    }
}
