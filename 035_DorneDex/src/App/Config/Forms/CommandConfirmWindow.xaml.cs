/*
 * Asks the user to confirm a command, runs it, and reflects its CommandStatus in which buttons are
 * enabled. None allows Yes and No, InProgress allows Cancel, and Error, Succeeded or Canceled
 * allow Close. The static ShowDialog puts the CommandConfirmModel in DataContext, may start the
 * command before showing, and returns the model's status after the modal closes. First activation
 * hooks the command's AfterExecute and then either runs the command or creates an optional
 * countdown that presses Yes when it runs out. A finished command closes the window by itself
 * unless it failed or SuccessText is set.
 */
using System.Windows.Controls;
using System;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Threading;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using DorneDex.App.Config.Resources;
using System.Diagnostics.CodeAnalysis;

namespace DorneDex.App.Config.Forms
{
    /// <summary>
    ///     Interaction logic for CommandConfirmWindow.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public partial class CommandConfirmWindow : Window
    {
        /// <summary>
        /// Guards the one-time setup on first activation and the teardown on close; while it is
        /// false, DataContext changes are not hooked.
        /// </summary>
        private bool _shown;

        /// <summary>
        /// Null when no countdown applies; it is stopped on Yes and on close.
        /// </summary>
        private CountdownTimerModel _countdownTimer;

        public CommandConfirmWindow()
        {
            InitializeComponent();
        }

        private void YesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is CommandConfirmModel commandConfirm
                           && commandConfirm.Status == CommandStatus.None;
        }

        private void YesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Stopping the timer first keeps the countdown from pressing Yes again while the
            // command runs.
            _countdownTimer?.Stop();
            var commandConfirm = (CommandConfirmModel) e.Parameter;
            commandConfirm.Command.Execute(commandConfirm.Parameter);

