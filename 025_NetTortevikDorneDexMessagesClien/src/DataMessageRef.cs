/*
 * Serializable reference to a message by its identifier text. Cast returns the argument itself
 * when it is already a DataMessageRef, and otherwise a new instance carrying only its MessageId.
 */
using Net.Tortevik.DorneDex.Messages.Core;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    [DataContract(Namespace = "http://dornedex.com/datacontract/Message")]
    public class DataMessageRef : IMessageRef
    {
        [DataMember]
        public string MessageId { get; set; }

        public static DataMessageRef Cast(IMessageRef value)
        {
            DataMessageRef resutl = value as DataMessageRef;
            if (null == value as DataMessageRef)
            {
                resutl = new DataMessageRef();
                resutl.MessageId = value.MessageId;
            }
            return resutl;
        }
    }
}
