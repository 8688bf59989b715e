/*
 * One file produced for a backup object, serialized both as XML attributes and as a data contract.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobBackupObjectFileRecord
    {
        [DataMember]
        [XmlAttribute("FileName")]
        public string FileName { get; set; }

        [DataMember]
        [XmlAttribute("Exist")]
        public bool Exist { get; set; }

        [DataMember]
        [XmlIgnore]
        public long? FileSize { get; set; }

        /// <summary>
        /// String twin of FileSize for XmlSerializer: a null size omits the FileSize attribute, and
        /// an empty or missing attribute reads back as null.
        /// </summary>
        [XmlAttribute("FileSize")]
        public string FileSizeXml
        {
            get { return FileSize.HasValue ? XmlConvert.ToString(FileSize.Value) : null; }
            set { FileSize = string.IsNullOrEmpty(value) ? (long?)null : XmlConvert.ToInt64(value); }
        }

        [DataMember]
        [XmlAttribute("OutId")]
        public string OutId { get; set; }
    }
}
