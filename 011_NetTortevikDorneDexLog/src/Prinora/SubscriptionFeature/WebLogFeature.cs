/*
 * Subscription feature that adds an endpoint string and inherits Behavior, ErrorMessage and Allow.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Prinora.SubscriptionFeature
{
    [DataContract]
    public class WebLogFeature : SubscriptionFeature
    {
        [DataMember]
        public string EndPoint { get; set; }
        /// <summary>
        /// Replaces the base text, so only EndPoint appears in the output.
        /// </summary>
        public override string ToString() => $"{nameof(EndPoint)}:\"{EndPoint}\"";
    }
}
