/*
 * Describes one database, with its name, data and log file sizes, index fragmentation and two
 * error texts. It is mapped both as a data contract and for XmlSerializer. XML names are fixed by
 * the attributes, while data contract names follow the property names.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringDataBase
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class DataBaseInfo
    {
        [DataMember]
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Written as the element DataBaseFileInfo, so renaming the property leaves the XML name
        /// unchanged.
        /// </summary>
        [DataMember]
        [XmlElement("DataBaseFileInfo")]
        public FileInfo DataFileInfo { get; set; }

        [DataMember]
        [XmlElement("LogFileInfo")]
        public FileInfo LogFileInfo { get; set; }

        [DataMember]
        [XmlAttribute("IndexFragmentation")]
        public decimal IndexFragmentation { get; set; }

        /// <summary>
        /// Error message wiith index fragmentation calculation problem
        /// </summary>
        [DataMember]
        [XmlAttribute("IndexFragmentationErrorMessage")]
        public string IndexFragmentationErrorMessage { get; set; }

        /// <summary>
        /// Error message on data base file read problem
        /// </summary>
        [DataMember]
        [XmlAttribute("ErrorMessage")]
        public string ErrorMessage { get; set; }
    }
}
