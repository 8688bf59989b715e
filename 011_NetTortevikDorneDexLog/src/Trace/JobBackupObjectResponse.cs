/*
 * Pairs a BackupObjectKey with the long BackupObjectId assigned to it, serializable as XML
 * attributes and as a data contract.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupObjectResponse
    {
        [DataMember]
        [XmlAttribute("BackupObjectKey")]
        public string BackupObjectKey { get; set; }

        [DataMember]
        [XmlAttribute("BackupObjectId")]
        public long BackupObjectId { get; set; }
    }
}
