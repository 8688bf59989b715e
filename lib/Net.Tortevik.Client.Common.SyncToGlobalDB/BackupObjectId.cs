using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
    /// <summary>
    /// Local and global id of a row of the [BackupObject] table of the settings database.
    /// </summary>
    [DataContract]
    public class BackupObjectId : DoubleId<long>
    {
        public BackupObjectId()
        {
        }

        public BackupObjectId(long localId) : base(localId)
        {
        }

        public BackupObjectId(long localId, long globalId) : base(localId, globalId)
        {
        }

        public override string SqlTableName => "BackupObject";

        public override string SqlLocalIdField => "BackupObjectId";

        public override string SqlGlobalIdField => "BackupObjectGlobalId";
    }
}
