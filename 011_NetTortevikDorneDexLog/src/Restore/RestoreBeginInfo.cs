/*
 * Serializable data that opens a restore: optional credential and message ids, the backup object,
 * connection text, object name, an optional status, message and start time, and the backups
 * involved.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreBeginInfo
    {
        [DataMember]
        public long? JobCredentialsId { get; set; }

        [DataMember]
        public long? MessageId { get; set; }
    
        [DataMember]
        public long BackupObjectId { get; set; }
        
        [DataMember]
        public string ConnectionInfo { get; set; }
        
        [DataMember]
        public string ObjectName { get; set; }
        
        [DataMember]
        public RestoreStatus? Status { get; set; }
        
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Array of per-backup entries; RestoreProgressInfo carries the same entries as a List.
        /// </summary>
        [DataMember]
        public RestoreBackupInfo[] Backups { get; set; }
    }
}
