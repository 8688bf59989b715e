/*
 * Serializable state of one subscription feature: a behavior value, an error message and whether
 * the feature is allowed.
 */
using System.Runtime.Serialization;

using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Log.Prinora.SubscriptionFeature
{
    [DataContract]
    public class SubscriptionFeature
    {
        [DataMember]
        public SubscriptionFeatureBehavior Behavior { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }
        [DataMember]
        public bool Allow { get; set; }


        /// <summary>
        /// Yields text such as Behavior:"X"; ErrorMessage:""; Allow:"True"; a null ErrorMessage
        /// interpolates as an empty string.
        /// </summary>
        public override string ToString() => $"{nameof(Behavior)}:\"{Behavior}\"; {nameof(ErrorMessage)}:\"{ErrorMessage}\"; {nameof(Allow)}:\"{Allow}\"";
    }
}
