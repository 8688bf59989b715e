using System.Xml.Serialization;

namespace Tortevik.Net.DorneDex.Service.State.States.Business
{
    /// <summary>
    /// Предупреждение о том что не пингуется Prinora.UI
    /// </summary>
    public class PrinoraDownAlertFeature : PrinoraSubscriptionFeature
    {
        /// <summary>
        /// Ping interval for the down alert, stored as a long attribute. The unit is not fixed
        /// here.
        /// </summary>
        [XmlAttribute("PingInterval")]
        public long PingInterval { get; set; }
    }
}
