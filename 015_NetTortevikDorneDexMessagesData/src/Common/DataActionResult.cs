/*
 * Reports the outcome of an action as a success flag, a text message and an optional exception.
 * CreateInstance rebuilds one from a serialized string, and ToString, inherited from
 * MessageInfoBase, gives the serialized form.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Common
{
    using System;
    using System.Runtime.Serialization;

    using Net.Tortevik.DorneDex.Messages.Data.Serialization;

    public class DataActionResult : MessageInfoBase
    {
        [DataMember]
        public bool IsSuccess { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public Exception Error { get; set; }

        public override short MessageType { get; set; }

        public static DataActionResult CreateInstance(string data)
        {
            return DataSerialization.Deserialize<DataActionResult>(data);
        }
    }
}
