using System;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Tools;

namespace DorneDex.App.Context.Model.Common
{
    /// <summary>
    /// Model handling the long operation that needs confirmation. Optionally handles countdown before operation beginning.
    /// </summary>
    public class CommandConfirmModel: DataModel
    {
        /// <summary>
        /// Backing fields are assigned directly in the constructor, so no change events are raised
        /// during construction.
        /// </summary>
        private string _title;
        private string _header;
        private string _displayText;
        private string _text;
        private string _progressText;
        private string _successText;
        private string _errorText;
        private AsyncRelayCommand _command;
        private EnumModel<CommandStatus> _status;
        private bool _canCancel;
        private bool _runCommandImmediately;

        /// <summary>
        /// Starts in the Created state, where DisplayText shows the confirmation text.
        /// </summary>
        public CommandConfirmModel(Func<object, CancellationToken, Task> commandAction, string commandGroupName,
            string title, string header, string text, string progressText)
        {
            if(commandAction == null)
            {
                throw new ArgumentNullException(nameof(commandAction));
            }
            // The action is wrapped in a new lambda, so this model alone owns the command it
            // subscribes to.
            _command = new AsyncRelayCommand(async (x, ct) => await commandAction(x, ct), commandGroupName);
            SetCommand(_command);
            _title = title;
            _header = header;
            _text = text;
            _progressText = progressText;
            _status = new EnumModel<CommandStatus>(CommandStatus.Created);
            // Must come after the status and texts are set, because GetDisplayText reads them.
            _displayText = GetDisplayText();
        }


        /// <summary>
        /// User-provided parameter.
        /// </summary>
        public object Parameter { get; set; }

        /// <summary>
        /// Title bar label.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    RaisePropertyChanging(nameof(Title));
                    _title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }
        
        /// <summary>
        /// Header label.
        /// </summary>
        public string Header
        {
            get => _header;
            set
            {
                if (_header != value)
                {
                    RaisePropertyChanging(nameof(Header));
                    _header = value;
                    RaisePropertyChanged(nameof(Header));
                }
            }
        }
        
        /// <summary>
        /// A text to display in the main content area depending on the current state of the operation.
        /// </summary>
        public string DisplayText
        {
            get => _displayText;
            private set
            {
                if (_displayText != value)
                {
                    RaisePropertyChanging(nameof(DisplayText));
                    _displayText = value;
                    RaisePropertyChanged(nameof(DisplayText));
                }
            }
        }

        /// <summary>
        /// Gets the text for the current operation state. 
        /// </summary>
        /// <returns>The text for the current operation state</returns>
        private string GetDisplayText()
        {
            // Cancelled and Failed both show ErrorText; a status outside the listed ones shows
            // nothing.
            switch (Status.Value)
            {
                case CommandStatus.Created:
                    return Text;
                
                case CommandStatus.Running:
                    return ProgressText;
                
                case CommandStatus.Success:
                    return SuccessText;
                
                case CommandStatus.Failed:
                case CommandStatus.Cancelled:
                    return ErrorText;
                
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Asking user for operation sonfirmation text.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                // Like the other texts, this setter refreshes DisplayText.
                if (_text != value)
                {
                    RaisePropertyChanging(nameof(Text));
                    _text = value;
                    RaisePropertyChanged(nameof(Text));
                    DisplayText = GetDisplayText();
                }
            }
        }

        /// <summary>
        /// Confirmation operation progress display text. 
        /// </summary>
        public string ProgressText
        {
            get => _progressText;
            set
            {
                if (_progressText != value)
                {
                    RaisePropertyChanging(nameof(ProgressText));
                    _progressText = value;
                    RaisePropertyChanged(nameof(ProgressText));
                    DisplayText = GetDisplayText();
                }
            }
        }
        
        /// <summary>
        /// Operation success display text.  
        /// </summary>
        public string SuccessText
        {
            get => _successText;
            set
            {
                if (_successText != value)
                {
                    RaisePropertyChanging(nameof(SuccessText));
                    _successText = value;
                    RaisePropertyChanged(nameof(SuccessText));
                    DisplayText = GetDisplayText();
                }
            }
        }
        
