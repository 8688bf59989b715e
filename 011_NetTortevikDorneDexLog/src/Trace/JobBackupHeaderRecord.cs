using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
#pragma warning disable 1591


namespace Net.Tortevik.DorneDex.Log.Trace
{
    /// <summary>
    /// Job-level fields shared by the begin and end records.
    /// </summary>
    [DataContract]
    public class JobBackupHeaderRecord
    {
        /// <summary>
        /// Has no XmlAttribute, so in XML it is written as an element, unlike the fields that
        /// follow.
        /// </summary>
        [DataMember]
        public long LocalBackupId { get; set; }

        /// <summary>
        /// Null until the server has assigned an id.
        /// </summary>
        [DataMember]
        [XmlAttribute("BackupId")]
        public long? BackupId { get; set; }

        [DataMember]
        public int LocalId { get; set; }

        /// <summary>
        /// In XML this is named JobId, not GlobalId.
        /// </summary>
        [DataMember]
        [XmlAttribute("JobId")]
        public int GlobalId { get; set; }

        [DataMember]
        [XmlAttribute("BackupType")]
        public char BackupType { get; set; }

        [DataMember]
        [XmlAttribute("IsSuccess")]
        public bool IsSuccess { get; set; }

        [DataMember]
        [XmlAttribute("Size")]
        public long Size { get; set; }

        [DataMember]
        [XmlAttribute("ArchiveSize")]
        public long ArchiveSize { get; set; }

        [DataMember]
        [XmlAttribute("StartTime")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Null while the job has not finished.
        /// </summary>
        [DataMember]
        [XmlAttribute("EndTime")]
        public DateTime? EndTime { get; set; }

        [DataMember]
        [XmlAttribute("MessageId")]
        public long? MessageId { get; set; }

        [DataMember]
        [XmlAttribute("BackupStatus")]
        public byte? BackupStatus { get; set; }

        [DataMember]
        [XmlAttribute("BackupKey")]
        public string BackupKey { get; set; }

        [DataMember]
        [XmlAttribute("Mode")]
        public Byte? Mode { get; set; }

        [DataMember]
        [XmlAttribute("JobCredentialsId")]
        public long? JobCredentialsId { get; set; }

        [DataMember]
        [XmlAttribute("IsEncrypted")]
        public bool? IsEncrypted { get; set; }

        [DataMember]
        [XmlAttribute("IsQuiet")]
        public bool IsQuiet { get; set; }
    }
}
