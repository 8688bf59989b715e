/*
 * Byte-backed origin of a log entry: the application or a job.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.ClientContent
{
    [DataContract]
    public enum LogSource : byte
    {
        [EnumMember]
        Application = 1,

        [EnumMember]
        Job = 2
    }
}
