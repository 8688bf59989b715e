/*
 * Contract for sending one message or several for an agent key, either blocking or in the
 * background. SendCompleted reports the outcome, and IsSendInProgress tells whether a background
 * send is running.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Messages.Core;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public interface IMessageSender
    {
        void Send(string agentKey, IMessage message);
        void Send(string agentKey, IEnumerable<IMessage> messages);

        void SendAsync(string agentKey, IMessage message);
        void SendAsync(string agentKey, IEnumerable<IMessage> messages);

        event EventHandler<NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>> SendCompleted;

        bool IsSendInProgress { get; }
    }


}
