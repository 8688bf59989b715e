/*
 * Serializable data that closes a restore. Unlike the begin message, it is keyed by RestoreId, its
 * Status is required and it carries an optional end time, a message and the final per-backup
 * entries.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreEndInfo
    {
        [DataMember]
        public long RestoreId { get; set; }
        
        [DataMember]
        public long BackupObjectId { get; set; }
        
        [DataMember]
        public RestoreStatus Status { get; set; }
        
        [DataMember]
        public DateTime? EndTime { get; set; }
        
        [DataMember]
        public string Message { get; set; }
        
        [DataMember]
        public RestoreBackupInfo[] Backups { get; set; }
    }
}
