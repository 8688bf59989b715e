/*
 * Holds one licence record as a data contract, so the serializer carries only the members marked
 * DataMember; each property here is one, and none has logic of its own.
 */
using System.Runtime.Serialization;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace PRINORA.Channel.Contract.DataContract.License
{
    /// <summary>
    /// Represents license information
    /// </summary>
    [DataContract]
    public class LicenseInfo
    {
        /// <summary>
        /// The enum is sbyte-backed, so None (-1) ranks below Free (0) in any numeric tier
        /// comparison.
        /// </summary>
        [DataMember]
        public LicenseType LicenseType { get; set; }

        [DataMember]
        public string LicenseShortKey { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }

        [DataMember]
        public VersionInfo MaxAllowedVersion { get; set; }

        [DataMember]
        public string BadRequestMessage { get; set; }

        [DataMember]
        public bool Alert { get; set; }

        /// <summary>
        /// Nullable, so a missing trial end stays null instead of a default date.
        /// </summary>
        [DataMember]
        public System.DateTime? StopTrialDate { get; set; }

        [DataMember]
        public string ApplicationKey { get; set; }

        [DataMember]
        public string ComputerName { get; set; }

        /// <summary>
        /// Not nullable: when never set it holds DateTime.MinValue rather than null.
        /// </summary>
        [DataMember]
        public System.DateTime StopSubscriptionDate { get; set; }

        [DataMember]
        public LicenseEndpointInfo LicenseEndpoint { get; set; }

        [DataMember]
        public SubscriptionFeatureInfo EmailNotificationFeature { get; set; }

        [DataMember]
        public SubscriptionFeatureInfo WebLogFeatureInfo { get; set; }

        [DataMember]
        public SubscriptionFeatureInfo DownAlertFeature { get; set; }
    }
}
