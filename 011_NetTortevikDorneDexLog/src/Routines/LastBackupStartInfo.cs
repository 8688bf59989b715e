using System;
using System.Runtime.Serialization;

using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Log.Routines
{
    /// <summary>
    /// Data contract for the start of the most recent backup of a job.
    /// </summary>
    [DataContract]
    public class LastBackupStartInfo
    {
        /// <summary>
        /// Parameterless constructor for creating an empty instance; it sets nothing.
        /// </summary>
        public LastBackupStartInfo()
        {
        }


        /// <summary>
        /// Stores each argument unchanged; null dates and flags stay null.
        /// </summary>
        public LastBackupStartInfo(JobId jobId, byte runMode, char backupType, DateTime? startDate, bool? isStarted)
            : this()
        {
            JobId = jobId;
            RunMode = runMode;
            BackupType = backupType;
            StartDate = startDate;
            IsStarted = isStarted;
        }


        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public byte RunMode { get; set; }

        [DataMember]
        public char BackupType { get; set; }

        [DataMember]
        public DateTime? StartDate { get; set; }

        [DataMember]
        public bool? IsStarted { get; set; }

        /// <summary>
        /// How the run of this start ended; null while it runs or when no run of it is kept.
        /// </summary>
        [DataMember]
        public QueueBackupDone Result { get; set; }

        /// <summary>
        /// The same end of the run as Result, by the name the backup type rules read it.
        /// </summary>
        [IgnoreDataMember]
        public QueueBackupDone BackupResult => Result;
    }
}
