/*
 * Watches a Windows service's status on a background worker and mirrors it into bindable
 * properties. StartWatchAsync creates and starts a single BackgroundWorker under SyncRoot. The
 * worker polls a ServiceController and waits on _padLock for CheckInterval between polls, so
 * StopWatchAsync can cancel it and pulse it awake. Each poll result travels through ReportProgress
 * to WorkerProgress, which updates ServiceStatus and ServiceExists and reloads the app on the
 * dispatcher. A completed worker is disposed, and WorkerDisposed unhooks its handlers and clears
 * _runningWorker so a new watch can start.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Common;


namespace DorneDex.App.Context.Model.Service
{
    public class NtServiceModel : DataModel
    {
        /// <exception cref="ArgumentNullException"><paramref name="app"/> is <see langword="null"/>.</exception>
        public NtServiceModel(AppModel app)
        {
            // _padLock is separate from SyncRoot and is used only for the Wait and Pulse handshake
            // between the poll loop and StopWatchAsync.
            _padLock = new object();

            App = app ?? throw new ArgumentNullException(nameof(app));
        }

        public AppModel App { get; }

        public string ServiceName
        {
            get
            {
                if (_serviceName == null)
                {
                    lock (SyncRoot)
                    {
                        if (_serviceName == null)
                        {
                            // Read once and cached. The worker takes its own copy when it starts.
                            _serviceName = Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider.EnvironmentInfo.NtServiceName;
                        }
                    }
                }

                return _serviceName;
            }
        }

        public EnumModel<ServiceControllerStatus> ServiceStatus
        {
            get => _serviceStatus;
            private set
            {
                if (_serviceStatus != value)
                {
                    RaisePropertyChanging(nameof(ServiceStatus));

                    _serviceStatus = value;

                    RaisePropertyChanged(nameof(ServiceStatus));
                }
            }
        }

        /// <summary>
        /// Null until the first report arrives, true once a status has been seen, and false after a
        /// refresh fails and the service is not found in the local service list.
        /// </summary>
        public bool? ServiceExists
        {
            get => _serviceExists;
            private set
            {
                if (_serviceExists != value)
                {
                    RaisePropertyChanging(nameof(ServiceExists));

                    _serviceExists = value;

                    RaisePropertyChanged(nameof(ServiceExists));
                }
            }
        }

        public TimeSpan CheckInterval
        {
            // Defaults to 10 seconds on first read. The poll loop reads it on every wait, so a
            // change applies from the next wait onward.
            get => _checkInterval ?? (_checkInterval = TimeSpan.FromSeconds(10)).Value;
            set
            {
                if (_checkInterval != value)
                {
                    RaisePropertyChanging(nameof(CheckInterval));

                    _checkInterval = value;

                    RaisePropertyChanged(nameof(CheckInterval));
                }
            }
        }

        /// <summary>
        /// Returns true only when this call created the worker. It returns false while a worker is
        /// still assigned, which includes a cancelled worker that has not yet been disposed.
        /// </summary>
        public bool StartWatchAsync()
        {
            if (_runningWorker == null)
            {
                lock (SyncRoot)
                {
                    if (_runningWorker == null)
                    {
                        _runningWorker = CreateWorker();

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when no worker is assigned. _runningWorker is not cleared here. It is
        /// cleared in WorkerDisposed once the loop has ended.
        /// </summary>
        public bool StopWatchAsync()
        {
            if (_runningWorker == null)
            {
                return false;
            }

            lock (SyncRoot)
            {
                if (_runningWorker == null)
                {
                    return false;
                }

                // Cancellation is requested before the pulse, so the woken loop sees
                // CancellationPending and exits instead of polling again.
                _runningWorker.CancelAsync();

                // Taking _padLock blocks while the worker is mid-poll, because Monitor.Wait
                // releases the lock. The pulse then cuts short the remaining CheckInterval.
                lock (_padLock)
                {
                    try
                    {
                        Monitor.Pulse(_padLock);
                    }

                    catch (Exception x)
                    {
                        Log.Error(x, nameof(StopWatchAsync));
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// False once the worker has finished, even before WorkerDisposed has cleared the field.
        /// </summary>
        public bool IsRunning => _runningWorker?.IsBusy ?? false;

        private BackgroundWorker CreateWorker(bool runNow = true)
        {
            var worker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };

            worker.DoWork += WorkerDoWork;
            worker.ProgressChanged += WorkerProgress;
            worker.RunWorkerCompleted += WorkerCompleted;
            worker.Disposed += WorkerDisposed;

            if (runNow)
            {
                // this is passed as the work argument, although WorkerDoWork takes the worker from
                // sender.
                worker.RunWorkerAsync(this);
            }

            return worker;
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var log = Log;
            var serviceName = ServiceName;

            log.Debug("{0}. Begin. ServiceName: \"{1}\".", nameof(WorkerDoWork), serviceName);

            if (sender is BackgroundWorker worker)
            {
                using (var controller = new ServiceController(serviceName))
                {
                    while (!worker.CancellationPending)
                    {
                        try
                        {
                            lock (_padLock)
                            {
                                // Checked again under the lock, because cancellation can arrive
                                // between the loop test and entering the lock.
                                if (!worker.CancellationPending)
                                {
                                    try
                                    {
                                        controller.Refresh();

                                        // The progress percentage is unused. The status travels as
                                        // UserState to WorkerProgress.
                                        worker.ReportProgress(0, controller.Status);
                                    }

                                    catch (Exception x)
                                    {
                                        log.Error(x, "{0}. Failed to refresh the service status. ServiceName: \"{1}\".", nameof(WorkerDoWork), serviceName);

                                        // A refresh failure for a service that is no longer
                                        // installed is reported as a null status. Any other
                                        // failure is rethrown to the outer handler, which logs it,
                                        // waits CheckInterval and keeps looping.
                                        if (ServiceController.GetServices(".").FirstOrDefault(service => service.ServiceName == serviceName) == null)
                                        {
                                            worker.ReportProgress(0, null);
                                        }

                                        else
                                        {
                                            throw;
                                        }
                                    }
                                }

                                // Monitor.Wait releases _padLock while it waits. It returns early
                                // when StopWatchAsync pulses, and otherwise after CheckInterval.
                                Monitor.Wait(_padLock, CheckInterval);
                            }
                        }

                        catch (Exception x)
                        {
                            log.Error(x, "{0}. Failed to check the service status. ServiceName: \"{1}\".", nameof(WorkerDoWork), serviceName);

                            // Waiting here too keeps a persistent failure from spinning the loop.
                            // The wait is skipped once cancellation is pending.
                            lock (_padLock)
                            {
                                if (!worker.CancellationPending)
                                {
                                    Monitor.Wait(_padLock, CheckInterval);
                                }
                            }
                        }
                    }
                }
            }

            log.Debug("{0}. Return.", nameof(WorkerDoWork));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Usuń nieużywany parametr")]
        private void WorkerProgress(object sender, ProgressChangedEventArgs e)
        {
            // A null UserState means the service is missing from the local service list.
            if (e.UserState == null)
            {
                ServiceStatus = null;

                // Only the first not-found report resets the status and reloads the app. Later
                // null reports change nothing.
                if (ServiceExists != false)
                {
                    ServiceExists = false;

                    App.InvokeInDispatcher(async () => await AppController.LoadAsync(App));
                }
            }

            else
            {
                var serviceStatus = (ServiceControllerStatus)e.UserState;
                
                // Only a new status triggers the reload. ServiceExists is set immediately, while
                // ServiceStatus is assigned on the dispatcher together with the reload.
                if (serviceStatus != ServiceStatus)
                {
                    ServiceExists = true;

                    App.InvokeInDispatcher(async () =>
                    {
                        ServiceStatus = serviceStatus;

                        await AppController.LoadAsync(App);
                    });
                }              
            }
        }

        /// <summary>
        /// Disposing the finished worker raises Disposed, which leads to the cleanup in
        /// WorkerDisposed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Usuń nieużywany parametr")]
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();
        }

        /// <summary>
        /// Unhooks every handler so the disposed worker holds no references to this model.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Usuń nieużywany parametr")]
        private void WorkerDisposed(object sender, EventArgs e)
        {
            var worker = sender as BackgroundWorker;

            worker.DoWork -= WorkerDoWork;
            worker.ProgressChanged -= WorkerProgress;
            worker.RunWorkerCompleted -= WorkerCompleted;
            worker.Disposed -= WorkerDisposed;

            lock (SyncRoot)
            {
                // The reference check keeps a late disposal of an old worker from clearing a newer
                // worker started after it.
                if (ReferenceEquals(worker, _runningWorker))
                {
                    _runningWorker = null;
                }
            }
        }

        public AsyncRelayCommand RestartNtServiceCommand
        {
            get
            {
                if (_restartNtServiceCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_restartNtServiceCommand == null)
                        {
                            // CanExecute is false unless the command parameter is an
                            // NtServiceModel.
                            _restartNtServiceCommand = new AsyncRelayCommand(
                                async (x, ct) => await NtServiceController.RestartNtServiceAsync(x as NtServiceModel, ct),
                                x => x is NtServiceModel);
                        }
                    }
                }

                return _restartNtServiceCommand;
            }
        }

        /// <summary>
        /// The logger is looked up on every access rather than stored in a field.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        private volatile string _serviceName;

        private EnumModel<ServiceControllerStatus> _serviceStatus;

        private bool? _serviceExists;

        private TimeSpan? _checkInterval;

        /// <summary>
        /// Volatile so that the unlocked checks in StartWatchAsync, StopWatchAsync and IsRunning
        /// read the latest worker reference.
        /// </summary>
        private volatile BackgroundWorker _runningWorker;

        private readonly object _padLock;

        private volatile AsyncRelayCommand _restartNtServiceCommand;
    }
}
