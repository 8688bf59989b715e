/*
 * Shared command that closes the Window passed as its parameter; any other parameter, including
 * null, makes it unavailable and Execute does nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Net.Tortevik.SQLBackupAndFTP.UiCommand {
    public sealed class CloseWindowCommand : ICommand {
        public static readonly ICommand Instance = new CloseWindowCommand();

        /// <summary>
        /// The private constructor leaves Instance as the only way to obtain the command.
        /// </summary>
        private CloseWindowCommand() { }

        public bool CanExecute(object parameter) {
            return parameter is Window;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter) {
            if (CanExecute(parameter)) {
                ((Window)parameter).Close();
            }

        }

        private void OnCanExecuteChanged() {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
