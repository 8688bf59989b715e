/*
 * Data sent when a backup job starts: the job, backup type and mode, start time, keys, empty-list
 * flags, credentials and encryption flag. The string constructor runs the parameterless one and
 * then sets only BackupKey.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBeginInfo
    {
        public JobBeginInfo()
        {
        }

        public JobBeginInfo(string backupKey) : this()
        {
            BackupKey = backupKey;
        }

        [DataMember]
        public Int64? MessageId { get; set; }

        [DataMember]
        public Boolean IsQuiet { get; set; }

        [DataMember]
        public JobId JobId { get; set; }

        [DataMember]
        public Char BackupType { get; set; }

        /// <summary>
        /// Nullable, so an unset start time stays distinct from DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? BeginAt { get; set; }

        [DataMember]
        public String BackupKey { get; set; }

        [DataMember]
        public BackupMode Mode { get; set; }

        [DataMember]
        public String PrinoraKey { get; set; }

        [DataMember]
        public Boolean IsEmptyDbList { get; set; }

        [DataMember]
        public Boolean IsEmptyDestinsationList { get; set; }

        [DataMember]
        public String Password { get; set; }

        /// <summary>
        /// The four version properties have no DataMember, so data contract serialization skips
        /// them and a deserialized instance holds 0 in each.
        /// </summary>
        public Int32 MajorAppVersion { get; set; }

        public Int32 MinorAppVersion { get; set; }

        public Int32 PatchAppVersion { get; set; }

        public Int32 RevisionAppVersion { get; set; }

        [DataMember]
        public Byte OutputFileFormat { get; set; }

        [DataMember]
        public JobCredentialsId JobCredentialsId { get; set; }

        [DataMember]
        public Boolean? IsEncrypted { get; set; }
    }
}
