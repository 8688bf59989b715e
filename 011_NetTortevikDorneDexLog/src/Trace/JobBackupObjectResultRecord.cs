/*
 * Outcome for one backed-up object, serializable as XML attributes and as a data contract, with
 * ToString giving a summary for logs.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupObjectResultRecord
    {
        /// <summary>
        /// This property has no XML attribute mapping, so XmlSerializer writes it as a child
        /// element rather than an attribute.
        /// </summary>
        [DataMember]
        public long? BackupObjectResultId { get; set; }

        [DataMember]
        [XmlAttribute("ObjectType")]
        public byte ObjectType { get; set; }

        [DataMember]
        [XmlAttribute("ObjectName")]
        public string ObjectName { get; set; }

        [DataMember]
        [XmlAttribute("FullObjectName")]
        public string FullObjectName { get; set; }

        [DataMember]
        [XmlAttribute("BackupTime")]
        public DateTime BackupTime { get; set; }

        [DataMember]
        [XmlAttribute("IsSuccess")]
        public bool IsSuccess { get; set; }

        [DataMember]
        [XmlAttribute("ObjectStatus")]
        public byte ObjectStatus { get; set; }

        [DataMember]
        [XmlAttribute("BackupObjectResultKey")]
        public string BackupObjectResultKey { get; set; }

        [DataMember]
        [XmlAttribute("DetailInfo")]
        public string DetailInfo { get; set; }

        /// <summary>
        /// Builds Name: "value" pairs separated by "; ", with no separator after the last, and
        /// covers only the id, type, name, time and success flag. A null BackupObjectResultId
        /// formats as empty quotes, e.g. BackupObjectResultId: ""; ObjectType: "1"; ...; IsSuccess:
        /// "False".
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendFormat("{0}: \"{1}\"; ",
                nameof(BackupObjectResultId), BackupObjectResultId);
            builder.AppendFormat("{0}: \"{1}\"; ",
                nameof(ObjectType), ObjectType);
            builder.AppendFormat("{0}: \"{1}\"; ",
                nameof(ObjectName), ObjectName);
            builder.AppendFormat("{0}: \"{1}\"; ",
                nameof(BackupTime), BackupTime);
            builder.AppendFormat("{0}: \"{1}\"",
                nameof(IsSuccess), IsSuccess);
            return builder.ToString();
        }
    }
}
