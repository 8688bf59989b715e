/*
 * Contract for checking an agent for messages and then confirming that check, each call paired
 * with an event reporting its completion.
 */
using System;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public interface IMessageListener
    {
        ICheckupResult Check(string agentKey, string requestTag, Guid sessionId);
        event EventHandler<NetIdActionCompletedEventArgs<ICheckupResult>> CheckCompleted;

        void ConfirmCheck(string agentKey, ICheckupResult checkupResult);
        event EventHandler<NetKeyActionCompletedEventArgs<ICheckupResult>> ConfirmCompleted;
    }


}
