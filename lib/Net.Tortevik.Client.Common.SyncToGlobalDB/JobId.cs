using System.Runtime.Serialization;

namespace Net.Tortevik.Client.Common.SyncToGlobalDB
{
    /// <summary>
    /// Local and global id of a row of the [Job] table of the settings database.
    /// </summary>
    [DataContract]
    public class JobId : DoubleId<int>
    {
        public JobId()
        {
        }

        public JobId(int localId) : base(localId)
        {
        }

        public JobId(int localId, int globalId) : base(localId, globalId)
        {
        }

        /// <summary>No job: neither id is known.</summary>
        public static JobId Empty => new JobId();

        public override string SqlTableName => "Job";

        public override string SqlLocalIdField => "JobId";

        public override string SqlGlobalIdField => "JobGlobalId";
    }
}
