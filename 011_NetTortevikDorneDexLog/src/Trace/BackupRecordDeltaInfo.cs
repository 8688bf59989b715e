/*
 * Serializable IJobDeltaRecord that carries a job ID with a size and an archive size, both longs
 * that default to 0.
 */
using System.Runtime.Serialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class BackupRecordDeltaInfo : IJobDeltaRecord
    {
        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public long ArchiveSize { get; set; }

        [DataMember]
        public JobId JobId { get; set; }
    }
}
