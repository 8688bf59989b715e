/*
 * Serializable progress update for a restore.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Restore
{
    [DataContract]
    public class RestoreProgressInfo
    {
        [DataMember]
        public long RestoreId { get; set; }
        
        [DataMember]
        public long BackupObjectId { get; set; }
        
        /// <summary>
        /// Both Status and EndTime are nullable here, unlike RestoreEndInfo, so an update can leave
        /// either unset.
        /// </summary>
        [DataMember]
        public RestoreStatus? Status { get; set; }
        
        [DataMember]
        public DateTime? EndTime { get; set; }
        
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// A List rather than the arrays used by the begin and end messages.
        /// </summary>
        [DataMember]
        public List<RestoreBackupInfo> Backups { get; set; }
    }
}
