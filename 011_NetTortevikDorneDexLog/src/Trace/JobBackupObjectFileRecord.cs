using System.Runtime.Serialization;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    /// <summary>
    /// One file produced for a backed-up object.
    /// </summary>
    [DataContract]
    public class JobBackupObjectFileRecord
    {
        [DataMember]
        [XmlAttribute("FileName")]
        public string FileName { get; set; }

        [DataMember]
        [XmlAttribute("Exist")]
        public bool Exist { get; set; }

        /// <summary>
        /// Null means the size is unknown, which is not the same as zero bytes.
        /// </summary>
        [DataMember]
        [XmlAttribute("FileSize")]
        public long? FileSize { get; set; }

        [DataMember]
        [XmlAttribute("OutId")]
        public string OutId { get; set; }
    }
}
