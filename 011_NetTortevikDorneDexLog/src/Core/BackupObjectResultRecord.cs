/*
 * Mutable result of backing up one object: its names, time, success flag, status, result key,
 * detail text, hash and last bin log. An instance is either built empty and filled through the
 * setters, or built in one step by the twelve-argument constructor.
 */
namespace Net.Tortevik.DorneDex.Log.Core
{
    using System;

    using Net.Tortevik.DorneDex.Log.Trace;

    public class BackupObjectResultRecord : IBackupObjectResultRecord
    {
        public BackupObjectResultRecord()
        {
        }

        /// <summary>
        /// Assigns each parameter to the property of the same name, in order. Four string
        /// parameters sit side by side, so swapping objectName, originalObjectName or
        /// fullObjectName at a call site still compiles but stores the values under the wrong
        /// properties.
        /// </summary>
        public BackupObjectResultRecord(
            long? backupId,
            byte objectType,
            string objectName,
            string originalObjectName,
            string fullObjectName,
            DateTime? backupAt,
            bool isSuccess,
            BackupObjectStatus status,
            string backupObjectResultKey,
            string detailInfo,
            string databaseHash,
            string lastBinLog)
            : this()
        {
            this.BackupId = backupId;
            this.ObjectType = objectType;
            this.ObjectName = objectName;
            this.OriginalObjectName = originalObjectName;
            this.FullObjectName = fullObjectName;
            this.BackupAt = backupAt;
            // IsSuccess and Status are stored exactly as given, and nothing here keeps them
            // consistent with each other.
            this.IsSuccess = isSuccess;
            this.Status = status;
            this.BackupObjectResultKey = backupObjectResultKey;
            this.DetailInfo = detailInfo;
            this.DatabaseHash = databaseHash;
            this.LastBinLog = lastBinLog;
        }

        public long? BackupId { get; set; }

        public byte ObjectType { get; set; }

        public string ObjectName { get; set; }

        public string OriginalObjectName { get; set; }

        public string FullObjectName { get; set; }

        public DateTime? BackupAt { get; set; }

        public bool IsSuccess { get; set; }

        public BackupObjectStatus Status { get; set; }

        public string BackupObjectResultKey { get; set; }

        public string DetailInfo { get; set; }

        public string DatabaseHash { get; set; }

        public string LastBinLog { get; set; }
    }
}
