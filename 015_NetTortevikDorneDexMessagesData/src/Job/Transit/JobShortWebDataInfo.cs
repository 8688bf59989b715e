/*
 * Base job message with id, name and optional credentials id; no constructor presets MessageType,
 * so it starts at 0, and the run and full job messages extend it.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job.Transit
{
    public class JobShortWebDataInfo : MessageInfoBase
    {
        public static JobShortWebDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobShortWebDataInfo>(data);
        }

        [DataMember]
        public int JobId { get; set; }

        [DataMember]
        public string JobName { get; set; }

        [DataMember]
        public long? JobCredentialsId { get; set; }

        public override short MessageType { get; set; }
    }
}
