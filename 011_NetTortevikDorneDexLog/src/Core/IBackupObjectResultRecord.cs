/*
 * Read-write result for one backed-up object, passed to ILogger.BackupObjectFinished with a backup
 * type char. It repeats the name, time, success, hash and binlog fields of IBackupObjectRecord,
 * swaps its Id for a nullable BackupId, and adds a BackupObjectStatus and DetailInfo.
 */
using Net.Tortevik.DorneDex.Log.Trace;
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IBackupObjectResultRecord
    {
        long? BackupId { get; set; }
        byte ObjectType { get; set; }
        string ObjectName { get; set; }
        string OriginalObjectName { get; set; }
        string FullObjectName { get; set; }
        DateTime? BackupAt { get; set; }
        bool IsSuccess { get; set; }
        BackupObjectStatus Status { get; set; }
        string BackupObjectResultKey { get; set; }
        string DetailInfo { get; set; }
        string DatabaseHash { get; set; }
        string LastBinLog { get; set; }
    }
}
