/*
 * Implements the sending contract and leaves only delivery to subclasses, through the two abstract
 * OnSend overloads. Blocking sends call OnSend through NetActions.InvokeAction with a factory that
 * wraps an error in a numbered NetException. They raise SendCompleted with the messages, plus the
 * exception if the send failed, and rethrow on failure. Async sends lazily build one
 * BackgroundWorker and pass it the agent key and messages inside the completed-event args. The
 * worker runs OnSend, raises SendCompleted when it completes, then disposes itself, which clears
 * the shared field so the next async send gets a fresh worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Messages.Core;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public abstract class MessageSenderBase : IMessageSender
    {
        /// <summary>
        /// Guards creation and clearing of the worker so concurrent callers and the Disposed
        /// handler agree on one instance.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Current async worker, or null when none exists; volatile so the unlocked reads in
        /// IsSendInProgress and SenderBackgroundWorker see the latest value.
        /// </summary>
        private volatile BackgroundWorker _senderBackgroundWorker;

        #region IMessageSender Members

        public event EventHandler<NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>> SendCompleted;

        public bool IsSendInProgress
        {
            get
            {
                // The field is read once into a local so the Disposed handler nulling it between
                // the null check and IsBusy cannot cause a NullReferenceException.
                var senderBackgroundWorker = _senderBackgroundWorker;
                return senderBackgroundWorker != null && senderBackgroundWorker.IsBusy;
            }
        }

        public void Send(string agentKey, IMessage message)
        {
            try
            {
                // The single-message OnSend runs on the caller's thread; the event's one-element
                // array is built by a factory only when a handler is attached.
                NetActions.InvokeAction<string, IMessage>(
                    OnSend, agentKey, message,
                    x => new NetException(string.Format(Strings.Mc_SenderSendError1, 1000), x));
            }
            catch (NetException exception)
            {
                NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>.Raise(
                    this, SendCompleted, agentKey, () => new[] { message }, exception);
                // Rethrows after notifying, so both listeners and the caller see the failure.
                throw;
            }

            NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>.Raise(
                this, SendCompleted, agentKey, () => new[] { message });
        }

        public void Send(string agentKey, IEnumerable<IMessage> messages)
        {
            // The sequence is enumerated once so OnSend and the event see the same messages even
            // if the source is lazy; a null sequence throws ArgumentNullException here before
            // anything is sent.
            IMessage[] messageArray = messages.ToArray();

            try
            {
                NetActions.InvokeAction<string, IMessage[]>(
                    OnSend, agentKey, messageArray,
                    x => new NetException(string.Format(Strings.Mc_SenderSendError1, 1001), x));
            }
            catch (NetException exception)
            {
                NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>.Raise(
                    this, SendCompleted, agentKey, messageArray, exception);
                throw;
            }

            NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>.Raise(
                this, SendCompleted, agentKey, messageArray);
        }

        public void SendAsync(string agentKey, IMessage message)
        {
            // Only one async send may run at a time; a second call while the worker is busy throws
            // rather than queuing.
            if (IsSendInProgress)
            {
                throw new NetException(string.Format(Strings.Mc_SenderSendIsBusyError1, 1000));
            }

            BackgroundWorker senderBackgroundWorker = SenderBackgroundWorker;

            // The args carry the key and messages to the worker and come back as the completed
            // result; a single message is wrapped in a one-element array.
            var eventArgs = new NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>(agentKey, new[] { message });
            senderBackgroundWorker.RunWorkerAsync(eventArgs);
        }

        public void SendAsync(string agentKey, IEnumerable<IMessage> messages)
        {
            if (IsSendInProgress)
            {
                throw new NetException(string.Format(Strings.Mc_SenderSendIsBusyError1, 1001));
            }

            BackgroundWorker senderBackgroundWorker = SenderBackgroundWorker;

            // The sequence is stored as given and only enumerated by ToArray on the worker thread,
            // so it must still be valid when the worker runs.
            var eventArgs = new NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>(agentKey, messages);
            senderBackgroundWorker.RunWorkerAsync(eventArgs);
        }

        #endregion

        /// <summary>
        /// Delivers one message; called only by the single-message blocking Send.
        /// </summary>
        protected abstract void OnSend(string agentKey, IMessage message);

        /// <summary>
        /// Delivers several messages; used by the list Send and by both async sends, including the
        /// single-message one.
        /// </summary>
        protected abstract void OnSend(string agentKey, IMessage[] messages);

        #region Local Members

        /// <summary>
        /// Double-checked lazy creation: the outer check skips the lock in the common case, and the
        /// inner check stops two threads from both creating a worker. Handlers are wired before the
        /// field is published, so no caller gets a worker without them.
        /// </summary>
        protected BackgroundWorker SenderBackgroundWorker
        {
            get
            {
                if (_senderBackgroundWorker == null)
                {
                    lock (_syncRoot)
                    {
                        if (_senderBackgroundWorker == null)
                        {
                            BackgroundWorker senderWorker = new BackgroundWorker();
                            senderWorker.Disposed += SenderWorkerDisposed;
                            senderWorker.RunWorkerCompleted += SenderWorkerCompleted;
                            senderWorker.DoWork += SenderWorkerDoWork;
                            _senderBackgroundWorker = senderWorker;
                        }
                    }
                }

                return _senderBackgroundWorker;
            }
        }

        /// <summary>
        /// Runs on a worker thread: unpacks the args built by SendAsync, sends them through the
        /// array OnSend, and returns the same args as the worker result.
        /// </summary>
        private void SenderWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var eventArgs = e.Argument as NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>;


            try
            {
                NetActions.InvokeAction<string, IMessage[]>(
                    OnSend, eventArgs.AgentKey, eventArgs.Result.ToArray(),
                    x => new NetException(string.Format(Strings.Mc_SenderSendError1, 1002), x));
            }
            catch (NetException exception)
            {
                // The error is recorded on the shared args, so SendCompleted gets them back.
                eventArgs.ActionResult = NetActionResult.Failed;
                eventArgs.Error = exception;
            }

            // Setting e.Result hands the args, success or failure, to SenderWorkerCompleted.
            e.Result = eventArgs;
        }

        /// <summary>
        /// Raises SendCompleted with the args from DoWork, then disposes the worker;
        /// SenderWorkerDisposed then clears the field so IsSendInProgress turns false and the next
        /// SendAsync builds a new worker.
        /// </summary>
        private void SenderWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var eventArgs = e.Result as NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>;

            NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>.Raise(this, SendCompleted, eventArgs);

            (sender as BackgroundWorker).Dispose();
        }

        /// <summary>
        /// Clears the field under the same lock used for creation, so the next
        /// SenderBackgroundWorker access creates a new worker.
        /// </summary>
        private void SenderWorkerDisposed(object sender, EventArgs eventArgs)
        {
            lock (_syncRoot)
            {
                _senderBackgroundWorker = null;
            }
        }

        #endregion
    }


}
