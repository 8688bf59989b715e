/*
 * Runs the connection editor window and wires it to the save and load commands of the
 * ConnectionEditModel in its DataContext. Handlers are attached on first activation, moved when
 * the DataContext changes while shown, and detached on close. Before a save, it checks for another
 * connection with the same server type and name. With no such match it may test the connection
 * first, using ConnectionTestWindow, and cancels the save unless the test or the user approves.
 * With a match it asks through a confirm dialog to replace that connection and cancels the
 * original save.
 */
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using Tortevik.SqlServerMeta;
using DorneDex.App.Config.Resources;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DorneDex.App.Config.Forms.Connections
{
    /// <summary>
    /// Interaction logic for ConnectionEditWindow.xaml
    /// </summary>
    public partial class ConnectionEditWindow : Window
    {
        /// <summary>
        /// True from the first activation until close; it keeps the command handlers from being
        /// attached more than once per showing.
        /// </summary>
        private bool _shown;

        public ConnectionEditWindow()
        {
            InitializeComponent();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activated fires every time the window regains focus, so the flag limits subscription
            // to the first activation.
            if (!_shown)
            {
                var connectionEdit = DataContext as ConnectionEditModel;

                if (connectionEdit != null)
                {
                    SetDataContext(connectionEdit);
                }

                _shown = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Detaches only if OnActivated attached; clearing the flag lets a later activation
            // attach again.
            if (_shown)
            {
                _shown = false;

                var connectionEdit = DataContext as ConnectionEditModel;

                if (connectionEdit != null)
                {
                    DropDataContext(connectionEdit);
                }
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Changes before the first activation are ignored because OnActivated picks up
            // whatever DataContext is current then.
            if (_shown)
            {
                // unset old connection
                if (e.OldValue is ConnectionEditModel oldConnectionEdit)
                {
                    DropDataContext(oldConnectionEdit);
                }

                // set new connection
                if (e.NewValue is ConnectionEditModel newConnectionEdit)
                {
                    SetDataContext(newConnectionEdit);
                }
            }
        }

        /// <summary>
        /// Must stay paired with DropDataContext on the same model; otherwise the model keeps this
        /// window's handlers and they fire after it closes.
        /// </summary>
        private void SetDataContext(ConnectionEditModel connectionEdit)
        {
            connectionEdit.SaveCommand.BeforeExecute += SaveCommand_BeforeExecute;
            connectionEdit.SaveCommand.AfterExecute += SaveCommand_AfterExecute;

            connectionEdit.LoadCommand.AfterExecute += LoadCommand_AfterExecute;
        }

        private void DropDataContext(ConnectionEditModel connectionEdit)
        {
            connectionEdit.SaveCommand.BeforeExecute -= SaveCommand_BeforeExecute;
            connectionEdit.SaveCommand.AfterExecute -= SaveCommand_AfterExecute;

            connectionEdit.LoadCommand.AfterExecute -= LoadCommand_AfterExecute;
        }

        private void ServerTypesCombobox_Loaded(object sender, RoutedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            // open combobox on new connection
            comboBox.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(
                () =>
                {
                    // Idle priority lets bindings settle first; a null selection means the server
                    // type is not chosen yet or has not loaded.
                    if (comboBox.SelectedValue == null)
                    {
                        var connectionEdit = DataContext as ConnectionEditModel;

                        if (connectionEdit != null)
                        {
                            // The wait of up to one minute runs on a pool thread so the UI stays
                            // responsive; a null CurrentTask counts as done, and a timeout leaves
                            // the combo box closed.
                            Task.Run(new Action(
                                () =>
                                {
                                    // wait until connection load async task has been completed
                                    if (connectionEdit.LoadCommand.CurrentTask?.Wait(TimeSpan.FromMinutes(1)) ?? true)
                                    {
                                        // Back on the dispatcher thread to touch the control; the
                                        // server type is checked again because the load may have
                                        // set it meanwhile.
                                        comboBox.Dispatcher.InvokeAsync(new Action(
                                            () =>
                                            {
                                                if (connectionEdit.ServerType.ServerType == ServerType.Undefined)
                                                {
                                                    comboBox.IsDropDownOpen = true;
                                                    comboBox.Focus();
                                                }
                                            }
                                        ), DispatcherPriority.ApplicationIdle);
                                    }
                                }
                            ));
                        }
                    }
                }
            ));
        }

        private void ConnectionTestCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any parameter that is not a valid connection outside editing disables the test.
            e.CanExecute = e.Parameter is AbstractConnectionModel connection && connection.IsValid && !connection.IsEditing;
        }

        private void ConnectionTestCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Log.Debug($"{nameof(ConnectionTestCommand_Executed)}. Begin. Sender: \"{sender}\"; EventArgs: \"{e}\".");

            // With the Test purpose, ConnectionTestWindow does not close itself on success, so the
            // user sees the result.
            var connectionTest = new ConnectionTestModel(e.Parameter as AbstractConnectionModel, ConnectionTestPurpose.Test);
            var connectionTestWindow =
                new ConnectionTestWindow()
                {
                    Owner = this,
                    DataContext = connectionTest,
                };

            connectionTestWindow.ShowDialog();

            Log.Debug($"{nameof(ConnectionTestCommand_Executed)}. Return.");
        }

        private void LoadCommand_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            // refresh CanExecute state of commands
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(
                () =>
                {
                    // Forces WPF to re-query CanExecute, such as the IsValid check above, after
                    // loading changed the model.
                    CommandManager.InvalidateRequerySuggested();
                }
            ));
        }

        private void SaveCommand_BeforeExecute(object sender, CommandBeforeExecuteEventArgs e)
        {
            Log.Debug($"{nameof(SaveCommand_BeforeExecute)}. Begin. Sender: \"{sender}\"; EventArgs: \"{e}\".");

            // This handler may run off the UI thread, so DataContext is read through the
            // dispatcher.
            var connectionEdit = Dispatcher.Invoke(new Func<ConnectionEditModel>(
                () =>
                {
                    return DataContext as ConnectionEditModel;
                }
            ));
            var connection = e.Parameter as AbstractConnectionModel;

            // find another connection with same server type and name
            var sameConnection = connectionEdit.ConnectionList.Items.FirstOrDefault(x =>
                x.ServerType == connection.ServerType &&
                connection.Id?.LocalId != x.Id?.LocalId &&
                x.Name.Equals(connection.Name, StringComparison.CurrentCultureIgnoreCase)
            );

            // Example: the list holds "Sales" for SQL Server with LocalId 1, and a new connection
            // "sales" of the same type has a null Id. The names match ignoring case and the
            // LocalIds differ, so "Sales" is found and the replace branch runs.
            if (sameConnection == null)
            {
                // Invoke hands back the Task once the async lambda reaches its first await; the
                // rest continues on the dispatcher, and this thread blocks at task.Wait below.
                var task = Dispatcher.Invoke(new Func<Task<bool?>>(
                    async () =>
                    {
                        var configServiceFactory = LocalChannels.CreateConfigurationServiceFactory();
                        // Reads the general app settings through the configuration service; when
                        // TestDbmsConnectionBeforeSave is off, the lambda returns true and the
                        // save proceeds untested.
                        var testDbmsConnectionBeforeSave =
                            (await configServiceFactory.UsingAsync<IConfigService, AppGeneralSettingsInfo>(
                                f => f.GetAppSettings(AppSettingsGroup.General) as AppGeneralSettingsInfo,
                                CancellationToken.None
                            ))
                            .TestDbmsConnectionBeforeSave;

                        if (testDbmsConnectionBeforeSave)
                        {
                            var connectionTest = new ConnectionTestModel(connection, ConnectionTestPurpose.Save);

                            // The token only serves to end the 1.5 second wait early.
                            using (var cts = new CancellationTokenSource())
                            {
                                EventHandler<CommandAfterExecuteEventArgs> dt = null;
                                // Cancelling wakes Task.Delay as soon as the test finishes; the
                                // empty catch absorbs an ObjectDisposedException if the test ends
                                // after the using block has disposed the source.
                                dt = (x, y) =>
                                {
                                    try
                                    {
                                        cts.Cancel();
                                    }
                                    catch // nosonar
                                    { }
                                };

                                // Subscribed before Execute so a test that finishes at once still
                                // cuts the wait short.
                                connectionTest.RunCommand.AfterExecute += dt;

                                connectionTest.RunCommand.Execute(connectionTest.Connection);

                                try
                                {
                                    // Example: a test done in 400 ms ends the delay at about 400
                                    // ms through cancellation; one taking 3 s leaves the delay to
                                    // run out at 1500 ms, and the status is read while the test
                                    // may still be running.
                                    await Task.Delay(TimeSpan.FromMilliseconds(1500), cts.Token);
                                }
                                catch // nosonar
                                { } // pass
                                finally
                                {
                                    // Detached in finally so the handler does not outlive this
                                    // wait, whether the delay completed or was cancelled.
                                    connectionTest.RunCommand.AfterExecute -= dt;
                                }
                            }

                            // A success within the wait saves without showing any window.
                            if (connectionTest.Status == TestStatus.Successful)
                            {
                                return true;
                            }
                            else
                            {
                                // Otherwise the still-running or failed test is shown modally, and
                                // its dialog result decides the save.
                                var connectionTestWindow =
                                    new ConnectionTestWindow()
                                    {
                                        Owner = this,
                                        DataContext = connectionTest,
                                    };

                                // Covers a test that succeeds between the status check and the
                                // window appearing; the posted check closes the window with true
                                // once the model reports success.
                                connectionTestWindow.Shown +=
                                    new EventHandler<EventArgs>(
                                        (windowSender, args) =>
                                        {
                                            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                new Action<Window, ConnectionTestModel>((window, model) =>
                                                {
                                                    if (model.Status == TestStatus.Successful)
                                                    {
                                                        window.DialogResult = true;
                                                    }
                                                }),
                                                windowSender as Window,
                                                connectionTest
                                            );
                                        }
                                    );

                                // ConnectionTestWindow returns true on success or when the user
                                // chooses to save anyway, and false on cancel.
                                return connectionTestWindow.ShowDialog();
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                ));

                try
                {
                    // Blocks until the whole async lambda finishes, including any modal test
                    // window.
                    task.Wait();

                    // Example: a false or null result gives GetValueOrDefault() false, so Cancel
                    // is true and the save stops.
                    e.Cancel = !task.Result.GetValueOrDefault();
                }
                catch (AggregateException exception) when (exception.InnerException is TaskCanceledException)
                {
                    // When the task ends by cancellation, Cancel is false and the save goes on.
                    e.Cancel = !true;
                }
            }
            else
            {
                // The confirm dialog's command does the saving itself through
                // ConnectionController.SaveConnectionAsync.
                var commandStatus = Dispatcher.Invoke(new Func<CommandStatus>(
                    () =>
                    {
                        var model = new CommandConfirmInfo()
                        {
                            Owner = this,
                            CommandAction = new Func<object, CancellationToken, Task>(
                                async (x, ct) =>
                                {
                                    await ConnectionController.SaveConnectionAsync(connectionEdit.ConnectionList, x as AbstractConnectionModel, ct);
                                }
                            ),
                            CommandParameter = e.Parameter,
                            Title = Application.Current.MainWindow.Title,
                            Header = string.Format(Resource.Ui_SaveDBMSConnectionHeader1, connection.ServerType.DisplayText),
                            Text = string.Format(Resource.Ui_ReplaceDBMSConnectionRequest2, connection.ServerType.DisplayText, connection.DisplayName),
                            ProgressText = string.Format(Resource.Ui_SaveDBMSConnectionProgressText2, connection.ServerType.DisplayText, connection.DisplayName),
                            CanCloseInProgress = true,
                        }.CreateDataModel();

                        // copy id of connection with same name of same server type to keep versions in sync
                        model.Command.BeforeExecute += (s1, e1) =>
                        {
                            // Runs only when the confirmed command starts, so choosing not to
                            // replace leaves the edited connection's Id unchanged.
                            connection.Id = sameConnection.Id;
                        };

                        // Blocks on the modal confirm dialog and returns its command status.
                        return CommandConfirmWindow.ShowDialog(model, this);
                    }
                ));

                // The original save is always cancelled here, because any replacement was already
                // written by the confirm dialog's command.
                e.Cancel = true;

                // A positive status closes the editor; it is queued so it runs after this handler
                // has returned.
                if (commandStatus > 0)
                {
                    Dispatcher.InvokeAsync(new Action(
                        () =>
                        {
                            DialogResult = true;
                        }
                    ),
                    DispatcherPriority.Normal);
                }
            }

            Log.Debug($"{nameof(SaveCommand_BeforeExecute)}. Return.");
        }

        private void SaveCommand_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            // The Log getter looks the logger up on every access, so a local avoids a second
            // lookup.
            var log = Log;

            log.Debug($"{nameof(SaveCommand_AfterExecute)}. Begin.");

            // Closes the editor after a successful save, deferred to idle priority so the current
            // dispatch finishes first.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(
                () =>
                {
                    DialogResult = true;
                }
            ));

            log.Debug($"{nameof(SaveCommand_AfterExecute)}. Return.");
        }

        /// <summary>
        /// Resolves the logger again on every access instead of caching it in a field.
        /// </summary>
        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
