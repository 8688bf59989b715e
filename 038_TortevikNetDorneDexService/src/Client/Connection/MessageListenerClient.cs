/*
 * Drives a background worker that polls for messages for one agent key and turns its results into
 * events, event-log entries and a listener mode. Setting Identificator replaces the worker: the
 * old one is cancelled and unsubscribed, and a new one is created, subscribed and started at once
 * if listening is active. StartListing and CancelListing run or cancel that worker under
 * _statusRoot and raise matching events. Each progress result can raise HasMessages, set or expire
 * intensive-mode parameters persisted in ServiceSettings, and confirm the check through a
 * separately created listener. A change of Mode raises ListenerModeChanged and is pushed to the
 * channel of every non-config process.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.ExceptionServices;

using NLog;

using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Messages.Client.Core;
using Net.Tortevik.DorneDex.Messages.Client.Threading;
using Net.Tortevik.DorneDex.Messages.Threading;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Web.Client.Connection;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Settings;
using Net.Tortevik.DorneDex.Client.Resources.Data;


namespace Tortevik.Net.DorneDex.Service.Client.Connection
{
    public class MessageListenerClient
    {
        private AgentIdentificator _identificator;
        private volatile bool _isActive;
        /// <summary>
        /// Text of the last error written to the event log. A repeated error is not logged there
        /// again, and a successful result after an error logs a one-time recovery message.
        /// </summary>
        private string _currentErrorMessage;

        private ListenerMode _mode = default(ListenerMode);
        /// <summary>
        /// Intensive-mode interval and its end time. Both are null in quiet mode and are mirrored
        /// into ServiceSettings by their property setters.
        /// </summary>
        private int? _requestInterval;
        private DateTime? _requestExpiration;

        /// <summary>
        /// Used only for ConfirmCheck. Each worker gets its own ListenerClient from CreateWorker.
        /// </summary>
        private volatile IMessageListener _listenerClient;

        /// <summary>
        /// _syncRoot guards lazy creation of the confirm client. _statusRoot guards starting,
        /// cancelling, and restarting the worker after an identificator change.
        /// </summary>
        private readonly object _syncRoot;
        private readonly object _statusRoot;

        public MessageListenerClient(ServiceContext serviceContext, AgentIdentificator identificator, int defaultInterval)
        {
            _syncRoot = new object();
            _statusRoot = new object();

            ServiceContext = serviceContext ?? throw new ArgumentNullException("serviceContext");

            DefaultInterval = defaultInterval;

            // Must run before LoadRequestParameters, so that a worker exists when stored intensive
            // settings apply their interval to it.
            Identificator = identificator;

            LoadRequestParameters();
        }

        /// <summary>
        /// Intensive mode resumes only when both stored values are present. An expiration already
        /// in the past makes SetIntensiveMode choose Quiet and leave the stored values untouched,
        /// because the fields are still null here.
        /// </summary>
        private void LoadRequestParameters()
        {
            var settings = ServiceSettings.Settings;

            var requestInterval = settings.RequestInterval;
            var requestExpiration = settings.RequestExpiration;
            if (requestInterval != null && requestExpiration != null)
            {
                SetIntensiveMode(requestInterval.Value, requestExpiration.Value);
            }
            else
            {
                DropIntensiveMode();
            }
        }

#region ServiceContext
        public ServiceContext ServiceContext { get; }
#endregion

#region Identificator
        public AgentIdentificator Identificator
        {
            get { return _identificator; }
            // Each change builds a new worker. A null value only drops the old worker and leaves
            // Worker null.
            internal set
            {
                if (_identificator != value)
                {
                    if (_identificator != null)
                    {
                        // Dropping previous identificator
                        DropAgentIdentificator();
                    }

                    _identificator = value;

                    if (_identificator != null)
                    {
                        // Setting new identificator
                        SetAgentIdentificator(_identificator);

                        // When listening is already active, the new worker is started at once.
                        lock (_statusRoot)
                        {
                            var worker = Worker;
                            // A fresh worker is started only if StartListing already ran. If
                            // listening is inactive, it waits for StartListing.
                            if (IsActive && worker != null && worker.IsBusy == false)
                            {
                                var requestInterval = RequestInterval;
                                // Only a positive interval overrides the worker's own interval.
                                // Otherwise it keeps the defaultInterval it was created with.
                                if (requestInterval != null && requestInterval.Value > 0)
                                {
                                    worker.Interval = requestInterval.Value;
                                }

                                worker.RunAsync();
                            }
                        }
                    }
                }
            }
        }

        void SetAgentIdentificator(AgentIdentificator agentIdentificator)
        {
            SetWorker(CreateWorker(ServiceContext, agentIdentificator, DefaultInterval));
        }

        void DropAgentIdentificator()
        {
            DropWorker();
        }
#endregion

#region DefaultInterval
        public int DefaultInterval { get; }
#endregion

#region StartListing
        /// <summary>
        /// IsActive is set even when no worker exists yet. A later identificator then starts its
        /// worker through the Identificator setter. The event is raised inside the lock, before
        /// IsActive becomes true.
        /// </summary>
        public void StartListing()
        {
            if (!IsActive)
            {
                lock (_statusRoot)
                {
                    if (!IsActive)
                    {
                        var worker = Worker;
                        if (worker != null && worker.IsBusy == false)
                        {
                            var requestInterval = RequestInterval;
                            if (requestInterval != null && requestInterval.Value > 0)
                            {
                                // Setting checkup interval
                                worker.Interval = requestInterval.Value;
                            }

                            // Runs a new task
                            worker.RunAsync();
                        }

                        RaiseOnStartListing();

                        IsActive = true;
                    }
                }
            }
        }

        public event EventHandler<EventArgs> OnStartListing;

        void RaiseOnStartListing()
        {
            OnStartListing?.Invoke(this, EventArgs.Empty);
        }
        #endregion

#region CancelListing
        /// <summary>
        /// Only a busy worker is cancelled. Once IsActive is false, a later identificator change no
        /// longer starts the new worker.
        /// </summary>
        public void CancelListing()
        {
            if (IsActive)
            {
                lock (_statusRoot)
                {
                    if (IsActive)
                    {
                        var worker = Worker;
                        if (worker != null)
                        {
                            if (worker.IsBusy)
                            {
                                // Cancels background tasks
                                worker.CancelAsync();
                            }
                        }

                        RaiseOnCancelListing();

                        IsActive = false;
                    }
                }
            }
        }

        public event EventHandler<EventArgs> OnCancelListing;

        void RaiseOnCancelListing()
        {
            OnCancelListing?.Invoke(this, EventArgs.Empty);
        }
#endregion

#region IsActive
        public bool IsActive
        {
            get { return _isActive; }
            private set { _isActive = value; }
        }
        #endregion

#region HasMessages
        public event EventHandler<HasMessagesEventArgs> HasMessages;
        /// <summary>
        /// Returns the handler's ConfirmCheckup, or true when nobody is subscribed.
        /// </summary>
        protected bool RaiseHasMessages(ICheckupResult checkupResult)
        {
            var handler = HasMessages;
            if (handler != null)
            {
                var e = new HasMessagesEventArgs(checkupResult);
                handler(this, e);
                return e.ConfirmCheckup;
            }
            else
            {
                return true;
            }
        }
#endregion

#region OnError
        public event EventHandler<NetWorkerErrorEventArgs> OnError;
        protected void RaiseOnError(NetWorkerErrorEventArgs e)
        {
            OnError?.Invoke(this, e);
        }
        #endregion

#region Worker
        /// <summary>
        /// A null identificator gives no worker, which SetWorker then ignores. The session lambda
        /// reads SessionId each time the worker calls it, so later session changes are seen.
        /// </summary>
        private static MessageListenerBackgroundWorker CreateWorker(ServiceContext serviceContext, AgentIdentificator identificator, int defaultInterval)
        {
            if (identificator == null)
            {
                return null;
            }
            else
            {
                var listenerClient = new ListenerClient();
                var worker = new MessageListenerBackgroundWorker(identificator.AgentKey, listenerClient, MessageClient.GenerateRequestTag, () => serviceContext.SessionId, defaultInterval);
                return worker;
            }
        }

        /// <summary>
        /// Handlers are attached before the worker is published in Worker, so it never runs
        /// unobserved through this object.
        /// </summary>
        void SetWorker(MessageListenerBackgroundWorker worker)
        {
            if (worker != null)
            {
                worker.ProgressResult += WorkerOnProgressResult;
                worker.WorkerStopped += WorkerOnWorkerStopped;
                worker.WorkerError += WorkerOnWorkerError;

                Worker = worker;
            }
        }

        /// <summary>
        /// Handlers are detached after cancelling, so the dropped worker no longer updates this
        /// object's state or events.
        /// </summary>
        void DropWorker()
        {
            var worker = Worker;
            if (worker != null)
            {
                worker.CancelAsync();

                worker.ProgressResult -= WorkerOnProgressResult;
                worker.WorkerStopped -= WorkerOnWorkerStopped;
                worker.WorkerError -= WorkerOnWorkerError;

                Worker = null;
            }
        }

        protected MessageListenerBackgroundWorker Worker { get; private set; }

        /// <summary>
        /// Steps run in order: notify, then update or expire request parameters, then confirm the
        /// check only when messages or parameters arrived. Any failure is logged to NLog each time
        /// but to the event log only when its text changes. For example, ten polls failing the same
        /// way give ten NLog entries and one event-log entry.
        /// </summary>
        private void WorkerOnProgressResult(object sender, NetWorkerProgressEventArgs<ICheckupResult> e)
        {
            // Processes the result

            if (e.Result != null)
            {
                try
                {
                    if (e.Result.HasMessages)
                    {
                        // Notifies new messages to all connected processes
                        RaiseHasMessages(e.Result);
                    }

                    if (e.Result.RequestParameters != null)
                    {
                        UpdateRequestParameters(e.Result.RequestParameters);
                    }
                    else
                    {
                        var requestExpiration = RequestExpiration;
                        // Example: expiration 12:00:00 and a result without parameters at 12:00:05
                        // leads to DropIntensiveMode, quiet mode, and cleared stored settings.
                        if (requestExpiration != null && DateTime.Now > requestExpiration.Value)
                        {
                            UpdateRequestParameters((RequestParameters)null);
                        }
                    }

                    if (e.Result.HasMessages || e.Result.RequestParameters != null)
                    {
                        // Confirms all changes
                        ListenerClient.ConfirmCheck(Identificator.AgentKey, e.Result);
                    }

                    if (_currentErrorMessage != null)
                    {
                        _currentErrorMessage = null;
                        new SystemEventLog(true).WriteInformation(5, Strings.Ws_MessageListenerFixedMessage);
                    }
                }
                catch (Exception ex)
                {
                    var errorMessage = ex.GetFullMessage(128, " > ");
                    if (_currentErrorMessage != errorMessage)
                    {
                        _currentErrorMessage = errorMessage;
                        ex.WriteErrorToEventLog(1, Strings.Ws_MessageListenerError, new ExceptionInfo("MSG", 10001, 11));
                    }
                    Log.Error(ex, "WorkerOnProgressResult");
                }
            }
        }

        private void WorkerOnWorkerError(object sender, NetWorkerErrorEventArgs e)
        {
            // Shares _currentErrorMessage with the progress handler, so both sources are
            // de-duplicated together. OnError is raised every time.
            if (_currentErrorMessage != e.Error.GetFullMessage(128, " > "))
            {
                _currentErrorMessage = e.Error.GetFullMessage(128, " > ");
                e.Error.WriteErrorToEventLog(1, Strings.Ws_MessageListenerError, new ExceptionInfo("MSG", 10001, 12));
            }
            RaiseOnError(e);
        }

        private void WorkerOnWorkerStopped(object sender, EventArgs eventArgs)
        {
        }
#endregion

#region RequestInterval
        /// <summary>
        /// An expiration already past only resets the worker to DefaultInterval and sets Quiet.
        /// Identical values just reapply the interval. Otherwise the start message is logged only
        /// when the interval itself differs, so an extension of the expiration alone is not logged.
        /// The log divides by 1000, so 5000 shows as 5.
        /// </summary>
        void SetIntensiveMode(int requestInterval, DateTime expireAt)
        {
            if (expireAt <= DateTime.Now)
            {
                // removing intensive requests
                if (Worker != null)
                {
                    Worker.Interval = DefaultInterval;
                }

                Mode = ListenerMode.Quiet;
            }
            else
            {
                var requestInterval0 = RequestInterval;
                var requestExpiration0 = RequestExpiration;

                if (requestInterval0 == requestInterval && requestExpiration0 == expireAt)
                {
                    // nothing changed
                    if (Worker != null)
                    {
                        Worker.Interval = requestInterval;
                    }
                    Mode = ListenerMode.Intensive;

                    return;
                }

                if (requestInterval0 == null || requestInterval0 != requestInterval)
                {
                    new SystemEventLog(true).WriteInformation(3, string.Format(Strings.Ws_EventLogIntensiveModeBeginMessage, requestInterval / 1000));
                }

                RequestInterval = requestInterval;
                RequestExpiration = expireAt;
                Mode = ListenerMode.Intensive;
            }
        }

        /// <summary>
        /// If nothing is stored, this only resets the worker interval and mode. Otherwise it logs
        /// the end message, and the setters clear the persisted values and restore the worker's
        /// default interval.
        /// </summary>
        void DropIntensiveMode()
        {
            var requestInterval0 = RequestInterval;
            var requestExpiration0 = RequestExpiration;

            if (requestInterval0 == null && requestExpiration0 == null)
            {
                // nothing to remove
                Worker?.SetDefaultInterval();

                Mode = ListenerMode.Quiet;

                return;
            }

            new SystemEventLog(true).WriteInformation(4, Strings.Ws_EventLogIntensiveModeEndMessage);

            RequestInterval = null;
            RequestExpiration = null;
            Mode = ListenerMode.Quiet;
        }

        /// <summary>
        /// Setting the current value raises nothing.
        /// </summary>
        public ListenerMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;

                    RaiseListenerModeChanged(_mode);
                }
            }
        }

        public event EventHandler<ListenerModeChangedEventArgs> ListenerModeChanged;

        /// <summary>
        /// The local event fires first. Process channels are then snapshotted, skipping config
        /// processes. A failed notify is logged at debug and does not stop the rest, while a
        /// failure to enumerate is logged as an error. The cast converts between the two
        /// ListenerMode enums by underlying value.
        /// </summary>
        void RaiseListenerModeChanged(ListenerMode newMode)
        {
            var log = Log;
            log.Debug("{0}. Begin. Mode: \"{1}\".", nameof(RaiseListenerModeChanged), newMode);
            ListenerModeChanged?.Invoke(this, new ListenerModeChangedEventArgs(newMode));
            log.Debug("{0}. Enumerating processes...", nameof(RaiseListenerModeChanged));
            try
            {
                var channels =
                    ServiceProcess.Processes.Where(x => x.Value.ProcessType != ProcessType.ConfigProcess)
                    .Select(x => x.Value.Channel)
                    .ToArray();
                foreach (var channel in channels)
                {
                    try
                    {
                        channel.NotifyClientListenerModeChanged((global::Net.Tortevik.DorneDex.Context.Context.Process.ListenerMode)newMode);
                    }
                    catch (Exception notifyEx)
                    {
                        log.Debug(notifyEx, "{0}. Failed to notify a process.", nameof(RaiseListenerModeChanged));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(RaiseListenerModeChanged));
            }
            log.Debug("{0}. Return.", nameof(RaiseListenerModeChanged));
        }

        /// <summary>
        /// The value is persisted before it is applied. A non-positive interval is stored but not
        /// given to the worker.
        /// </summary>
        protected int? RequestInterval
        {
            get { return _requestInterval; }
            private set
            {
                if (_requestInterval != value)
                {
                    _requestInterval = value;

                    ServiceSettings.Settings.RequestInterval = _requestInterval;

                    if (_requestInterval != null)
                    {
                        // setting intensive interval
                        var worker = Worker;
                        if (worker != null && _requestInterval.Value > 0)
                        {
                            worker.Interval = _requestInterval.Value;
                        }
                    }
                    else
                    {
                        Worker?.SetDefaultInterval();
                    }
                }
            }
        }

        /// <summary>
        /// Example: with DefaultInterval 60000, a RequestInterval of 5000 is intensive, but 60000
        /// is not, even though Mode is Intensive.
        /// </summary>
        public bool IsIntensiveMode => RequestInterval != null && RequestInterval.Value < DefaultInterval;

        protected DateTime? RequestExpiration
        {
            get { return _requestExpiration; }
            // Persists every actual change to ServiceSettings.
            set
            {
                if (_requestExpiration != value)
                {
                    _requestExpiration = value;

                    ServiceSettings.Settings.RequestExpiration = value;
                }
            }
        }

        /// <summary>
        /// Expiration is now plus CheckDuration in milliseconds. For example, a duration of 600000
        /// at 10:00 gives 10:10. Repeated identical parameters yield a new expiration each time,
        /// which silently extends intensive mode.
        /// </summary>
        internal void UpdateRequestParameters(RequestParameters requestParameters)
        {
            if (requestParameters == null)
            {
                // removing intensive requests
                DropIntensiveMode();
            }
            else
            {
                SetIntensiveMode(requestParameters.CheckInterval, DateTime.Now.AddMilliseconds(requestParameters.CheckDuration));
            }
        }
#endregion

#region ListenerClient
        /// <summary>
        /// Same double-checked pattern as in MessageClient. This instance is independent of the
        /// worker's own client.
        /// </summary>
        protected IMessageListener ListenerClient
        {
            get
            {
                if (_listenerClient == null)
                {
                    lock (_syncRoot)
                    {
                        if (_listenerClient == null)
                        {
                            _listenerClient = new ListenerClient();
                        }
                    }
                }

                return _listenerClient;
            }
        }
#endregion

#region Log
        /// <summary>
        /// The logger is looked up on each access through LogManager.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
#endregion
    }
}
