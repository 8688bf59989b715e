/*
 * Serializable outcome for one backed-up object. It holds central and local IDs, object type and
 * names, a time, a success flag and a BackupObjectStatus, plus a key, detail text, a database hash
 * and the last binlog value. ToString builds a one-line form for logs.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupObjectResultInfo
    {
        /// <summary>
        /// Centralinėje DB ID
        /// </summary>
        [DataMember]
        public long? BackupObjectResultId { get; set; }

        /// <summary>
        /// Lokalus ID
        /// </summary>
        [DataMember]
        public long? LocalBackupId { get; set; }

        [DataMember]
        public long? BackupId { get; set; }

        [DataMember]
        public byte ObjectType { get; set; }

        /// <summary>
        /// Unikalus duomenų bazės vardas
        /// </summary>
        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public string OriginalObjectName { get; set; }

        [DataMember]
        public string FullObjectName { get; set; }

        [DataMember]
        public DateTime? BackupAt { get; set; }

        [DataMember]
        public bool IsSuccess { get; set; }

        [DataMember]
        public BackupObjectStatus Status { get; set; }

        [DataMember]
        public string BackupObjectResultKey { get; set; }

        [DataMember]
        public string DetailInfo { get; set; }

        [DataMember]
        public string DatabaseHash { get; set; }

        /// <summary>
        /// Paskutinio backuperyje numeris
        /// </summary>
        [DataMember]
        public string LastBinLog { get; set; }

        /// <summary>
        /// OriginalObjectName, FullObjectName and DetailInfo are left out of this string. Unset
        /// nullable values print as empty text. The last three members are joined with +, where a
        /// null string adds nothing, so a missing hash yields "DatabaseHash:;" rather than an
        /// exception.
        /// </summary>
        public override string ToString()
            => $"{nameof(BackupObjectResultId)}:{BackupObjectResultId}; {nameof(LocalBackupId)}:{LocalBackupId}; " +
               $"{nameof(BackupId)}:{BackupId}; {nameof(ObjectType)}: {ObjectType}; {nameof(ObjectName)}:{ObjectName}; " +
               $"{nameof(BackupAt)}: {BackupAt}; {nameof(IsSuccess)}:{IsSuccess}; {nameof(Status)}:{Status}; " +
               "BackupObjectResultKey:" + BackupObjectResultKey + "; DatabaseHash:" + DatabaseHash + "; LastBinLog:" + LastBinLog;
    }
}
