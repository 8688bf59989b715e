/*
 * Plan settings: a check timeout and a monitoring flag, each serialized as an XML attribute and as
 * a data member.
 */
namespace Net.Tortevik.DorneDex.Log.Plan
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]
    public class PlanInfo
    {
        [DataMember]
        [XmlAttribute("CheckTimeout")]
        public int CheckTimeout { get; set; }

        [DataMember]
        [XmlAttribute("AllowMonitoring")]
        public bool AllowMonitoring { get; set; }

        public override string ToString()
        {
            // For the values true and 30 this prints AllowMonitoring: "True"; CheckTimeout: "30".
            return string.Format(
                $"{nameof(this.AllowMonitoring)}: \"{this.AllowMonitoring}\"" +
                $"; {nameof(this.CheckTimeout)}: \"{this.CheckTimeout}\"");
        }
    }
}
