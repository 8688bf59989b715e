/*
 * Serializable outcome codes for ending a job; Unknown is 0, the default value of an unset field.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public enum JobEndStatusResult
    {
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Success = 1,
        [EnumMember]
        Already = 2,
        [EnumMember]
        Failed = 3,
    }
}