            // A requery is forced once the dispatcher is idle, so the buttons' CanExecute handlers
            // are re-evaluated against the new Status.
            Dispatcher.InvokeAsync(
                () => CommandManager.InvalidateRequerySuggested(),
                DispatcherPriority.ApplicationIdle);
        }

        private void NoCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is CommandConfirmModel commandConfirm
                           && commandConfirm.Status == CommandStatus.None;
        }

        private void NoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is CommandConfirmModel commandConfirm
                           && commandConfirm.Status == CommandStatus.InProgress;
        }

        private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((CommandConfirmModel) e.Parameter).Command.Cancel();
            // The window closes right after cancellation is requested, without waiting for the
            // command to stop.
            DialogResult = false;
        }

        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is CommandConfirmModel commandConfirm
                           && (commandConfirm.Status == CommandStatus.Error
                               || commandConfirm.Status == CommandStatus.Succeeded
                               || commandConfirm.Status == CommandStatus.Canceled);
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (!_shown)
            {
                _shown = true;
                if (DataContext is CommandConfirmModel commandConfirm)
                {
                    // PushError stays off while this window shows the model and is switched back
                    // on in Window_Closed.
                    commandConfirm.PushError = false;
                    SetDataContext(commandConfirm);
                    // Runs at once only if nothing has started yet. Otherwise the user decides,
                    // with a countdown when CountdownSeconds is positive.
                    if (commandConfirm.RunCommandImmediately && commandConfirm.Status == CommandStatus.None)
                    {
                        commandConfirm.Command.Execute(commandConfirm.Parameter);
                    }
                    else
                    {
                        _countdownTimer = CreateCountdownTimer(commandConfirm);
                    }
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Blocks every way of closing, including the title bar, while the command is in
            // progress, unless the model sets CanCloseInProgress.
            e.Cancel = DataContext is CommandConfirmModel commandConfirm
                       && commandConfirm.Status == CommandStatus.InProgress
                       && !commandConfirm.CanCloseInProgress;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The _shown check keeps teardown from running for a window that never completed its
            // first activation.
            if (_shown)
            {
                _shown = false;
                _countdownTimer?.Stop();
                if (DataContext is CommandConfirmModel commandConfirm)
                {
                    commandConfirm.PushError = true;
                    DropDataContext((CommandConfirmModel) DataContext);
                }
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_shown)
            {
                if (e.OldValue is CommandConfirmModel oldCommandConfirm)
                {
                    DropDataContext(oldCommandConfirm);
                }

                if (e.NewValue is CommandConfirmModel newCommandConfirm)
                {
                    SetDataContext(newCommandConfirm);
                }
            }
        }

        private void SetDataContext(CommandConfirmModel commandConfirm)
        {
            commandConfirm.Command.AfterExecute += Command_AfterExecute;
        }

        private void DropDataContext(CommandConfirmModel commandConfirm)
        {
            commandConfirm.Command.AfterExecute -= Command_AfterExecute;
        }

        private void Command_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            #pragma warning disable 4014
            // The decision runs later on the window's thread and reads the model's current Status
            // rather than the event's error.
            Dispatcher.InvokeAsync(
                () =>
                {
                    if (DataContext is CommandConfirmModel confirm)
                    {
                        // Auto-closes only when there is no SuccessText to show and the command
                        // succeeded or was canceled; an error or a success message keeps the
                        // window open for Close.
                        if (string.IsNullOrEmpty(confirm.SuccessText) && (confirm.Status == CommandStatus.Succeeded
                                                                          || confirm.Status
                                                                          == CommandStatus.Canceled))
                        {
                            // Setting DialogResult throws when the window was not opened as a
                            // dialog; the exception is ignored and the window stays as it is.
                            try
                            {
                                DialogResult = true;
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                },
                DispatcherPriority.ApplicationIdle);
            #pragma warning restore 4014
        }

        private CountdownTimerModel CreateCountdownTimer(CommandConfirmModel confirmModel)
        {
            if (confirmModel == null)
            {
                throw new ArgumentNullException(nameof(confirmModel));
            }

            var countdownSeconds = confirmModel.CountdownSeconds;
            // For example, CountdownSeconds 5 creates a timer started with one-second spans and a
            // count of 5. A value of 0 or less yields null, leaving Yes or No to the user.
            var countdownTimer = countdownSeconds > 0
                ? new CountdownTimerModel()
                : null;
            if (countdownTimer != null)
            {
                countdownTimer.PropertyChanged += CountdownTimer_PropertyChanged;
                countdownTimer.Start(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), countdownSeconds);
            }

            return countdownTimer;
        }

        private void CountdownTimer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CountdownTimerModel.Value))
            {
                var countdownTimer = ((CountdownTimerModel) sender);
                // At zero or below, the Yes command runs with the Yes button's parameter, as a
                // click would, and the label is no longer updated.
                if (countdownTimer.Value <= 0)
                {
                    if (Resources["YesCommand"] is RoutedCommand yesCommand)
                    {
                        #pragma warning disable 4014
                        Dispatcher.InvokeAsync(
                            () => yesCommand.Execute(YesButton.CommandParameter, null),
                            DispatcherPriority.ApplicationIdle);
                        #pragma warning restore 4014
                        return;
                    }
                }

                #pragma warning disable 4014
                // Otherwise the Yes button's label shows the remaining count, formatted on the UI
                // thread at render priority.
                Dispatcher.InvokeAsync(
                    () => YesButton.Content = string.Format(Resource.Ui_YesCommandCountdownText1, countdownTimer.Value),
                    DispatcherPriority.Render);
                #pragma warning restore 4014
            }
        }

        public static CommandStatus ShowDialog(CommandConfirmInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            return ShowDialog(info.CreateDataModel(), info.Owner);
        }

        /// <summary>
        /// When RunCommandImmediately is set, the command is started here, before the modal opens;
        /// the result is read from the model after ShowDialog returns.
        /// </summary>
        public static CommandStatus ShowDialog(CommandConfirmModel model, Window owner)
        {
            var commandConfirmWindow = new CommandConfirmWindow
            {
                Owner = owner,
                DataContext = model
            };
            if (model.RunCommandImmediately)
            {
                model.Command.Execute(model.Parameter);
            }

            commandConfirmWindow.ShowDialog();

            // No is enabled only at None and does not run the command, so choosing it returns None
            // unless the status changes in the meantime.
            return model.Status.Value;
        }
    }
}
