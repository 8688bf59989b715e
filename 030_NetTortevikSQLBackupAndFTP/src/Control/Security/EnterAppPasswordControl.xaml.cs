/*
 * Lets the user enter the application password and, on OK, stores it in the shared AppModel and
 * runs the command that loads job items. Filling the box with the stored password and the OK work
 * are both posted at ApplicationIdle priority, so they run after pending layout and input. While
 * OK work runs, the disabled box and _isRunning keep the command from being enabled again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.DorneDex.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Security
{
    /// <summary>
    /// A user control for entering app password.
    /// </summary>
    public partial class EnterAppPasswordControl
    {
        /// <summary>
        /// True only while the OK work is executing; read by the OK command's CanExecute.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// A default constructor.
        /// </summary>
        public EnterAppPasswordControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred until the dispatcher is idle so the box is loaded and can take focus when
            // the stored password is restored.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                AppPasswordBox.Password = AppModel.Instance.AppPassword?.ToPlainString();
                AppPasswordBox.Focus();
            }));
        }

        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK is available only when no load is running and the box holds a non-empty password.
            e.CanExecute = (!_isRunning) && !string.IsNullOrEmpty(AppPasswordBox.Password);
        }

        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                AppPasswordBox.IsEnabled = false;
                _isRunning = true;
                try
                {
                    var appModel = AppModel.Instance;
                    // The typed password is turned into a SecureString before it replaces the
                    // shared model's password, then job items are loaded.
                    appModel.AppPassword = AppPasswordBox.Password.ToSecureString();
                    appModel.JobItems.LoadJobItemsCommand.Execute(appModel.JobItems);
                }
                finally
                {
                    // Runs even if storing the password or loading jobs throws, so the box never
                    // stays disabled.
                    AppPasswordBox.IsEnabled = true;
                    _isRunning = false;
                }
            }));
        }

        /// <summary>
        /// Selecting all text on focus lets newly typed input replace the restored password.
        /// </summary>
        private void AppPasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.PasswordBox)?.SelectAll();
        }
    }
}
