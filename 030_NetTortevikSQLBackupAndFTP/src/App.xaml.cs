/*
 * Hosts the WPF application's process-wide error handling, startup setup and external-link
 * opening. Startup applies the saved UI language, registers the Rebex license and Ed25519 support,
 * and subscribes error handlers for command failures, dispatcher exceptions and AppDomain
 * exceptions. Each error path first reports through the AppModel channel service, and if that call
 * throws it falls back to EmergencyTraceError. EmergencyTraceError hands the message and stack
 * trace to a command-line tool in the application folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using NLog;
using PRINORA.Channel.Contract.Tools;
using Net.Tortevik.PRINORA.Context.Converters;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.AppOptions.Language;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Tools.Exceptions;
using Rebex;
using Rebex.Security.Cryptography;
using Net.Tortevik.DorneDex.Tools.Encryption;

namespace Net.Tortevik.SQLBackupAndFTP {
    public partial class App : Application {
        /// <summary>
        /// Runs once before any App member is used, so AppModel.IgnoreStatusService is fixed from
        /// the command line for the whole process. The match on -ignoreStatusService is
        /// case-insensitive, so -IGNORESTATUSSERVICE also sets it.
        /// </summary>
        static App () {
            AppModel.IgnoreStatusService
                = Environment.GetCommandLineArgs()
                             .Any(s => s.Equals("-ignoreStatusService", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Uses String2ToUriConverter to combine the page address with the utm text, then navigates
        /// through the Ads model's command. A null uri skips navigation and only logs. Exceptions
        /// are logged, not rethrown, so callers never see a failure.
        /// </summary>
        public static void OpenPage (Uri uri, string utm) {
            Log.Debug("{0}. Uri: \"{1}\"; Utm: \"{2}\"", nameof(OpenPage), uri, utm);

            try {
                if (uri != null) {
                    var converter = new String2ToUriConverter();

                    // A converter result that is not a Uri, including null, is treated as an empty
                    // location and only logged.
                    if (!(converter.Convert(new object[] {uri, utm}, typeof(Uri), null, Thread.CurrentThread.CurrentUICulture) is Uri absoluteUri)) {
                        Log.Warn("{0}. Location is empty", nameof(OpenPage));
                    } else {
                        Log.Debug("{0}. Starting location... Location: \"{1}\"", nameof(OpenPage), absoluteUri);
                        AppModel.Instance.Ads.RequestNavigateCommand.Execute(absoluteUri);
                    }
                }
            } catch (Exception ex) {
                Log.Error(ex, nameof(OpenPage));
            }

            Log.Debug("{0}. Return", nameof(OpenPage));
        }

        /// <summary>
        /// Routes every CommandFactory error to the shared error dialog. It marks the error handled
        /// after showing it.
        /// </summary>
        private static void CommandFactoryOnCommandError(object sender, CommandErrorEventArgs e) {
            ShowErrorMessage(e.Error);
            e.IsHandled = true;
        }

        /// <summary>
        /// Shows the error to the user, then records it through the channel service. For an
        /// AggregateException each inner exception's full text goes on its own line. For example,
        /// two inner failures give a two-line message.
        /// </summary>
        public static void ShowErrorMessage (Exception exception) {
            Log.Debug("{0}. Exception: {1}", nameof(ShowErrorMessage), exception);

            var aggEx = exception as AggregateException;

            var message = aggEx == null
                ? exception.GetFullText()
                : string.Join(Environment.NewLine, aggEx.InnerExceptions.Select(x => x.GetFullText()));

            // Invoke is synchronous, so the method waits until the user dismisses the box before
            // tracing the error. The active window is preferred as owner, with the main window
            // next, and an ownerless box when neither exists.
            Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(msg => {
                                                                                         var mainWindow = Current?.MainWindow;
                                                                                         var window =
                                                                                                 Current?.Windows
                                                                                                        .Cast<Window>()
                                                                                                        .FirstOrDefault(x => x.IsActive)
                                                                                             ?? mainWindow;

                                                                                         if (window == null) {
                                                                                             MessageBox.Show(msg, mainWindow?.Title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                                                                                         } else {
                                                                                             MessageBox.Show(window, msg, mainWindow?.Title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                                                                                         }
                                                                                     }), message);

            // If the channel service call throws, the error is still recorded through the separate
            // emergency process.
            try {
                AppModel.Instance.AppController.ChannelHandler
                        .RunF(service => service.TraceError(message, exception?.StackTrace));
            } catch (Exception ex) {
                Log.Error(ex, "{0}. Can't trace the error", nameof(ShowErrorMessage));
                EmergencyTraceError(message, exception?.StackTrace);
            }

            Log.Debug("{0}. Return", nameof(ShowErrorMessage));
        }

        /// <summary>
        /// The saved language is applied first; if that throws, English is forced so the UI still
        /// has a language.
        /// </summary>
        private void App_OnStartup (object sender, StartupEventArgs e) {
            try {
                LanguageCultureHelper.ApplyLanguage(LanguageCultureHelper.GetSavedLanguageCode());
            } catch (Exception ex) {
                Log.Error(ex, "{0}. Failed to apply saved UI language.", nameof(App_OnStartup));
                LanguageCultureHelper.ApplyLanguage("en");
            }

            // A license key is set only when none is configured yet, together with registering
            // Ed25519 with Rebex.
            if (string.IsNullOrEmpty(Licensing.Key)) {
                Licensing.Key = "Code:REBEX_LICENSE_KEY_PLACEHOLDER".DecryptString(true);
                AsymmetricKeyAlgorithm.Register(Ed25519.Create);
            }

            CommandFactory.CommandError += CommandFactoryOnCommandError;

            // Marking the exception handled keeps the dispatcher loop, and so the application,
            // running after the trace attempt.
            Dispatcher.UnhandledException += (o, args) => {
                var message = args.Exception.GetFullText();
                var stackTrace = args.Exception.StackTrace;

                try {
                    AppModel.Instance.AppController.ChannelHandler
                            .RunF(service => service.TraceError("Unhandled exception. " + message, stackTrace));
                } catch (Exception ex) {
                    EmergencyTraceError(ex.Message,
                                        ex.StackTrace);
                    Log.Error(ex, "{0}. Dispatcher.UnhandledException", "UnhandledException");
                }

                args.Handled = true;
            };

            // This handler only traces and cannot keep the process alive. A thrown object that is
            // not an Exception yields the text "Unknow error." and a null stack trace.
            AppDomain.CurrentDomain.UnhandledException += (o, args) => {
                var err = args.ExceptionObject as Exception;
                var message = err?.Message ?? err?.ToString() ?? "Unknow error.";
                var stackTrace = err?.StackTrace;

                try {
                    AppModel.Instance.AppController.ChannelHandler
                            .RunF(service => service.TraceError("Unhandled exception. " + message, stackTrace));
                } catch (Exception ex) {
                    EmergencyTraceError(ex.Message,
                                        ex.StackTrace);
                    Log.Error(ex, "{0}. AppDomain.CurrentDomain.UnhandledException", "UnhandledException");
                }
            };

            // Sets the default Language of every FrameworkElement to the culture current at this
            // point, after the language step above, so bindings format numbers and dates with it
            // instead of WPF's built-in default.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                                                               new FrameworkPropertyMetadata(XmlLanguage
                                                                       .GetLanguage(System.Globalization
                                                                                          .CultureInfo
                                                                                          .CurrentCulture
                                                                                          .IetfLanguageTag)));
        }

        /// <summary>
        /// Failures while notifying the model of closing are swallowed so application exit always
        /// completes.
        /// </summary>
        private void App_Exit (object sender, ExitEventArgs e) {
            try {
                AppModel.Instance.NotifyClose();
            } catch (Exception) {
                // ignored
            }
        }

        /// <summary>
        /// Last-resort error reporting that starts DorneDex.Job.Cli.exe from the entry assembly's
        /// folder. The stack trace travels through a uniquely named temp file, and the message
        /// travels on the command line. Write and start failures are both ignored, so this method
        /// never throws from those steps.
        /// </summary>
        private static void EmergencyTraceError (string message, string stackTrace) {
            var appDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            try {
                File.WriteAllText(tempFile, stackTrace);
            } catch (Exception ex) {}

            // Double quotes become apostrophes and trailing backslashes are removed. Otherwise the
            // message could close the quoted argument early, or escape the closing quote that
            // follows it.
            var safeMessage = message?.Replace("\"", "'").TrimEnd('\\');
            var args = $"-reportPrinoraError -pathToStackTraceFile \"{tempFile}\" -errorMessage \"{safeMessage}\"";
            var path = Path.Combine(appDirectory, "DorneDex.Job.Cli.exe");

            try {
                using (Process.Start(path, args)) {}
            } catch (Exception ex) {}
        }

        /// <summary>
        /// Fetched on each access rather than cached in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
