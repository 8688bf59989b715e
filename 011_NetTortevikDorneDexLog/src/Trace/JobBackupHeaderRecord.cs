/*
 * Header of one backup run, serializable both as a data contract and as XML attributes for
 * XmlSerializer. XmlSerializer cannot write a nullable value type as an attribute. Each nullable
 * field is therefore marked XmlIgnore and paired with a string property that converts it to and
 * from the attribute using XmlConvert's culture-independent XSD formats. A null value makes the
 * string null, and the attribute is left out. A missing or empty attribute reads back as null.
 * Only DataMember properties take part in data contract serialization, so the string twins never
 * do.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
#pragma warning disable 1591


namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupHeaderRecord
    {
        /// <summary>
        /// This property has no XML attribute and no XmlIgnore, so XmlSerializer writes it as a
        /// child element rather than an attribute; LocalId is handled the same way.
        /// </summary>
        [DataMember]
        public long LocalBackupId { get; set; }

        [DataMember]
        [XmlIgnore]
        public long? BackupId { get; set; }

        /// <summary>
        /// Example: BackupId 42 is written as BackupId="42". An absent attribute leaves BackupId
        /// null, and a non-numeric value makes XmlConvert throw.
        /// </summary>
        [XmlAttribute("BackupId")]
        public string BackupIdXml { get { return BackupId.HasValue ? XmlConvert.ToString(BackupId.Value) : null; } set { BackupId = string.IsNullOrEmpty(value) ? (long?)null : XmlConvert.ToInt64(value); } }

        [DataMember]
        public int LocalId { get; set; }

        /// <summary>
        /// Written to XML under the name JobId. Renaming the property leaves the XML unchanged, but
        /// changing the attribute name breaks existing documents.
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

        [DataMember]
        [XmlIgnore]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// RoundtripKind keeps the DateTimeKind, so a UTC end time is written with a Z suffix and
        /// read back as UTC rather than local.
        /// </summary>
        [XmlAttribute("EndTime")]
        public string EndTimeXml { get { return EndTime.HasValue ? XmlConvert.ToString(EndTime.Value, XmlDateTimeSerializationMode.RoundtripKind) : null; } set { EndTime = string.IsNullOrEmpty(value) ? (DateTime?)null : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind); } }

        [DataMember]
        [XmlIgnore]
        public long? MessageId { get; set; }

        [XmlAttribute("MessageId")]
        public string MessageIdXml { get { return MessageId.HasValue ? XmlConvert.ToString(MessageId.Value) : null; } set { MessageId = string.IsNullOrEmpty(value) ? (long?)null : XmlConvert.ToInt64(value); } }

        [DataMember]
        [XmlIgnore]
        public byte? BackupStatus { get; set; }

        [XmlAttribute("BackupStatus")]
        public string BackupStatusXml { get { return BackupStatus.HasValue ? XmlConvert.ToString(BackupStatus.Value) : null; } set { BackupStatus = string.IsNullOrEmpty(value) ? (byte?)null : XmlConvert.ToByte(value); } }

        [DataMember]
        [XmlAttribute("BackupKey")]
        public string BackupKey { get; set; }

        [DataMember]
        [XmlIgnore]
        public Byte? Mode { get; set; }

        [XmlAttribute("Mode")]
        public string ModeXml { get { return Mode.HasValue ? XmlConvert.ToString(Mode.Value) : null; } set { Mode = string.IsNullOrEmpty(value) ? (Byte?)null : XmlConvert.ToByte(value); } }

        [DataMember]
        [XmlIgnore]
        public long? JobCredentialsId { get; set; }

        [XmlAttribute("JobCredentialsId")]
        public string JobCredentialsIdXml { get { return JobCredentialsId.HasValue ? XmlConvert.ToString(JobCredentialsId.Value) : null; } set { JobCredentialsId = string.IsNullOrEmpty(value) ? (long?)null : XmlConvert.ToInt64(value); } }

        [DataMember]
        [XmlIgnore]
        public bool? IsEncrypted { get; set; }

        [XmlAttribute("IsEncrypted")]
        public string IsEncryptedXml { get { return IsEncrypted.HasValue ? XmlConvert.ToString(IsEncrypted.Value) : null; } set { IsEncrypted = string.IsNullOrEmpty(value) ? (bool?)null : XmlConvert.ToBoolean(value); } }

        [DataMember]
        [XmlAttribute("IsQuiet")]
        public bool IsQuiet { get; set; }
    }
}
