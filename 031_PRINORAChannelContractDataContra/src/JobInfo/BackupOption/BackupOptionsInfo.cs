/*
 * Holds backup job settings as a serializable data contract: plain flags, a storage method, an
 * optional web log address and a five-value file format choice.
 */
using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption
{
    [DataContract]
    public class BackupOptionsInfo
    {
        [DataMember]
        public bool EnableCheckSum { get; set; }

        [DataMember]
        public bool VerifyAfterBackup { get; set; }

        [DataMember]
        public bool CopyOnly { get; set; }

        [DataMember]
        public bool IsBackuptoSubFolder { get; set; }

        [DataMember]
        public LocalStorageMethod LocalStorageMethod { get; set; }

        [DataMember]
        public bool IgnoreOfflineDatabases { get; set; }

        [DataMember]
        public bool PublishWebLog { get; set; }

        /// <summary>
        /// Serialized independently of PublishWebLog; nothing here ties the two together.
        /// </summary>
        [DataMember]
        public string WebLogUri { get; set; }

        [DataMember]
        public BackupFileFormatType BackupFileFormat { get; set; }

    }

    [DataContract]
    public enum BackupFileFormatType
    {
        /// <summary>
        /// With EnumMember and no Value, each member crosses the wire by its name, so renaming one
        /// changes the serialized form.
        /// </summary>
        [EnumMember]
        DateAndTime = 0,
        [EnumMember]
        Date = 1,
        [EnumMember]
        DayOfMonth = 2,
        [EnumMember]
        DayOfWeek = 3,
        [EnumMember]
        NameOnly = 4
    }
}
