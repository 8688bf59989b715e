using System;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Tools;

namespace DorneDex.App.Context.Model.Common
{
    /// <summary>
    /// Abstract model for the test.
    /// </summary>
    public abstract class AbstractTestModel: DataModel
    {
        /// <summary>
        /// Volatile because the getter lazily initialises it under double-checked locking.
        /// </summary>
        private volatile EnumModel<TestStatus> _status;
        private string _messageText;
        private volatile AsyncRelayCommand _runCommand;

        /// <summary>
        /// Current test status information.
        /// </summary>
        public EnumModel<TestStatus> Status
        {
            get
            {
                // Status is never null: it defaults to None on first read, and the setter rejects
                // null.
                if (_status == null)
                {
                    lock (SyncRoot)
                    {
                        if (_status == null)
                        {
                            _status = TestStatus.None;
                        }
                    }
                }
                return _status;
            }
            protected set
            {
                // The null check runs before the comparison, so a null assignment throws without
                // changing state.
                if (_status != (value ?? throw new ArgumentNullException(nameof(Status))))
                {
                    RaisePropertyChanging(nameof(Status));
                    _status = value;
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Current test textual message to display.
        /// </summary>
        public string MessageText
        {
            get => _messageText;
            set
            {
                if (_messageText != value)
                {
                    RaisePropertyChanging(nameof(MessageText));
                    _messageText = value;
                    RaisePropertyChanged(nameof(MessageText));
                }
            }
        }

        /// <summary>
        /// Run command.
        /// </summary>
        public AsyncRelayCommand RunCommand
        {
            get
            {
                // The command is created once, so the handlers are attached to it only once.
                if (_runCommand == null)
                {
                    lock (SyncRoot)
                    {
                        if (_runCommand == null)
                        {
                            _runCommand = CreateRunCommand();
                        }
                    }
                }
                return _runCommand;
            }
        }

        /// <summary>
        /// Initializes a default test run command.
        /// </summary>
        private AsyncRelayCommand CreateRunCommand()
        {
            var command = new AsyncRelayCommand(
                (p, ct) => OnExecuteCommand(p, ct),
                p => OnCanExecuteCommand(p));
            command.BeforeExecute += RunCommand_BeforeExecute;
            command.AfterExecute += RunCommand_AfterExecute;
            
            return command;
        }

        /// <summary>
        /// Goes to testing state th command. Executes only for the default commad.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void RunCommand_BeforeExecute(object sender, CommandBeforeExecuteEventArgs e)
        {
            // Raised before the test body runs, so bound views show Testing while the test is in
            // progress.
            Status = TestStatus.Testing;
        }

        /// <summary>
        /// Handles the test command finishing - sets correct status, attaches an exception to the message. Executes only for the default commad.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void RunCommand_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            // Any error counts as a failure; a cancellation that ends with an error is also
            // reported as Failed.
            Status = e.Error == null ? TestStatus.Success : TestStatus.Failed;

            // A successful run clears the previous message, because the error is null.
            MessageText = e.Error?.GetFullMessage();
            // Clearing the error marks it as handled here, so it is shown only through
            // MessageText.
            e.Error = null;
        }

        /// <summary>
        /// Test may perform the test. Executed only for the default command.
        /// </summary>
        /// <param name="parameter">User parameter</param>
        /// <returns>True if test might be performed</returns>
        protected virtual bool OnCanExecuteCommand(object parameter)
        {
            return true;
        }
        
        /// <summary>
        /// Performs the test.
        /// </summary>
        /// <param name="parameter">User parameter</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>The test task</returns>
        protected abstract Task OnExecuteCommand(object parameter, CancellationToken ct);
    }
}
