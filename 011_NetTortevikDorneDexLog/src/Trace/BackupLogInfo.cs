/*
 * Serializable log entry for a backup. It holds central, backup and local IDs, an action type with
 * name/value parameters, a creation time, a severity, a string key and two flags. All properties
 * are [DataMember], and the IDs are nullable, so an entry can exist before any database has
 * assigned them.
 */
using System;
using Net.Tortevik.DorneDex.Defs;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupLogInfo
    {
        public BackupLogInfo()
        {
        }

        /// <summary>
        /// Sets only the key; every other member keeps its default.
        /// </summary>
        public BackupLogInfo(String backupLogKey)
            : this() => BackupLogKey = backupLogKey;

        [DataMember]
        public long? BackupLogId { get; set; }

        [DataMember]
        public long? BackupId { get; set; }

        /// <summary>
        /// Lokalus kėlimo ID (remote)
        /// </summary>
        [DataMember]
        public long? LocalBackupId { get; set; }

        [DataMember]
        public int? LocalJobId { get; set; }

        [DataMember]
        public String ActionType { get; set; }

        [DataMember]
        public BackupLogParameter[] Parameters { get; set; }

        [DataMember]
        public DateTime? CreatedAt { get; set; }

        [DataMember]
        public Severity Severity { get; set; }

        /// <summary>
        /// Unikalus Log įrašo identifikatorius, lokalus ne web
        /// </summary>
        [DataMember]
        public String BackupLogKey { get; set; }

        [DataMember]
        public bool IsForced { get; set; }

        [DataMember]
        public bool IsDynamic { get; set; }
    }
}
