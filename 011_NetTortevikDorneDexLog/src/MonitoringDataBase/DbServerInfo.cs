/*
 * Describes one database server and its databases for both DataContractSerializer and
 * XmlSerializer. The nullable JobCredentialsId is hidden from XML and written instead through the
 * string property JobCredentialsIdXml.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringDataBase
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    [DataContract]
    public class DbServerInfo
    {
        [DataMember]
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [DataMember]
        [XmlArray("DataBases")]
        [XmlArrayItem("DataBase", typeof(DataBaseInfo))]
        public List<DataBaseInfo> DataBases { get; set; }
        /// <summary>
        /// Database server type
        /// </summary>
        [DataMember]
        [XmlAttribute("ServerType")]
        public byte ServerType { get; set; }

        [DataMember]
        [XmlIgnore]
        public long? JobCredentialsId { get; set; }

        /// <summary>
        /// Has no DataMember, so only XmlSerializer sees it. An absent attribute leaves the id
        /// null.
        /// </summary>
        [XmlAttribute("JobCredentialsId")]
        public string JobCredentialsIdXml
        {
            get { return JobCredentialsId.HasValue ? XmlConvert.ToString(JobCredentialsId.Value) : null; }
            // Null or empty gives null. Any other value is parsed by XmlConvert.ToInt64, so 42
            // round-trips as "42" and a non-numeric value throws FormatException.
            set { JobCredentialsId = string.IsNullOrEmpty(value) ? (long?)null : XmlConvert.ToInt64(value); }
        }
    }
}
