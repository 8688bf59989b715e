/*
 * Wires up the WPF application: startup hooks, error dialogs and a confirm-before-close flow.
 * Startup gives AppModel a way to run work on the UI thread, subscribes to command errors and
 * close requests, and then validates local settings. Unhandled dispatcher exceptions and command
 * errors are shown later, on the UI thread, in dialogs. A close request shows a countdown
 * confirmation dialog. If the user declines it, a stopwatch is started and further requests are
 * ignored for 30 minutes. On exit, NotifyClose is called and any exception it throws is swallowed.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Net.Tortevik.DorneDex.Log.Core;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using Net.Tortevik.DorneDex.Tools;
using DorneDex.App.Config.Forms;
using DorneDex.App.Config.Properties;
using DorneDex.App.Config.Tools;
using DorneDex.App.Config.Resources;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Config
{
    public partial class App : Application
    {
        #region Fields

        /// <summary>
        /// Null until a confirmation dialog is declined. It then measures the time since that
        /// answer and gates the next prompt.
        /// </summary>
        private Stopwatch _lastUpdateRequest;

        #endregion

        #region Event handling

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (sender is Dispatcher dispatcher)
            {
                // The message box is posted for later rather than shown inside the handler.
                // MainWindow is read when the message is posted. If it is null, the box has no
                // owner and uses the product name as its title.
                dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action<Window>(w =>
                    {
                        if (w == null)
                        {
                            MessageBox.Show(e.Exception.GetFullMessage(), ProductProvider.ProductInfo.ProductName,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            MessageBox.Show(w, e.Exception.GetFullMessage(), w.Title ?? ProductProvider.ProductInfo.ProductName,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }), MainWindow);
                // The exception is marked handled only when the sender is a Dispatcher. Otherwise
                // it stays unhandled.
                e.Handled = true;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var appModel = AppModel.Instance;
            appModel.OnInvokeInDispatcher = x =>
            {
                // After the action runs on the UI thread, InvalidateRequerySuggested makes WPF
                // re-check the CanExecute state of its commands.
                Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    x();
                    CommandManager.InvalidateRequerySuggested();
                }));
            };

            // Global command error handling
            RelayCommandManager.CommandError += RelayCommandManager_CommandError;

            // Command process events
            appModel.CommandProcess.CloseRequest += CommandProcess_CloseRequest;

            // Config validation
            ConfigurationTools.ValidateLocalSettings();
        }

        private void CommandProcess_CloseRequest(object sender, CloseRequestEventArgs e)
        {
            var app = AppModel.Instance;
            var lastUpdateRequest = _lastUpdateRequest;
            // Example: a decline at 10:00 followed by a request at 10:20 gives an elapsed time of
            // 20 minutes, so the request is ignored. A request at 10:31 prompts again. Requests
            // are also ignored while CloseStatus is not None, so dialogs do not stack.
            if (app.CloseStatus.Value == AppCloseStatus.None && (lastUpdateRequest == null || lastUpdateRequest.Elapsed.TotalMinutes >= 30))
            {
                // Switch to updating process
                app.CloseStatus = AppCloseStatus.Closing;
                // The local copy lets the old stopwatch be stopped after the field is cleared.
                _lastUpdateRequest = null;
                lastUpdateRequest?.Stop();

                Dispatcher.InvokeAsync(() =>
                {
                    var productProvider = ProductProvider;
                    if (CommandConfirmWindow.ShowDialog(new CommandConfirmInfo
                    {
                        Owner = Current.MainWindow,
                        CommandAction = async (x, ct) =>
                        {
                            // The action completes immediately, so the dialog's result depends
                            // only on the user's response.
                            await Task.Run(() => { });
                        },
                        Title = Current.MainWindow.Title,
                        Header = string.Format(Resource.Ui_AppUpdateHeader1, productProvider.ProductInfo.ProductName),
                        Text = string.Format(Resource.Ui_AppUpdateText1, productProvider.ProductInfo.ProductName),
                        CountdownSeconds = 30
                    }) == CommandStatus.Succeeded)
                    {
                        app.CloseStatus = AppCloseStatus.Closed;
                        Current.MainWindow.Close();
                    }
                    else
                    {
                        // Declining restores None and starts the 30-minute quiet period.
                        app.CloseStatus = AppCloseStatus.None;
                        _lastUpdateRequest = Stopwatch.StartNew();
                    }
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        private void RelayCommandManager_CommandError(object sender, CommandAfterExecuteEventArgs e)
        {
            // Cancelled commands show no dialog. In both cases Error is cleared, which marks the
            // error as handled.
            if (!e.IsCancelled)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action<Exception>(x =>
                {
                    ErrorWindow.ShowError(x);
                }), e.Error);
            }

            // Mark as handled
            e.Error = null;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            var appModel = AppModel.Instance;
            // NotifyClose failures are ignored so that the exit still completes.
            try
            {
                // Close app
                appModel.NotifyClose();
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }
}
