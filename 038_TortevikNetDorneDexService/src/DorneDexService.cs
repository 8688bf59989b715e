/*
 * Runs the agent as a Windows service, or as a console process when started with -console.
 * Start-up runs on a background task. It installs process-wide error handlers and applies
 * language, TLS and logger settings, then starts a system clock watcher. After a short delay it
 * opens the named-pipe configuration host, applies profile and network settings, and opens the
 * account content and process services. Last, it launches a loop that matches the agent's active
 * status with the configuration service and starts or stops the shared ServiceContext to suit. The
 * ServiceContext and configuration service are created lazily once and reused by later starts;
 * pause and stop close everything, and stop also removes the error handlers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Context.Context.Commands;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Defs.ApplicationLanguage;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Communication.Ext;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Net.Tortevik.DorneDex.Job.Cli;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.Security;
using Net.Tortevik.DorneDex.Tools.Task;
using Net.Tortevik.DorneDex.Tools.Timeouts;
using NLog;
using Logger = NLog.Logger;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.PRINORA.Logging;
using InoutHelper = Tortevik.Net.DorneDex.Service.PRINORA.InOut.InoutHelper;
using ApplicationType = Net.Tortevik.DorneDex.Provider.Business.ApplicationType;
using TaskTools = Net.Tortevik.DorneDex.Tools.Task.TaskTools;

namespace Tortevik.Net.DorneDex.Service
{
    public class DorneDexService : ServiceBase
    {
        /// <summary>
        /// Set to true near the top of StartService, before the configuration host opens, so it
        /// stays true even when later start steps fail. StopService resets it only when every close
        /// step succeeds.
        /// </summary>
        public bool IsStarted { get; private set; }

        #region Constructor

        public DorneDexService()
        {
            // InitializeComponent sets its own ServiceName, and the next lines overwrite it, so
            // the environment's service name is the one the service control manager sees.
            InitializeComponent();

            _syncRoot = new object();
            ServiceName = ProductInfo.ProductProvider.EnvironmentInfo.NtServiceName;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Volatile so the unlocked first null check in ServiceContext reads the instance published
        /// by another thread after construction.
        /// </summary>
        private volatile ServiceContext _serviceContext;
        /// <summary>
        /// Created on first access of ConfigurationService and reused afterwards. It is the
        /// singleton instance handed to each new ServiceHost.
        /// </summary>
        private IConfigService _dataService;
        /// <summary>
        /// Replaced on every StartConfigService call and set to null by StopConfigService; any open
        /// host is closed before a new one is built.
        /// </summary>
        private ServiceHost _configServiceHost;
        /// <summary>
        /// Guards only the one-time creation of the ServiceContext; no other member locks on it.
        /// </summary>
        private readonly object _syncRoot;

        #endregion

        #region Service Contexts

        /// <summary>
        /// Double-checked lazy creation: the outer check avoids taking the lock once the context
        /// exists, and the inner check stops two racing threads from building two contexts. Every
        /// later caller gets the same instance for the life of the process.
        /// </summary>
        protected ServiceContext ServiceContext
        {
            get
            {
                if (_serviceContext == null)
                {
                    lock (_syncRoot)
                    {
                        if (_serviceContext == null)
                        {
                            AgentIdentificator ident;
                            try
                            {
                                // If the stored identificator cannot be loaded for any reason, the
                                // context is still built, using an unregistered identificator
                                // instead of failing the service start.
                                ident = AgentIdentificator.Load();
                            }
                            catch (Exception)
                            {
                                ident = AgentIdentificator.CreateUnregistered();
                            }
                            _serviceContext = new ServiceContext(this, ident);
                        }
                    }
                }
                return _serviceContext;
            }
        }

        /// <summary>
        /// Retries once a minute until one pass succeeds, then returns. In local mode the context
        /// is started at once. Otherwise the locally stored identificator is compared with the
        /// agent status reported by the configuration service, the local profile is updated when
        /// they differ, and the context is started for an active agent or stopped otherwise.
        /// StartService launches it without awaiting, so start-up does not wait for the network.
        /// </summary>
        private async Task UpdateServiceStatusAsync()
        {
            var log = Log;
            log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Begin.");

            var serviceContext = ServiceContext;

            // Holds the full message of the last failure written to the event log, so a failure
            // that repeats every minute with the same text is logged there only once.
            string errorMessage = null;

            // Declared outside the loop so the catch block can use the identificator from the
            // latest successful load. If a later Load throws, the value from an earlier pass
            // remains.
            AgentIdentificator ident = null;

            while (true)
            {
                try
                {
                    if (serviceContext.IsLocal)
                    {
                        log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Start the local app context.");
                        serviceContext.Start();
                        break;
                    }

                    log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Update the network app status.");

                    ident = AgentIdentificator.Load();

                    ConfigService.GetAgentStatus(out var isLoaded, out var isDeleted);
                    // A deleted agent counts as inactive even if it is loaded. The deleted branch
                    // below therefore also ends in serviceContext.Stop().
                    var isAgentActive = isLoaded && !isDeleted;

                    if (isDeleted)
                    {
                        log.Debug($@"{nameof(UpdateServiceStatusAsync)}. The app has been deleted. IsDeleted: ""{isDeleted}"".");

                        var configService = serviceContext.Service.ConfigurationService;
                        // Replaces the stored identity with an unregistered one. The flags write
                        // it without touching the original database and ask for change
                        // notification.
                        configService.WriteAgentIdentificator(AgentIdentificator.CreateUnregistered(), toOriginalDb: false, notify: true);
                    }
                    else if (isAgentActive == ident.IsActive)
                    {
                        log.Debug($@"{nameof(UpdateServiceStatusAsync)}. The app status was not updated. IsActive: ""{isAgentActive}"".");
                    }
                    else
                    {
                        log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Update the app status. IsActive: ""{isAgentActive}"".");

                        // The profile is reloaded, changed and saved inside one database handler
                        // scope so the handler is disposed even if the save throws.
                        using (var dh = new ContextDatabaseHandler(serviceContext.Handler))
                        {
                            var profile = dh.Profile.LoadAgentProfile();
                            profile.IsActive = isAgentActive;
                            dh.Profile.SaveAgentProfile(profile);
                        }
                    }

                    log.Debug($@"{nameof(UpdateServiceStatusAsync)}. IsAppActive: ""{isAgentActive}"".");

                    if (isAgentActive)
                    {
                        serviceContext.Start();
                        break;
                    }
                    serviceContext.Stop();
                    break;
                }
                catch (Exception ex)
                {
                    // When the server cannot be reached, falls back to the local identificator's
                    // flag. It starts a stopped context for an active agent and stops a running
                    // one for an inactive agent. An identificator that never loaded counts as
                    // inactive.
                    if (!serviceContext.IsLocal)
                    {
                        var localIsActive = ident?.IsActive ?? false;
                        var isServiceContextRunning = serviceContext.IsRunning;
                        log.Error(ex, $@"{nameof(UpdateServiceStatusAsync)}. Failed to update the app status. LocalIsActive: ""{localIsActive}""; IsServiceContextRunning: ""{isServiceContextRunning}"".");

                        try
                        {
                            if (localIsActive && !isServiceContextRunning)
                            {
                                log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Start the service context.");
                                serviceContext.Start();
                            }
                            else if (!localIsActive && isServiceContextRunning)
                            {
                                log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Stop the service context.");
                                serviceContext.Stop();
                            }
                        }
                        catch (Exception serviceContextEx)
                        {
                            log.Error(serviceContextEx, $@"{nameof(UpdateServiceStatusAsync)}. Failed to update the service context.");
                        }

                        var message = ex.GetFullMessage();
                        // Example: the same timeout on every retry writes one event-log entry; a
                        // different message afterwards writes another and becomes the new
                        // baseline.
                        if (message != errorMessage)
                        {
                            ex.WriteErrorToEventLog(1, Strings.Ws_ClientStatusReadError, new ExceptionInfo(@"APP", 1, 3));
                            errorMessage = message;
                        }
                    }

                    // Both local and network failures wait here before the loop retries; only a
                    // successful pass leaves the loop.
                    var pauseInterval = TimeSpan.FromMinutes(1);
                    log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Pause: ""{pauseInterval}"".");
                    await Task.Delay(pauseInterval);
                }
            }

            log.Debug($@"{nameof(UpdateServiceStatusAsync)}. Return.");
        }

        #endregion

        #region Windows service management

        /// <summary>
        /// Asks the service control manager for up to 90 seconds of extra start time. DoOnStart
        /// only schedules background work, so OnStart itself returns quickly in service mode.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            RequestAdditionalTime((int) TimeSpan.FromSeconds(90).TotalMilliseconds);
            DoOnStart(args);
        }

        /// <summary>
        /// Pause before StartService runs, both at first start and on continue.
        /// </summary>
        private static TimeSpan ServiceStartDelay => TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// Also used directly for console mode: after scheduling start-up it blocks on console
        /// input until "stop" is typed or input ends. In service mode it returns as soon as the
        /// tasks are scheduled.
        /// </summary>
        internal void DoOnStart(string[] args)
        {
            // StartNew with an async lambda yields a task of a task. Unwrap below exposes the
            // inner task, so exceptions thrown after the await reach the fault continuation
            // instead of being lost in the outer task.
            Task.Factory.StartNew(async () =>
            {
                var log = Log;
                log.Debug($@"{nameof(DoOnStart)}. Initializing the windows service...");

                // Installed first so that failures in the rest of start-up reach the logs; OnStop
                // removes them again.
                SetErrorHandlers();

                ApplicationLanguageSettings.ApplyConfiguredLanguage(log, nameof(DoOnStart));

                // Sets the licence key of the third-party networking library from an encrypted
                // resource, then registers the Ed25519 algorithm with its cryptography layer
                // before any connection is made.
                Rebex.Licensing.Key = @"Code:byR12u6Kp8deiniC685ApIKa6OGQt9ix5NX4RU4H40w3jvkWzqvlrAkD4i+D08J0DoyNhsyXLVCbRrdm9fBa+yuKnthAk+ZwYtUQPMxEtB0=".DecryptString(checkPrefix: true);
                Rebex.Security.Cryptography.AsymmetricKeyAlgorithm.Register(Rebex.Security.Cryptography.Ed25519.Create);

                // Load configuration from file.
                var configureFilePath = ProgramCommon.GetStringArgument(args, @"-ConfigurePath", string.Empty);
                // The argument defaults to an empty string, so configuration is imported only when
                // -ConfigurePath is given with a value.
                if (!string.IsNullOrEmpty(configureFilePath))
                {
                    InoutHelper.ImportConfiguration(configureFilePath);
                }

                // Update the protocol
                try
                {
                    // An unsupported protocol value only produces an event-log entry under the
                    // service display name; start-up continues with the current process setting.
                    ServicePointManager.SecurityProtocol = ApplicationContext.SecurityProtocol;
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry(ProductInfo.ProductProvider.EnvironmentInfo.NtServiceDisplayedName, $@"Security error on the service initialization.{Environment.NewLine}{ex}");
                }

                try
                {
                    // Only the two job-agent application types activate loggers; any other type
                    // leaves both logger pairs inactive. Reading ServiceContext here is what first
                    // creates the shared context.
                    switch (ProductInfo.ProductProvider.EnvironmentInfo.ApplicationType)
                    {
                        case ApplicationType.DorneDexJobAgent:
                            ActivateLogger(ServiceContext.Loggers.DorneDexSilentLogger);
                            ActivateLogger(ServiceContext.Loggers.DorneDexAdvancedLogger);
                            break;
                        case ApplicationType.PrinoraJobAgent:
                            ActivateLogger(ServiceContext.Loggers.PrinoraSilentLogger);
                            ActivateLogger(ServiceContext.Loggers.PrinoraAdvancedLogger);
                            break;
                    }

                    var serviceVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    log.Debug($@"{nameof(OnStart)}. Args.Length: ""{args?.Length}""; ServiceVersion: ""{serviceVersion}"".");
                }
                catch (Exception ex)
                {
                    log.Error(ex, $@"{nameof(OnStart)}. Service initialization error.");
                }

                // Started before the delay and StartService, and runs until the ServiceContext
                // cancellation token is signalled.
                StartSystemClockWatcher();

                await Task.Delay(ServiceStartDelay);

                try
                {
                    // Records the process identity, which the rest of the application reads as its
                    // root identity, just before the services open.
                    ApplicationContext.RootIdentity = WindowsIdentity.GetCurrent();
                    StartService(args);
                }
                catch (Exception ex)
                {
                    log.Error(ex, $@"{nameof(OnStart)}. Failed to start the service.");
                }

                // Console mode only: shows that start-up has finished and that the window must
                // stay open for the process to keep running.
                if (IsConsoleMode())
                {
                    Console.WriteLine(@"Compleate.");
                    Console.WriteLine(@"Please don't close this window.");
                }
            }).Unwrap().ContinueWith(t =>
            {
                var log = Log;
                log.Error(t.Exception.Flatten(), $@"{nameof(OnStart)}. Service failed.");
                try
                {
                    t.Exception.WriteErrorToEventLog(1, @"Service failed", ExceptionInfo.GetEmpty());
                }
                catch (Exception ex)
                {
                    log.Error(ex, $@"{nameof(OnSessionChange)}. Failed to trace error message");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            // Event-file cleanup runs independently of start-up, 45 seconds after DoOnStart,
            // whether or not the service started.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(45));
                CleanupAfterStart();
            });

            if (IsConsoleMode())
            {
                string command;
                // The comparison is case-sensitive, so only lowercase "stop" ends the loop; any
                // other line prints a message and waits for the next.
                while ((command = Console.ReadLine()) != null && !command.Equals("stop", StringComparison.InvariantCulture))
                {
                    Console.WriteLine(@"Unknow command.");
                }

                // No input to read (started with no console, as the watchdog may start it): it runs
                // until its process is ended.
                if (command == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }

                // "stop" stops the service as the service manager does.
                OnStop();
            }
        }

        /// <summary>
        /// Deletes files matching cli-install-*.bat from the Events folder under the settings path.
        /// A failed delete is logged and the next file is tried. The folder is removed only when no
        /// files remain in it.
        /// </summary>
        private static void CleanupAfterStart()
        {
            var log = Log;
            log.Debug($@"{nameof(CleanupAfterStart)}. Begin.");
            try
            {
                var eventPath = new DirectoryInfo(Path.Combine(ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath(), @"Events"));

                if (eventPath.Exists)
                {
                    log.Debug($@"{nameof(CleanupAfterStart)}. Cleanup the folder. Path: ""{eventPath.FullName}"".");
                    foreach (var fileInfo in eventPath.GetFiles(@"cli-install-*.bat"))
                    {
                        log.Debug($@"{nameof(CleanupAfterStart)}. Delete event file. Path: ""{fileInfo.FullName}"".");
                        try
                        {
                            fileInfo.Delete();
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex, $@"{nameof(CleanupAfterStart)}. Failed to delete event file. Path: ""{fileInfo}"".");
                        }
                    }
                    // Refresh reloads the folder state so the emptiness check sees the deletions
                    // just made.
                    eventPath.Refresh();
                    if (!eventPath.EnumerateFiles().Any())
                    {
                        log.Debug($@"{nameof(CleanupAfterStart)}. Delete folder. Path: ""{eventPath.FullName}"".");
                        // The check counts only files, and the recursive delete also removes any
                        // subfolders left in it.
                        eventPath.Delete(true);
                    }
                }
                else
                {
                    log.Debug($@"{nameof(CleanupAfterStart)}. Do not need to ceanup any data. The folder does not exist. Path: ""{eventPath.FullName}"".");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, $@"{nameof(CleanupAfterStart)}. Failed to delete event files.");
            }
            log.Debug($@"{nameof(CleanupAfterStart)}. Return.");
        }

        /// <summary>
        /// Every 5 seconds compares how far the wall clock moved with how far the monotonic tick
        /// counter moved. It logs a warning when they differ by more than 500 ms, which shows the
        /// system time was changed.
        /// </summary>
        private void StartSystemClockWatcher()
        {
            Task.Run(async () =>
            {
                // Reading ServiceContext creates it if needed; its cancellation token ends the
                // loop and also interrupts the delay.
                var cancellationToken = ServiceContext.CancellationToken;
                var checkInterval = TimeSpan.FromSeconds(5);
                try
                {
                    int millisecondsSinceSystemStart = Environment.TickCount;
                    DateTime utcTime = DateTime.UtcNow;
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        await Task.Delay(checkInterval, cancellationToken);

                        var currentMillisecondsSinceSystemStart = Environment.TickCount;
                        DateTime currentUtcTime = DateTime.UtcNow;

                        // https://learn.microsoft.com/en-us/dotnet/standard/base-types/best-practices
                        TimeZoneInfo.ClearCachedData();

                        // Environment.TickCount is a signed 32-bit millisecond counter that wraps
                        // from int.MaxValue to int.MinValue after about 24.9 days. The second
                        // branch is taken only when the previous reading was positive and the
                        // current one negative, which means the counter wrapped between readings.
                        // Example: previous 1,000 and current 6,000 give 5,000 ms elapsed.
                        var systemTickCountDifference = currentMillisecondsSinceSystemStart >= 0 || millisecondsSinceSystemStart <= 0
                            ? currentMillisecondsSinceSystemStart - millisecondsSinceSystemStart
                            : currentMillisecondsSinceSystemStart - millisecondsSinceSystemStart + int.MaxValue - int.MinValue;
                        // Expected time is the previous UTC reading plus the elapsed ticks.
                        // Example: ticks advanced 5,000 ms but UTC jumped 65,000 ms, so the
                        // divergency is -60 s and a warning is logged.
                        var expectedUtcTime = utcTime.AddMilliseconds(systemTickCountDifference);
                        var divergency = expectedUtcTime - currentUtcTime;
                        if (Math.Abs(divergency.TotalMilliseconds) > 500)
                        {
                            Log.Warn(@"SystemClockWatcher. System clock changed. Expected time: {0}; system time: {1}; divergency: {2}.", expectedUtcTime.ToString(@"yyyy-MM-dd HH:mm:ss.ffff"), currentUtcTime.ToString(@"yyyy-MM-dd HH:mm:ss.ffff"), divergency);
                        }

                        // The baseline moves forward on each pass, so a single clock jump is
                        // reported once and not on every later check.
                        millisecondsSinceSystemStart = currentMillisecondsSinceSystemStart;
                        utcTime = currentUtcTime;
                    }
                }
                catch (Exception ex)
                {
                    // Cancelling the token makes Task.Delay throw, which ends the watcher quietly;
                    // other exceptions are logged and also end it.
                    if (ex is OperationCanceledException || ex is TaskCanceledException)
                    {
                        return;
                    }
                    Log.Error(ex, $@"SystemClockWatcher failed.");
                }
            });
        }

        protected override void OnContinue()
        {
            // Reruns the start sequence after the usual delay with null arguments. ConfigureClient
            // then uses the environment defaults instead of command-line overrides. The last
            // continuation runs only when the chain faults.
            Task.Delay(ServiceStartDelay).ContinueWith(_ => StartService(null), TaskContinuationOptions.LongRunning).ContinueWith(t =>
            {
                Log.Error(t.Exception.Flatten(), $@"{nameof(OnStart)}. Failed to start the service");
                t.Exception.WriteErrorToEventLog(1, @"Failed to start the service", ExceptionInfo.GetEmpty());
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Closes the services but keeps the process-wide error handlers, since a continue may
        /// follow.
        /// </summary>
        protected override void OnPause()
        {
            var log = Log;
            log.Debug($@"{nameof(OnPause)}. Begin.");
            StopService();
            log.Debug($@"{nameof(OnPause)}. Return.");
        }

        /// <summary>
        /// Also called from console mode when "stop" is typed. Error handlers are removed only
        /// after the services are closed, so failures during shutdown are still logged.
        /// </summary>
        protected override void OnStop()
        {
            var log = Log;
            log.Debug($@"{nameof(OnStop)}. Begin.");
            StopService();
            DropErrorHandlers();
            log.Debug($@"{nameof(OnStop)}. Return.");
        }

        /// <summary>
        /// Opens everything the running service needs, in this order: external command cleanup, the
        /// configuration host, client and network settings, then the account content and process
        /// services. Last, it launches the status loop without awaiting it. Failures are written to
        /// the system event log and not rethrown, so start-up tasks do not fault because of them.
        /// </summary>
        private void StartService(string[] args)
        {
            var log = Log;
            log.Debug($@"{nameof(StartService)}. Begin. UserDomainName: ""{Environment.UserDomainName}""; UserName: ""{Environment.UserName}""; UserInteractive: ""{Environment.UserInteractive}""; Args.Length: ""{args?.Length}"".");

            // Token source initialisation comes before anything that opens services.
            CommonTokenSource.InitializeSource();

            var eventLog = new SystemEventLog(true);
            try
            {
                // A failure here is reported with its own event code, and start-up continues.
                CommandProvider.DeleteExternalCommand();
            }
            catch (Exception ex)
            {
                ex.WriteErrorToEventLog(eventLog, 1, Strings.Ws_ServiceStartError, new ExceptionInfo(@"APP", 8002, 12));
            }
            try
            {
                IsStarted = true;

                var configService = StartConfigService();
                // When the configuration host fails to open, StartConfigService returns null.
                // Profile, Expect100Continue and network settings are then skipped, but the
                // content and process services are still opened.
                if (configService == null)
                {
                    log.Warn($@"{nameof(StartService)}. Config service is null.");
                }
                else
                {
                    try
                    {
                        var expect100Continue = configService.ConnectionSettings.Expect100Continue;
                        // A null setting leaves the process-wide ServicePointManager default
                        // unchanged; any error reading it is only traced.
                        if (expect100Continue != null)
                        {
                            log.Debug($@"{nameof(StartService)}. Set Expect100Continue: ""{expect100Continue}"".");
                            ServicePointManager.Expect100Continue = expect100Continue.Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Trace(ex, nameof(StartService));
                    }

                    ConfigureClient(configService, args);

                    var servicePointSettings = configService.ConnectionSettings.ServicePoint;
                    servicePointSettings?.Initialize();

                    //Initialize net settings.

                    var webConnection = configService.ConnectionSettings.WebConnection;
                    // The callback only reports which non-default web proxy is in use. The
                    // password is masked as asterisks of the same length, e.g. a 6-character
                    // password is shown as "******", before it goes to the debug log and the event
                    // log.
                    webConnection?.Initialize(new Action<IWebProxy, bool>((proxy, isDefault) =>
                                                                          {
                                                                              log.Debug($@"{nameof(StartService)}. Initialize web connection.");

                                                                              try
                                                                              {
                                                                                  if (!isDefault)
                                                                                  {
                                                                                      var webProxy = proxy as WebProxy;
                                                                                      if (webProxy != null)
                                                                                      {
                                                                                          var credentials = webProxy.Credentials as NetworkCredential;
                                                                                          var login = credentials != null ? credentials.UserName : string.Empty;
                                                                                          var password = credentials?.Password != null ? new string('*', credentials.Password.Length) : string.Empty;
                                                                                          var domain = credentials != null ? credentials.Domain : string.Empty;

                                                                                          var url = webProxy.Address.ToString();

                                                                                          var proxyString = string.Format(Strings.Ws_ProxyConnectionMessage, url, domain, login, password);
                                                                                          log.Debug($@"{nameof(StartService)}. Initializing Proxy: " + proxyString);

                                                                                          eventLog.WriteInformation(11, proxyString);
                                                                                      }
                                                                                  }
                                                                              }
                                                                              catch (Exception ex)
                                                                              {
                                                                                  log.Error(ex, $@"{nameof(StartService)}. Faled to initialize WebConnection.");
                                                                              }
                                                                          }));
                }

                var serviceContext = ServiceContext;

                log.Debug($@"{nameof(StartService)}. Opening the account content service...");
                serviceContext.OpenAccountContentService();

                log.Debug($@"{nameof(StartService)}. Opening the process service...");
                serviceContext.OpenProcessService();

                // Started without awaiting, so StartService returns while the status loop keeps
                // running and retrying on its own.
                Task.Factory.StartNew(UpdateServiceStatusAsync);
            }
            catch (DorneDexException ex)
            {
                log.Debug(ex, $@"{nameof(StartService)}. Failed to start the service.");
                ex.WriteErrorToEventLog(eventLog, 1, Strings.Ws_ServiceStartError);
            }
            catch (Exception ex)
            {
                log.Debug(ex, $@"{nameof(StartService)}. Failed to start the service.");
                ex.WriteErrorToEventLog(eventLog, 1, Strings.Ws_ServiceStartError, new ExceptionInfo(@"APP", 8002, 2));
            }

            log.Debug($@"{nameof(StartService)}. Return.");
        }

        /// <summary>
        /// Closes the account content and process services and the configuration host, then stops
        /// the context. If any step throws, the rest are skipped, IsStarted stays true and the
        /// error goes to the event log.
        /// </summary>
        private void StopService()
        {
            var log = Log;
            log.Debug(nameof(StopService));
            try
            {
                ServiceContext.CloseAccountContentService();
                ServiceContext.CloseProcessService();
                StopConfigService();
                ServiceContext.Stop();

                IsStarted = false;
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(StopService));
                ex.WriteErrorToEventLog(1, Strings.Ws_ServiceStopError, new ExceptionInfo(@"APP", 8002, 4));
            }
        }

        #endregion

        #region Configuration service

        /// <summary>
        /// Closes any host left opened or opening from an earlier start, then hosts the shared
        /// configuration service on a new ServiceHost. The host has one named-pipe endpoint at the
        /// configured location. It returns the service instance, or null if building or opening the
        /// host fails.
        /// </summary>
        private IConfigService StartConfigService()
        {
            var log = Log;
            log.Debug($@"{nameof(StartConfigService)}. Begin.");

            IConfigService configurationService;
            try
            {
                if (_configServiceHost != null)
                {
                    if (_configServiceHost.State == CommunicationState.Opened || _configServiceHost.State == CommunicationState.Opening)
                    {
                        try
                        {
                            _configServiceHost.Close();
                        }
                        catch (Exception ex)
                        {
                            ex.WriteErrorToEventLog(1, Strings.Ws_ConfigServiceStopError, new ExceptionInfo(@"APP", 8003, 6));
                        }
                    }
                }
                configurationService = ConfigurationService;
                // The host is built around the existing ConfigurationService instance, not a type,
                // so every connection through the pipe is served by that same object.
                _configServiceHost = new ServiceHost(configurationService, new Uri(ProductInfo.ProductProvider.CommunicationInfo.ConfigurationServiceLocation));
                _configServiceHost.AddServiceEndpoint(typeof(IConfigService), BindingDefs.DefaultNamedPipeBinding, ProductInfo.ProductProvider.CommunicationInfo.ConfigurationServiceEndpoint);

                _configServiceHost.Open();
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(StartConfigService));
                ex.WriteErrorToEventLog(1, Strings.Ws_ConfigServiceStartError, new ExceptionInfo(@"APP", 8003, 5));
                configurationService = null;
            }

            log.Debug($@"{nameof(StartConfigService)}. Return: ""{configurationService}"".");

            return configurationService;
        }

        /// <summary>
        /// Only closes the host when it is opened or opening, but forgets it in every state so the
        /// next start builds a fresh one. Errors go to the event log.
        /// </summary>
        public void StopConfigService()
        {
            try
            {
                if (_configServiceHost != null)
                {
                    if (_configServiceHost.State == CommunicationState.Opened || _configServiceHost.State == CommunicationState.Opening)
                    {
                        _configServiceHost.Close();
                    }
                    _configServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                ex.WriteErrorToEventLog(1, Strings.Ws_ConfigServiceStopError, new ExceptionInfo(@"APP", 8003, 6));
            }
        }

        /// <summary>
        /// Lazily creates the configuration service bound to the shared ServiceContext. There is no
        /// lock; it is first reached from StartConfigService during start-up.
        /// </summary>
        internal IConfigService ConfigurationService => _dataService ?? (_dataService = new ConfigService(ServiceContext));

        /// <summary>
        /// Command-line switches override the environment defaults. Example: without -keepLogLocal
        /// the argument lookup yields null and the environment's IsKeepLogLocal is used. The agent
        /// profile is written back only when at least one of the two flags differs from what it
        /// holds.
        /// </summary>
        private static void ConfigureClient(IConfigService configService, string[] args)
        {
            var enviromnentInfo = ProductInfo.ProductProvider.EnvironmentInfo;

            var keepLogLocal = ProgramCommon.GetBoolArgument(args, @"-keepLogLocal") ?? enviromnentInfo.IsKeepLogLocal;
            var isServiceLocal = ProgramCommon.GetBoolArgument(args, @"-isServiceLocal") ?? enviromnentInfo.IsServiceLocal;

            var log = Log;

            log.Debug($@"{nameof(ConfigureClient)}. Begin. KeepLogLocal: ""{keepLogLocal}""; IsServiceLocal: ""{isServiceLocal}""");

            var hasChanged = false;

            var profile = configService.GetAgentProfile();

            if (profile.KeepLogLocal != keepLogLocal)
            {
                profile.KeepLogLocal = keepLogLocal;
                hasChanged = true;
            }

            if (profile.IsLocal != isServiceLocal)
            {
                profile.IsLocal = isServiceLocal;
                hasChanged = true;
            }

            if (hasChanged)
            {
                configService.WriteAgentProfile(profile, false);
            }

            // Timeout overrides are applied after the profile update, whether or not the profile
            // changed.
            SetNetPipeTimeout(enviromnentInfo);

            log.Debug($@"{nameof(ConfigureClient)}. Return.");
        }

        /// <summary>
        /// Reads optional OpenTimeout, SendTimeout and CloseTimeout values under
        /// TimeoutConfiguration/NetPipe in the custom timeouts file in the settings folder. Each
        /// found value replaces the matching BindingDefs default on its own; missing values keep
        /// the current default. Any error is logged and leaves the remaining defaults as they are.
        /// </summary>
        private static void SetNetPipeTimeout(IEnvironmentInfo enviromnentInfo)
        {
            var log = Log;
            log.Debug($@"{nameof(SetNetPipeTimeout)}");
            try
            {
                var helper = new CustomTimeoutsHelper(enviromnentInfo.GetSettingsPath());
                if (helper.Exist)
                {
                    var path = CustomTimeoutsHelper.CombineNodes(@"TimeoutConfiguration", @"NetPipe", @"OpenTimeout");

                    int value;
                    if (helper.TryGet(path, out value))
                    {
                        log.Debug($@"{nameof(SetNetPipeTimeout)}. {@"OpenTimeout"}: ""{value}""");
                        BindingDefs.DefaultOpenTimeout = value;
                    }

                    path = CustomTimeoutsHelper.CombineNodes(@"TimeoutConfiguration", @"NetPipe", @"SendTimeout");

                    if (helper.TryGet(path, out value))
                    {
                        log.Debug($@"{nameof(SetNetPipeTimeout)}. {@"SendTimeout"}: ""{value}""");
                        BindingDefs.DefaultSendTimeout = value;
                    }

                    path = CustomTimeoutsHelper.CombineNodes(@"TimeoutConfiguration", @"NetPipe", @"CloseTimeout");

                    if (helper.TryGet(path, out value))
                    {
                        log.Debug($@"{nameof(SetNetPipeTimeout)}. {@"CloseTimeout"}: ""{value}""");
                        BindingDefs.DefaultCloseTimeout = value;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, $@"{nameof(ConfigurationService)}. Failed to load net pipe settings");
            }
            log.Debug($@"{nameof(SetNetPipeTimeout)}. Return");
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Static subscriptions shared by the whole process; DropErrorHandlers removes the same
        /// delegates when the service stops.
        /// </summary>
        private static void SetErrorHandlers()
        {
            TaskTools.TaskError += OnTaskToolsOnTaskError;
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnTaskSchedulerOnUnobservedTaskException;
        }

        private static void DropErrorHandlers()
        {
            TaskTools.TaskError -= OnTaskToolsOnTaskError;
            AppDomain.CurrentDomain.UnhandledException -= OnCurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException -= OnTaskSchedulerOnUnobservedTaskException;
        }

        private static void OnTaskToolsOnTaskError(object sender, ExceptionEventArgs args) => Log.Error(args.Error, @"TaskError");

        /// <summary>
        /// Marking the exception observed keeps the runtime's unobserved-task-exception escalation
        /// policy from applying to it after it has been logged and written to the event log.
        /// </summary>
        private static void OnTaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            Log.Error(args.Exception, $@"{nameof(TaskScheduler.UnobservedTaskException)}. Service error");
            args.Exception.WriteErrorToEventLog(1, @"UnobservedTaskException", ExceptionInfo.GetEmpty());
            args.SetObserved();
        }

        /// <summary>
        /// Logs the service version and whether the runtime is terminating, then writes the message
        /// and stack trace to the system event log. A non-Exception object gets the generic
        /// unknown-error text and no stack trace. The handler cannot stop termination; it only
        /// records it.
        /// </summary>
        private static void OnCurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            var serviceVersion = Assembly.GetExecutingAssembly().GetName().Version;

            var log = Log;
            log.Debug($@"{nameof(AppDomain.CurrentDomain)}.{nameof(AppDomain.UnhandledException)}. ServiceVersion: ""{serviceVersion}""; IsTerminating: ""{eventArgs.IsTerminating}"".");

            var ex = eventArgs.ExceptionObject as Exception;
            if (ex != null)
            {
                log.Error(ex, $@"{nameof(AppDomain.CurrentDomain)}.{nameof(AppDomain.UnhandledException)}. Service unhandled exception");
            }
            else
            {
                log.Error($@"{nameof(AppDomain.CurrentDomain)}.{nameof(AppDomain.UnhandledException)}. Service unhandled unknown exception: ""{eventArgs.ExceptionObject}""");
            }

            try
            {
                var localLog = new SystemEventLog(true);

                var errorMessage = ex != null ? ex.GetFullMessage() : Strings.Ws_UnknownError;
                localLog.WriteError(1, errorMessage, ex != null ? ex.StackTrace : null);
            }
            catch (Exception postEx)
            {
                log.Error(postEx, $@"{nameof(AppDomain.CurrentDomain)}.{nameof(AppDomain.UnhandledException)}. Failed to post the service error");
            }
        }

        #endregion

        /// <summary>
        /// True when any process command-line argument equals -console, ignoring case. An exception
        /// while reading the arguments counts as not console mode.
        /// </summary>
        internal static bool IsConsoleMode()
        {
            try
            {
                return Environment.GetCommandLineArgs().Any(s => s.Equals(@"-console", StringComparison.InvariantCultureIgnoreCase));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Activates the logger only if its configuration is enabled. If activation throws, it
        /// retries with a null configuration, and any failure of that is ignored so logging
        /// problems never stop the service starting.
        /// </summary>
        internal static void ActivateLogger(CombinedNLogBase logger)
        {
            if (logger.IsConfigurationEnabled)
            {
                try
                {
                    logger.Activate();
                }
                catch
                {
                    try
                    {
                        logger.ActivateConfiguration(null);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the NLog logger for this class on each access; NLog returns its cached logger
        /// for the same name.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        #region Component Designer generated code

        /// <summary>
        /// Standard component disposal: designer components are released only on explicit disposal,
        /// then the base service cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;

        /// <summary>
        /// Lets the service control manager send pause, continue and shutdown requests. The service
        /// name set here is replaced in the constructor by the environment's name.
        /// </summary>
        private void InitializeComponent()
        {
            CanPauseAndContinue = true;
            CanShutdown = true;
            ServiceName = @"SQLBackupAndFTP Client Service";
        }

        #endregion
    }
}
