/*
 * Data sent when a backup job ends. It holds the run's ids and key, the job id and name, success
 * flag and status, sizes, end time, mail log info, next scheduled points, full backup type codes
 * and a maximum keep span. Every property is a data member with a public setter, and nothing in
 * the class checks the values against each other.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobEndInfo
    {
        [DataMember]
        public long? LocalBackupId { get; set; }

        [DataMember]
        public String BackupKey { get; set; }

        [DataMember]
        public Int64? BackupId { get; set; }

        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public String JobName { get; set; }

        [DataMember]
        public Boolean IsSuccess { get; set; }

        [DataMember]
        public BackupStatus Status { get; set; }

        [DataMember]
        public Int64 Size { get; set; }

        [DataMember]
        public Int64 ArchiveSize { get; set; }

        [DataMember]
        public DateTime? EndAt { get; set; }

        [DataMember]
        public BackupMailLogInfo MailLogInfo { get; set; }

        [DataMember]
        public BackupSchedulePointInfo NextScheduledBackup { get; set; }

        [DataMember]
        public BackupSchedulePointInfo2 NextScheduledBackup2 { get; set; }

        [DataMember]
        public Char[] FullBackupTypes { get; set; }

        [DataMember]
        public TimeSpan? MaxKeepTimeSpan { get; set; }
    }
}
