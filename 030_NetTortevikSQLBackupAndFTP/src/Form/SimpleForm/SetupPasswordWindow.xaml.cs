/*
 * Keeps two WPF PasswordBox controls in step with a PasswordSetupModel taken from the DataContext.
 * PasswordBox.Password is not bound, so the window copies values both ways. It listens to the
 * model's PropertyChanged and handles each box's PasswordChanged event. Wiring starts on the first
 * activation and can move to a new DataContext after that. OK is enabled only while the
 * confirmation matches, and both OK and Cancel end the dialog through DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Net.Tortevik.SQLBackupAndFTP.Control.Common;
using Net.Tortevik.PRINORA.Context.Model.Security;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm
{
    /// <summary>
    /// Interaction logic for SetupPasswordWindow.xaml
    /// </summary>
    public partial class SetupPasswordWindow
    {
        /// <summary>
        /// Marks that the first activation has attached the model. Later DataContext changes are
        /// then handled by the changed-event handler, not by OnActivated.
        /// </summary>
        private bool _shown;

        public SetupPasswordWindow()
        {
            InitializeComponent();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Activated fires on every focus return, so the flag stops the handler being
            // subscribed again each time.
            if (!_shown)
            {
                _shown = true;
                SetDataContext(this.DataContext as PasswordSetupModel);
            }
        }

        private void SetupPasswordWindow_OnClosed(object sender, EventArgs e)
        {
            // Clearing the flag lets a later activation of this instance run the attach step
            // again.
            _shown = false;
            DropDataContext();
        }

        /// <summary>
        /// Subscribes to the model and pushes its values into the boxes. A null or
        /// non-PasswordSetupModel context is ignored.
        /// </summary>
        private void SetDataContext(PasswordSetupModel dataContext = null)
        {
            if (dataContext != null)
            {
                // listening to data context event properties
                dataContext.PropertyChanged += OnDataContextPropertyChanged;
                // initializing controls
                InitializeControls(dataContext);
            }
        }

        private void DropDataContext(PasswordSetupModel dataContext = null)
        {
            if (dataContext != null)
            {
                // stop listen to data context event properties
                dataContext.PropertyChanged -= OnDataContextPropertyChanged;
            }
        }

        private void SetupPasswordWindow_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before the first activation, OnActivated does the attaching, so acting here too
            // would subscribe twice.
            if (_shown)
            {
                // dropping last data context
                var lastContext = e.OldValue as PasswordSetupModel;
                if (lastContext != null)
                {
                    DropDataContext(lastContext);
                }

                // overriding context
                var dataContext = e.NewValue as PasswordSetupModel;
                if (dataContext != null)
                {
                    SetDataContext(dataContext);
                }
            }
        }

        private void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Password")
            {
                // listening to password event property
                var dataContext = sender as PasswordSetupModel;
                // Setting PasswordBox.Password raises PasswordChanged, which writes back to the
                // model. The equality check stops a value arriving from the box from being written
                // into it again.
                if (dataContext.Password != PasswordBox1.Password)
                {
                    PasswordBox1.Password = dataContext.Password;
                }
            }
            else if (e.PropertyName == "ConfirmPassword")
            {
                // listening to confirm password event property
                var dataContext = sender as PasswordSetupModel;
                if (dataContext.ConfirmPassword != PasswordBox2.Password)
                {
                    PasswordBox2.Password = dataContext.ConfirmPassword;
                }
            }
        }

        private void InitializeControls(PasswordSetupModel dataContext = null)
        {
            if (dataContext != null)
            {
                // copying the model values into the controls and validating them
                PasswordBox1.Password = dataContext.Password;
                // Validation runs after each value is set, so the initial state already shows any
                // errors.
                PasswordBox1.ValidatePasswordBox("Password");
                PasswordBox2.Password = dataContext.ConfirmPassword;
                PasswordBox2.ValidatePasswordBox("ConfirmPassword");
            }
        }

        private void PasswordBox1_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as PasswordSetupModel;
            var passwordBox = sender as PasswordBox;
            dataContext.Password = passwordBox.Password;
            // The confirmation check depends on both values, so a change to the first password
            // revalidates the second box.
            PasswordBox2.ValidatePasswordBox("ConfirmPassword");
        }

        private void PasswordBox2_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as PasswordSetupModel;
            var passwordBox = sender as PasswordBox;
            dataContext.ConfirmPassword = passwordBox.Password;
            // Here the sender is PasswordBox2 itself.
            passwordBox.ValidatePasswordBox("ConfirmPassword");
        }

        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // Selecting all on focus lets typing replace an existing password. Empty boxes are
            // left alone.
            if (!string.IsNullOrEmpty(passwordBox.Password))
            {
                passwordBox.SelectAll();
            }
        }

        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var dataContext = e.Parameter as PasswordSetupModel;
            // The model comes from the command parameter, not the DataContext. A missing model
            // keeps OK disabled.
            e.CanExecute = dataContext != null && dataContext.IsConfirmPasswordMatching;
        }

        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            this.DialogResult = true;
        }

        private void CancelCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {            
            e.CanExecute = true;
        }

        private void CancelCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
