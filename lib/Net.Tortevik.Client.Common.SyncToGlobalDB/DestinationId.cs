using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
    /// <summary>
    /// Local and global id of a row of the [Destination] table of the settings database.
    /// </summary>
    [DataContract]
    public class DestinationId : DoubleId<int>
    {
        public DestinationId()
        {
        }

        public DestinationId(int localId) : base(localId)
        {
        }

        public DestinationId(int localId, int globalId) : base(localId, globalId)
        {
        }

        public override string SqlTableName => "Destination";

        public override string SqlLocalIdField => "DestinationId";

        public override string SqlGlobalIdField => "DestinationGlobalId";

        public override string SqlVersionField => "Version";
    }
}
