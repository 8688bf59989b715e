/*
 * Template for message listeners. Subclasses supply the actual checkup and confirmation, while the
 * public Check and ConfirmCheck run them through NetActions with a NetException factory. Each
 * method raises its completion event on success and on NetException failure, then rethrows the
 * failure to the caller. Check also stamps the caller's request tag onto the result.
 */
using Net.Tortevik.DorneDex.Messages.Core;
using System;
using Strings = Net.Tortevik.DorneDex.Client.Resources.Data.Strings;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    public abstract class MessageListenerBase :
        IMessageListener
    {
        protected abstract ICheckupResult OnCheckMessages(string agentKey, string requestTag, Guid sessionId);

        protected abstract void OnConfirmCheckup(string agentKey, ICheckupResult checkupResult);

        #region IMessageListener members

        public ICheckupResult Check(string agentKey, string requestTag, Guid sessionId)
        {
            ICheckupResult result;
            try
            {
                // The factory wraps an inner exception in a NetException whose message has 1002
                // formatted into the resource string. Only NetException is caught below.
                result = NetActions.InvokeFunction(
                    OnCheckMessages,
                    agentKey, requestTag, sessionId,
                    (ex) => new NetException(string.Format(Strings.Mc_ListenerCheckMessagesError1, 1002), ex));

                // Overwrites any tag the subclass set. A null result throws NullReferenceException
                // here, which the handler below does not catch, so no CheckCompleted is raised.
                result.RequestTag = requestTag;
            }
            catch (NetException ex)
            {
                NetIdActionCompletedEventArgs<ICheckupResult>.Raise(
                    this, CheckCompleted,
                    agentKey, ex);

                // The event fires before the rethrow, so subscribers see the failure even when the
                // caller handles it.
                throw;
            }

            NetIdActionCompletedEventArgs<ICheckupResult>.Raise(
                this, CheckCompleted,
                agentKey, result);

            return result;
        }

        public event EventHandler<NetIdActionCompletedEventArgs<ICheckupResult>> CheckCompleted;

        #endregion IMessageListener members

        #region IMessageConfirmer members

        public void ConfirmCheck(string agentKey, ICheckupResult checkupResult)
        {
            try
            {
                NetActions.InvokeAction(
                    OnConfirmCheckup,
                    agentKey, checkupResult,
                    (ex) => new NetException(string.Format(Strings.Mc_ListenerCheckMessagesError1, 1000), ex));
            }
            catch (NetException ex)
            {
                NetKeyActionCompletedEventArgs<ICheckupResult>.Raise(
                    this, ConfirmCompleted,
                                    agentKey, checkupResult, ex);

                throw;
            }

            NetKeyActionCompletedEventArgs<ICheckupResult>.Raise(
                this, ConfirmCompleted,
                            agentKey, checkupResult);
        }

        public event EventHandler<NetKeyActionCompletedEventArgs<ICheckupResult>> ConfirmCompleted;

        #endregion IMessageConfirmer members
    }
}
