/*
 * Reply to a submitted backup record. It holds a numeric code and message, the BackupKey, the long
 * BackupId, and lists of key-to-id responses for object results, objects and logs. In XML each
 * list is written as its named element with one Record item per entry; in the data contract it is
 * a plain list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupResponse
    {
        [DataMember]
        [XmlAttribute("ResponseNumber")]
        public int ResponseNumber { get; set; }

        [DataMember]
        [XmlAttribute("ResponseMessage")]
        public string ResponseMessage { get; set; }

        [DataMember]
        [XmlAttribute("BackupKey")]
        public string BackupKey { get; set; }

        /// <summary>
        /// Not nullable here, unlike BackupId on JobBackupHeaderRecord, so an absent attribute
        /// reads back as 0.
        /// </summary>
        [DataMember]
        [XmlAttribute("BackupId")]
        public long BackupId { get; set; }

        [DataMember]
        [XmlArray("BackupObjectResultResponses")]
        [XmlArrayItem(
              ElementName = "Record",
              Type = typeof(JobBackupObjectResultResponse))]
        public List<JobBackupObjectResultResponse> BackupObjectResultResponses { get; set; }

        [DataMember]
        [XmlArray("BackupObjectResponses")]
        [XmlArrayItem(
              ElementName = "Record",
              Type = typeof(JobBackupObjectResponse))]
        public List<JobBackupObjectResponse> BackupObjectResponses { get; set; }

        [DataMember]
        [XmlArray("BackupLogResponses")]
        [XmlArrayItem(
              ElementName = "Record",
              Type = typeof(JobBackupLogResponse))]
        public List<JobBackupLogResponse> BackupLogResponses { get; set; }
    }
}
