/*
 * Total and used size as decimals plus an error text, all written as XML attributes and serialized
 * by property name as data members.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringDataBase
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class FileInfo
    {
        [DataMember]
        [XmlAttribute("TotalSize")]
        public decimal TotalSize { get; set; }

        [DataMember]
        [XmlAttribute("UsedSize")]
        public decimal UsedSize { get; set; }

        /// <summary>
        /// Error message on file size estimate problem
        /// </summary>
        [DataMember]
        [XmlAttribute("ErrorMessage")]
        public string ErrorMessage { get; set; }
    }
}
