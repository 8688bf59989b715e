/*
 * Runs a subclass's maintenance routine over and over on a BackgroundWorker until it is cancelled.
 * RunAsync starts the worker, whose loop calls DoMaintenance again as soon as it returns. If it
 * throws, the exception is logged and the loop waits on Padlock for PauseOnError. CancelAsync sets
 * the cancellation flag and pulses Padlock, so a waiting loop wakes at once. When the worker
 * finishes, its handlers are removed and Worker is cleared so RunAsync can start a new one.
 */
using System.Threading;
using System.ComponentModel;
using System;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Log.Utils;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    public abstract class DatabaseAttendant<T>
    {
        protected readonly object Padlock;

        protected abstract void DoMaintenance(BackgroundWorker worker, T context);
        protected abstract int GetErrorEventId();
        protected abstract string GetErrorTitle();

        protected DatabaseAttendant(DatabaseHandler dbHandler)
        {
            Padlock = new object();
            DbHandler = dbHandler;
        }

        public DatabaseHandler DbHandler { get; private set; }

        public void RunAsync(T context)
        {
            var worker = Worker;
            // A call made while a worker is still running is ignored rather than starting a second
            // loop.
            if (worker != null && worker.IsBusy) return;

            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += WorkerDoWork;
            worker.RunWorkerCompleted += WorkerCompleted;
            worker.RunWorkerAsync(context);
            Worker = worker;
        }

        public void CancelAsync()
        {
            var worker = Worker;
            if (worker == null) return;
            if (!worker.IsBusy) return;

            worker.CancelAsync();

            lock (Padlock)
            {
                // Pulse has to be called while holding the lock. It wakes a loop blocked in
                // Monitor.Wait below, which then sees CancellationPending and exits.
                Monitor.Pulse(Padlock);
            }
        }

        protected BackgroundWorker Worker { get; private set; }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var context = (T)e.Argument;

            while (!worker.CancellationPending)
            {

                try
                {

                    DoMaintenance(worker, context);

                }
                catch (Exception x)
                {
                    x.WriteErrorToEventLog(GetErrorEventId(), GetErrorTitle(), new ExceptionInfo("LDB", 4001, 1));

                    // Skipping the wait once cancellation is pending lets the loop end without
                    // sitting out the pause.
                    if (worker.CancellationPending == false)
                    {

                        lock (Padlock)
                        {
                            Monitor.Wait(Padlock, PauseOnError);
                        }
                    }
                }
            }
        }

        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).DoWork -= WorkerDoWork;
            (sender as BackgroundWorker).RunWorkerCompleted -= WorkerCompleted;
            Worker = null;
        }

        private TimeSpan? _pauseOnError;
        /// <summary>
        /// The first read with nothing assigned sets it to 30 minutes (0 days, 0 hours, 30 minutes,
        /// 0 seconds).
        /// </summary>
        public TimeSpan PauseOnError { get { return _pauseOnError ?? (_pauseOnError = new TimeSpan(0, 0, 30, 0)).Value; } set { _pauseOnError = value; } }
    }
}
