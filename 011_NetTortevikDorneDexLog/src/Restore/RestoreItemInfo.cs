/*
 * Serializable summary of one restore: its id, an optional message id, a required status, start
 * time and optional end time, the backup object and a message.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreItemInfo
    {
        [DataMember]
        public long RestoreId { get; set; }
        
        [DataMember]
        public long? MessageId { get; set; }

        [DataMember]
        public RestoreStatus RestoreStatus { get; set; }
        
        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public long BackupObjectId { get; set; }
        
        [DataMember]
        public string Message { get; set; }
    }
}
