/*
 * Template for message receivers. Subclasses implement fetching (OnGet, by agent key or by a
 * request package) and confirming message ids (OnConfirm), while this class offers synchronous Get
 * and Confirm plus background variants built on BackgroundWorker. The synchronous paths raise
 * GetCompleted or ConfirmCompleted with the result or the NetException, and rethrow after raising.
 * Each background operation lazily creates a worker under _syncRoot and refuses to start while
 * that worker is busy. It disposes the worker when the run completes, and the Disposed handler
 * clears the field so the next call builds a fresh worker.
 */
using Net.Tortevik.DorneDex.Messages.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Strings = Net.Tortevik.DorneDex.Client.Resources.Data.Strings;

namespace Net.Tortevik.DorneDex.Messages.Client.Core
{
    public abstract class MessageReceiverBase :
        IMessageReceiver
    {
        /// <summary>
        /// Guards creation and clearing of both worker fields.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// volatile so the unlocked null checks in the getter and in IsGetInProgress see writes
        /// made under the lock on other threads.
        /// </summary>
        private volatile BackgroundWorker _getterBackgroundWorker;

        protected BackgroundWorker GetterBackgroundWorker
        {
            get
            {
                // Double-checked locking: the outer check skips the lock on the common path, and
                // the inner one stops two threads from each creating a worker.
                if (_getterBackgroundWorker == null)
                {
                    lock (_syncRoot)
                    {
                        if (_getterBackgroundWorker == null)
                        {
                            var worker = new BackgroundWorker();
                            // All three handlers are wired before the field is published, so no
                            // caller can start a worker without its DoWork handler.
                            worker.Disposed += GetterWorkerDisposed;
                            worker.RunWorkerCompleted += GetterWorkerCompleted;
                            worker.DoWork += GetterWorkerDoWork;
                            _getterBackgroundWorker = worker;
                        }
                    }
                }
                return _getterBackgroundWorker;
            }
        }

        protected abstract MessagesPackage OnGet(string agentKey, string requestTag);

        protected abstract MessagesPackage OnGet<TRequest>(TRequest request, string requestTag)
            where TRequest : IMessageRequestPackage;

        protected abstract void OnConfirm(string agentKey, IEnumerable<long> messageIds);

        #region Get methods

        public MessagesPackage Get(string agentKey, string requestTag)
        {
            MessagesPackage messagesPackage;
            try
            {
                // The number formatted into the error text differs per call site (1000 here, 1001
                // to 1003 elsewhere), so a message can be traced to where it arose.
                messagesPackage = NetActions.InvokeFunction(
                    OnGet,
                    agentKey, requestTag,
                    (ex) => new NetException(string.Format(Strings.Mc_ReceiverGetMessagesError1, 1000), ex));
            }
            catch (NetException ex)
            {
                // Raised with the exception before rethrowing, so event subscribers learn of the
                // failure as well as the caller.
                NetKeyActionCompletedEventArgs<MessagesPackage>.Raise(
                    this, GetCompleted,
                    agentKey, ex);

                throw;
            }

            NetKeyActionCompletedEventArgs<MessagesPackage>.Raise(
                this, GetCompleted,
                agentKey, messagesPackage);

            return messagesPackage;
        }

        public MessagesPackage Get<TRequest>(TRequest request, string requestTag)
            where TRequest : IMessageRequestPackage
        {
            MessagesPackage messagesPackage;
            try
            {
                messagesPackage = NetActions.InvokeFunction(
                    OnGet,
                    request, requestTag,
                    (ex) => new NetException(string.Format(Strings.Mc_ReceiverGetMessagesError1, 1001), ex));
            }
            catch (NetException ex)
            {
                // The event key is read from request.AgentKey, here and on success.
                NetKeyActionCompletedEventArgs<MessagesPackage>.Raise(
                    this, GetCompleted,
                    request.AgentKey, ex);

                throw;
            }

            NetKeyActionCompletedEventArgs<MessagesPackage>.Raise(
                this, GetCompleted,
                request.AgentKey, messagesPackage);

            return messagesPackage;
        }

        [Obsolete]
        public void GetAsync(string agentKey, string requestTag)
        {
            // Only one background fetch may run at a time. A second call while the worker is busy
            // throws instead of queueing.
            if (IsGetInProgress)
            {
                throw new NetException(string.Format(Strings.Mc_ReceiverGetIsBusyError1, 1000));
            }

            var worker = GetterBackgroundWorker;
            // Wraps key and tag so GetterWorkerDoWork can tell from the argument's runtime type
            // which OnGet overload to call.
            var package = new RequestPackage<string> { Argument = agentKey, RequestTag = requestTag };
            worker.RunWorkerAsync(package);
        }

        [Obsolete]
        public void GetAsync<TRequest>(TRequest request, string requestTag)
            where TRequest : IMessageRequestPackage
        {
            if (IsGetInProgress)
            {
                throw new NetException(string.Format(Strings.Mc_ReceiverGetIsBusyError1, 1001));
            }

            var worker = GetterBackgroundWorker;
            // Typed as RequestPackage<IMessageRequestPackage> rather than
            // RequestPackage<TRequest>, because a generic class is not covariant.
            // GetterWorkerDoWork matches only that exact closed type.
            var package = new RequestPackage<IMessageRequestPackage> { Argument = request, RequestTag = requestTag };
            worker.RunWorkerAsync(package);
        }

        public event EventHandler<NetKeyActionCompletedEventArgs<MessagesPackage>> GetCompleted;

        public bool IsGetInProgress
        {
            get
            {
                // Reads the field once into a local, so a dispose that nulls the field
                // concurrently cannot cause a null dereference between the check and IsBusy. A
                // worker never created counts as idle.
                var worker = _getterBackgroundWorker;
                return (worker != null && worker.IsBusy);
            }
        }

        #endregion Get methods

        #region Confirm methods

        public void Confirm(string agentKey, IEnumerable<long> messageIds)
        {
            // Materializes the sequence once, so OnConfirm and the event get the same ids even
            // from a lazy source. A null messageIds throws ArgumentNullException before anything
            // runs.
            var ids = messageIds.ToArray();
            try
            {
                // Called directly, not through NetActions, so only a NetException thrown by the
                // subclass itself reaches the handler and the failure event.
                OnConfirm(agentKey, ids);
            }
            catch (NetException ex)
            {
                NetKeyActionCompletedEventArgs<IEnumerable<long>>.Raise(
                    this, ConfirmCompleted,
                    agentKey, ids, ex);

                throw;
            }

            NetKeyActionCompletedEventArgs<IEnumerable<long>>.Raise(
                this, ConfirmCompleted,
                agentKey, ids);
        }

        public void ConfirmAsync(string agentKey, IEnumerable<long> messageIds)
        {
            if (IsConfirmInProgress)
            {
                throw new NetException(string.Format(Strings.Mc_ReceiverConfirmIsBusyError1, 1000));
            }

            var worker = ConfirmBackgroundWorker;
            // The event-args object doubles as the work item. ConfirmWorkerDoWork reads the key
            // and Result ids from it and sets Error on failure, then hands the same object on to
            // ConfirmCompleted.
            var package = new NetKeyActionCompletedEventArgs<IEnumerable<long>>(agentKey, messageIds);
            worker.RunWorkerAsync(package);
        }

        public event EventHandler<NetKeyActionCompletedEventArgs<IEnumerable<long>>> ConfirmCompleted;

        public bool IsConfirmInProgress
        {
            get
            {
                var worker = _confirmBackgroundWorker;
                return (worker != null && worker.IsBusy);
            }
        }

        #endregion Confirm methods

        private void GetterWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The argument's runtime type selects the OnGet overload: RequestPackage<string>
                // comes from GetAsync(agentKey, requestTag), and
                // RequestPackage<IMessageRequestPackage> comes from the generic GetAsync.
                if (e.Argument is RequestPackage<string>)
                {
                    var package = e.Argument as RequestPackage<string>;
                    var result = NetActions.InvokeFunction(
                        OnGet,
                        package.Argument, package.RequestTag,
                        (ex) => new NetException(string.Format(Strings.Mc_ReceiverGetMessagesError1, 1002), ex));
                    // Stored as event args keyed by agent; GetterWorkerCompleted raises
                    // GetCompleted with it once the run ends.
                    e.Result = new NetKeyActionCompletedEventArgs<MessagesPackage>(package.Argument, result);
                }
                else if (e.Argument is RequestPackage<IMessageRequestPackage>)
                {
                    var package = e.Argument as RequestPackage<IMessageRequestPackage>;
                    var result = NetActions.InvokeFunction(
                        OnGet,
                        package.Argument, package.RequestTag,
                        (ex) => new NetException(string.Format(Strings.Mc_ReceiverGetMessagesError1, 1003), ex));
                    e.Result = new NetKeyActionCompletedEventArgs<MessagesPackage>(package.Argument.AgentKey, result);
                }

            }
            catch (NetException ex)
            {
                if (e.Argument is string)
                {
                    e.Result = new NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>(e.Argument as string, ex);
                }
                else if (e.Argument is IMessageRequestPackage)
                {
                    var package = e.Argument as IMessageRequestPackage;
                    e.Result = new NetKeyActionCompletedEventArgs<IEnumerable<IMessage>>(
                        package.AgentKey,
                        ex);
                }
                else if (e.Argument is RequestPackage<string>)
                {
                    // For the package types GetAsync creates, a failure is recorded in the same
                    // event-args type as a success, so the cast in GetterWorkerCompleted finds it
                    // either way.
                    var package = e.Argument as RequestPackage<string>;
                    e.Result = new NetKeyActionCompletedEventArgs<MessagesPackage>(package.Argument, ex);
                }
                else if (e.Argument is RequestPackage<IMessageRequestPackage>)
                {
                    var package = e.Argument as RequestPackage<IMessageRequestPackage>;
                    // ?. keeps a null request from throwing inside the handler; the event then
                    // carries a null key.
                    e.Result = new NetKeyActionCompletedEventArgs<MessagesPackage>(package.Argument?.AgentKey, ex);
                }
            }
        }

        private void GetterWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raises GetCompleted with the stored args, then disposes the worker. Disposing fires
            // GetterWorkerDisposed, which lets the next GetAsync create a new worker.
            var result = e.Result as NetKeyActionCompletedEventArgs<MessagesPackage>;
            NetKeyActionCompletedEventArgs<MessagesPackage>.Raise(
                this, GetCompleted,
                result);
            (sender as BackgroundWorker).Dispose();
        }

        private void GetterWorkerDisposed(object sender, EventArgs eventArgs)
        {
            lock (_syncRoot)
            {
                // Detaches the handlers before clearing the field, so the disposed worker keeps no
                // reference back to this receiver. The lazy getter and IsGetInProgress then see
                // null.
                _getterBackgroundWorker.Disposed -= GetterWorkerDisposed;
                _getterBackgroundWorker.RunWorkerCompleted -= GetterWorkerCompleted;
                _getterBackgroundWorker.DoWork -= GetterWorkerDoWork;
                _getterBackgroundWorker = null;
            }
        }

        /// <summary>
        /// A second worker, independent of the getter one, so a confirm can run while a fetch is in
        /// progress.
        /// </summary>
        private volatile BackgroundWorker _confirmBackgroundWorker;

        protected BackgroundWorker ConfirmBackgroundWorker
        {
            get
            {
                if (_confirmBackgroundWorker == null)
                {
                    lock (_syncRoot)
                    {
                        if (_confirmBackgroundWorker == null)
                        {
                            var worker = new BackgroundWorker();
                            worker.Disposed += ConfirmWorkerDisposed;
                            worker.RunWorkerCompleted += ConfirmWorkerCompleted;
                            worker.DoWork += ConfirmWorkerDoWork;
                            _confirmBackgroundWorker = worker;
                        }
                    }
                }
                return _confirmBackgroundWorker;
            }
        }

        private void ConfirmWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var package = e.Argument as NetKeyActionCompletedEventArgs<IEnumerable<long>>;
            try
            {
                // A NetException is stored on package.Error instead of propagating, so the
                // completion handler receives it through the same args object.
                NetActions.InvokeAction(
                    OnConfirm,
                    package.AgentKey, package.Result,
                    (ex) => new NetException(string.Format(Strings.Mc_ReceiverConfirmError1, 1000), ex));
            }
            catch (NetException ex)
            {
                package.Error = ex;
            }

            e.Result = package;
        }

        private void ConfirmWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raises ConfirmCompleted with the object passed to RunWorkerAsync, then disposes the
            // worker so ConfirmWorkerDisposed clears the field.
            var result = e.Result as NetKeyActionCompletedEventArgs<IEnumerable<long>>;
            NetKeyActionCompletedEventArgs<IEnumerable<long>>.Raise(
                this, ConfirmCompleted,
                result);
            (sender as BackgroundWorker).Dispose();
        }

        private void ConfirmWorkerDisposed(object sender, EventArgs eventArgs)
        {
            lock (_syncRoot)
            {
                // Clearing the field lets ConfirmBackgroundWorker create a new worker on the next
                // ConfirmAsync and makes IsConfirmInProgress report idle.
                _confirmBackgroundWorker = null;
            }
        }
    }
}
