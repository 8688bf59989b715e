/*
 * Root of the monitoring data, holding lists of drives and database servers. Each list has its own
 * XML wrapper and item element name.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringDataBase
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class MonitoringInfo
    {
        /// <summary>
        /// Server all disk partition 
        /// </summary>
        [DataMember]
        [XmlArray("Drives")]
        [XmlArrayItem("Drive", typeof(DriveInfo))]
        public List<DriveInfo> DriveInfos { get; set; }

        /// <summary>
        /// The wrapper name DBSMInfs and item name DBSMInfo are fixed here, independent of the
        /// property name.
        /// </summary>
        [DataMember]
        [XmlArray("DBSMInfs")]
        [XmlArrayItem("DBSMInfo", typeof(DbServerInfo))]
        public List<DbServerInfo> DbServerInfos { get; set; }
    }
}
