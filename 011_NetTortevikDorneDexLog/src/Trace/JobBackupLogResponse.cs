/*
 * Serializable reply that pairs a log entry's key with its assigned ID. XmlSerializer writes both
 * as XML attributes; the data contract serializer writes them as members.
 */
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [System.Runtime.Serialization.DataContract]
    public class JobBackupLogResponse
    {
        [System.Runtime.Serialization.DataMember]
        [System.Xml.Serialization.XmlAttribute(AttributeName = "BackupLogKey")]
        public string BackupLogKey { get; set; }

        [System.Runtime.Serialization.DataMember]
        [System.Xml.Serialization.XmlAttribute(AttributeName = "BackupLogId")]
        public long BackupLogId { get; set; }
    }
}
