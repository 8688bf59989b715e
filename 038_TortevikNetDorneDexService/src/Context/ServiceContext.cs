/*
 * Holds the background service's shared context. It builds its content, trace, log, schedule, plan
 * and state services lazily, choosing local or remote implementations from the stored agent
 * profile, and serves most of them as singleton WCF hosts over named pipes. Start and Stop share
 * one lock: they open and close those hosts, drive the scheduler and message listener, and launch
 * delayed background work such as crashed-job cleanup, job collection and context database
 * migrations. Updates either come through a downloaded installer checked by size and SHA-256, or
 * through the automatic updater component, whose events are written to the system event log. Every
 * install is gated by CanBeUpdated.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Messages.Data.Entities;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Download;
using Net.Tortevik.DorneDex.Log.OAuth;
using Net.Tortevik.DorneDex.Log.Plan;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Network.SSH;
using Net.Tortevik.DorneDex.Provider.Business;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Update;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Tortevik.Net.DorneDex.Service.Account.Content;
using Tortevik.Net.DorneDex.Service.Backup;
using Tortevik.Net.DorneDex.Service.Client.Content;
using Tortevik.Net.DorneDex.Service.Context.Update;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.Download;
using Tortevik.Net.DorneDex.Service.Handling.Messages;
using Tortevik.Net.DorneDex.Service.Job.CleanupCrashedJob;
using Tortevik.Net.DorneDex.Service.OAuth2;
using Tortevik.Net.DorneDex.Service.Plans;
using Tortevik.Net.DorneDex.Service.Restore;
using Tortevik.Net.DorneDex.Service.PRINORA;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.State;
using Tortevik.Net.DorneDex.Service.Trace;
using Quartz.Impl.Matchers;
using PRINORA.Channel.Contract.OperationContract;
using wyDay.Controls;
using TaskScheduler = Tortevik.Net.DorneDex.Service.Scheduler.TaskScheduler;
using AgentProfile = Net.Tortevik.DorneDex.Defs.Model.AgentProfile;
using ApplicationType = Net.Tortevik.DorneDex.Provider.Business.ApplicationType;
using LocalChannels = Net.Tortevik.DorneDex.Log.Communication.LocalChannels;

namespace Tortevik.Net.DorneDex.Service.Context
{
    public partial class ServiceContext : IDisposable
    {
        /// <summary>
        /// Read without any lock by the fast path in Start and by callers of IsRunning; volatile so
        /// that a value written by Start or Stop on another thread is seen at once.
        /// </summary>
        private volatile bool _isRunning;
        /// <summary>
        /// Created fresh by each Start, then cancelled, disposed and set to null by Stop, so
        /// CancellationToken falls back to CancellationToken.None whenever the context is stopped.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// A single slot taken with a zero timeout by StartDownloadAndInstallUpdate: a second
        /// update request finds it taken and gives up at once instead of queuing behind the first.
        /// Dispose releases the semaphore's own resources.
        /// </summary>
        private SemaphoreSlim _semaphore;
        private DorneDexService _service;

        private AgentIdentificator _agentIdentificator;
        /// <summary>
        /// _syncRoot guards the double-checked lazy getters; _stateRoot guards only Start and Stop.
        /// Keeping them apart means other threads reading lazily built services are not held up for
        /// the whole length of a Start or Stop.
        /// </summary>
        private readonly object _syncRoot;
        private readonly object _stateRoot;

        /// <summary>
        /// Volatile so the double-checked read in MessagesHandler outside the lock never sees a
        /// half-published reference; the same reason applies to the other volatile lazy fields
        /// below.
        /// </summary>
        private volatile MessagesHandler _messagesHandler;
        /// <summary>
        /// Passed as the request interval when MessagesHandler first builds its handler; 45 * 1000
        /// gives 45 000 milliseconds.
        /// </summary>
        public const int DefaultRequestInterval = 45*1000; // 45 seconds

        private ContextHandler _handler;

        /// <summary>
        /// Each service field below pairs with a ServiceHost field. The service instance is built
        /// once on first use and kept for the context's life, while its host is created again on
        /// every open and set back to null on close.
        /// </summary>
        private volatile IAccountContent _accountContentService;
        private ServiceHost _accountContentServiceHost;

        private volatile IClientContent _clientContentService;
        private ServiceHost _clientContentServiceHost;

        private volatile IClientTrace _clientTraceService;
        private ServiceHost _clientTraceServiceHost;

        private volatile IJobTrace _jobTraceSerivce;
        private ServiceHost _jobTraceSerivceHost;

        private volatile IDownloadTrace _downloadTraceService;
        private ServiceHost _downloadTraceServiceHost;

        private volatile IBackupLog _backupLogService;
        private ServiceHost _backupLogServiceHost;

        private volatile IRestoreTrace _restoreTraceService;
        private ServiceHost _restoreTraceServiceHost;

        private volatile ScheduleService _scheduleService;
        private volatile PlanSourceService _plan;

        private ServiceHost _oauth2SourceServiceHost;
        private ServiceHost _processServiceHost;

        /// <summary>
        /// Null until IsLocal is first read, which loads the value from the stored agent profile;
        /// ProfileChanged and the IsLocal setter update it afterwards.
        /// </summary>
        private bool? _isLocal;

        /// <summary>
        /// Set by CheckForUpdate, rebuilt with defaults when read while null, and set back to null
        /// after a successful update or a failed download or extraction.
        /// </summary>
        private volatile Update.UpdateSettings _updateSettings;
        private volatile AutomaticUpdaterBackend _automaticUpdater;
        /// <summary>
        /// True while the polling worker started by UpdaterOnReadyToBeInstalled runs;
        /// CheckForUpdate clears it before installing so that worker stops at its next round
        /// instead of installing a second time.
        /// </summary>
        private bool _isCheckingForInstall;

        private volatile ServicesStates _seviceStates;
        private volatile LoggerService _loggers;


        public ServiceContext(DorneDexService service, AgentIdentificator agentIdentificator)
        {
            // The locks and the semaphore are created before anything that could reach a lazy
            // getter or an update path.
            _syncRoot = new object();
            _stateRoot = new object();
            _semaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);

            // Service must be assigned before AgentIdentificator, because that setter throws
            // InvalidOperationException while Service is null.
            Service = service;
            AgentIdentificator = agentIdentificator;
            // Assigning Handler subscribes this context to the handler's update, destination,
            // profile and plan events. The license id lambda runs only when the handler calls it,
            // so ServiceStates is built at that moment rather than here.
            Handler = new ContextHandler(
                this,
                () => ServiceStates.PrinoraLicenseStateManager?.StateObject?.LicenseId
                );

            // The scheduler is built from Handler, so it has to come after the assignment above.
            Scheduler = new TaskScheduler(Handler);

            // Built eagerly, unlike the other services, so it exists before Start opens its host
            // and is never replaced.
            OAuth2SourceService = new OAuth2SourceService(this);
        }


        /// <summary>
        /// Gives CancellationToken.None while the context is stopped. A token taken during a run
        /// stays cancelled after Stop disposes its source.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource?.Token ?? CancellationToken.None;


        /// <summary>
        /// Setting the same object again does nothing; a different object also refreshes the static
        /// ServiceName.
        /// </summary>
        public DorneDexService Service
        {
            get { return _service; }
            set
            {
                if (!ReferenceEquals(_service, value))
                {
                    _service = value;
                    // ServiceName is static, so the Service last assigned on any instance sets it;
                    // a null service gives an empty string.
                    ServiceName = _service?.ServiceName ?? string.Empty;
                }
            }
        }

        public static string ServiceName { get; private set; }

        /// <summary>
        /// The setter is internal and goes through SetAgentIdentificator with updateSiteInfo true,
        /// so each change by reference raises the event and pushes the agent version.
        /// </summary>
        public AgentIdentificator AgentIdentificator
        {
            get => _agentIdentificator;
            internal set
            {
                if (Service == null) throw new InvalidOperationException("Service is not specified.");
                SetAgentIdentificator(value);
            }
        }

        /// <summary>
        /// Replaces the identificator, raises UpdatedAgentIdentificator and, unless updateSiteInfo
        /// is false, starts sending the product version to the account content service in the
        /// background.
        /// </summary>
        public void SetAgentIdentificator(AgentIdentificator agentIdentificator, bool updateSiteInfo = true)
        {
            // A registration's answer carries no installation guid: the installation keeps its own.
            if (agentIdentificator != null && agentIdentificator.AgentGuid == Guid.Empty && _agentIdentificator != null)
                agentIdentificator.AgentGuid = _agentIdentificator.AgentGuid;
            // The comparison is by reference: passing the same object again, even with changed
            // fields, raises no event and sends nothing. The guid copy above writes into the
            // caller's object itself.
            if (!ReferenceEquals(_agentIdentificator, agentIdentificator))
            {
                _agentIdentificator = agentIdentificator;
                // Subscribers learn of the new identificator before the background push is
                // started.
                RaiseUpdatedAgentIdentificator(_agentIdentificator);

                if (updateSiteInfo)
                {
                    // Returns at once; the push runs on a BackgroundWorker and its outcome only
                    // reaches the logs and the event log.
                    UpdateAgentInformationAsync(_agentIdentificator);
                }
            }
        }

        public event EventHandler<UpdatedAgentIdentificatorEventArgs> UpdatedAgentIdentificator;

        protected void RaiseUpdatedAgentIdentificator(AgentIdentificator agentIdentificator)
        {
            UpdatedAgentIdentificator?.Invoke(this, new UpdatedAgentIdentificatorEventArgs(agentIdentificator));
        }


        

        /// <summary>
        /// Sends the product version for the agent key on a BackgroundWorker and returns without
        /// waiting for it. agentIdentificator must not be null, because the first log line reads
        /// its fields; an unregistered agent sends nothing.
        /// </summary>
        private void UpdateAgentInformationAsync(AgentIdentificator agentIdentificator)
        {
            Log.Debug("{0}. Begin. AgentId: \"{1}\"; AgentName: \"{2}\".", nameof(UpdateAgentInformationAsync), agentIdentificator.AgentId, agentIdentificator.AgentName);
            if (!agentIdentificator.IsUnregistered)
            {
                ProductVersion productVersion;
                IAccountContent accountContentService;

                // productVersion and accountContentService are declared outside the lambda and
                // captured by it; only the worker thread writes them.
                var worker = new BackgroundWorker() { WorkerSupportsCancellation = true };

                worker.DoWork += (sender, args) =>
                {
                    Log.Debug("{0}. Starting worker...", nameof(UpdateAgentInformationAsync));

                    // Worked example: at most 6 calls, with a 10 s sleep after each of the first 5
                    // failures, so a service that keeps failing is given up after about 50 s of
                    // sleeping plus the time of the calls.
                    const uint failAttemptsCount = 6;
                    uint attempts = 0;

                    Log.Debug("{0}. Waiting for account content service initialization...", nameof(UpdateAgentInformationAsync));
                    // Polls the lazy property once a second until it yields an instance; the wait
                    // has no upper bound.
                    for (; ; )
                    {
                        accountContentService = AccountContentService;
                        if (accountContentService != null) break;

                        Thread.Sleep(1000);
                    }
                    Log.Debug("{0}. The account content service has been initialized.", nameof(UpdateAgentInformationAsync));

                    for (;;)
                    {
                        try
                        {
                            // The version is read inside the try, so a failure while reading it
                            // counts as an attempt just like a failed call.
                            productVersion = ConfigService.GetStaticProductVersion();

                            Log.Debug("{0}. Sending the agent version... Version: \"{1}\".", nameof(UpdateAgentInformationAsync), productVersion);
                            accountContentService.UpdateAgent(agentIdentificator.AgentKey, productVersion.ToServiceModel());
                            Log.Debug("{0}. The agent information was successfully sent.", nameof(UpdateAgentInformationAsync));

                            // A null result marks success for RunWorkerCompleted, which then
                            // writes nothing to the event log.
                            args.Result = null;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "{0}. Failed to update the client information.", nameof(UpdateAgentInformationAsync));

                            attempts += 1;
                            if (attempts >= failAttemptsCount)
                            {
                                // The last exception becomes the result instead of being thrown,
                                // so the completed handler on the calling side can write it to the
                                // event log.
                                args.Result = ex;
                                break;
                            }

                            // The delay is in milliseconds, so the log line prints 10000 rather
                            // than a number of seconds.
                            const int delay = 10*1000;
                            Log.Debug("{0}. Sleeping {1} seconds and trying again...", nameof(UpdateAgentInformationAsync), delay);
                            Thread.Sleep(delay);
                            continue;
                        }
                    }
                };

                worker.RunWorkerCompleted += (sender, args) =>
                {
                    Log.Debug("{0}. Worker completed.", nameof(UpdateAgentInformationAsync));

                    // A DorneDexException is written with its own details; any other exception is
                    // written with a fixed ExceptionInfo. The worker disposes itself after this,
                    // which raises Disposed.
                    var result = args.Result as DorneDexException;
                    if (result != null)
                    {
                        result.WriteErrorToEventLog(
                            eventId: 1,
                            text: Strings.Ws_ClientInfoUpdateError);
                    }
                    else
                    {
                        var exception = args.Result as Exception;
                        if (exception != null)
                        {
                            exception.WriteErrorToEventLog(
                                eventId: 1,
                                text: Strings.Ws_ClientInfoUpdateError,
                                exceptionInfo: new ExceptionInfo("APP", 8004, 7));
                        }
                    }

                    ((BackgroundWorker) sender).Dispose();
                };

                worker.Disposed += (sender, args) =>
                {
                    Log.Debug("{0}. Worker disposed.", nameof(UpdateAgentInformationAsync));
                };

                worker.RunWorkerAsync();
            }

            Log.Debug("{0}. Return.", nameof(UpdateAgentInformationAsync));
        }

        /// <summary>
        /// Built on first use with DefaultRequestInterval. Start, Stop, the IsLocal setter and
        /// CanBeUpdated all reach the listener client through it, so whichever of them runs first
        /// creates it.
        /// </summary>
        public MessagesHandler MessagesHandler
        {
            get
            {
                if (_messagesHandler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_messagesHandler == null)
                        {
                            _messagesHandler = new MessagesHandler(this, DefaultRequestInterval);
                        }
                    }
                }
                return _messagesHandler;
            }
        }


        

        /// <summary>
        /// Does nothing if already running. Under _stateRoot it opens the hosts, starts the
        /// scheduler and listener, fires background tasks and only then sets IsRunning. If a
        /// synchronous step throws, the error is logged and rethrown and IsRunning stays false.
        /// Hosts already opened stay open until a later Start reopens them, since each open method
        /// closes an existing host first.
        /// </summary>
        public void Start()
        {
            Log.Debug("{0}. Begin.", nameof(Start));
            // Fast path without the lock; the check repeats inside the lock because another thread
            // may finish starting between the two reads.
            if (IsRunning)
            {
                Log.Debug("{0}. The service context is already running.", nameof(Start));
            }
            else
            {
                lock (_stateRoot)
                {
                    if (IsRunning)
                    {
                        Log.Debug("{0}. The service context is already running.", nameof(Start));
                    }
                    else
                    {
                        // A new source for each run; Stop cancels and disposes it.
                        _cancellationTokenSource = new CancellationTokenSource();

                        try
                        {
                            // The first read of IsLocal loads the agent profile from the context
                            // database, and that value decides which implementation each lazily
                            // built service gets from then on.
                            if (IsLocal)
                            {
                                // Registration runs on the thread pool so Start does not wait for
                                // it. When it returns an identificator with a different agent key,
                                // the setter replaces the current one, raising
                                // UpdatedAgentIdentificator and pushing the version, and the new
                                // one is saved. Failures only reach the log through the
                                // OnlyOnFaulted continuation.
                                Task.Factory
                                    .StartNew(() =>
                                    {
                                        Log.Debug("{0}. Register the prinora app.", nameof(Start));
                                        var resultInfo = PrinoraAgentKeyHandler.RegisterAndCheckPrinoraClient(this);

                                        if (resultInfo != null && resultInfo.Identificator?.AgentKey != AgentIdentificator?.AgentKey)
                                        {
                                            AgentIdentificator = resultInfo.Identificator;
                                            AgentIdentificator?.Save();
                                        }
                                    })
                                    .ContinueWith(t =>
                                    {
                                        Log.Error(t.Exception, "{0}. Failed to register the prinora app.", nameof(Start));
                                    }, TaskContinuationOptions.OnlyOnFaulted);
                            }

                            // Each of these open methods logs and rethrows on failure, which ends
                            // Start at that point with the later hosts left unopened.
                            OpenClientTraceSerivce();
                            OpenClientContentService();
                            OpenJobTraceService();
                            OpenDownloadTraceService();
                            OpenBackupLogService();
                            OpenRestoreTraceService();
                            OpenOAuth2SourceService();
                            OpenDesktopAppService();

                            // Runs synchronously, before the scheduler is started below.
                            CleanupTemporaryLocalFilesHelper.CleanAllTemporaryFiles();

                            // Installs the settings-reading delegates before the scheduler starts,
                            // so jobs run by the scheduler read current settings through them.
                            InitialGlobalAppSettings();

                            Scheduler.Start();

                            if (IsLocal)
                            {
                                // The cleanup waits LocalCleanupCrashedJobHandler.DeleayAfterStart
                                // and then runs on the thread pool; the OnlyOnFaulted continuation
                                // watches the cleanup task, so its errors are logged rather than
                                // left unobserved.
                                Task.Delay(LocalCleanupCrashedJobHandler.DeleayAfterStart)
                                    .ContinueWith(_ => LocalCleanupCrashedJobHandler.Cleanup(this))
                                    .ContinueWith(t =>
                                    {
                                        Log.Error(t.Exception, "{0}. Failed to cleanup crashed jobs.", nameof(Start));
                                    }, TaskContinuationOptions.OnlyOnFaulted);
                            }
                            else
                            {
                                // Only remote agents listen for messages here; the IsLocal setter
                                // starts or cancels the listener when the mode changes later.
                                MessagesHandler.MessageClient.ListenerClient.StartListing();
                            }

                            // Stop cancels this attendant through CancelAsync.
                            MessagesHandler.MessagesStorage.DatabaseAttendant.RunAsync(this);

                            // The migrations run on a background task; Start goes on without
                            // waiting for them.
                            UpdateContextDatabaseProcessVersion();

                            // Flatten merges nested AggregateExceptions into one level before they
                            // are logged and written to the event log. The event-log write has its
                            // own try, so a failure there is only logged and does not fault the
                            // continuation.
                            Task.Factory
                                .StartNew(CleanupProcesses)
                                .ContinueWith(t =>
                                {
                                    var exceptions = t.Exception.Flatten();

                                    Log.Error(exceptions, nameof(Start));

                                    try
                                    {
                                        exceptions.WriteErrorToEventLog(
                                            eventId: 1,
                                            text: Strings.Ws_ProcessCleanupError,
                                            exceptionInfo: new ExceptionInfo(
                                                source: "SRV",
                                                id: 8001,
                                                category: 11));
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex, "{0}. Failed to trace error message.", nameof(Start));
                                    }
                                }, TaskContinuationOptions.OnlyOnFaulted);

                            // Runs 30 s after Start with endJobs true. Neither this nor the plan
                            // update below observes CancellationToken, so a Stop within those 30 s
                            // does not prevent them from running.
                            Task.Delay(TimeSpan.FromSeconds(30))
                                .ContinueWith(_ => BackupJobCollector.Collect(handler: Handler, endJobs: true))
                                .ContinueWith(t =>
                                {
                                    Log.Error(t.Exception, "{0}. Job collector error.", nameof(Start));
                                }, TaskContinuationOptions.OnlyOnFaulted);

                            // The plan update runs only for remote agents, also 30 s after Start.
                            if (!IsLocal)
                            {
                                Task.Delay(TimeSpan.FromSeconds(30))
                                    .ContinueWith(_ => Plan?.UpdatePlan())
                                    .ContinueWith(t =>
                                    {
                                        Log.Error(t.Exception, "{0}. Failed to update plan info.", nameof(Start));
                                    }, TaskContinuationOptions.OnlyOnFaulted);
                            }

                            // Set last, so a Start that threw partway leaves IsRunning false and
                            // can be retried.
                            IsRunning = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "{0}. Failed to start the communication service.", nameof(Start));
                            throw;
                        }
                    }
                }
            }
            Log.Debug("{0}. Return.", nameof(Start));
        }

        /// <summary>
        /// The delegates read the agent settings state on each call, so a later settings change
        /// takes effect without a restart. With no state object they fall back to Ssh2Csharp and to
        /// false.
        /// </summary>
        private void InitialGlobalAppSettings()
        {
            SshTunnelFactory.GetSshTunelType = () => ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.SshTunelType ?? SshTunnelType.Ssh2Csharp;
            DestinationHandler.GetTraceUploadSpeed = () => ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsTraceUploadSpeed ?? false;
        }


        /// <summary>
        /// Start does not call this method, unlike the other open methods. An existing host is
        /// closed first, so repeated calls leave exactly one open host; the served instance is the
        /// one from the lazy AccountContentService getter.
        /// </summary>
        internal void OpenAccountContentService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenAccountContentService));
            try
            {
                if (_accountContentServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenAccountContentService));
                    CloseAccountContentService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.AccountContentServiceLocation;
                var endpoint = communicationInfo.AccountContentServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenAccountContentService), uri, endpoint);
                // A ServiceHost given an object instance serves that single object for every call,
                // so all pipe clients share the lazily built service.
                _accountContentServiceHost = new ServiceHost(AccountContentService, new Uri(uri));
                // The contract type fixes which operations the endpoint exposes; the address is
                // the endpoint name under the base URI from CommunicationInfo.
                _accountContentServiceHost.AddServiceEndpoint(typeof(IAccountContent), BindingDefs.DefaultNamedPipeBinding, endpoint);
                // If Open throws, the field still holds the failed host; the next open or close
                // passes it to CloseServiceHostSilent, which aborts it when faulted.
                _accountContentServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenAccountContentService));
                // Rethrown after logging, so a caller such as Start stops at this step.
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenAccountContentService));
        }

        /// <summary>
        /// Same pattern as OpenAccountContentService, for the client content contract and its
        /// location and endpoint.
        /// </summary>
        private void OpenClientContentService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenClientContentService));
            try
            {
                if (_clientContentServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenAccountContentService));
                    CloseClientContentService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.ClientContentServiceLocation;
                var endpoint = communicationInfo.ClientContentServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenClientContentService), uri, endpoint);
                // Serves the instance from the lazy ClientContentService getter, so the local or
                // remote choice was already made by IsLocal.
                _clientContentServiceHost = new ServiceHost(ClientContentService, new Uri(uri));
                _clientContentServiceHost.AddServiceEndpoint(typeof(IClientContent), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _clientContentServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenClientContentService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenClientContentService));
        }

        /// <summary>
        /// Same pattern, for the job trace contract; the URI array form of the constructor gives
        /// the same single base address as the single-URI form.
        /// </summary>
        private void OpenJobTraceService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenJobTraceService));
            try
            {
                if (_jobTraceSerivceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenAccountContentService));
                    CloseJobTraceService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.TraceServiceLocation;
                var endpoint = communicationInfo.TraceServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenJobTraceService), uri, endpoint);
                _jobTraceSerivceHost = new ServiceHost(JobTraceSerivce, new Uri[] {new Uri(uri)});
                _jobTraceSerivceHost.AddServiceEndpoint(typeof (IJobTrace), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _jobTraceSerivceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenJobTraceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenJobTraceService));
        }

        /// <summary>
        /// Same pattern, for the client trace contract; Start opens this host first.
        /// </summary>
        private void OpenClientTraceSerivce()
        {
            Log.Debug("{0}. Begin.", nameof(OpenClientTraceSerivce));
            try
            {
                if (_clientTraceServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenClientTraceSerivce));
                    CloseClientTraceService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.ClientTraceServiceLocation;
                var endpoint = communicationInfo.ClientTraceServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenClientTraceSerivce), uri, endpoint);
                _clientTraceServiceHost = new ServiceHost(ClientTraceService, new Uri(uri));
                _clientTraceServiceHost.AddServiceEndpoint(typeof(IClientTrace), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _clientTraceServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenClientTraceSerivce));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenClientTraceSerivce));
        }

        /// <summary>
        /// Same pattern, for the download trace contract.
        /// </summary>
        private void OpenDownloadTraceService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenDownloadTraceService));
            try
            {
                if (_downloadTraceServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenDownloadTraceService));
                    CloseDownloadTraceService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.DownloadTraceServiceLocation;
                var endpoint = communicationInfo.DownloadTraceServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenDownloadTraceService), uri, endpoint);
                _downloadTraceServiceHost = new ServiceHost(DownloadTraceService, new Uri(uri));
                _downloadTraceServiceHost.AddServiceEndpoint(typeof(IDownloadTrace), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _downloadTraceServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenDownloadTraceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenDownloadTraceService));
        }

        /// <summary>
        /// A new ServiceProcess is created each time, and its listener is started before the host
        /// opens, so the host only ever serves an instance whose listener is already running. The
        /// ServiceProcess property finds this instance again through SingletonInstance. Start does
        /// not call this method.
        /// </summary>
        public void OpenProcessService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenProcessService));
            try
            {
                if (_processServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenProcessService));
                    CloseProcessService();
                }

                var serviceProcess = new ServiceProcess();
                Log.Debug("{0}. Running the process service...", nameof(OpenProcessService));
                serviceProcess.StartProcessListener();

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.ServiceProcessLocation;
                var endpoint = communicationInfo.ServiceProcessEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenProcessService), uri, endpoint);
                _processServiceHost = new ServiceHost(serviceProcess, new Uri(uri));
                _processServiceHost.AddServiceEndpoint(typeof(IServiceProcess), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _processServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenProcessService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenProcessService));
        }

        /// <summary>
        /// Same pattern, for the backup log contract.
        /// </summary>
        private void OpenBackupLogService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenBackupLogService));
            try
            {
                if (_backupLogServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenBackupLogService));
                    CloseBackupLogService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.BackupLogServiceLocation;
                var endpoint = communicationInfo.BackupLogServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenBackupLogService), uri, endpoint);
                _backupLogServiceHost = new ServiceHost(BackupLogService, new Uri(uri));
                _backupLogServiceHost.AddServiceEndpoint(typeof(IBackupLog), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _backupLogServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenBackupLogService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenBackupLogService));
        }

        /// <summary>
        /// Same pattern, for the restore trace contract.
        /// </summary>
        private void OpenRestoreTraceService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenRestoreTraceService));
            try
            {
                if (_restoreTraceServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenRestoreTraceService));
                    CloseRestoreTraceService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.RestoreTraceServiceLocation;
                var endpoint = communicationInfo.RestoreTraceServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenRestoreTraceService), uri, endpoint);
                _restoreTraceServiceHost = new ServiceHost(RestoreTraceService, new Uri(uri));
                _restoreTraceServiceHost.AddServiceEndpoint(typeof(IRestoreTrace), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _restoreTraceServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenRestoreTraceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenRestoreTraceService));
        }

        /// <summary>
        /// Same pattern, serving the OAuth2SourceService instance created in the constructor.
        /// </summary>
        private void OpenOAuth2SourceService()
        {
            Log.Debug("{0}. Begin.", nameof(OpenOAuth2SourceService));
            try
            {
                if (_oauth2SourceServiceHost != null)
                {
                    Log.Debug("{0}. The service is already opened. Close the service.", nameof(OpenOAuth2SourceService));
                    CloseOAuth2SourceService();
                }

                var communicationInfo = ProductProvider.CommunicationInfo;

                var uri = communicationInfo.OAuth2SourceServiceLocation;
                var endpoint = communicationInfo.OAuth2SourceServiceEndpoint;

                Log.Debug("{0}. Open the service. URI: \"{1}\"; Endpoint: \"{2}\".", nameof(OpenOAuth2SourceService), uri, endpoint);
                _oauth2SourceServiceHost = new ServiceHost(OAuth2SourceService, new Uri(uri));
                _oauth2SourceServiceHost.AddServiceEndpoint(typeof(IOAuth2Source), BindingDefs.DefaultNamedPipeBinding, endpoint);
                _oauth2SourceServiceHost.Open();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(OpenOAuth2SourceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(OpenOAuth2SourceService));
        }

        public void Stop()
        {
            Log.Debug("{0}. Begin.", nameof(Stop));
            // The state lock is taken first: a stop asked while the context starts (Start holds the
            // lock) waits for the start, then stops what it opened.
            {
                lock (_stateRoot)
                {
                    if (IsRunning)
                    {
                        // The token is cancelled first, so background work that watches it can
                        // wind down while the listener, the database attendant and the scheduler
                        // are told to stop.
                        _cancellationTokenSource?.Cancel();

                        // Reading MessagesHandler builds it if no earlier step did.
                        MessagesHandler.MessageClient.ListenerClient.CancelListing();
                        MessagesHandler.MessagesStorage.DatabaseAttendant.CancelAsync();
                        Scheduler.Stop();

                        // Host errors are swallowed by CloseServiceHostSilent. If anything else
                        // throws, the remaining steps are skipped and IsRunning stays true, so
                        // Stop can be called again.
                        CloseJobTraceService();
                        CloseDownloadTraceService();
                        CloseBackupLogService();
                        CloseRestoreTraceService();
                        CloseClientTraceService();
                        CloseOAuth2SourceService();
                        CloseClientContentService();
                        CloseDesktopAppService();
                        // Cleared before the source is disposed; from here on CancellationToken
                        // returns CancellationToken.None.
                        IsRunning = false;

                        _cancellationTokenSource?.Dispose();
                        _cancellationTokenSource = null;
                    }
                    else
                    {
                        Log.Debug("{0}. The service context is not running.", nameof(Stop));
                    }
                }
            }
            Log.Debug("{0}. Return.", nameof(Stop));
        }

        /// <summary>
        /// Reads the field once, closes that host without letting host errors escape, then clears
        /// the field so a later open builds a new host. With a null field it only logs.
        /// </summary>
        internal void CloseAccountContentService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseAccountContentService));
            try
            {
                var serviceHost = _accountContentServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseAccountContentService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _accountContentServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseAccountContentService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseAccountContentService));
        }

        /// <summary>
        /// Same close pattern, for the client content host.
        /// </summary>
        private void CloseClientContentService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseClientContentService));
            try
            {
                var serviceHost = _clientContentServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseClientContentService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _clientContentServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseClientContentService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseClientContentService));
        }

        /// <summary>
        /// Same close pattern, for the job trace host.
        /// </summary>
        private void CloseJobTraceService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseJobTraceService));
            try
            {
                var serviceHost = _jobTraceSerivceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseJobTraceService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _jobTraceSerivceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseJobTraceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseJobTraceService));
        }

        /// <summary>
        /// Same close pattern, for the client trace host.
        /// </summary>
        private void CloseClientTraceService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseClientTraceService));
            try
            {
                var serviceHost = _clientTraceServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseClientTraceService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _clientTraceServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseClientTraceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseClientTraceService));
        }

        /// <summary>
        /// Same close pattern, for the download trace host.
        /// </summary>
        private void CloseDownloadTraceService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseDownloadTraceService));
            try
            {
                var serviceHost = _downloadTraceServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseDownloadTraceService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _downloadTraceServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseDownloadTraceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseDownloadTraceService));
        }

        /// <summary>
        /// The order matters: CLI child processes are told to close with ServiceStop while the
        /// listener still runs, then the listener stops, and only then does the host close and the
        /// field get cleared.
        /// </summary>
        public void CloseProcessService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseProcessService));
            try
            {
                var serviceHost = _processServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseProcessService), serviceHost);

                if (serviceHost != null)
                {
                    var serviceProcess = serviceHost.SingletonInstance as ServiceProcess;
                    serviceProcess.CloseAllProcesses(ProcessCloseCode.ServiceStop, ProcessType.CliProcess);
                    serviceProcess.StopProcessListener();

                    CloseServiceHostSilent(serviceHost);
                    _processServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseProcessService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseProcessService));
        }

        /// <summary>
        /// Same close pattern, for the backup log host.
        /// </summary>
        private void CloseBackupLogService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseBackupLogService));
            try
            {
                var serviceHost = _backupLogServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseBackupLogService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _backupLogServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseBackupLogService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseBackupLogService));
        }

        /// <summary>
        /// Same close pattern, for the restore trace host.
        /// </summary>
        private void CloseRestoreTraceService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseRestoreTraceService));
            try
            {
                var serviceHost = _restoreTraceServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseRestoreTraceService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _restoreTraceServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseRestoreTraceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseRestoreTraceService));
        }

        /// <summary>
        /// Same close pattern, for the OAuth2 source host; the service instance itself is kept.
        /// </summary>
        private void CloseOAuth2SourceService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseOAuth2SourceService));
            try
            {
                var serviceHost = _oauth2SourceServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseOAuth2SourceService), serviceHost);
                if (serviceHost != null)
                {
                    CloseServiceHostSilent(serviceHost);
                    _oauth2SourceServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseOAuth2SourceService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseOAuth2SourceService));
        }

        /// <summary>
        /// The desktop callback is told to stop before its host closes; DesktopCallback itself is
        /// left assigned.
        /// </summary>
        private void CloseDesktopAppService()
        {
            Log.Debug("{0}. Begin.", nameof(CloseClientContentService));
            try
            {
                var serviceHost = _desktopServiceHost;
                Log.Trace("{0}. ServiceHost: \"{1}\".", nameof(CloseClientContentService), serviceHost);
                if (serviceHost != null)
                {
                    DesktopCallback.StopService();
                    CloseServiceHostSilent(serviceHost);
                    _desktopServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CloseDesktopAppService));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(CloseDesktopAppService));
        }

        /// <summary>
        /// A faulted WCF host cannot close gracefully, so it is aborted; in any other state it gets
        /// a graceful close with a 30 s timeout, and if that throws it is aborted. Exceptions from
        /// Close and Abort are logged at debug level only and never reach the caller.
        /// </summary>
        private static void CloseServiceHostSilent(ServiceHost serviceHost)
        {
            var logger = Log;

            var communicationState = serviceHost.State;

            logger.Debug("{0}. Begin. Name: \"{1}\". State: \"{2}\".", nameof(CloseServiceHostSilent), serviceHost.Description.Name, communicationState);
            if (communicationState == CommunicationState.Faulted)
            {
                try
                {
                    logger.Debug("{0}. Aborting the service...", nameof(CloseServiceHostSilent));
                    serviceHost.Abort();
                }
                catch (Exception exc)
                {
                    logger.Debug(exc, "{0}. Aborting exception (1).", nameof(CloseServiceHostSilent));
                }
            }
            else
            {
                try
                {
                    logger.Debug("{0}. Close the serivce...", nameof(CloseServiceHostSilent));
                    serviceHost.Close(new TimeSpan(0 /*days*/, 0 /*hours*/, 0 /*minutes*/, 30 /*seconds*/));
                }
                catch (Exception ex)
                {
                    logger.Debug(ex, "{0}. Failed to close the service host.", nameof(CloseServiceHostSilent));
                    try
                    {
                        serviceHost.Abort();
                    }
                    catch (Exception exc)
                    {
                        logger.Debug(exc, "{0}. Aborting exception (2)", nameof(CloseServiceHostSilent));
                    }
                }
            }
            logger.Debug("{0}. Return.", nameof(CloseServiceHostSilent));
        }

        /// <summary>
        /// Only Start and Stop change this, both inside _stateRoot.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            private set { _isRunning = value; }
        }


        /// <summary>
        /// Start runs this on the thread pool; its failures are flattened and written to the event
        /// log by the continuation there.
        /// </summary>
        public void CleanupProcesses()
        {
            CleanupRestoreProcesses();
        }


        /// <summary>
        /// Replacing the handler moves the event subscriptions from the old handler to the new one;
        /// setting the same object again changes nothing.
        /// </summary>
        public ContextHandler Handler
        {
            get { return _handler; }
            set
            {
                if (!ReferenceEquals(_handler, value))
                {
                    if (_handler != null)
                    {
                        // This must run before _handler is replaced: DropContextHandler reads
                        // Handler, so at this point it still unsubscribes from the old handler.
                        DropContextHandler();
                    }

                    _handler = value;

                    if (_handler != null)
                    {
                        SetContextHandler(_handler);
                    }
                }
            }
        }

        /// <summary>
        /// Routes handler events to the update check, OAuth2 token reset, local-mode switch and
        /// plan forwarding methods of this class.
        /// </summary>
        private void SetContextHandler(ContextHandler handler)
        {
            handler.CheckForUpdate += HandlerOnCheckForUpdate;
            handler.DestinationChanged += HandlerOnDestinationChanged;
            handler.ProfileChange += ProfileChanged;
            handler.PlanChanged += HandlerOnPlanChanged;
        }

        /// <summary>
        /// Removes the same handlers SetContextHandler added, so an old handler no longer calls
        /// into this context.
        /// </summary>
        private void DropContextHandler()
        {
            var handler = Handler;
            if (handler != null)
            {
                handler.CheckForUpdate -= HandlerOnCheckForUpdate;
                handler.DestinationChanged -= HandlerOnDestinationChanged;
                handler.ProfileChange -= ProfileChanged;
                handler.PlanChanged -= HandlerOnPlanChanged;
            }
        }


        /// <summary>
        /// Created once in the constructor from Handler and never replaced; Start starts it, Stop
        /// stops it, and CanBeUpdated reads its jobs.
        /// </summary>
        internal TaskScheduler Scheduler { get; }


        /// <summary>
        /// Picks the local or remote implementation from IsLocal on first access and keeps it; a
        /// later change of IsLocal does not replace an instance already built. IsLocal may take
        /// _syncRoot again inside this lock, which works because Monitor locks are reentrant on the
        /// same thread.
        /// </summary>
        internal IAccountContent AccountContentService
        {
            get
            {
                if (_accountContentService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_accountContentService == null)
                        {
                            _accountContentService = IsLocal
                                ? (IAccountContent) new PRINORA.LocalNetPipeService.LocalAccountContentService(this)
                                : new AccountContentService(this);
                        }
                    }
                }

                return _accountContentService;
            }
        }


        /// <summary>
        /// Same lazy local-or-remote choice as AccountContentService; also used by the version 11
        /// migration to save job credentials.
        /// </summary>
        internal IClientContent ClientContentService
        {
            get
            {
                if (_clientContentService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_clientContentService == null)
                        {
                            _clientContentService = IsLocal
                                ? (IClientContent) new PRINORA.LocalNetPipeService.LocalClientContentService(this)
                                : new ClientContentService(this);
                        }
                    }
                }

                return _clientContentService;
            }
        }

        /// <summary>
        /// Same lazy local-or-remote choice, for client trace.
        /// </summary>
        internal IClientTrace ClientTraceService
        {
            get
            {
                if (_clientTraceService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_clientTraceService == null)
                        {
                            _clientTraceService = IsLocal
                                ? (IClientTrace) new PRINORA.LocalNetPipeService.LocalClientTraceService(this)
                                : new ClientTraceService(this);
                        }
                    }
                }
                return _clientTraceService;
            }
        }

        /// <summary>
        /// Same lazy local-or-remote choice, for job trace.
        /// </summary>
        internal IJobTrace JobTraceSerivce
        {
            get
            {
                if (_jobTraceSerivce == null)
                {
                    lock (_syncRoot)
                    {
                        if (_jobTraceSerivce == null)
                        {
                            _jobTraceSerivce = IsLocal
                                ? (IJobTrace) new PRINORA.LocalNetPipeService.LocalJobTraceService(this)
                                : new JobTraceService(this);
                        }
                    }
                }

                return _jobTraceSerivce;
            }
        }

        /// <summary>
        /// Same lazy local-or-remote choice, for download trace.
        /// </summary>
        internal IDownloadTrace DownloadTraceService
        {
            get
            {
                if (_downloadTraceService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_downloadTraceService == null)
                        {
                            _downloadTraceService = IsLocal
                                ? (IDownloadTrace) new PRINORA.LocalNetPipeService.LocalDownloadTraceService(this)
                                : new DownloadTraceService(this);
                        }
                    }
                }
                return _downloadTraceService;
            }
        }

        /// <summary>
        /// Same lazy local-or-remote choice, for the backup log.
        /// </summary>
        internal IBackupLog BackupLogService
        {
            get
            {
                if (_backupLogService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_backupLogService == null)
                        {
                            _backupLogService = IsLocal
                                ? (IBackupLog) new PRINORA.LocalNetPipeService.LocalBackupLogService(this)
                                : new BackupLogService(this);
                        }
                    }
                }
                return _backupLogService;
            }
        }

        /// <summary>
        /// Same lazy local-or-remote choice, for restore trace.
        /// </summary>
        internal IRestoreTrace RestoreTraceService
        {
            get
            {
                if (_restoreTraceService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_restoreTraceService == null)
                        {
                            _restoreTraceService = IsLocal
                                ? (IRestoreTrace) new PRINORA.LocalNetPipeService.LocalRestoreTraceService(this)
                                : new RestoreTraceService(this);
                        }
                    }
                }
                return _restoreTraceService;
            }
        }

        /// <summary>
        /// Built on first use under _syncRoot; unlike the services above it has a single
        /// implementation.
        /// </summary>
        public ScheduleService ScheduleService
        {
            get
            {
                if (_scheduleService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_scheduleService == null)
                        {
                            _scheduleService = new ScheduleService(this);
                        }
                    }
                }
                return _scheduleService;
            }
        }

        /// <summary>
        /// Built on first use; Start's delayed plan update and HandlerOnPlanChanged both go through
        /// it.
        /// </summary>
        public PlanSourceService Plan
        {
            get
            {
                if (_plan == null)
                {
                    lock (_syncRoot)
                    {
                        if (_plan == null)
                        {
                            _plan = new PlanSourceService(this);
                        }
                    }
                }
                return _plan;
            }
        }

        /// <summary>
        /// Passes the changed plan entity on to the plan service's own update event.
        /// </summary>
        private void HandlerOnPlanChanged(object sender, EntityChangedEventArgs<PlanInfo> entityChangedEventArgs)
        {
            Plan.RaisePlanUpdate(entityChangedEventArgs.Entity);
        }

        /// <summary>
        /// Set once in the constructor; OpenOAuth2SourceService serves this same instance every
        /// time.
        /// </summary>
        internal OAuth2SourceService OAuth2SourceService { get; }

        /// <summary>
        /// Null while the process host is closed or was never opened.
        /// </summary>
        internal ServiceProcess ServiceProcess => _processServiceHost?.SingletonInstance as ServiceProcess;


        /// <summary>
        /// Only Updated actions switch the mode; through the IsLocal setter this also starts or
        /// cancels the message listener.
        /// </summary>
        private void ProfileChanged(object sender, EntityChangedEventArgs<AgentProfile> e)
        {
            if (e.Action == EntityAction.Updated)
            {
                IsLocal = e.Entity.IsLocal;
            }
        }

        public bool IsLocal
        {
            // The first read loads the agent profile from the context database under _syncRoot;
            // later reads return the cached value without touching the database.
            get
            {
                if (_isLocal == null)
                {
                    lock (_syncRoot)
                    {
                        if (_isLocal == null)
                        {
                            AgentProfile agentProfile;
                            using (var handler = new ContextDatabaseHandler(Handler))
                            {
                                agentProfile = handler.Profile.LoadAgentProfile();
                            }
                            _isLocal = agentProfile.IsLocal;
                        }
                    }
                }
                return _isLocal.Value;
            }
            // Does nothing when the cached value already matches. Otherwise it reloads the profile
            // and, if the stored value differs, switches the message listener and saves the
            // profile before updating the cache.
            set
            {
                if (!_isLocal.HasValue || _isLocal.Value != value)
                {
                    using (var handler = new ContextDatabaseHandler(Handler))
                    {
                        var agentProfile = handler.Profile.LoadAgentProfile();
                        // Returns without updating the cache: with the cache still null, the next
                        // read loads the same stored value anyway.
                        if (agentProfile.IsLocal == value) return;

                        // Local mode cancels the message listener and remote mode starts it,
                        // matching what Start does for each mode.
                        if (value)
                        {
                            MessagesHandler.MessageClient.ListenerClient.CancelListing();
                        }
                        else
                        {
                            MessagesHandler.MessageClient.ListenerClient.StartListing();
                        }

                        if (agentProfile.IsLocal != value)
                        {
                            agentProfile.IsLocal = value;
                            handler.Profile.SaveAgentProfile(agentProfile);
                        }
                    }
                    // The cache is updated only after the profile has been saved.
                    _isLocal = value;
                }
            }
        }

        
        

        /// <summary>
        /// Records the update settings, then acts on the updater's current step: it fetches update
        /// info and starts a download or check, installs an update that is ready, or logs and warns
        /// for any other step. Exceptions are logged and rethrown to the caller.
        /// </summary>
        public void CheckForUpdate(bool force, bool waitForSilentMode, bool waitForConfigurationClient, bool waitForJobs, UpdateMode mode)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Force: \"{1}\"; WaitForSilentMode: \"{2}\"; WaitForConfigurationClient: \"{3}\"; WaitForJobs: \"{4}\"; Mode: \"{5}\".",
                nameof(CheckForUpdate), force, waitForSilentMode, waitForConfigurationClient, waitForJobs, mode);

            try
            {
                // Setting UpdateSettings also rebuilds the updater's command line with the new
                // mode through OnSetUpdateSettings.
                UpdateSettings = new Update.UpdateSettings(waitForSilentMode, waitForConfigurationClient, waitForJobs, mode);

                var updater = AutomaticUpdater;

                var updaterStep = updater.UpdateStepOn;
                logger.Debug("{0}. UpdaterStep: \"{1}\".", nameof(CheckForUpdate), updaterStep);
                switch (updaterStep)
                {
                    case UpdateStepOn.Nothing:
                    case UpdateStepOn.UpdateAvailable:

                        // Old installer files are cleared before each new check; files newer than
                        // the running version are kept for reuse by the download.
                        CleanupAppUpdateFolder();

                        logger.Debug("{0}. Request update info.", nameof(CheckForUpdate));
                        // The mode is sent as its enum name, for example Stable.
                        var updateInfo = AccountContentService.GetUpdateInfo(mode.ToString());
                        logger.Debug("{0}. UpdateDataInfo: \"{1}\".", nameof(CheckForUpdate), updateInfo);

                        // Nothing is started when no update is offered; the warning message is
                        // only logged.
                        if (!updateInfo.UpdateIsAvailable)
                        {
                            logger.Info("{0}. No update available. WarningMessage: \"{1}\".", nameof(CheckForUpdate), updateInfo.WarningMessage);
                            break;
                        }

                        // A release with a download URL goes through the installer path; without
                        // one, the automatic updater component is asked to check and fetch the
                        // update itself.
                        if (!string.IsNullOrEmpty(updateInfo.ReleaseInfo?.DownloadUrl))
                        {
                            logger.Info("{0}. Use installer to install new app version.", nameof(CheckForUpdate));
                            StartDownloadAndInstallUpdate(force, updateInfo.ReleaseInfo);
                        }
                        else
                        {
                            logger.Info("{0}. Use wyUpdate to install new app version.", nameof(CheckForUpdate));

                            if (force)
                            {
                                logger.Debug("{0}. Force check for update.", nameof(CheckForUpdate));
                                // Passing true starts a check now, whatever the component's own
                                // schedule.
                                updater.ForceCheckForUpdate(true);
                            }
                            else if (updateInfo.UpdateIsAvailable)
                            {
                                logger.Debug("{0}. Update is available. Force check for update. WarningMessage: \"{1}\".", nameof(CheckForUpdate), updateInfo.WarningMessage);
                                updater.ForceCheckForUpdate(true);
                            }
                            else
                            {
                                logger.Debug("{0}. Update is not available. WarningMessage: \"{1}\".", nameof(CheckForUpdate), updateInfo.WarningMessage);
                            }
                        }
                        break;
                    case UpdateStepOn.UpdateReadyToInstall:
                        // A forced install skips CanBeUpdated entirely; in local mode it first
                        // writes a warning to the event log.
                        if (force)
                        {
                            logger.Debug("{0}. Running install now...", nameof(CheckForUpdate));
                            if (IsLocal)
                            {
                                new SystemEventLog(true)
                                    .WriteWarning(
                                        eventId: 2006,
                                        message: Strings.Ws_ForceUpdate,
                                        parameters: null);
                            }
                            // Clearing the flag stops a polling worker started by
                            // UpdaterOnReadyToBeInstalled at its next round, so that worker does
                            // not install a second time.
                            _isCheckingForInstall = false;
                            InstallApplicationNow();
                        }
                        else
                        {
                            // Without force, the install happens only when CanBeUpdated allows it
                            // now; otherwise a later call or the polling worker tries again.
                            var checkResult = CanBeUpdated();
                            logger.Debug("{0}. Check for update status: \"{1}\".", nameof(CheckForUpdate), checkResult);
                            if (checkResult.CanBeUpdated)
                            {
                                // Install now.
                                logger.Debug("{0}. Installing the update...", nameof(CheckForUpdate));
                                _isCheckingForInstall = false;
                                InstallApplicationNow();
                            }
                            else
                            {
                                // Try again later...
                                logger.Debug("{0}. The application cannot be updated now.", nameof(CheckForUpdate));
                            }
                        }
                        break;
                    default:
                        // Any other step, such as a check already under way, gets an event-log
                        // warning carrying the step name.
                        CleanupAppUpdateFolder();

                        logger.Debug("{0}. Skipping the invocation. CurrentUpdateStep: \"{1}\".", nameof(CheckForUpdate), updaterStep);

                        var eventLog = new SystemEventLog(true);
                        eventLog.WriteWarning(
                            eventId: 2005,
                            message:string.Format(Strings.Ws_UpdateStatusWarning2, updaterStep, 2),
                            parameters: null
                            );

                        // Only a forced call interrupts a check in progress: the check is
                        // cancelled and started again.
                        if (force && updaterStep == UpdateStepOn.Checking)
                        {
                            updater.Cancel();
                            logger.Debug("{0}. Force check for update.", nameof(CheckForUpdate));
                            updater.ForceCheckForUpdate(true);
                        }
                        break;
                }
            }
            catch
            {
                // The exception itself is not passed to this log line; it reaches the caller
                // through the rethrow.
                logger.Error("{0}. Failed to check for updates.", nameof(CheckForUpdate));
                throw;
            }
            logger.Debug("{0}. Return.", nameof(CheckForUpdate));
        }

        /// <summary>
        /// Queues a background task that downloads the installer, checks it, optionally waits until
        /// CanBeUpdated allows installing, and starts it; the method returns as soon as the task is
        /// queued. A null releaseData throws at once.
        /// </summary>
        private void StartDownloadAndInstallUpdate(bool force, ReleaseDataInfo releaseData)
        {
            if (releaseData == null) throw new ArgumentNullException(nameof(releaseData));

            var nlog = Log;

            nlog.Debug("{0}. Begin. Force: \"{1}\"; DownloadUrl: \"{2}\".", nameof(StartDownloadAndInstallUpdate), force, releaseData.DownloadUrl);

            // For this application type the stored auto-update setting can veto the installer
            // path; other application types skip this check.
            if (ProductProvider.EnvironmentInfo.ApplicationType == ApplicationType.PrinoraJobAgent && !IsAutoUpdateEnabled())
            {
                nlog.Debug("{0}. Auto update is disabled. Cancelling the update procedure...", nameof(StartDownloadAndInstallUpdate));
                return;
            }

            // Fire and forget: failures inside are logged and written to the event log, never
            // returned to the caller.
            Task.Run(async () =>
            {
                // A zero timeout makes WaitAsync return false at once when another install holds
                // the slot, so overlapping requests are dropped. The return happens before the
                // try, so the finally never releases a slot this task did not take.
                if (!await _semaphore.WaitAsync(0))
                {
                    nlog.Info("{0}. Another update installation is in progress. Exiting...", nameof(StartDownloadAndInstallUpdate));
                    return;
                }

                string filePath = null;
                try
                {
                    // Clears outdated installers before downloading; a newer file left from an
                    // earlier run stays and is reused by DownloadFileAsync.
                    CleanupAppUpdateFolder();

                    filePath = await DownloadFileAsync(releaseData.DownloadUrl);

                    // A file that fails the size or hash check is deleted, and its exception is
                    // thrown so the catch below reports it to the event log.
                    if (!CheckAppUpdateFile(releaseData, filePath, out var exception))
                    {
                        nlog.Error(exception, "{0}. The downloaded update file is incorrect: \"{1}\".", nameof(StartDownloadAndInstallUpdate), filePath);

                        File.Delete(filePath);
                        nlog.Debug("{0}. The update file has deleted: \"{1}\"", nameof(StartDownloadAndInstallUpdate), filePath);

                        if (exception != null) throw exception;

                        return;
                    }

                    // The installer is pointed at the folder of the running assembly.
                    var installDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    // Example: an install folder C:\Apps\Agent gives the arguments /S
                    // /D="C:\Apps\Agent", with the folder quoted so spaces survive.
                    var updateArgs = @"/S /D=""" + installDir + @"""";

                    Process process = null;
                    try
                    {
                        // Without force, CanBeUpdated is polled once a minute. About 7 × 24 × 60 =
                        // 10 080 checks fit before the one-week limit, after which the task gives
                        // up even if that last check allowed installing; the downloaded file stays
                        // in place.
                        if (!force)
                        {
                            var sw = Stopwatch.StartNew();

                            for (;;)
                            {
                                var checkResult = CanBeUpdated();
                                nlog.Info("{0}. Check for update status: \"{1}\". Elapsed: \"{2}\".", nameof(StartDownloadAndInstallUpdate), checkResult, sw.Elapsed);

                                if (sw.Elapsed.TotalDays > 7) // One week.
                                {
                                    nlog.Warn("{0}. The update cannot be installed for a long time. Exiting... CheckResult: \"{1}\".", nameof(StartDownloadAndInstallUpdate), checkResult);
                                    return;
                                }

                                if (checkResult.CanBeUpdated) break;

                                var delay = TimeSpan.FromMinutes(1);
                                nlog.Debug("{0}. The application cannot be updated now. Waiting for {1} before next check...", nameof(StartDownloadAndInstallUpdate), delay);
                                await Task.Delay(delay); // Delay and try again...
                            }
                        }

                        nlog.Info("{0}. Starting the update installer process. FilePath: \"{1}\"; Args: \"{2}\".", nameof(StartDownloadAndInstallUpdate), filePath, updateArgs);
                        // The installer is started and not waited on; disposing the Process object
                        // below only frees its handle and leaves the installer running.
                        process = Process.Start(filePath, updateArgs);

                        if (process == null)
                        {
                            nlog.Error("{0}. The update installer process is not started.", nameof(StartDownloadAndInstallUpdate));
                        }
                        else
                        {
                            nlog.Info("{0}. The update installer process is started. ProcessId: \"{1}\".", nameof(StartDownloadAndInstallUpdate), process.Id);
                        }
                    }
                    finally
                    {
                        process?.Dispose();
                    }
                }
                catch (Exception exception)
                {
                    nlog.Error(exception, "{0}. Failed to download and install update.", nameof(StartDownloadAndInstallUpdate));

                    // Shown on the dashboard, with the message and stack trace of the failure.
                    new SystemEventLog(true)
                    {
                        IsVisibleOnDashboard = true
                    }
                        .WriteError(
                            eventId: 2005,
                            message: "Failed to download and install update." + Environment.NewLine + exception.Message,
                            stackTrace: exception.StackTrace,
                            parameters: null
                            );

                    // A file left by a failed step is removed; errors while deleting it are only
                    // logged.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        try
                        {
                            if (File.Exists(filePath))
                            {
                                nlog.Debug("{0}. Deleting the incomplete file \"{1}\".", nameof(StartDownloadAndInstallUpdate), filePath);
                                File.Delete(filePath);
                                nlog.Debug("{0}. The incomplete file \"{1}\" is deleted.", nameof(StartDownloadAndInstallUpdate), filePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            nlog.Error(ex, "{0}. Failed to delete the incomplete file \"{1}\".", nameof(StartDownloadAndInstallUpdate), filePath);
                        }
                    }
                }
                finally
                {
                    // Releases the slot taken above, including after the one-week give-up and
                    // after failures.
                    _semaphore.Release();
                }
            });

            nlog.Debug("{0}. Return.", nameof(StartDownloadAndInstallUpdate));
        }

        /// <summary>
        /// Compares the downloaded file with the release's declared size and SHA-256. Null
        /// arguments and a missing file throw instead of returning false; a mismatch returns false
        /// with an InvalidOperationException in exception.
        /// </summary>
        private bool CheckAppUpdateFile(ReleaseDataInfo releaseData, string updateFilePath, out Exception exception)
        {
            var logger = Log;

            if (releaseData == null) throw new ArgumentNullException(nameof(releaseData));
            if (updateFilePath == null) throw new ArgumentNullException(nameof(updateFilePath));

            var updateFile = new FileInfo(updateFilePath);
            if (!updateFile.Exists) throw new FileNotFoundException("Update file not found: \"" + updateFilePath + "\".", updateFilePath);

            logger.Trace("{0}. releaseData.Length: \"{1}\"; updateFile.Length: \"{2}\".", nameof(CheckAppUpdateFile), releaseData.Size, updateFile.Length);
            // Example: a declared Size of 5 000 000 against a file of 4 999 000 bytes fails here;
            // a Size of 0 or less skips the length check.
            if (releaseData.Size > 0 && releaseData.Size != updateFile.Length)
            {
                exception = new InvalidOperationException($@"The app update file length is incorrect. Actual value: ""{updateFile.Length}"". Expected value: ""{releaseData.Size}"".");
                return false;
            }

            // The hash check runs only when the release carries a hash; a null or empty array
            // skips it.
            if (releaseData.SHA256 != null && releaseData.SHA256.Length > 0)
            {
                byte[] updateFileHash;
                using (var sha256Provider = SHA256.Create())
                using (var updateFileStream = updateFile.OpenRead())
                {
                    updateFileHash = sha256Provider.ComputeHash(updateFileStream);
                }

                // The hex strings are built only when trace logging is on, sparing two conversions
                // otherwise.
                if (logger.IsTraceEnabled) logger.Trace("{0}. releaseData.SHA256: \"{1}\"; updateFile.SHA256: \"{2}\".", nameof(CheckAppUpdateFile),
                    BitConverter.ToString(releaseData.SHA256).Replace("-", string.Empty).ToLowerInvariant(),
                    BitConverter.ToString(updateFileHash).Replace("-", string.Empty).ToLowerInvariant()
                );

                // SequenceEqual compares the two hashes byte by byte, so the arrays must match in
                // both length and content.
                if (!releaseData.SHA256.SequenceEqual(updateFileHash))
                {
                    exception = new InvalidOperationException("The app update file hash is incorrect.");
                    return false;
                }
            }

            exception = null;
            return true;
        }

        /// <summary>
        /// Deletes installer files in the update folder whose file version is missing or not newer
        /// than the running service, then removes the folder if it is left empty. All errors are
        /// logged and swallowed, so an update check is never stopped by a cleanup failure.
        /// </summary>
        private void CleanupAppUpdateFolder()
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(CleanupAppUpdateFolder));

            try
            {
                var updateFolder = new DirectoryInfo(GetAppUpdateFolderPath());
                if (updateFolder.Exists)
                {
                    // Get service version.
                    var serviceVersion = ConfigService.GetStaticProductVersion().ToVersion();
                    logger.Debug("{0}. Cleanup update files for the service version: \"{1}\".", nameof(CleanupAppUpdateFolder), serviceVersion);

                    // Only .exe files at the top level are examined; ToArray takes the list first,
                    // so deleting files does not disturb the enumeration.
                    var update_files = updateFolder.EnumerateFiles("*.exe", SearchOption.TopDirectoryOnly).ToArray();
                    foreach (var file in update_files)
                    {
                        try
                        {
                            var fileVersionInfo = FileVersionInfo.GetVersionInfo(file.FullName);
                            var fileVersion = fileVersionInfo.FileVersion == null ? null : new Version(fileVersionInfo.FileVersion);
                            if (fileVersion == null || fileVersion <= serviceVersion)
                            {
                                logger.Debug("{0}. Deleting the file from the app update folder: \"{1}\". FileVersion: \"{2}\".", nameof(CleanupAppUpdateFolder), file.FullName, fileVersion);
                                file.Delete();
                            }
                            else
                            {
                                logger.Debug("{0}. Skipping the file in the app update folder: \"{1}\". FileVersion: \"{2}\".", nameof(CleanupAppUpdateFolder), file.FullName, fileVersion);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "{0}. Failed to delete an item from the app update folder: \"{1}\".", nameof(CleanupAppUpdateFolder), file.FullName);
                        }
                    }

                    // The folder goes only when nothing at all is left in it, including subfolders
                    // or non-.exe files.
                    if (!updateFolder.EnumerateFileSystemInfos().Any())
                    {
                        try
                        {
                            logger.Debug("{0}. Deleting the app update folder: \"{1}\".", nameof(CleanupAppUpdateFolder), updateFolder.FullName);
                            updateFolder.Delete(true);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "{0}. Failed to delete the app update folder: \"{1}\".", nameof(CleanupAppUpdateFolder), updateFolder.FullName);
                        }
                    }
                }
                else
                {
                    logger.Debug("{0}. The app update folder does not exist: \"{1}\".", nameof(CleanupAppUpdateFolder), updateFolder.FullName);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "{0}. Failed to cleanup app update folder.", nameof(CleanupAppUpdateFolder));
            }

            logger.Debug("{0}. Return.", nameof(CleanupAppUpdateFolder));
        }

        /// <summary>
        /// Downloads url into the update folder and returns the local path. If a file of that name
        /// already exists it is returned as is, and CheckAppUpdateFile checks it afterwards. On any
        /// failure the file at the target path is deleted and the exception rethrown.
        /// </summary>
        private async Task<string> DownloadFileAsync(string url, CancellationToken cancellationToken = default)
        {
            var nlog = Log;

            nlog.Debug("{0}. Begin. Url: \"{1}\".", nameof(DownloadFileAsync), url);

            string filePath = null;
            try
            {
                var downloadsFolder = GetAppUpdateFolderPath();
                if (Directory.Exists(downloadsFolder))
                {
                    nlog.Debug("{0}. The download folder is already exists: \"{1}\".", nameof(DownloadFileAsync), downloadsFolder);
                }
                else
                {
                    nlog.Debug("{0}. Creating the downloads folder: \"{1}\".", nameof(DownloadFileAsync), downloadsFolder);
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(downloadsFolder);
                }

                // Example: a URL ending in /files/setup.exe keeps setup.exe; one ending in /latest
                // has no .exe extension, so a fixed name chosen by application type is used, and
                // any other application type throws.
                var fileName = Path.GetFileName(url);

                if (string.IsNullOrEmpty(fileName) || !".exe".Equals(Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
                {
                    filePath = Path.Combine(downloadsFolder, ProductProvider.EnvironmentInfo.ApplicationType switch
                    {
                        ApplicationType.PrinoraJobAgent => "PRINORA-Update.exe",
                        ApplicationType.DorneDexJobAgent => "DorneDex-Update.exe",
                        _ => throw new InvalidOperationException("Unknown application type.")
                    });
                }
                else
                {
                    filePath = Path.Combine(downloadsFolder, fileName);
                }

                // Гарантированное ожидание + убийство только "стабильных" процессов.
                var result = await ProcessGuard.WaitAndKillIfUnchangedAsync(
                    exePath: filePath,
                    watchDuration: TimeSpan.FromMinutes(15),
                    pollInterval: TimeSpan.FromSeconds(30),
                    gracefulWaitTimeout: TimeSpan.FromSeconds(10),
                    cancellationToken
                );

                // Of the guard's results, only FailedToKill stops the download by throwing; the
                // others are logged and the download goes on.
                switch (result)
                {
                    case KillAfterStableResult.ProcessNotRunningInitially:
                        nlog.Debug("{0}. The process is not running initially: \"{1}\".", nameof(DownloadFileAsync), filePath);
                        break;
                    case KillAfterStableResult.ProcessChangedOrExited:
                        nlog.Debug("{0}. The process is changed or exited during watching: \"{1}\".", nameof(DownloadFileAsync), filePath);
                        break;
                    case KillAfterStableResult.Killed:
                        nlog.Debug("{0}. The process is killed: \"{1}\".", nameof(DownloadFileAsync), filePath);
                        break;
                    case KillAfterStableResult.FailedToKill:
                        nlog.Error("{0}. Failed to kill the process: \"{1}\".", nameof(DownloadFileAsync), filePath);
                        throw new InvalidOperationException(@"Failed to kill the process: """ + filePath + @""".");
                    default:
                        nlog.Warn("{0}. Unknown result of process guarding: \"{1}\". Process: \"{2}\".", nameof(DownloadFileAsync), result, filePath);
                        break;
                }

                // ResponseHeadersRead lets the body be streamed in chunks instead of buffered
                // whole in memory.
                using var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                using var httpClient = new HttpClient();
                using var response = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

                response.EnsureSuccessStatusCode();

                // The length is required because the progress percentage below divides by it.
                if (!response.Content.Headers.ContentLength.HasValue)
                    throw new InvalidOperationException("The content length is not specified.");

                var totalBytes = response.Content.Headers.ContentLength.Value;

                using var responseStream = await response.Content.ReadAsStreamAsync();

                // The response is already open at this point, but a file that already exists is
                // not overwritten; its bytes are whatever an earlier run left there.
                if (File.Exists(filePath))
                {
                    nlog.Debug("{0}. The file is already downloaded: \"{1}\".", nameof(DownloadFileAsync), filePath);
                }
                else
                {
                    const int bufferSize = 131072; // 128 KB

                    // FileMode.Create truncates any file of the same name; FileShare.Read lets
                    // others read it while it is being written.
                    using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read, bufferSize);

                    long totalBytesRead = 0;
                    var buffer = new byte[bufferSize];
                    var percent = 0;

                    nlog.Trace("{0}. Downloading the update from \"{1}\" to \"{2}\".", nameof(DownloadFileAsync), url, filePath);

                    int bytesRead;
                    while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;

                        // Example: with totalBytes 10 000 000, after 2 500 000 bytes the value is
                        // 250 000 000 / 10 000 000 = 25; it is logged once when it first reaches
                        // 25 and again only at 26.
                        var currentPercent = (int)((totalBytesRead * 100) / totalBytes);
                        if (percent != currentPercent)
                        {
                            percent = currentPercent;
                            nlog.Trace("{0}. Downloading the update {1}: {2}% of {3} bytes.", nameof(DownloadFileAsync), Path.GetFileName(filePath), percent, totalBytes);
                        }
                    }

                    nlog.Info("{0}. The update is downloaded to \"{1}\". TotalBytes: \"{2}\".", nameof(DownloadFileAsync), filePath, totalBytesRead);
                }
            }
            catch
            {
                // This also runs when the guard or the request fails, so a file kept from an
                // earlier run at this path is deleted as well.
                nlog.Error("{0}. Failed to download the file from \"{1}\".", nameof(DownloadFileAsync), url);
                if (filePath != null)
                {
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            nlog.Debug("{0}. Deleting the incomplete file \"{1}\".", nameof(DownloadFileAsync), filePath);
                            File.Delete(filePath);
                            nlog.Debug("{0}. The incomplete file \"{1}\" is deleted.", nameof(DownloadFileAsync), filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex, "{0}. Failed to delete the incomplete file \"{1}\".", nameof(DownloadFileAsync), filePath);
                    }
                }
                throw;
            }

            nlog.Debug("{0}. Return: \"{1}\".", nameof(DownloadFileAsync), filePath);
            return filePath;
        }

        /// <summary>
        /// The update folder is Updates under the settings path; the cleanup and the download both
        /// use it.
        /// </summary>
        private string GetAppUpdateFolderPath()
        {
            var environmentInfo = ProductProvider.EnvironmentInfo;
            return Path.Combine(environmentInfo.GetSettingsPath(), "Updates");
        }

        /// <summary>
        /// When null, reading builds the defaults: wait for silent mode, configuration client and
        /// jobs, in Stable mode. Both the lazy build and the private setter call
        /// OnSetUpdateSettings, so the updater's command line always follows the current settings.
        /// </summary>
        public Update.UpdateSettings UpdateSettings
        {
            get
            {
                if (_updateSettings == null)
                {
                    lock (_syncRoot)
                    {
                        if (_updateSettings == null)
                        {
                            _updateSettings = new Update.UpdateSettings(true, true, true, UpdateMode.Stable);
                            OnSetUpdateSettings();
                        }
                    }
                }
                return _updateSettings;
            }
            private set
            {
                _updateSettings = value;
                OnSetUpdateSettings();
            }
        }

        /// <summary>
        /// Passes the update token to the automatic updater as command-line URL arguments. In local
        /// mode the token is built from the agent guid, the mode and the license's stable-only
        /// flag, which defaults to true; otherwise from the agent key, the product's update folder
        /// and the mode. A null settings value changes nothing.
        /// </summary>
        private void OnSetUpdateSettings()
        {
            var logger = Log;

            logger.Debug("{0}. Begin.", nameof(OnSetUpdateSettings));
            var updateSettings = _updateSettings;
            if (updateSettings != null)
            {
                // Reading AutomaticUpdater here may build and initialize the updater; its getter
                // never touches UpdateSettings, so there is no recursion.
                var updater = AutomaticUpdater;

                var mode = updateSettings.Mode.ToString();

                var isLocal = IsLocal;

                var urlArgs = isLocal
                    ? UpdateRequestHelper.GetPrinoraUpdateToken(AgentIdentificator.AgentGuid, mode, ServiceStates.PrinoraLicenseStateManager.StateObject.OnlyStableVersion ?? true)
                    : UpdateRequestHelper.GetDorneDexUpdateToken(AgentIdentificator.AgentKey, ProductProvider.ProductInfo.SoftwareUpdateFolder, mode)
                    ;

                // Example: a token abc gives the command line -urlargs="abc".
                updater.wyUpdateCommandline = "-urlargs=\"" + urlArgs + @"""";

                logger.Debug("{0}. IsLocal: \"{1}\".", nameof(OnSetUpdateSettings), isLocal);
            }
            logger.Debug("{0}. Return.", nameof(OnSetUpdateSettings));
        }

        /// <summary>
        /// Built once under _syncRoot with the product's update GUID and the service name, so
        /// Service must be set by then. Every event handler is attached before Initialize and
        /// AppLoaded run, and the field is published only afterwards, so no other thread sees a
        /// half-initialized updater.
        /// </summary>
        internal AutomaticUpdaterBackend AutomaticUpdater
        {
            get
            {
                if (_automaticUpdater == null)
                {
                    lock (_syncRoot)
                    {
                        if (_automaticUpdater == null)
                        {
                            var updater = new AutomaticUpdaterBackend()
                            {
                                GUID = ProductProvider.ProductInfo.SoftwareUpdateGuid,
                                UpdateType = UpdateType.Automatic,
                                ServiceName = Service.ServiceName,
                            };

                            updater.BeforeChecking += UpdaterOnBeforeChecking;
                            updater.CheckingFailed += UpdaterOnCheckingFailed;
                            updater.CloseAppNow += UpdaterOnCloseAppNow;
                            updater.ClosingAborted += UpdaterOnClosingAborted;
                            updater.ReadyToBeInstalled += UpdaterOnReadyToBeInstalled;
                            updater.UpdateAvailable += UpdaterOnUpdateAvailable;
                            updater.BeforeInstalling += UpdaterOnBeforeInstalling;
                            updater.Cancelled += UpdaterOnCancelled;
                            updater.ExtractingFailed += UpdaterOnExtractingFailed;
                            updater.ProgressChanged += UpdaterOnProgressChanged;
                            updater.BeforeDownloading += UpdaterOnBeforeDownloading;
                            updater.BeforeExtracting += UpdaterOnBeforeExtracting;
                            updater.DownloadingFailed += UpdaterOnDownloadingFailed;
                            updater.UpdateSuccessful += UpdaterOnUpdateSuccessful;
                            updater.UpToDate += UpdaterOnUpToDate;
                            updater.UpdateFailed += UpdaterOnUpdateFailed;
                            updater.UpdateStepMismatch += UpdaterOnUpdateStepMismatch;

                            updater.Initialize();
                            updater.AppLoaded();

                            _automaticUpdater = updater;
                        }
                    }
                }

                return _automaticUpdater;
            }
        }

        /// <summary>
        /// This handler and the other log-only updater handlers below record the updater's progress
        /// in the debug log and change no state.
        /// </summary>
        private void UpdaterOnUpToDate(object sender, SuccessArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Version: \"{1}\".", nameof(UpdaterOnUpToDate), e.Version);
            logger.Debug("{0}. Return.", nameof(UpdaterOnUpToDate));
        }

        private void UpdaterOnUpdateStepMismatch(object sender, EventArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(UpdaterOnUpdateStepMismatch));
            logger.Debug("{0}. Return.", nameof(UpdaterOnUpdateStepMismatch));
        }

        private void UpdaterOnUpdateAvailable(object sender, EventArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(UpdaterOnUpdateAvailable));
            logger.Debug("{0}. Return.", nameof(UpdaterOnUpdateAvailable));
        }

        /// <summary>
        /// Progress reports are ignored.
        /// </summary>
        private void UpdaterOnProgressChanged(object sender, int progress)
        {
        }

        private void UpdaterOnClosingAborted(object sender, EventArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(UpdaterOnClosingAborted));
            logger.Debug("{0}. Return.", nameof(UpdaterOnClosingAborted));
        }

        /// <summary>
        /// Saves the running version, kills the configuration client and job CLI processes found by
        /// name, and then stops the Windows service even if saving or killing failed.
        /// </summary>
        private void UpdaterOnCloseAppNow(object sender, EventArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(UpdaterOnCloseAppNow));

            try
            {
                var serviceVersion = ConfigService.GetStaticProductVersion().ToVersion();
                using (var context = new RoutinesDatabaseHandler(Handler))
                {
                    // Stores the current service version as a temporary string under key 1 in the
                    // routines database.
                    context.SaveTempString(1, serviceVersion.ToString());
                }

                // Matches processes by exact process name; a process that cannot be killed is
                // logged and skipped.
                var processes = Process.GetProcesses().Where(x => x.ProcessName == "DorneDex.ClientConfig" || x.ProcessName == "DorneDex.Job.Cli").ToArray();
                foreach (var process in processes)
                {
                    try
                    {
                        logger.Debug("{0}. Killing the process... ProcessName: \"{1}\"; Id: \"{2}\".", nameof(UpdaterOnCloseAppNow), process.ProcessName, process.Id);
                        process.Kill();
                        logger.Debug("{0}. The process has been killed. ProcessName: \"{1}\"; Id: \"{2}\".", nameof(UpdaterOnCloseAppNow), process.ProcessName, process.Id);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "{0}. Can't kill the process.", nameof(UpdaterOnCloseAppNow));
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, nameof(UpdaterOnCloseAppNow));
            }

            logger.Info("{0}. Stopping the windows service...", nameof(UpdaterOnCloseAppNow));
            Service.Stop();

            logger.Debug("{0}. Return.", nameof(UpdaterOnCloseAppNow));
        }

        private void UpdaterOnCancelled(object sender, EventArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(UpdaterOnCancelled));
            logger.Debug("{0}. Return.", nameof(UpdaterOnCancelled));
        }

        private void UpdaterOnBeforeExtracting(object sender, BeforeArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(UpdaterOnBeforeExtracting));
            logger.Debug("{0}. Return.", nameof(UpdaterOnBeforeExtracting));
        }

        /// <summary>
        /// A profile with no stored value counts as auto-update enabled.
        /// </summary>
        private bool IsAutoUpdateEnabled()
        {
            using (var handler = new ContextDatabaseHandler(Handler))
            {
                var agentProfile = handler.Profile.LoadAgentProfile();
                return agentProfile.IsAutoUpdateEnabled ?? true;
            }
        }

        /// <summary>
        /// Cancels the updater's check when auto-update is disabled; if reading the profile fails,
        /// the error is logged and the check goes ahead.
        /// </summary>
        private void UpdaterOnBeforeChecking(object sender, BeforeArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Args: \"{1}\".", nameof(UpdaterOnBeforeChecking), e);

            try
            {
                var isAutoUpdateEnabled = IsAutoUpdateEnabled();
                logger.Debug("{0}. IsAutoUpdateEnabled: \"{1}\".", nameof(UpdaterOnBeforeChecking), isAutoUpdateEnabled);
                if (!isAutoUpdateEnabled)
                {
                    logger.Debug("{0}. Cancelling the update procedure...", nameof(UpdaterOnBeforeChecking));
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(UpdaterOnBeforeChecking));
            }

            logger.Debug("{0}. Return.", nameof(UpdaterOnBeforeChecking));
        }

        /// <summary>
        /// Writes the updater's failure title and message to the event log; an error while writing
        /// is only logged.
        /// </summary>
        private void UpdaterOnCheckingFailed(object sender, FailArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Bgin. ErrorTitle: \"{1}\"; ErrorMessage: \"{2}\".", nameof(UpdaterOnCheckingFailed), e.ErrorTitle, e.ErrorMessage);
            try
            {
                var systemEventLog = new SystemEventLog(true);
                systemEventLog.WriteError(
                    eventId: 1,
                    message: e.ErrorTitle + ": " + e.ErrorMessage,
                    stackTrace: null,
                    parameters: null
                    );
            }
            catch(Exception ex)
            {
                logger.Error(ex, nameof(UpdaterOnCheckingFailed));
            }
            logger.Debug("{0}. Return.", nameof(UpdaterOnCheckingFailed));
        }

        /// <summary>
        /// In local mode, with a desktop client open, the client is asked through CanUpdate instead
        /// of installing at once; otherwise the updater installs now.
        /// </summary>
        private void InstallApplicationNow()
        {
            if (IsLocal && DesktopCallback != null && DesktopCallback.ExistOpenedClient())
            {
                DesktopCallback.CanUpdate();
            }
            else
            {
                AutomaticUpdater.InstallNow();
            }
        }

        /// <summary>
        /// Announces in the event log that an update is ready. If the updater is still in the ready
        /// step, it installs at once when CanBeUpdated allows, otherwise it starts a background
        /// worker that polls for up to 12 hours, nudging processes to close where the settings
        /// allow, and then either installs or cancels. Exceptions are logged and rethrown.
        /// </summary>
        private void UpdaterOnReadyToBeInstalled(object sender, EventArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(UpdaterOnReadyToBeInstalled));

            try
            {
                // This event log object is also used by the polling worker below for its warnings;
                // it is separate from the NLog logger.
                var log = new SystemEventLog(true);
                log.WriteInformation(
                    eventId: 2002,
                    message: Strings.Ws_UpdateReadyToInstallMessage,
                    parameters: null);

                // The sender is taken to be the updater that raised the event, and the worker
                // reads its step on every round.
                var updater = sender as AutomaticUpdaterBackend;

                var updaterStep = updater.UpdateStepOn;

                logger.Debug("{0}. UpdateStepOn: \"{1}\".", nameof(UpdaterOnReadyToBeInstalled), updaterStep);

                if (updaterStep == UpdateStepOn.UpdateReadyToInstall)
                {
                    var checkResult = CanBeUpdated();
                    logger.Debug("{0}. Check for update status: \"{1}\".", nameof(CheckForUpdate), checkResult);
                    if (checkResult.CanBeUpdated)
                    {
                        // Install now.
                        logger.Debug("{0}. Running install now...", nameof(UpdaterOnReadyToBeInstalled));
                        InstallApplicationNow();
                    }
                    else
                    {
                        // Wait and cancel updating.
                        var checkingBackgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true };

                        // Worked example: 12 × 24 = 288 rounds with a 2 min 30 s sleep each gives
                        // 288 × 150 s = 43 200 s, which is 12 hours; a round that throws still
                        // counts and still sleeps.
                        checkingBackgroundWorker.DoWork += (o, args) =>
                        {
                            // CheckForUpdate clears this flag to end the worker early; the
                            // Disposed handler clears it when the worker is done.
                            _isCheckingForInstall = true;
                            // Stays false unless a round allows the install, so running out of
                            // rounds leads to cancelling the update.
                            args.Result = false;

                            var delay = new TimeSpan(hours: 0, minutes: 2, seconds: 30);
                            var lastMessage = string.Empty;

                            // Check application can be updated for next 12 hours.
                            for (var retryId = 0; retryId < 12 * 24; retryId++)
                            {
                                try
                                {
                                    logger.Debug("{0}. Checking if the software can be updated. Attempt: \"{1}\".", nameof(UpdaterOnReadyToBeInstalled), retryId);

                                    var checkResult2 = CanBeUpdated();
                                    logger.Debug("{0}. Check for update status: \"{1}\".", nameof(CheckForUpdate), checkResult2);
                                    if (checkResult2.CanBeUpdated)
                                    {
                                        args.Result = true;
                                        break;
                                    }
                                    else
                                    {
                                        // Stops polling once another path has taken over the
                                        // install or the updater has left the ready step.
                                        if (!_isCheckingForInstall || updater.UpdateStepOn != UpdateStepOn.UpdateReadyToInstall)
                                        {
                                            logger.Debug("{0}. Break checking if the software can be updated. IsCheckingForInstall: \"{1}\"; UpdaterStep: \"{2}\".",
                                                nameof(UpdaterOnReadyToBeInstalled), _isCheckingForInstall, updater.UpdateStepOn);
                                            args.Result = false;
                                            break;
                                        }

                                        // The settings captured by the check win; without them the
                                        // current UpdateSettings are used.
                                        var settings = checkResult2.UpdateSettings ?? UpdateSettings;

                                        // When the settings do not wait for jobs, running CLI
                                        // processes are asked to close with the SoftwareUpdate
                                        // code, and later rounds see them gone.
                                        if (!settings.WaitForJobs && checkResult2.IsAnyJobRunning)
                                        {
                                            PostCloseToProcesses(ProcessType.CliProcess, ProcessCloseCode.SoftwareUpdate);
                                        }

                                        // Likewise, open configuration clients are asked to close
                                        // when the settings do not wait for them.
                                        if (!settings.WaitForConfigurationClient && checkResult2.IsAgentUiConfigRunning)
                                        {
                                            PostCloseToProcesses(ProcessType.ConfigProcess, settings.WaitForConfigurationClient ? ProcessCloseCode.SoftwareUpdate : ProcessCloseCode.SoftwareUpdate);
                                        }

                                        // Without waiting for silent mode, the install goes ahead
                                        // as soon as no job and no configuration client is
                                        // running, even in intensive mode or with a backup due
                                        // soon.
                                        if (!settings.WaitForSilentMode && !checkResult2.IsAnyJobRunning && !checkResult2.IsAgentUiConfigRunning)
                                        {
                                            args.Result = true;
                                            break;
                                        }

                                        // Lists each reason that applies, separated by commas, for
                                        // the event-log warning.
                                        var msg = new StringBuilder();
                                        msg
                                            .AddIf(checkResult2.IsAnyJobRunning, Strings.Ws_UpdateNotPossibleReason_RunningJob, ", ")
                                            .AddIf(checkResult2.IsAgentUiConfigRunning, Strings.Ws_UpdateNotPossibleReason_RunningClientConfig, ", ")
                                            .AddIf(checkResult2.IsInIntensiveMode, Strings.Ws_UpdateNotPossibleReason_IntensiveMode, ", ")
                                            .AddIf(checkResult2.IsNearJobScheduled, Strings.Ws_UpdateNotPossibleReason_ScheduledJobSoon, ", ")
                                            ;

                                        var message = string.Format(Strings.Ws_UpdateNotPossibleMessage1, msg);
                                        logger.Debug("{0}. Message: \"{1}\".", nameof(UpdaterOnReadyToBeInstalled), message);
                                        // The warning is written only when its text changes, so a
                                        // steady reason is not repeated every 2.5 minutes.
                                        if (message != lastMessage)
                                        {
                                            log.WriteWarning(
                                                eventId: 2005,
                                                message: message,
                                                parameters: null);
                                            lastMessage = message;
                                        }
                                        Thread.Sleep(delay);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // Errors are logged every round but written to the event log
                                    // only when the message text changes.
                                    logger.Error(exception, "{0}. Checking the exception...", nameof(UpdaterOnReadyToBeInstalled));
                                    var message = exception.GetFullMessage();
                                    if (message != lastMessage)
                                    {
                                        exception.WriteErrorToEventLog(
                                            eventId: 1,
                                            text: Strings.Ws_ClientUpdateError,
                                            exceptionInfo: new ExceptionInfo("APP", 8005, 8));
                                        lastMessage = message;
                                    }
                                    Thread.Sleep(delay);
                                }
                            }
                        };

                        // Installs when a round allowed it; otherwise cancels the updater and
                        // clears UpdateSettings so the next read builds the defaults again.
                        checkingBackgroundWorker.RunWorkerCompleted += (o, args) =>
                        {
                            var canBeUpdated = (bool)args.Result;
                            logger.Debug("{0} Checking completed: \"{1}\".", nameof(UpdaterOnReadyToBeInstalled), canBeUpdated);
                            if (canBeUpdated)
                            {
                                logger.Debug("{0}. Running install now...", nameof(UpdaterOnReadyToBeInstalled));
                                InstallApplicationNow();
                            }
                            else
                            {
                                logger.Debug("{0}. Cancelling the update.", nameof(UpdaterOnReadyToBeInstalled));
                                updater.Cancel();
                                UpdateSettings = null;
                            }

                            checkingBackgroundWorker.Dispose();
                        };

                        // Disposal comes at the end of the completed handler, so the flag drops
                        // only after installing or cancelling.
                        checkingBackgroundWorker.Disposed += (o, args) =>
                        {
                            _isCheckingForInstall = false;
                        };

                        checkingBackgroundWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    // Any other step is reported as a warning that carries the step name.
                    log.WriteWarning(
                        eventId: 2005,
                        message: string.Format(Strings.Ws_UpdateStatusWarning2, updaterStep, 3),
                        parameters: null);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(UpdaterOnReadyToBeInstalled));
                throw;
            }
            Log.Debug("{0}. Return.", nameof(UpdaterOnReadyToBeInstalled));
        }

        /// <summary>
        /// Asks each tracked process of the given type to close through its channel with the given
        /// code. The process list is copied first, and a failure on one process is logged without
        /// stopping the others.
        /// </summary>
        private static void PostCloseToProcesses(ProcessType processType, ProcessCloseCode code)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Process type: \"{1}\"; Code: \"{2}\".", nameof(PostCloseToProcesses), processType, code);
            try
            {
                var processes = Tortevik.Net.DorneDex.Service.Context.ServiceProcess.Processes.Where(x => x.Value.ProcessType == processType).ToArray();
                foreach (var kvp in processes)
                {
                    try
                    {
                        kvp.Value.Channel.Close(code);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "{0}. Failed to close a process.", nameof(PostCloseToProcesses));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, nameof(PostCloseToProcesses));
            }
            logger.Debug("{0}. Return.", nameof(PostCloseToProcesses));
        }

        /// <summary>
        /// Writes an information event before the updater downloads.
        /// </summary>
        private void UpdaterOnBeforeDownloading(object sender, BeforeArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Args: \"{1}\".", nameof(UpdaterOnBeforeDownloading), e);

            new SystemEventLog(true).WriteInformation(
                eventId: 2001,
                message: Strings.Ws_UpdateDownloadingMessage,
                parameters: null
                );

            logger.Debug("{0}. Return.", nameof(UpdaterOnBeforeDownloading));
        }

        /// <summary>
        /// Writes the failure to the event log and clears UpdateSettings, so the next check starts
        /// from the default settings.
        /// </summary>
        private void UpdaterOnDownloadingFailed(object sender, FailArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. ErrorTitle: \"{1}\"; ErrorMessage: \"{2}\".", nameof(UpdaterOnDownloadingFailed), e.ErrorTitle, e.ErrorMessage);
            var systemEventLog = new SystemEventLog(true);
            systemEventLog.WriteError(
                eventId: 1,
                message:e.ErrorTitle + ": " + e.ErrorMessage,
                stackTrace: null,
                parameters: null
                );
            UpdateSettings = null;
            logger.Debug("{0}. Return.", nameof(UpdaterOnDownloadingFailed));
        }

        /// <summary>
        /// Writes an information event before the updater installs.
        /// </summary>
        private void UpdaterOnBeforeInstalling(object sender, BeforeArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Args: \"{1}\".", nameof(UpdaterOnBeforeInstalling), e);

            new SystemEventLog(true).WriteInformation(
                eventId: 2003,
                message: Strings.Ws_UpdateInstallingMessage,
                parameters: null
                );

            logger.Debug("{0}. Return.", nameof(UpdaterOnBeforeInstalling));
        }

        /// <summary>
        /// Handled like a failed download: an error event, then UpdateSettings cleared.
        /// </summary>
        private void UpdaterOnExtractingFailed(object sender, FailArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. ErrorTitle: \"{1}\"; ErrorMessage: \"{2}\".", nameof(UpdaterOnExtractingFailed), e.ErrorTitle, e.ErrorMessage);
            var systemEventLog = new SystemEventLog(true);
            systemEventLog.WriteError(
                eventId: 1,
                message: e.ErrorTitle + ": " + e.ErrorMessage,
                stackTrace: null,
                parameters: null
                );
            UpdateSettings = null;
            logger.Debug("{0}. Return.", nameof(UpdaterOnExtractingFailed));
        }

        /// <summary>
        /// Writes the new version to the event log and clears UpdateSettings.
        /// </summary>
        private void UpdaterOnUpdateSuccessful(object sender, SuccessArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. Version: \"{1}\".", nameof(UpdaterOnUpdateSuccessful), e.Version);

            new SystemEventLog(true).WriteInformation(
                eventId: 2004,
                message: string.Format(Strings.Ws_UpdateSuccessfulMessage, e.Version),
                parameters: null
                );

            UpdateSettings = null;
            logger.Debug("{0}. Return.", nameof(UpdaterOnUpdateSuccessful));
        }

        /// <summary>
        /// Writes the failure to the event log; unlike the download and extraction failures,
        /// UpdateSettings is kept.
        /// </summary>
        private void UpdaterOnUpdateFailed(object sender, FailArgs e)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. ErrorTitle: \"{1}\"; ErrorMessage: \"{2}\".", nameof(UpdaterOnUpdateFailed), e.ErrorTitle, e.ErrorMessage);
            var systemEventLog = new SystemEventLog(true);
            systemEventLog.WriteError(
                eventId: 1,
                message:e.ErrorTitle + ": " + e.ErrorMessage,
                stackTrace: null,
                parameters: null
                );
            logger.Debug("{0}. Return.", nameof(UpdaterOnUpdateFailed));
        }

        /// <summary>
        /// The mode text is parsed case-insensitively; a text that is not an UpdateMode name makes
        /// Enum.Parse throw. Checks raised by the handler always wait for silent mode, the
        /// configuration client and jobs.
        /// </summary>
        private void HandlerOnCheckForUpdate(object sender, CheckForUpdateEventArgs e)
        {
            var mode = (UpdateMode)Enum.Parse(typeof(UpdateMode), e.Mode, ignoreCase: true);
            CheckForUpdate(e.WithForce, waitForSilentMode: true, waitForConfigurationClient: true, waitForJobs: true, mode: mode);
        }

        /// <summary>
        /// Gathers why an update might have to wait: intensive listening mode, open configuration
        /// clients, running CLI jobs, and backups scheduled soon. Errors are caught: the result is
        /// marked unsuccessful with the exception attached and keeps any flags already set.
        /// </summary>
        private CheckCanUpdateResult CanBeUpdated()
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(CanBeUpdated));

            var updateSettings = UpdateSettings;
            var result = new CheckCanUpdateResult() {UpdateSettings = updateSettings};

            try
            {
                // Reading MessagesHandler here builds it if it was not built yet.
                result.IsInIntensiveMode = MessagesHandler.MessageClient.ListenerClient.IsIntensiveMode;
                result.IsAgentUiConfigRunning = UpdateHelper.IsAnyProcessRunning(this, ProcessType.ConfigProcess);
                result.IsAnyJobRunning = UpdateHelper.IsAnyProcessRunning(this, ProcessType.CliProcess);

                var scheduler = Scheduler.Scheduler;
                if (scheduler == null)
                {
                    result.IsNearJobScheduled = false;
                }
                else
                {
                    // Only jobs in the SQL_BACKUP group are examined.
                    var matcher = GroupMatcher<Quartz.JobKey>.GroupEquals("SQL_BACKUP");

                    var jobKeysTask = scheduler.GetJobKeys(matcher);
                    // The Quartz calls return tasks, which are waited on synchronously here; this
                    // method runs on worker threads as well as inside updater event handlers.
                    jobKeysTask.Wait();

                    foreach (var jobKey in jobKeysTask.Result)
                    {
                        var triggersOfJobTask = scheduler.GetTriggersOfJob(jobKey);
                        triggersOfJobTask.Wait();
                        foreach (var trigger in triggersOfJobTask.Result)
                        {
                            var nextFireTime = trigger.GetNextFireTimeUtc();
                            if (nextFireTime != null)
                            {
                                // A trigger due in 5 minutes counts as near whenever
                                // ExpectedUpdateTime is longer than 5 minutes; a fire time already
                                // past gives a negative gap and counts as near too.
                                if (nextFireTime.Value - DateTime.UtcNow < UpdateSoftwareJob.ExpectedUpdateTime)
                                {
                                    result.IsNearJobScheduled = true;
                                    break;
                                }
                            }
                        }
                        if (result.IsNearJobScheduled) break;
                    }
                }

                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "{0}. Error occurred.", nameof(CanBeUpdated));
                ex.WriteErrorToEventLog(
                    eventId: 1,
                    text: Strings.Ws_UpdateServiceCheckError,
                    exceptionInfo: new ExceptionInfo("APP", 8005, 9));
                // The error is also written to the event log above; callers decide with the flags
                // what the result allows.
                result.IsSuccess = false;
                result.Error = ex;
            }

            logger.Debug("{0}. Result: \"{1}\".", nameof(CanBeUpdated), result);
            return result;
        }

        /// <summary>
        /// Resets the stored OAuth2 token of the changed destination through a local channel.
        /// </summary>
        private void HandlerOnDestinationChanged(object sender, EntityChangedEventArgs<IConfigurationShortInfo> e)
        {
            LocalChannels.CreateOAuth2SourceChannelFactory().UsingA(x => x.ResetToken(e.Entity.Id), true, 3);
        }

        

        /// <summary>
        /// Starts the context database process migrations on a background task and returns at once;
        /// failures are logged and written to the event log with the version being applied.
        /// </summary>
        internal void UpdateContextDatabaseProcessVersion()
        {
            var log = Log;

            log.Debug("{0}. Begin.", nameof(UpdateContextDatabaseProcessVersion));

            // Captured by both lambdas so the error message names the version that failed; it
            // stays -1 if the failure came before the loop began.
            var updatingVersion = -1;
            Task.Factory
                .StartNew(() =>
                {
                    int databaseVersion, processVersion;
                    using (var handler = new ContextDatabaseHandler(Handler))
                    {
                        databaseVersion = handler.DatabseVersion;
                        processVersion = handler.LoadProcessVersion();
                    }

                    log.Debug("{0}. DatabaseVersion: \"{1}\"; ProcessVersion: \"{2}\".", nameof(UpdateContextDatabaseProcessVersion), databaseVersion, processVersion);

                    // Example: process version 10 and database version 12 apply 11 (job
                    // credentials) and then 12 (nothing). Each version is saved after its step, so
                    // a failure in 11 leaves 10 saved and a later call retries 11. From 33 to 35,
                    // the version 34 routine runs twice.
                    if (processVersion < databaseVersion)
                    {
                        updatingVersion = processVersion + 1;
                        for (; updatingVersion <= databaseVersion; updatingVersion++)
                        {
                            log.Debug("{0}. UpdateToVersion: \"{1}\".", nameof(UpdateContextDatabaseProcessVersion), updatingVersion);

                            switch (updatingVersion)
                            {
                                case 11:
                                    UpdateContextDatabaseProcessVersion11(this);
                                    break;

                                case 34:
                                case 35:
                                    UpdateContextDatabaseProcessVersion34(this);
                                    break;
                            }

                            // The version is saved even for versions with no step, so they are not
                            // visited again.
                            using (var handler = new ContextDatabaseHandler(Handler))
                            {
                                handler.SaveProcessVersion(updatingVersion);
                            }

                            log.Debug("{0}. Context database has been updated to version \"{1}\".", nameof(UpdateContextDatabaseProcessVersion), updatingVersion);
                        }
                    }
                })
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        log.Error(t.Exception, nameof(UpdateContextDatabaseProcessVersion));
                        t.Exception.WriteErrorToEventLog(eventId: 1,
                            text: string.Format(Strings.Ws_LocalDatabaseUpdateError2, "context",
                                updatingVersion),
                            exceptionInfo: ExceptionInfo.GetEmpty());
                    }
                }, TaskContinuationOptions.OnlyOnFaulted)
                ;

            log.Debug("{0}. Return.", nameof(UpdateContextDatabaseProcessVersion));
        }

        /// <summary>
        /// Moves job credentials: each one is saved through the client content service, and the
        /// returned id is linked to its job. A null list does nothing; a null id throws and stops
        /// the migration before that version is saved.
        /// </summary>
        private static void UpdateContextDatabaseProcessVersion11(ServiceContext serviceContext)
        {
            var log = Log;

            log.Debug("{0}. Begin.", nameof(UpdateContextDatabaseProcessVersion11));

            var jobsCredentials = ClientContentHandler.GetJobsCredentials(serviceContext);

            log.Debug("{0}. Found \"{1}\" jobs.", nameof(UpdateContextDatabaseProcessVersion11), jobsCredentials?.Count ?? 0);

            if (jobsCredentials != null)
            {
                foreach (var jobCredentials in jobsCredentials)
                {
                    // Item1 is the credentials record and Item2 the job id value used to link it.
                    log.Debug("{0}. Saving \"{1}\" SQL Connection for \"{2}\" job...", nameof(UpdateContextDatabaseProcessVersion11), jobCredentials.Item1.Name, jobCredentials.Item2);

                    var result = serviceContext.ClientContentService.SaveJobCredentialsInfo(jobCredentials.Item1);
                    if (result.Id == null) throw new InvalidAsynchronousStateException("UpdateContextDatabaseProcessVersion11 error. JobCredentialsId is null.");

                    ClientContentHandler.SetJobCredentials(serviceContext, new JobId(jobCredentials.Item2), result.Id);
                }
            }

            log.Debug("{0}. Return.", nameof(UpdateContextDatabaseProcessVersion11));
        }

        /// <summary>
        /// Delegates the version 34 and 35 steps to ContextDatabaseUpdater with this context's
        /// handler.
        /// </summary>
        private static void UpdateContextDatabaseProcessVersion34(ServiceContext serviceContext)
        {
            var log = Log;

            log.Debug("{0}. Begin.", nameof(UpdateContextDatabaseProcessVersion34));

            ContextDatabaseUpdater.UpdateContextDatabaseProcessVersion34(serviceContext.Handler);

            log.Debug("{0}. Return.", nameof(UpdateContextDatabaseProcessVersion34));
        }

        /// <summary>
        /// Assigned by OpenDesktopAppService from the new desktop service; InstallApplicationNow
        /// and CloseDesktopAppService use it.
        /// </summary>
        public ICallbackDesktopAppService DesktopCallback { get; set; }
        private ServiceHost _desktopServiceHost;

        /// <summary>
        /// Unlike the other open methods it has no catch of its own, so an error goes straight to
        /// Start's catch. The callback is published before the host opens.
        /// </summary>
        private void OpenDesktopAppService()
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(OpenDesktopAppService));
            if (_desktopServiceHost != null)
            {
                CloseDesktopAppService();
            }
            var communicationInfo = ProductProvider.CommunicationInfo;
            var uri = communicationInfo.DesktopChannelLocation;
            var endpoint = communicationInfo.DesktopChannelEndPoint;
            var desktopService = new DesktopAppService(this);
            DesktopCallback = desktopService.DesktopCallbak;

            _desktopServiceHost = new ServiceHost(desktopService, new Uri(uri));
            logger.Debug("{0}. Uri: \"{1}\". EndPoint: \"{2}\".", nameof(OpenDesktopAppService), uri, endpoint);
            _desktopServiceHost.AddServiceEndpoint(typeof(IDesktopAppService), BindingDefs.DefaultNamedPipeBinding, endpoint);
            _desktopServiceHost.Open();
            logger.Debug("{0}. Return.", nameof(OpenDesktopAppService));
        }

        /// <summary>
        /// Built on first use; the handler's license lambda, InitialGlobalAppSettings and
        /// OnSetUpdateSettings all read states through it.
        /// </summary>
        public ServicesStates ServiceStates
        {
            get
            {
                if (_seviceStates == null)
                {
                    lock (_syncRoot)
                    {
                        if (_seviceStates == null)
                        {
                            _seviceStates = new ServicesStates(this);
                        }
                    }
                }
                return _seviceStates;
            }
        }

        /// <summary>
        /// Built on first use under _syncRoot.
        /// </summary>
        public LoggerService Loggers
        {
            get
            {
                if (_loggers == null)
                {
                    lock (_syncRoot)
                    {
                        if (_loggers == null)
                        {
                            _loggers = new LoggerService(this);
                        }
                    }
                }
                return _loggers;
            }
        }
        
        /// <summary>
        /// Disposes only the update semaphore; it does not stop the context or close any host, so
        /// Stop has to be called separately.
        /// </summary>
        public void Dispose()
        {
            _semaphore?.Dispose();
        }

        public Guid? SessionId { get; set; }

        /// <summary>
        /// The logger is looked up on each access, which is why most methods copy it into a local
        /// first.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
    }
}
