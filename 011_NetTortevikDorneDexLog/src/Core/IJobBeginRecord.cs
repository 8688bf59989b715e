/*
 * Read-write data handed to ILogger.BeginJob when a job starts: job and message ids, a backup type
 * char, start time, keys, BackupMode, password, an output format byte and a three-state
 * IsEncrypted flag.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Trace;
using System;

namespace Net.Tortevik.DorneDex.Log.Core
{
    public interface IJobBeginRecord
    {
        JobId JobId { get; set; }
        long? MessageId { get; set; }
        char BackupType { get; set; }
        DateTime? BeginAt { get; set; }
        string BackupKey { get; set; }
        BackupMode Mode { get; set; }
        string PrinoraKey { get; set; }
        string Password { get; set; }
        byte OutputFileFormat { get; set; }
        bool? IsEncrypted { get; set; }
    }
}
