/*
 * Mutable record of a job start: id, message id, backup type, start time, key, mode, output
 * format, encryption flag and a password. BeginAt and IsEncrypted are nullable and may stay unset.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;
    using Net.Tortevik.DorneDex.Log.Trace;

    public class JobBeginRecord : IJobBeginRecord
    {
        public JobId JobId { get; set; }

        public long? MessageId { get; set; }

        public char BackupType { get; set; }

        public DateTime? BeginAt { get; set; }

        public string BackupKey { get; set; }

        public BackupMode Mode { get; set; }

        public string PrinoraKey { get; set; }

        public string Password { get; set; }

        public byte OutputFileFormat { get; set; }

        public bool? IsEncrypted { get; set; }
    }
}
