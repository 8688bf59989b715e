/*
 * Runs a connection test window around a ConnectionTestModel and turns its outcome into a dialog
 * result. On the first activation it queues the model's run command and raises Shown, which
 * subscribers can use to inspect the model. An AfterExecute handler closes the window with false
 * on cancellation and with true when a Save-purpose test succeeds. The buttons let the user
 * cancel, close with the success status, or accept a failed or warning Save test. Closing without
 * a result cancels a running test.
 */
using NLog;
using DorneDex.App.Config.Controls.Icons;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DorneDex.App.Config.Forms.Connections
{
    /// <summary>
    /// Interaction logic for ConnectionTestWindow.xaml
    /// </summary>
    public partial class ConnectionTestWindow : Window
    {
        /// <summary>
        /// Set on the first activation and cleared on close, so the test starts once per showing.
        /// </summary>
        private bool _shown;

        public ConnectionTestWindow()
        {
            InitializeComponent();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // The test is queued, so the synchronous Shown event below reaches subscribers before
            // the test starts.
            if (!_shown)
            {
                Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        RunTestCommand();
                    }
                ));

                _shown = true;

                Shown?.Invoke(this, e);
            }
        }

        public event EventHandler<EventArgs> Shown;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // A null DialogResult means the window was closed some other way, such as the title
            // bar; a running test is then cancelled.
            if (!DialogResult.HasValue)
            {
                (DataContext as ConnectionTestModel).RunCommand.Cancel();
            }

            _shown = false;
        }

        /// <summary>
        /// Unlike ConnectionEditWindow, this rewires the handler whether or not the window has been
        /// shown.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // unset old connection
            if (e.OldValue is ConnectionTestModel oldConnectionTest)
            {
                DropDataContext(oldConnectionTest);
            }

            // set new connection
            if (e.NewValue is ConnectionTestModel newConnectionTest)
            {
                SetDataContext(newConnectionTest);
            }
        }

        private void SetDataContext(ConnectionTestModel connectionTest)
        {
            connectionTest.RunCommand.AfterExecute += RunCommand_AfterExecute;
        }

        private void DropDataContext(ConnectionTestModel connectionTest)
        {
            connectionTest.RunCommand.AfterExecute -= RunCommand_AfterExecute;
        }

        private void RunCommand_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            // Marshals to the dispatcher before touching window state, since AfterExecute may not
            // be raised on the UI thread.
            Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    // test was cancelled
                    if (e.IsCancelled)
                    {
                        SetDialogResult(this, false);
                    }
                    // window is visible
                    else if (IsVisible)
                    {
                        // A Test-purpose window stays open after success to show the result; only
                        // a visible Save-purpose window closes itself.
                        var model = DataContext as ConnectionTestModel;

                        // window is in test and save mode
                        if (model != null && model.Purpose == ConnectionTestPurpose.Save && model.Status == TestStatus.Successful)
                        {
                            SetDialogResult(this, true);
                        }
                    }
                }
            ));
        }

        private static void SetDialogResult(Window window, bool dialogResult)
        {
            // WPF throws InvalidOperationException when DialogResult is set on a window that is
            // not modal or has closed; it is logged instead of propagated.
            try
            {
                window.DialogResult = dialogResult;
            }
            catch (Exception exception)
            {
                Log.Error(exception, nameof(SetDialogResult));
            }
        }

        private void RunTestCommand()
        {
            var connectionTest = DataContext as ConnectionTestModel;

            // A model whose status is no longer Unknown is not run again, so an existing result is
            // shown rather than replaced.
            if (connectionTest != null &&
                connectionTest.RunCommand.CanExecute(connectionTest.Connection) &&
                connectionTest.Status == TestStatus.Unknown
            )
            {
                connectionTest.RunCommand.Execute(connectionTest.Connection);
            }
        }

        private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while a test is running.
            e.CanExecute = (e.Parameter as ConnectionTestModel)?.RunCommand.IsRunning == true;
        }

        private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            (e.Parameter as ConnectionTestModel).RunCommand.Cancel();

            // False makes a pending save in ConnectionEditWindow cancel.
            DialogResult = false;
        }

        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var model = e.Parameter as ConnectionTestModel;

            // Example: a failed test closes with false and a successful one with true.
            DialogResult = model.Status == TestStatus.Successful;
        }

        private void CancelAndSaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var connectionTest = e.Parameter as ConnectionTestModel;

            // Enabled only after a failed or warning Save-purpose test; true lets the caller save
            // the connection anyway.
            e.CanExecute =
                connectionTest != null &&
                connectionTest.Purpose == ConnectionTestPurpose.Save &&
                (connectionTest.Status == TestStatus.Failed || connectionTest.Status == TestStatus.Warning);
        }

        private void CancelAndSaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void KeyCloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MessageContentControl_CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var contentControl = e.Source as ContentControl;

            if (contentControl != null)
            {
                var textBlock = contentControl.Content as TextBlock;

                if (textBlock != null)
                {
                    // TextRange collects the text of every inline in the block, not just a single
                    // run.
                    var textRange = new TextRange(textBlock.ContentStart, textBlock.ContentEnd);

                    Clipboard.SetText(textRange.Text);

                    return;
                }
            }

            // if nothing to copy, clear clipboard to prevent paste last thing copied
            Clipboard.Clear();
        }

        /// <summary>
        /// Returns the logger for this class, looked up on every access.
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
