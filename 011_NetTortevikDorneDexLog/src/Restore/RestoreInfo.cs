/*
 * Serializable full view of one restore: ids for the restore, agent and backup object, the object
 * name, a required status and start time, an optional end time, message id and text, and
 * request-tracking values.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreInfo
    {
        [DataMember]
        public long RestoreId { get; set; }

        [DataMember]
        public int AgentId { get; set; }

        [DataMember]
        public long BackupObjectId { get; set; }
        
        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public RestoreStatus Status { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public long? MessageId { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Nullable, so a restore with no recorded request has no time here.
        /// </summary>
        [DataMember]
        public DateTime? LastRequestAt { get; set; }

        /// <summary>
        /// A plain int, so it reads 0 when never set.
        /// </summary>
        [DataMember]
        public int LastRequestAge { get; set; }
    }
}
