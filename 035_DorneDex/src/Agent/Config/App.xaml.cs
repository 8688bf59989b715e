/*
 * Runs the WPF application that keeps this process subscribed to a Windows service through one
 * shared duplex channel factory. Startup installs exception handlers, creates the command process
 * and watches the service model's ServiceStatus. A Running status subscribes, and stopped, paused
 * or unknown states unsubscribe. Each subscribe and unsubscribe call is keyed by a per-instance
 * GUID. The static factory is created lazily and rebuilt under a static lock once it is faulted or
 * closed. Close requests set the model status, and exit unsubscribes, closes the factory and marks
 * the desktop session as closing.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Context.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using DorneDex.Agent.Config.Annotations;
using DorneDex.Agent.Config.Model;
using DorneDex.Agent.Config.Controller;

namespace DorneDex.Agent.Config {

  public partial class App : Application {

    public const string AppDataModelResourceKey = "AppDataModel";

    internal CommandProcess CommandProcess { get; private set; }

    /// <summary>
    /// Returns the cached factory until its state becomes Faulted or Closed. In that case the
    /// factory is aborted and replaced, because WCF communication objects in those states cannot be
    /// reopened.
    /// </summary>
    protected static DuplexChannelFactory<IServiceProcess> GetChannelFactory(
      ICommandProcess commandProcess)
    {
      if (_channelFactory == null) {
        lock (SyncRoot) {
          if (_channelFactory == null) {
            _channelFactory = LocalChannels.CreateServiceProcessFactory(commandProcess);
            return _channelFactory;
          }

          // Another thread may have created or replaced the factory between the outer null check
          // and the lock, so its state is checked again before it is reused.
          if (_channelFactory.State == CommunicationState.Faulted || _channelFactory.State == CommunicationState.Closed) {
            _channelFactory.Abort();
            _channelFactory = LocalChannels.CreateServiceProcessFactory(commandProcess);
            return _channelFactory;
          }
        }
      }
      else if (_channelFactory.State == CommunicationState.Faulted || _channelFactory.State == CommunicationState.Closed) {
        lock (SyncRoot) {
          // The state is checked again under the lock so that only one thread aborts and replaces
          // a given faulted factory.
          if (_channelFactory.State == CommunicationState.Faulted || _channelFactory.State == CommunicationState.Closed) {
            _channelFactory.Abort();
            _channelFactory = LocalChannels.CreateServiceProcessFactory(commandProcess);
          }
        }
      }

      return _channelFactory;
    }

    /// <summary>
    /// Set only by the static constructor from the command line.
    /// </summary>
    public static bool IgnoreStatusService { get; }

    private volatile string _processId;

    internal string ProcessId {
      get {
        // Double-checked under the instance lock so each App instance keeps one GUID for all its
        // Subscribe and Unsubscribe calls.
        if (_processId == null)
          lock (_syncRoot)
            if (_processId == null)
              _processId = Guid.NewGuid().ToString();

        return _processId;
      }
    }

    internal const byte CommunicationAttemptCount = 4;

    internal const int CommunicationAttemptPause = 2500;

    private const string LocaleArgumentKey = "-locale";

    private static volatile DuplexChannelFactory<IServiceProcess> _channelFactory;

    private readonly object _syncRoot = new object();

    private static readonly object SyncRoot = new object();

    private static NLog.Logger Log {
      get { return LogManager.GetCurrentClassLogger(); }
    }

    static App() {
      AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

      // Matches the exact argument text, ignoring case, at any position, including the executable
      // path.
      IgnoreStatusService = Environment.GetCommandLineArgs().Any(
        s => s.Equals("-ignoreStatusService", StringComparison.InvariantCultureIgnoreCase));
    }

    private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
      Log.Warn("{0}. Exception: \"{1}\"; IsTerminating: \"{2}\"",
        "CurrentDomainOnUnhandledException", e.ExceptionObject, e.IsTerminating);

      var ex = e.ExceptionObject as Exception;

      if (ex != null)
        Log.Info(ex, "CurrentDomainOnUnhandledException");

      // When the runtime is terminating, the exception is only logged. The message box is also
      // skipped unless the model exists and its status is Running.
      if (e.IsTerminating) return;

      var app = Current as App;

      var model = app?.Resources[AppDataModelResourceKey] as AppDataModel;

      Log.Trace("{0}. ApplicationStatus: \"{1}\"", "CurrentDomainOnUnhandledException", model?.Status);

      if (model == null || model.Status != ApplicationStatus.Running) {
        return;
      }

      Log.Trace("{0}. Opening the message box...", "CurrentDomainOnUnhandledException");

      // An exception object that is not an Exception is shown if it is a string; otherwise the
      // message text is null.
      MessageBox.Show(
        app.MainWindow,
        ex != null ? ex.GetFullMessage() : e.ExceptionObject as string,
        "Unhandled Exception",
        MessageBoxButton.OK, MessageBoxImage.Error);

      Log.Trace("{0}. The message box has closed", "CurrentDomainOnUnhandledException");
    }

    private void ApplicationStartup(object sender, StartupEventArgs e) {
      Log.Debug("{0}", "ApplicationStartup");

      // Logs the exception, shows it on the dispatcher thread and marks it handled so WPF does not
      // shut the application down.
      Current.DispatcherUnhandledException += (o, args) => {
        Log.Error(args.Exception, "DispatcherUnhandledException");

        Current.Dispatcher.Invoke(() => {
          try {
            Log.Error(args.Exception, "{0}. Unhandled exception", "DispatcherUnhandledException");

            MessageBox.Show(
              args.Exception.GetFullMessage(),
              "Unhandled exception",
              MessageBoxButton.OK,
              MessageBoxImage.Error);
          }
          catch (Exception ex) {
            Log.Error(ex, "{0}. Failed to show exception message.", "DispatcherUnhandledException");
          }
        });

        args.Handled = true;
      };

      CommandProcess = new Controller.CommandProcess();
      CommandProcess.CloseRequest += CommandProcessCloseRequest;

      var model = (AppDataModel)Resources[AppDataModelResourceKey];
      model.Settings.ServiceModel.PropertyChanged += (o, args) => {
        if (args.PropertyName != "ServiceStatus")
          return;

        // A null status is treated as a disconnect. StartPending and ContinuePending cause no
        // action, and the handler waits for the next settled status.
        switch ((o as ServiceModel).ServiceStatus) {
          case null:
            OnServiceDisconnect();
            break;
          case ServiceControllerStatus.Running:
            OnServiceConnect();
            break;
          case ServiceControllerStatus.Stopped:
          case ServiceControllerStatus.StopPending:
          case ServiceControllerStatus.PausePending:
          case ServiceControllerStatus.Paused:
            OnServiceDisconnect();
            break;
          case ServiceControllerStatus.StartPending:
          case ServiceControllerStatus.ContinuePending:
            break;
        }
      };
    }

    private void OnServiceConnect() {
      Log.Debug("{0}", "OnServiceConnect");

      // Subscribes on a background task, passing true, the attempt count of 4 and a function that
      // multiplies its argument by 1000 to Invoke.
      Task.Factory
        .StartNew(
          () => GetChannelFactory(CommandProcess)
                  .Invoke(f => f.Subscribe(ProcessId), true, CommunicationAttemptCount, x => x * 1000))
          .ContinueWith(
            task => { },
            TaskContinuationOptions.OnlyOnFaulted);
    }

    private void OnServiceDisconnect() {
      Log.Debug("OnServiceDisconnect");

      // The factory is fetched once so that the unsubscribe call and both close attempts use the
      // same object.
      var channel = GetChannelFactory(CommandProcess);
      var timeout = TimeSpan.FromMilliseconds(10 * 1000);

      // The first continuation runs unless the unsubscribe task was canceled, so a faulted
      // unsubscribe still closes the channel with a 10 s timeout. The second continuation is
      // chained to the first, so it runs only if that close attempt faulted; it logs the error and
      // tries to close again.
      Task.Factory
        .StartNew(() => channel.Invoke(f => f.Unsubscribe(ProcessId), false))
          .ContinueWith(
            task => {
              Log.Trace("{0}. Closing the communication channel... Timeout: \"{1}\"", "OnServiceDisconnect", timeout);
              channel.CloseClient(timeout);
            },
            TaskContinuationOptions.NotOnCanceled)
          .ContinueWith(
            task => {
              Log.Error(task.Exception, "OnServiceDisconnect");

              Log.Trace("{0}. Closing the communication channel... Timeout: \"{1}\"", "OnServiceDisconnect", timeout);
              channel.CloseClient(timeout);
            },
            TaskContinuationOptions.OnlyOnFaulted);
    }

    private void CommandProcessCloseRequest(object sender, CloseRequestEventArgs e) {
      Log.Debug("{0}. Code: \"{1}\"", "CommandProcessCloseRequest", e.Code);

      var model = ((AppDataModel)Resources[AppDataModelResourceKey]);

      // SoftwareUpdate maps to ClosingToUpdate, and every other code maps to Closing.
      switch (e.Code) {
        case ProcessCloseCode.SoftwareUpdate:
          model.Status = ApplicationStatus.ClosingToUpdate;
          break;
        default:
          model.Status = ApplicationStatus.Closing;
          break;
      }
    }

    private void ApplicationExit(object sender, ExitEventArgs e) {
      Log.Debug("{0}. ApplicationExitCode: \"{1}\"", "ApplicationExit", e.ApplicationExitCode);

      try {
        // Unsubscribes synchronously on a fresh channel. If this throws, the CloseRequest handler
        // stays attached and the error is logged.
        GetChannelFactory(CommandProcess)
          .CreateChannel().Unsubscribe(ProcessId);

        CommandProcess.CloseRequest -= CommandProcessCloseRequest;
      }
      catch (Exception ex) {
        Log.Error(ex, "ApplicationExit");
      }
      finally {
        // Runs whether or not unsubscribing succeeded. It reads the field directly, so no new
        // factory is built just to be closed.
        _channelFactory?.CloseClient(TimeSpan.FromMilliseconds(10 * 1000));
      }

      // Set after the channel teardown, and the as cast tolerates a missing resource.
      var appModel = Resources[AppDataModelResourceKey] as AppDataModel;

      if (appModel != null)
        appModel.Status = ApplicationStatus.ClosingDesktopSession;
    }
  }
}
