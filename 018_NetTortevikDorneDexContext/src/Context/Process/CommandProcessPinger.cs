/*
 * Periodically pings a service process over a duplex WCF channel from a BackgroundWorker. Start
 * creates the worker on first use. The worker's loop waits up to 30 seconds on a lock object, then
 * sends Ping with the process id through a newly created channel. Stop and Dispose request
 * cancellation, and Dispose also wakes the wait. When a run completes, the worker disposes itself
 * and its Disposed handler clears the field, so a later Start builds a new worker.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;


namespace Net.Tortevik.DorneDex.Context.Context.Process
{
    /// <summary>
    /// Obsolete with error set to true, so any code that references this type fails to compile.
    /// </summary>
    [Obsolete("Do not use",true)]
    public class CommandProcessPinger : IDisposable
    {
        public CommandProcessPinger(
            Func<DuplexChannelFactory<IServiceProcess>> getChannelFactory,
            string processId)
        {
            _syncRoot = new object();
            _padLock = new object();
            ProcessId = processId;
            GetChannelFactory = getChannelFactory;
        }

        /// <summary>
        /// Volatile because IsStarted and Dispose read it without a lock, while the Worker accessor
        /// replaces it under _syncRoot.
        /// </summary>
        private volatile BackgroundWorker _worker;

        public string ProcessId { get; }

        public Func<DuplexChannelFactory<IServiceProcess>> GetChannelFactory { get; }

        public void Start()
        {
            // Calling Start on a busy worker does nothing, so RunWorkerAsync never sees a busy
            // worker and never throws for that reason.
            if (!IsStarted)
                Worker.RunWorkerAsync();
        }

        public void Stop()
        {
            // Only sets the cancellation flag and does not pulse the wait, so the loop may sleep
            // up to 30 seconds before it exits.
            if (IsStarted)
                Worker.CancelAsync();
        }

        public bool IsStarted
        {
            get
            {
                var worker = _worker;
                return worker != null && worker.IsBusy;
            }
        }

        protected BackgroundWorker Worker
        {
            get
            {
                // Double-checked creation: the second null test under the lock stops two threads
                // from each creating a worker.
                if (_worker == null)
                {
                    lock (_syncRoot)
                    {
                        if (_worker == null)
                            _worker = CreateBackgroundWorker();
                    }
                }
                return _worker;
            }
            private set
            {
                lock (_syncRoot)
                    _worker = value;
            }
        }

        private BackgroundWorker CreateBackgroundWorker()
        {
            var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.Disposed += WorkerOnDisposed;
            worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
            worker.DoWork += WorkerOnDoWork;
            return worker;
        }

        void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(WorkerOnDoWork));
            var worker = (sender as BackgroundWorker);
            while (!worker.CancellationPending)
            {
                try
                {
                    // Monitor.Wait must be called while holding the lock on the same object. It
                    // returns after 30000 ms, or sooner when Dispose pulses _padLock.
                    lock (_padLock)
                        Monitor.Wait(_padLock, 30000);

                    if (worker.CancellationPending)
                        break;

                    try
                    {
                        GetChannelFactory().CreateChannel().Ping(ProcessId);
                    }
                    catch (Exception e)
                    {
                        log.Error(e, nameof(WorkerOnDoWork));
                        // A failed ping is logged and the loop waits for the next cycle.
                        // Exceptions never end the loop; only cancellation does.
                        continue;
                    }
                }
                catch (ThreadAbortException)
                {
                    log.Debug("{0}. CommandProcessPinger was aborted", nameof(WorkerOnDoWork));
                    continue;
                }
                catch (Exception e)
                {
                    log.Error(e, "{0}. Worker exception.", nameof(WorkerOnDoWork));
                    continue;
                }
            }
            log.Debug("{0}. Return.", nameof(WorkerOnDoWork));
        }

        void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            (sender as BackgroundWorker).Dispose();
        }

        void WorkerOnDisposed(object sender, EventArgs eventArgs)
        {
            // Clearing the field lets the next Start or Worker access create a fresh worker.
            Worker = null;
        }

        public void Dispose()
        {
            var worker = _worker;
            if (worker != null && worker.IsBusy)
            {
                worker.CancelAsync();
                lock (_padLock)
                    Monitor.Pulse(_padLock);
            }
        }

        private readonly object _syncRoot;

        private readonly object _padLock;

        private static Logger Log => LogManager.GetCurrentClassLogger();

    }
}
