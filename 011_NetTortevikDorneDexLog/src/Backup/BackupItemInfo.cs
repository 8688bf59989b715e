/*
 * Holds one backup run's record for exchange over a DataContract serializer: identifiers, status,
 * start and end times, the job, archive size and counters of objects that succeeded or failed.
 * Under [DataContract] only members marked [DataMember] are written, so the web-log state and the
 * three application version numbers stay on the local object and come back unset after a round
 * trip.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Log.Backup
{
    [DataContract]
    public class BackupItemInfo
    {
        [DataMember]
        public long? LocalBackupId { get; set; }

        [DataMember]
        public string BackupKey { get; set; }

        [DataMember]
        public long? BackupId { get; set; }

        [DataMember]
        public long? MessageId { get; set; }

        [DataMember]
        public BackupStatus? BackupStatus { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public int JobId { get; set; }

        /// <summary>
        /// BackupType is a single char, not an enum, so any character can be stored here.
        /// </summary>
        [DataMember]
        public char BackupType { get; set; }

        [DataMember]
        public byte? RestoreRunType { get; set; }

        [DataMember]
        public bool? IsSuccess { get; set; }

        [DataMember]
        public long ArchiveSize { get; set; }

        [DataMember]
        public int ObjectSuccess { get; set; }

        [DataMember]
        public int ObjectSuccessResult { get; set; }

        [DataMember]
        public int ObjectNoSuccess { get; set; }

        [DataMember]
        public int ObjectNoSuccessResult { get; set; }

        /// <summary>
        /// Not marked [DataMember], so the serializer drops it.
        /// </summary>
        public WebLogState WebLogState { get; set; }

        /// <summary>
        /// This and the two version properties below are also outside the contract, so they stay
        /// null on a deserialized copy.
        /// </summary>
        public int? MajorAppVersion { get; set; }

        public int? MinorAppVersion { get; set; }

        public int? PatсhAppVersion { get; set; }
    }
}
