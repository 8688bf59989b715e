/*
 * Serializable message contract holding type, sender key, optional receiver, the IsToServer flag,
 * payload text, whether a reply is expected, and UTC creation and validity times. Cast turns any
 * IMessage into this concrete type. It returns the same object when it already is one and
 * otherwise copies each interface property into a new instance.
 */
using Net.Tortevik.DorneDex.Messages.Core;
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    [DataContract(Namespace = "http://dornedex.com/datacontract/Message")]
    public class DataMessage : IMessage
    {
        [DataMember]
        public long? MessageId { get; set; }

        [DataMember]
        public short MessageType { get; set; }

        [DataMember]
        public string AgentKey { get; set; }

        [DataMember]
        public int? ReceiverId { get; set; }

        [DataMember]
        public bool IsToServer { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public bool IsResponseExpected { get; set; }

        [DataMember]
        public DateTime? CreatedDateUtc { get; set; }

        [DataMember]
        public DateTime? RequestValidUntil { get; set; }

        public static DataMessage Cast(IMessage value)
        {
            // Any other IMessage implementation is copied member by member so the result can be
            // serialized under this data contract. A null argument also takes this branch and
            // throws NullReferenceException on the first property read.
            if (value as DataMessage == null)
            {
                return new DataMessage()
                {
                    AgentKey = value.AgentKey,
                    CreatedDateUtc = value.CreatedDateUtc,
                    Data = value.Data,
                    IsResponseExpected = value.IsResponseExpected,
                    IsToServer = value.IsToServer,
                    MessageId = value.MessageId,
                    MessageType = value.MessageType,
                    ReceiverId = value.ReceiverId,
                    RequestValidUntil = value.RequestValidUntil
                };
            }
            // Already the concrete type: the same reference is returned, so later changes through
            // either variable affect one object.
            return value as DataMessage;
        }
    }
}
