/*
 * Full job message extending the short job fields with version, job text, scheduling and arrays of
 * destinations, job destination settings and triggers; it keeps the inherited MessageType, and
 * CreateInstance rebuilds it from serialized text.
 */
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Data.Job.Transit
{
    public class JobWebDataInfo : JobShortWebDataInfo
    {
        public static JobWebDataInfo CreateInstance(string data)
        {
            return DataSerialization.Deserialize<JobWebDataInfo>(data);
        }

        [DataMember]
        public int JobVersion { get; set; }

        [DataMember]
        public string JobInfo { get; set; }

        [DataMember]
        public bool IsScheduled { get; set; }

        [DataMember]
        public string ScheduleInfo { get; set; }

        /// <summary>Job destinations</summary>
        [DataMember]
        public DestinationWebDataInfo[] Destinations { get; set; }

        [DataMember]
        public JobDestinationWebDataInfo[] JobDestinations { get; set; }

        /// <summary>
        /// All three arrays stay null until assigned, so readers must allow for null as well as
        /// empty.
        /// </summary>
        [DataMember]
        public JobTriggerWebDataInfo[] JobTriggers { get; set; }
    }
}
