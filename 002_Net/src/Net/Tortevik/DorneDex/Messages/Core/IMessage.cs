/*
 * Message contracts: IMessageRef carries only a string id, while IMessage describes an envelope
 * with an optional numeric id, a type code, an agent key, an optional receiver, a direction flag,
 * a string payload and optional time limits.
 */
using System;

namespace Net.Tortevik.DorneDex.Messages.Core
{
    public interface IMessageRef
    {
        string MessageId { get; set; }
    }

    public interface IMessage
    {
        long? MessageId { get; set; }

        short MessageType { get; set; }

        string AgentKey { get; set; }

        int? ReceiverId { get; set; }

        bool IsToServer { get; set; }

        string Data { get; set; }

        bool IsResponseExpected { get; set; }

        DateTime? CreatedDateUtc { get; set; }

        DateTime? RequestValidUntil { get; set; }
    }
}
