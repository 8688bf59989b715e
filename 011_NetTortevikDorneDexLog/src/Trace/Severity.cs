/*
 * Byte-backed data-contract severity levels from Debug 1 to Error 4; a default-initialised value
 * of 0 matches no member.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Trace
{
    [DataContract]
    public enum Severity : byte
    {
        [EnumMember]
        Debug = 1,
        [EnumMember]
        Info = 2,
        [EnumMember]
        Warning = 3,
        [EnumMember]
        Error = 4,
    }
}
