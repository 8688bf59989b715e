/*
 * Holder for a batch of messages fetched for one agent key, with the request tag that produced it.
 * It carries no data-contract attributes.
 */
using Net.Tortevik.DorneDex.Messages.Core;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    public class MessagesPackage
    {
        public string AgentKey { get; set; }

        public IMessage[] Messages { get; set; }

        public string RequestTag { get; set; }
    }
}
