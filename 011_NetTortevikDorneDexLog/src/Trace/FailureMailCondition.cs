/*
 * Serializable settings holding an on/off switch plus an optional failure count and time interval,
 * exposed through the IFailureMailCondition interface.
 */
using System;
using System.Runtime.Serialization;
using Net.Tortevik.DorneDex.Log.Core;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class FailureMailCondition : IFailureMailCondition
    {
        [DataMember]
        public Boolean Enabled { get; set; }

        [DataMember]
        public Int32? FailureCount { get; set; }

        [DataMember]
        public TimeSpan? Interval { get; set; }
    }
}
