/*
 * Reasons given to ILogger.CancelJob; values are implicit, 0, 1 and 2 in declaration order, so
 * inserting a member renumbers those after it.
 */
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Log.Core
{
    [DataContract]
    public enum ProcessCloseCode : int
    {
        [EnumMember]
        ProcessCancel,
        [EnumMember]
        SoftwareUpdate,
        [EnumMember]
        ServiceStop
    }
}
