using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
    /// <summary>
    /// Local and global id of a row of the [JobCredentials] table of the settings database.
    /// </summary>
    [DataContract]
    public class JobCredentialsId : DoubleId<long>
    {
        public JobCredentialsId()
        {
        }

        public JobCredentialsId(long localId) : base(localId)
        {
        }

        public JobCredentialsId(long localId, long globalId) : base(localId, globalId)
        {
        }

        public override string SqlTableName => "JobCredentials";

        public override string SqlLocalIdField => "JobCredentialsId";

        public override string SqlGlobalIdField => "JobCredentialsGlobalId";

        public override string SqlVersionField => "Version";
    }
}
