using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    /// <summary>
    /// The server's reply that pairs a result key with the id the server assigned.
    /// </summary>
    [DataContract]
    public class JobBackupObjectResultResponse
    {
        [DataMember]
        [XmlAttribute("BackupObjectResultKey")]
        public string BackupObjectResultKey { get; set; }

        [DataMember]
        [XmlAttribute("BackupObjectResultId")]
        public long BackupObjectResultId { get; set; }
    }
}
