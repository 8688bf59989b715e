/*
 * Describes one drive for both serializers: its name and label as XML attributes, and its sizes in
 * a child element named FileInf.
 */
namespace Net.Tortevik.DorneDex.Log.MonitoringDataBase
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class DriveInfo
    {
        [DataMember]
        [XmlAttribute("Name")]
        public string Name { get; set; }


        [DataMember]
        [XmlAttribute("Label")]
        public string Label { get; set; }


        [DataMember]
        [XmlElement("FileInf")]
        public FileInfo FileInfo { get; set; }
    }
}
