/*
 * Serializable outcome of cancelling a message: whether it was cancelled, the message concerned,
 * and any exception recorded for the attempt.
 */
using Net.Tortevik.DorneDex.Messages.Core;
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    [DataContract(Namespace = "http://dornedex.com/datacontract/Message")]
    public class MessageCancelResult
    {
        [DataMember]
        public bool IsCancelled { get; set; }

        [DataMember]
        public DataMessage Message { get; set; }

        [DataMember]
        public Exception Error { get; set; }
    }
}
