/*
 * Plain data contract for one job trigger: ids, a short trigger type, settings text and an Ord
 * byte; it has no serialization helpers of its own.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job.Transit
{
    [DataContract]
    public class JobTriggerWebDataInfo
    {
        [DataMember]
        public long TriggerId { get; set; }

        [DataMember]
        public int JobId { get; set; }

        [DataMember]
        public short TriggerTypeId { get; set; }

        [DataMember]
        public string TriggerSettings { get; set; }

        [DataMember]
        public byte Ord { get; set; }
    }
}
