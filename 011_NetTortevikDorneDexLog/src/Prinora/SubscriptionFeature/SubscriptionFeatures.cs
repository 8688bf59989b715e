/*
 * Serializable set of subscription features: a supported flag, the web log feature and the email
 * notification feature, each of which can be null.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Prinora.SubscriptionFeature
{
    [DataContract]
    public class SubscriptionFeatures
    {
        [DataMember]
        public bool IsSupported { get; set; }
        [DataMember]
        public WebLogFeature WebLogFeature { get; set; }
        [DataMember]
        public SubscriptionFeature EmailNotificationFeature { get; set; }

        /// <summary>
        /// Each nested feature is written through its own ToString, so the web log part shows only
        /// its EndPoint, and a null feature appears as empty quotes.
        /// </summary>
        public override string ToString() => $"{nameof(IsSupported)}:\"{IsSupported}\"; {nameof(WebLogFeature)}:\"{WebLogFeature}\";" + $" {nameof(EmailNotificationFeature)}:\"{EmailNotificationFeature}\"";
    }
}
