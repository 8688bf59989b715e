/*
 * Two serializable schedule points. The first implements IBackupSchedulePointInfo and pairs a
 * required backup type with a required time. The second ties an optional type and time to a JobId.
 */
using System;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Core;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupSchedulePointInfo : IBackupSchedulePointInfo
    {
        public BackupSchedulePointInfo() { }
        public BackupSchedulePointInfo(char backupType, DateTime backupTime)
            : this()
        {
            BackupType = backupType;
            BackupTime = backupTime;
        }

        [DataMember]
        public DateTime BackupTime { get; set; }

        [DataMember]
        public char BackupType { get; set; }
    }

    [DataContract]
    public class BackupSchedulePointInfo2
    {
        public BackupSchedulePointInfo2()
        {
        }

        /// <summary>
        /// Time and type may each be null; neither is checked.
        /// </summary>
        public BackupSchedulePointInfo2(JobId jobId, DateTime? backupTime, char? backupType)
        {
            JobId = jobId;
            BackupTime = backupTime;
            BackupType = backupType;
        }

        /// <summary>
        /// Leaves BackupTime and BackupType null, which the nullable properties allow.
        /// </summary>
        public BackupSchedulePointInfo2(JobId jobId)
        {
            JobId = jobId;
        }

        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public DateTime? BackupTime { get; set; }

        [DataMember]
        public char? BackupType { get; set; }
    }
}
