using System;
using Tortevik.Net.DorneDex.Service.Client.Connection;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Handling.Messages
{
    /// <summary>
    /// The service's side of the web service's messages: the client that asks for them (and its
    /// listener) and the local store of the messages already handled, with its attendant.
    /// </summary>
    public class MessagesHandler
    {
        public MessagesHandler(ServiceContext serviceContext, int requestInterval)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
            MessageClient = new MessageClient(serviceContext, serviceContext.AgentIdentificator, requestInterval);
            MessagesStorage = new MessagesLocalStorage(serviceContext);
            serviceContext.UpdatedAgentIdentificator += (sender, args) =>
            {
                MessageClient.AgentIdentificator = args.AgentIdentificator;
                MessagesStorage.DatabaseAttendant.AgentIdentificator = args.AgentIdentificator;
            };
        }

        public ServiceContext ServiceContext { get; }

        public MessageClient MessageClient { get; }

        public MessagesLocalStorage MessagesStorage { get; }

        /// <summary>
        /// The mode of the message listener.
        /// </summary>
        public global::Net.Tortevik.DorneDex.Context.Context.Process.ListenerMode MessageListenerMode =>
            (global::Net.Tortevik.DorneDex.Context.Context.Process.ListenerMode)MessageClient.ListenerClient.Mode;
    }
}
