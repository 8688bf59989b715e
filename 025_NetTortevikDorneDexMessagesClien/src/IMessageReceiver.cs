/*
 * Contract for fetching a message package for an agent, either by agent key or by a request
 * package, and for confirming received message ids. Get and Confirm each have a blocking and an
 * async form. Completion is reported through the matching event. IsGetInProgress and
 * IsConfirmInProgress tell whether each kind of work is running.
 */
using System;
using System.Collections.Generic;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public interface IMessageReceiver
    {
        MessagesPackage Get(string agentKey, string requestTag);
        MessagesPackage Get<TRequest>(TRequest request, string requestTag)
            where TRequest : IMessageRequestPackage;

        void GetAsync(string agentKey, string requestTag);
        void GetAsync<TRequest>(TRequest request, string requestTag)
            where TRequest : IMessageRequestPackage;

        event EventHandler<NetKeyActionCompletedEventArgs<MessagesPackage>> GetCompleted;

        bool IsGetInProgress { get; }


        void Confirm(string agentKey, IEnumerable<long> messageIds);
        void ConfirmAsync(string agentKey, IEnumerable<long> messageIds);

        event EventHandler<NetKeyActionCompletedEventArgs<IEnumerable<long>>> ConfirmCompleted;

        bool IsConfirmInProgress { get; }
    }


}
