/*
 * Serializable time range where each bound is optional and may be null.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Core
{
    [DataContract]
    public class DateTimeInterval
    {
        [DataMember]
        public DateTime? MinValue { get; set; }

        [DataMember]
        public DateTime? MaxValue { get; set; }
    }
}
