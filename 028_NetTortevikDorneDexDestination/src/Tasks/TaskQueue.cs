/*
 * Runs work items on BackgroundWorker threads, keeping up to MaxConcurrentTasks in flight.
 * OnCreateTask supplies numbered items until it returns null. OnExecuteTask runs each item with
 * retries, and the outcome goes to OnEndTask or OnTaskError. Each completion frees a slot and
 * refills the queue, and OnJobCompleted fires when a refill creates nothing and no worker remains.
 * The callbacks are invoked without null checks, so they must be set before RunAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Net.Tortevik.DorneDex.Destination.Tasks {
    public class TaskQueue<T, TSource, TResult> where T : class where TResult : class {
        private int _runningTaskCount;
        private volatile Dictionary<int, BackgroundWorker> _workers;
        /// <summary>
        /// _syncRoot guards the task counter and the lazy creation of the worker map. _syncWork
        /// guards the map's contents and every callback except OnExecuteTask.
        /// </summary>
        private readonly object _syncRoot;
        private readonly object _syncWork;

        public TaskQueue(TSource source) {
            _syncRoot = new object();
            _syncWork = new object();
            Source = source;
        }

        public TSource Source { get; private set; }

        public void RunAsync() {
            // Passes -1, which matches no task because numbers start at 1, so this call only fills
            // the free slots.
            RunNextTasks(-1);
        }

        public void CancelAsync() {
            // Only stops new tasks from being created. Running workers still finish and report,
            // and the last one to finish triggers OnJobCompleted.
            CancellationPending = true;
        }

        public Boolean CancellationPending { get; private set; }

        /// <summary>
        /// Defaults to 0; in that case RunAsync creates no task and calls OnJobCompleted at once.
        /// </summary>
        public Byte MaxConcurrentTasks { get; set; }

        public Func<TaskQueue<T, TSource, TResult>, Int32, T> OnCreateTask { get; set; }

        public Func<TaskQueue<T, TSource, TResult>, Int32, T, TResult> OnExecuteTask { get; set; }

        public Action<TaskQueue<T, TSource, TResult>, Int32, T, TResult> OnEndTask { get; set; }

        public Action<TaskQueue<T, TSource, TResult>, Int32, T, Exception> OnTaskError { get; set; }

        public Action<TaskQueue<T, TSource, TResult>> OnJobCompleted { get; set; }

        public Boolean HasTasks {
            get { lock (_syncWork) return Workers.Count > 0; }
        }

        public Int32 RunningTaskCount {
            get { return _runningTaskCount; }
        }

        private void RunNextTasks(Int32 currentTaskNumber) {
            Boolean createdNextTask = false;
            lock (_syncWork) {
                Dictionary<Int32, BackgroundWorker> workers = Workers;
                workers.Remove(currentTaskNumber);
                if(!CancellationPending) {
                    Int32 currentTasksCount = workers.Count;
                    if(currentTasksCount < MaxConcurrentTasks) {
                        while(currentTasksCount < MaxConcurrentTasks) {
                            Int32 taskNumber = IncTaskNumber();
                            T nextTask = OnCreateTask(this, taskNumber);
                            if(nextTask == null)
                                break;
                            BackgroundWorker w = CreateWorker();
                            workers.Add(taskNumber, w);
                            w.RunWorkerAsync(new WorkerData<T> { Data = nextTask, TaskNumber = taskNumber });
                            currentTasksCount = workers.Count;
                            createdNextTask = true;
                        }
                    }
                }
                // Example with MaxConcurrentTasks 2 and three items: tasks 1 and 2 start, and when
                // task 1 finishes, task 3 starts. When task 2 finishes, number 4 gets null. When
                // task 3 finishes, number 5 gets null with no worker left, so OnJobCompleted
                // fires.
                if(!createdNextTask && workers.Count == 0)
                    OnJobCompleted(this);
            }
        }

        private Int32 IncTaskNumber() {
            Int32 result;
            lock (_syncRoot) {
                result = LastTaskNumber;
                result++;
                LastTaskNumber = result;
            }
            return result;
        }

        protected Int32 LastTaskNumber { get; private set; }
        protected Dictionary<Int32, BackgroundWorker> Workers {
            get {
                if (_workers == null) {
                    lock (_syncRoot) {
                        if (_workers == null)
                            _workers = new Dictionary<Int32, BackgroundWorker>();
                    }
                }
                return _workers;
            }
        }

        private BackgroundWorker CreateWorker() {
            BackgroundWorker w = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            w.RunWorkerCompleted += OnRunWorkerCompleted;
            w.DoWork += OnDoWork;
            return w;
        }

        private void OnDoWork(Object sender, DoWorkEventArgs e) {

            // Counted on the worker thread, so RunningTaskCount can lag behind the number of
            // workers in the map.
            System.Threading.Interlocked.Increment(ref _runningTaskCount);

            WorkerData<T> workerData = e.Argument as WorkerData<T>;
            WorkerResult<T, TResult> result = new WorkerResult<T, TResult>
            {
                Data = workerData
            };
            try {
                Int32 tryCount = 0;
                // Each failure adds two to tryCount, so both catch paths allow three attempts: the
                // checks see 1, 3 and 5 (or 2, 4 and 6) and throw on the third. A
                // DestinationException with CanRetry false is rethrown after the first attempt.
                while (true) {
                    tryCount++;
                    try {
                        TResult r = OnExecuteTask(this, workerData.TaskNumber, workerData.Data);
                        result.Result = r;
                        break;
                    } catch (Core.DestinationException ex) {
                        if (!ex.CanRetry || tryCount > 4)
                            throw;
                        tryCount++;
                    } catch (Exception) {
                        tryCount++;
                        if (tryCount > 4)
                            throw;
                    }
                }
            } catch (Exception ex) {
                // Carries the failure in the result instead of throwing it, so the completion
                // handler can route it to OnTaskError.
                result.Error = ex;
            }
            e.Result = result;
        }

        private void OnRunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e) {
            WorkerResult<T, TResult> result = e.Result as WorkerResult<T, TResult>;
            try {
                lock (_syncWork) {
                    try {
                        // Rethrowing the stored error sends it through the same catch as an
                        // exception from OnEndTask, so both reach OnTaskError.
                        if(result.Error == null)
                            OnEndTask(this, result.Data.TaskNumber, result.Data.Data, result.Result);
                        else
                            throw result.Error;
                    } catch(Exception ex) {
                        OnTaskError(this, result.Data.TaskNumber, result.Data.Data, ex);
                    }
                }
            } finally {
                // The finally block runs even if OnTaskError throws, so the slot is released and
                // refilling continues outside the work lock.
                System.Threading.Interlocked.Decrement(ref _runningTaskCount);

                RunNextTasks(result.Data.TaskNumber);
            }
        }
    }

    public class WorkerData<T> {
        public Int32 TaskNumber { get; set; }
        public T Data { get; set; }
    }

    public class WorkerResult<T, TResult> {
        public TResult Result { get; set; }
        public WorkerData<T> Data { get; set; }
        public Exception Error { get; set; }
    }
}
