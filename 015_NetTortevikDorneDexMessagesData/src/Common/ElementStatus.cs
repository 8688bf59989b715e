/*
 * Severity levels for an element, serialized by member name; declaration order gives Ok the value
 * 0 through Error the value 3.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Common
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum ElementStatus
    {
        [EnumMember]
        Ok,

        [EnumMember]
        Message,

        [EnumMember]
        Warning,

        [EnumMember]
        Error
    }
}
