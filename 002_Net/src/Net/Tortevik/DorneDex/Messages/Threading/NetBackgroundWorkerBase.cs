/*
 * Runs OnExecute over and over on a BackgroundWorker, pausing Interval milliseconds between runs,
 * until cancelled. Non-null results go out through ProgressResult and exceptions through
 * WorkerError, so a failed run does not stop the loop. The pause is a Monitor.Wait on _padlock,
 * which CancelAsync and the Interval setter pulse to end it early. RunAsync replaces any current
 * worker with a new one. When a worker finishes, WorkerRunCompleted raises WorkerStopped and
 * disposes it, and WorkerDisposed unhooks its handlers and clears Worker only if it is still
 * current.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Net.Tortevik.DorneDex.Messages.Threading
{
    public abstract class NetBackgroundWorkerBase<TArgument, TResult> where TArgument : class where TResult : class
    {
        /// <summary>
        /// Monitor object for the wait between runs; pulsing it wakes the loop early.
        /// </summary>
        private readonly object _padlock = new object();
        /// <summary>
        /// Guards only the lazy creation of the shared ProgressEventArgs instance.
        /// </summary>
        private readonly object _syncRoot = new object();

        private volatile int _interval;
        private volatile NetWorkerProgressEventArgs<TResult> _progressEventArgs;

        protected NetBackgroundWorkerBase(int defaultInterval)
        {
            DefaultInterval = defaultInterval;
            Interval = defaultInterval;
        }

        public TArgument Argument { get; protected set; }

        public int Interval
        {
            get => _interval;
            // A change while a worker is running wakes its wait, so OnExecute runs at once and the
            // next pause uses the new value. For example, going from 60000 to 1000 runs once right
            // away and then every second after that. Setting the same value does nothing.
            set
            {
                if (_interval != value)
                {
                    _interval = value;

                    BackgroundWorker worker = Worker;
                    if (worker != null && worker.IsBusy && !worker.CancellationPending)
                    {
                        try
                        {
                            lock (_padlock)
                            {
                                Monitor.Pulse(_padlock);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        public int DefaultInterval { get; }

        public void SetDefaultInterval()
        {
            Interval = DefaultInterval;
        }

        /// <summary>
        /// Called on the worker thread each cycle with the argument given to RunAsync. A null
        /// return publishes nothing, and an exception it throws is reported through WorkerError.
        /// </summary>
        protected abstract TResult OnExecute(TArgument argument);

        public void RunAsync()
        {
            RunAsync(Argument);
        }

        /// <summary>
        /// Cancels the current worker without waiting for it and starts a fresh one, so an old loop
        /// may still be finishing an OnExecute call while the new one begins.
        /// </summary>
        public void RunAsync(TArgument argument)
        {
            Argument = argument;

            BackgroundWorker worker = Worker;

            worker?.CancelAsync();

            worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            worker.DoWork += WorkerDoWork;
            worker.ProgressChanged += WorkerProgressChanged;
            worker.RunWorkerCompleted += WorkerRunCompleted;
            // Hooked so the handlers can be removed when WorkerRunCompleted disposes this worker.
            worker.Disposed += WorkerDisposed;

            Worker = worker;

            worker.RunWorkerAsync(argument);
        }

        /// <summary>
        /// Sets the cancellation flag before pulsing. The loop checks the flag inside the same lock
        /// before it waits, so the wake-up cannot be missed. An OnExecute call already running is
        /// not interrupted.
        /// </summary>
        public void CancelAsync()
        {
            var worker = Worker;
            if (worker != null && !worker.CancellationPending)
            {
                worker.CancelAsync();

                lock (_padlock)
                {
                    Monitor.Pulse(_padlock);
                }
            }
        }

        public event EventHandler<NetWorkerProgressEventArgs<TResult>> ProgressResult;

        /// <summary>
        /// Reuses the single ProgressEventArgs instance and overwrites Result on every call, so a
        /// handler that keeps the args will see later results.
        /// </summary>
        protected void RaiseProgressResult(TResult result)
        {
            EventHandler<NetWorkerProgressEventArgs<TResult>> ev = ProgressResult;
            if (ev != null)
            {
                NetWorkerProgressEventArgs<TResult> evArgs = ProgressEventArgs;

                evArgs.Result = result;

                ev(this, evArgs);
            }
        }

        /// <summary>
        /// Worker loop: execute, publish, wait, and leave once cancellation is pending. Results are
        /// passed to WorkerProgressChanged directly, so ProgressResult runs on the worker thread.
        /// Exceptions go through ReportProgress and reach WorkerError by way of the worker's
        /// ProgressChanged event.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var argument = e.Argument as TArgument;
            var currentWorker = sender as BackgroundWorker;

            while (!currentWorker.CancellationPending)
            {
                try
                {
                    var result = OnExecute(argument);
                    if (result != null)
                    {
                        WorkerProgressChanged(currentWorker, new ProgressChangedEventArgs(0, result));
                    }
                }
                catch (Exception ex)
                {
                    currentWorker.ReportProgress(0, ex);
                }

                try
                {
                    lock (_padlock)
                    {
                        var interval = Interval;

                        if (!currentWorker.CancellationPending)
                        {
                            // Wait releases _padlock while it sleeps and returns on a timeout or a
                            // pulse. A value of -1 waits until a pulse and 0 does not pause. Other
                            // negative values make Wait throw, which is reported as an error, and
                            // the loop then runs again without pausing.
                            Monitor.Wait(_padlock, interval);
                        }
                    }
                }
                catch (Exception ex)
                {
                    currentWorker.ReportProgress(0, ex);
                    // Skips the check below, but the while condition makes the same check.
                    continue;
                }

                if (currentWorker.CancellationPending)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Drops every report once cancellation is pending. A null or TResult state counts as a
        /// result and an Exception counts as an error; any other state type is ignored.
        /// </summary>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if ((sender as BackgroundWorker).CancellationPending)
            {
                return;
            }

            if (e.UserState is TResult || e.UserState == null)
            {
                var result = e.UserState as TResult;
                RaiseProgressResult(result);
            }
            else
            {
                var exception = e.UserState as Exception;
                if (exception != null)
                {
                    RaiseWorkerError(exception);
                }
            }
        }

        /// <summary>
        /// Created lazily with double-checked locking, and the volatile field makes the published
        /// instance visible to other threads.
        /// </summary>
        protected NetWorkerProgressEventArgs<TResult> ProgressEventArgs
        {
            get
            {
                if (_progressEventArgs == null)
                {
                    lock (_syncRoot)
                    {
                        if (_progressEventArgs == null)
                        {
                            _progressEventArgs = new NetWorkerProgressEventArgs<TResult>(null);
                        }
                    }
                }

                return _progressEventArgs;
            }
        }

        /// <summary>
        /// Disposing here fires WorkerDisposed, which detaches all four handlers.
        /// </summary>
        private void WorkerRunCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            RaiseWorkerStopped();

            (sender as BackgroundWorker).Dispose();
        }

        private void WorkerDisposed(object sender, EventArgs eventArgs)
        {
            (sender as BackgroundWorker).DoWork -= WorkerDoWork;
            (sender as BackgroundWorker).ProgressChanged -= WorkerProgressChanged;
            (sender as BackgroundWorker).RunWorkerCompleted -= WorkerRunCompleted;
            (sender as BackgroundWorker).Disposed -= WorkerDisposed;

            // Clears Worker only when RunAsync has not started a newer worker in the meantime.
            if (Worker == sender as BackgroundWorker)
            {
                Worker = null;
            }
        }

        /// <summary>
        /// Read without a lock, so members copy it to a local first, since completion can set it to
        /// null.
        /// </summary>
        protected BackgroundWorker Worker { get; private set; }

        public bool IsBusy
        {
            get
            {
                BackgroundWorker worker = Worker;
                return worker != null && worker.IsBusy;
            }
        }

        public event EventHandler<NetWorkerErrorEventArgs> WorkerError;

        protected void RaiseWorkerError(Exception exception)
        {
            WorkerError?.Invoke(this, new NetWorkerErrorEventArgs(exception));
        }

        public event EventHandler<EventArgs> WorkerStopped;

        protected void RaiseWorkerStopped()
        {
            WorkerStopped?.Invoke(this, EventArgs.Empty);
        }
    }
}
