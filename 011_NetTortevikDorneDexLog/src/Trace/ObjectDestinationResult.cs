/*
 * Outcome of backing up one object to one destination: job and destination ids, object type and
 * name, backup type, success flag and time. JobId is a plain Int32 here.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class ObjectDestinationResult
    {
        [DataMember]
        public Int32 JobId { get; set; }

        [DataMember]
        public Int32 DestinationId { get; set; }

        [DataMember]
        public Byte ObjectType { get; set; }

        [DataMember]
        public String ObjectName { get; set; }

        [DataMember]
        public Char BackupType { get; set; }

        [DataMember]
        public Boolean IsSuccess { get; set; }

        [DataMember]
        public DateTime BackupAt { get; set; }
    }
}
