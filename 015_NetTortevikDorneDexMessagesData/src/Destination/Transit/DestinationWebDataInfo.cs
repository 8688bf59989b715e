/*
 * Extends the short destination record with its type, version, settings text and access
 * information. ToString is inherited, but CreateInstance hides the base method, so calls made
 * through this class deserialize into DestinationWebDataInfo and keep the extra fields.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Destination.Transit
{
    using System.Runtime.Serialization;

    using Net.Tortevik.DorneDex.Messages.Data.Serialization;

    [DataContract]
    public class DestinationWebDataInfo : DestinationShortWebDataInfo
    {
        [DataMember]
        public short DestinationType { get; set; }

        [DataMember]
        public int DestinationVersion { get; set; }

        [DataMember]
        public string DestinationSettings { get; set; }

        [DataMember]
        public string AccessInfo { get; set; }

        public static DestinationWebDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationWebDataInfo>(data);
        }
    }
}
