/*
 * Byte-backed data-contract levels for how a subscription feature is treated, from None through
 * Allow and Warning to three forbidden variants, plus aliases sharing their values.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public enum SubscriptionFeatureBehavior : byte
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Allow = 1,
        [EnumMember]
        Warning = 2,
        [EnumMember]
        ForbiddenContinue = 3,
        [EnumMember]
        ForbiddenNoDisplay = 4,
        [EnumMember]
        ForbiddenStop = 5,

        // The names the job (017 JobBase) gives the web service's behaviours.
        Standard = None,
        /// <summary>
        /// Each alias equals its target, so Error == ForbiddenContinue == 3 and a switch cannot
        /// list both as cases; lacking EnumMember, the aliases are not data-contract names, so
        /// values travel under the original member names.
        /// </summary>
        Error = ForbiddenContinue,
        Forbidden = ForbiddenNoDisplay,
        Throw = ForbiddenStop
    }
}
