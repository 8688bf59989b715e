using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Destination
{
    /// <summary>
    /// Holds the minimal identity of a destination; the type and the tag or name tell instances
    /// apart.
    /// </summary>
    [DataContract]
    public class DestinationShortDataInfo
    {
        public static DestinationShortDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DestinationShortDataInfo>(data);
        }

        #region Serializable propertyes

        /// <summary>Destination id</summary>
        [DataMember]
        public DestinationId DestinationId { get; set; }

        /// <summary>Destination type</summary>
        [DataMember]
        public short DestinationType { get; set; }

        /// <summary>Destination tag. Allow to distinguish destination instances of the same type</summary>
        [DataMember]
        public string Tag { get; set; }

        /// <summary>Destination name. Allow to distinguish destination instances of the same type</summary>
        [DataMember]
        public string DestinationName { get; set; }

        #endregion

        #region Overriden methods

        /// <summary>Returns JSON string with data</summary>
        public override string ToString()
        {
            // Derived classes inherit this, so their ToString also produces JSON.
            return DataSerialization.Serialize(this);
        }

        #endregion
    }
}
