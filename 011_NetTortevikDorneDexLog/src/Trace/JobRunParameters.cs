/*
 * Identifies a backup run by key, optional global id and local id; the three-argument constructor
 * only sets these three values.
 */
using System;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobRunParameters
    {
        public JobRunParameters()
        {
        }

        public JobRunParameters(String backupKey, Int64? backupId, Int64 localBackupId)
            :this()
        {
            BackupKey = backupKey;
            LocalBackupId = localBackupId;
            BackupId = backupId;
        }
        

#pragma warning disable 618
        /// <summary>
        /// Marked obsolete as an error, so any code that reads or writes Limits fails to compile,
        /// yet the property stays a data member of the contract.
        /// </summary>
        [Obsolete("Use JobPermissions", true)]
        [DataMember]
        public JobLimits Limits { get; set; }
#pragma warning restore 618

        [DataMember]
        public String BackupKey { get; set; }

        [DataMember]
        public Int64? BackupId { get; set; }

        [DataMember]
        public Int64 LocalBackupId { get; set; }
    }
}
