/*
 * Result of a validation: an email address and a reason string, both plain data members.
 */
using System;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public class ValidateResultInfo
    {
        [DataMember]
        public String EmailAddress { get; set; }

        [DataMember]
        public String Reason { get; set; }
    }
}
