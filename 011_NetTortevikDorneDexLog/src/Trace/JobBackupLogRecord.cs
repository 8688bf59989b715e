/*
 * Log record types marked for both the data contract serializer and XmlSerializer, so the same
 * objects can be written either way. A JobBackupLogRecord holds a local ID, an action type, a
 * creation time, a byte severity, a key and a list of name/value parameter records.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupLogParamRecord
    {
        [DataMember]
        [XmlAttribute(AttributeName = "ParamName")]
        public string ParamName { get; set; }

        [DataMember]
        [XmlAttribute(AttributeName = "ParamValue")]
        public string ParamValue { get; set; }
    }

    [DataContract]
    public class JobBackupLogRecord
    {
        /// <summary>
        /// This property has no Xml attribute, so XmlSerializer writes LocalId as a child element,
        /// while the other scalar members become attributes.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long LocalId { get; set; }

        [DataMember]
        [XmlAttribute(AttributeName = "ActionType")]
        public string ActionType { get; set; }

        /// <summary>
        /// In XML the list becomes a BackupLogParamRecords element with one Record element per
        /// parameter, each carrying ParamName and ParamValue attributes.
        /// </summary>
        [DataMember]
        [XmlArray("BackupLogParamRecords")]
        [XmlArrayItem("Record", Type = typeof(JobBackupLogParamRecord))]
        public List<JobBackupLogParamRecord> BackupLogParamRecords { get; set; }

        [DataMember]
        [XmlAttribute(AttributeName = "CreatedTime")]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        [XmlAttribute(AttributeName = "Severity")]
        public byte Severity { get; set; }

        [DataMember]
        [XmlAttribute(AttributeName = "BackupLogKey")]
        public string BackupLogKey { get; set; }

        public override string ToString()
            => $"{nameof(LocalId)}: \"{LocalId}\"; {nameof(ActionType)}: \"{ActionType}\"; {nameof(CreatedTime)}: \"{CreatedTime}\"; " +
               $"{nameof(Severity)}: \"{Severity}\"";
    }
}
