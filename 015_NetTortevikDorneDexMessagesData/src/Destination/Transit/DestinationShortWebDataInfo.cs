/*
 * A minimal destination record that holds an id and a name as a data contract. CreateInstance
 * rebuilds it from a string through DataSerialization, and ToString produces the serialized text.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Destination.Transit
{
    using System.Runtime.Serialization;

    using Net.Tortevik.DorneDex.Messages.Data.Serialization;

    [DataContract]
    public class DestinationShortWebDataInfo
    {
        [DataMember]
        public int DestinationId { get; set; }

        [DataMember]
        public string DestinationName { get; set; }

        public static DestinationShortWebDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationShortWebDataInfo>(data);
        }

        public override string ToString()
        {
            return DataSerialization.Serialize(this);
        }
    }
}
