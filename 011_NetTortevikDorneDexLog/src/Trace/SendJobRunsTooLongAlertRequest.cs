/*
 * Request with a job id, an optional backup id, a UTC start time and a timeout span; every field
 * is a data member.
 */
using System;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class SendJobRunsTooLongAlertRequest
    {
        [DataMember]
        public Int32 JobId { get; set; }

        [DataMember]
        public Int64? BackupId { get; set; }

        [DataMember]
        public DateTime StartedAtUtc { get; set; }
        
        [DataMember]
        public TimeSpan Timeout { get; set; }
    }
}
