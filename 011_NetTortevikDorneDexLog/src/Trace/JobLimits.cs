/*
 * Holds an optional database limit; null leaves MaxDatabases unset rather than zero.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class JobLimits
    {
        [DataMember]
        public Int32? MaxDatabases { get; set; }
    }
}