        /// <summary>
        /// Operation error display text.
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            private set
            {
                if (_errorText != value)
                {
                    RaisePropertyChanging(nameof(ErrorText));
                    _errorText = value;
                    RaisePropertyChanged(nameof(ErrorText));
                    DisplayText = GetDisplayText();
                }
            }
        }

        /// <summary>
        /// True if operation error shold be pushed to the parent view for handling.
        /// </summary>
        public bool PushError { get; set; }

        /// <summary>
        /// The command to execute.
        /// </summary>
        public AsyncRelayCommand Command
        {
            get => _command;
            // Handlers are moved from the old command to the new one so that the model never
            // listens to two commands.
            private set
            {
                if (_command != value)
                {
                    RaisePropertyChanging(nameof(Command));
                    if (_command != null)
                    {
                        DropCommand(_command);
                    }
                    _command = value;
                    if (_command != null)
                    {
                        SetCommand(_command);
                    }
                    RaisePropertyChanged(nameof(Command));
                }
            }
        }

        /// <summary>
        /// Sets the command execution handlers.
        /// </summary>
        /// <param name="command">The command to set</param>
        private void SetCommand(AsyncRelayCommand command)
        {
            command.BeforeExecute += Command_BeforeExecute;
            command.AfterExecute += Command_AfterExecute;
        }

        /// <summary>
        /// Drops the command completion handlers.
        /// </summary>
        /// <param name="command">The command to set</param>
        private void DropCommand(AsyncRelayCommand command)
        {
            command.BeforeExecute -= Command_BeforeExecute;
            command.AfterExecute -= Command_AfterExecute;
        }

        /// <summary>
        /// Switches model into the running state.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void Command_BeforeExecute(object sender, CommandBeforeExecuteEventArgs e)
        {
            Status = CommandStatus.Running;
        }

        /// <summary>
        /// Switches model into completed state, handles the error.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void Command_AfterExecute(object sender, CommandAfterExecuteEventArgs e)
        {
            // On success ErrorText keeps any earlier value, but it is not displayed, because
            // Success shows SuccessText.
            if (e.Error == null)
            {
                Status = CommandStatus.Success;
                return;
            }
            else
            {
                // Status is set before ErrorText, so DisplayText switches to the error text and
                // then refreshes once the message is filled in.
                Status = e.IsCancelled
                    ? CommandStatus.Cancelled
                    : CommandStatus.Failed;
            }
            ErrorText = e.Error.GetFullMessage();
            // Leaving the error on the event args passes it on to the parent view; clearing it
            // marks it as handled here.
            if (!PushError)
            {
                e.Error = null;
            }
        }

        /// <summary>
        /// Gets/sets currnet operation status.
        /// </summary>
        public EnumModel<CommandStatus> Status
        {
            get => _status;
            private set
            {
                if (_status != (value ?? throw new ArgumentNullException(nameof(Status))))
                {
                    RaisePropertyChanging(nameof(Status));
                    _status = value;
                    RaisePropertyChanged(nameof(Status));
                    // Every status change recomputes DisplayText, which keeps it matched to the
                    // current state.
                    DisplayText = GetDisplayText();
                }
            }
        }

        /// <summary>
        /// True if user may close window when operatioin is in progress.
        /// </summary>
        public bool CanCloseInProgress { get; set; }

        /// <summary>
        /// True if operation may ba cancelled before moving to the "running" state.
        /// </summary>
        public bool CanCancel
        {
            get => _canCancel;
            set
            {
                if (_canCancel != value)
                {
                    RaisePropertyChanging(nameof(CanCancel));
                    _canCancel = value;
                    RaisePropertyChanged(nameof(CanCancel));
                }
            }
        }

        /// <summary>
        /// True a command will be executed immediately with no counting.
        /// </summary>
        public bool RunCommandImmediately
        {
            get => _runCommandImmediately;
            set
            {
                if (_runCommandImmediately != value)
                {
                    RaisePropertyChanging(nameof(RunCommandImmediately));
                    _runCommandImmediately = value;
                    RaisePropertyChanged(nameof(RunCommandImmediately));
                }
            }
        }

        /// <summary>
        /// Countdown from n seconds.
        /// </summary>
        public int CountdownSeconds { get; set; }
    }
}
