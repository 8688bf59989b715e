/*
 * Result of backing up one object to one destination, serialized as XML attributes plus a nested
 * file list, and also as a data contract. The nullable IsCleanupAllowed goes through a string
 * twin, because XmlSerializer cannot write a nullable as an attribute. ToString builds a short log
 * text from the identifying fields only.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupObjectRecord
    {
        /// <summary>
        /// Excluded from both serializers, so this value never leaves the process; it still appears
        /// in ToString next to DestinationId.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public int DestinationLocalId { get; set; }

        [DataMember]
        [XmlAttribute("DestinationId")]
        public int DestinationId { get; set; }

        [DataMember]
        [XmlAttribute("ObjectType")]
        public byte ObjectType { get; set; }

        [DataMember]
        [XmlAttribute("ObjectName")]
        public string ObjectName { get; set; }

        [DataMember]
        [XmlAttribute("BackupTime")]
        public DateTime BackupTime { get; set; }

        [DataMember]
        [XmlAttribute("IsSuccess")]
        public bool IsSuccess { get; set; }

        [DataMember]
        [XmlAttribute("Folder")]
        public string Folder { get; set; }

        [DataMember]
        [XmlAttribute("Size")]
        public long Size { get; set; }

        [DataMember]
        [XmlAttribute("ArchiveSize")]
        public long ArchiveSize { get; set; }

        [DataMember]
        [XmlAttribute("BackupObjectKey")]
        public string BackupObjectKey { get; set; }

        [DataMember]
        [XmlIgnore]
        public bool? IsCleanupAllowed { get; set; }

        /// <summary>
        /// XML form of IsCleanupAllowed. The attribute is left out when the value is null.
        /// </summary>
        [IgnoreDataMember]
        [XmlAttribute("IsCleanupAllowed")]
        public string IsCleanupAllowedXml
        {
            get { return IsCleanupAllowed.HasValue ? XmlConvert.ToString(IsCleanupAllowed.Value) : null; }
            set { IsCleanupAllowed = string.IsNullOrEmpty(value) ? (bool?)null : XmlConvert.ToBoolean(value); }
        }

        /// <summary>
        /// Written as a BackupObjectFileRecords element that holds one Record element per file.
        /// </summary>
        [DataMember]
        [XmlArray("BackupObjectFileRecords")]
        [XmlArrayItem(
              ElementName = "Record",
              Type = typeof(JobBackupObjectFileRecord))]
        public JobBackupObjectFileRecord[] BackupObjectFileRecords { get; set; }

        /// <summary>
        /// Sizes, folder, key and files are left out. Example: DestinationId 3, DestinationLocalId
        /// 1, ObjectType 2, ObjectName db1 and IsSuccess true give DestinationId: "3";
        /// DestinationLocalId: "1"; ObjectType: "2"; ObjectName: "db1"; BackupTime: "...";
        /// IsSuccess: "True", with BackupTime formatted in the current culture.
        /// </summary>
        public override string ToString()
        {
            return
            $"{nameof(DestinationId)}: \"{ DestinationId}\"; {nameof(DestinationLocalId)}: \"{DestinationLocalId}\"; {nameof(ObjectType)}: \"{ObjectType}\"; " +
            $"{nameof(ObjectName)}: \"{ ObjectName}\"; {nameof(BackupTime)}: \"{BackupTime}\"; " +
            $"{nameof(IsSuccess)}: \"{IsSuccess}\"";
        }
    }
}
