/*
 * Filter for listing backups: whether the list is local or remote, which statuses to include or
 * all of them, a start-time window, and optional sent, run and count limits.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [DataContract]
    public class BackupListRequest
    {
        [DataMember]
        public BackupListType BackupListType { get; set; }

        [DataMember]
        public BackupStatus[] BackupStatuses { get; set; }

        [DataMember]
        public bool AllBackupStatuses { get; set; }

        [DataMember]
        public Core.DateTimeInterval StartTimeInterval { get; set; }

        [DataMember]
        public bool? IsSent { get; set; }

        /// <summary>
        /// A ushort keeps any limit between 0 and 65535; null means no limit is sent.
        /// </summary>
        [DataMember]
        public ushort? Limit { get; set; }

        [DataMember]
        public bool? IsRun { get; set; }
    }
}
