/*
 * Code-behind for a dialog whose DataContext is an EmailAdvancedSettingsModel, covering the mail
 * server, user name, password, a test email and an OAuth sign-in. Text boxes push every edit to
 * the model at once, and the PasswordBox is kept in step with the model's Password by hand in both
 * directions. The test email runs through an AsynсCommandProgressManager that is built on Loaded
 * around the model's TestEmailCommand and reports success or failure in message boxes. Sign-in
 * opens the provider address from the OAuth model and then shows EmailWaitCodeWindow modally over
 * this dialog. The progress manager is released by Dispose, which Unloaded, OnClosed and the
 * public Dispose all reach.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using Net.Tortevik.PRINORA.Context.Resources;
using Net.Tortevik.SQLBackupAndFTP.Control.Common;
using Net.Tortevik.SQLBackupAndFTP.Form.Email;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    /// <summary>
    /// Interaction logic for EmailAdvancedSettingWindow.xaml
    /// </summary>
    public partial class EmailAdvancedSetting: IDisposable
    {
        /// <summary>
        /// Created in the Loaded handler only when DataContext is the settings model, so it is null
        /// before that and after Dispose; every release path checks for null.
        /// </summary>
        AsynсCommandProgressManager _testProgressManager;

        public EmailAdvancedSetting()
        {
            InitializeComponent();
        }

        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose(true);
        }

        void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void Control_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Updating the source on every keystroke, instead of when focus is lost, lets the
            // model and its validation follow typing; a text box without a Text binding is
            // skipped.
            BindingExpression bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
        }

        void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // WPF cannot bind PasswordBox.Password, so the value is copied to the model here and
            // validation is then re-run under the model's Password property name.
            PasswordBox passwordBox = sender as PasswordBox;
            EmailAdvancedSettingsModel emailAdvancedSettingsModel = passwordBox.DataContext as EmailAdvancedSettingsModel;
            if (emailAdvancedSettingsModel != null)
            {
                emailAdvancedSettingsModel.Password = passwordBox.Password;
                passwordBox.ValidatePasswordBox(nameof(emailAdvancedSettingsModel.Password));
            }
        }

        void TestClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as EmailAdvancedSettingsModel;
            // Each click passes a new TestArgsModel; the progress manager made in the Loaded
            // handler shows progress and the result. Nothing runs if DataContext is not the
            // settings model.
            model?.TestEmailCommand.Execute(new TestArgsModel());
        }

        /// <summary>
        /// The provider's sign-in: the service gives the address where the user signs in, which is
        /// opened, and the code the user brings back is changed for the account in EmailWaitCodeWindow.
        /// </summary>
        void SignInButton_OnClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as EmailAdvancedSettingsModel;
            if (model != null)
            {
                model.EmailOauth.GetAuthUrlCommand.Execute(null);
                // AuthUrl is read straight after the command runs; if it is not an absolute URI,
                // for example null or relative, no page is opened and no wait window appears.
                if (Uri.TryCreate(model.EmailOauth.AuthUrl, UriKind.Absolute, out var uri))
                {
                    AppModel.Instance.Ads.RequestNavigateCommand.Execute(uri);
                    // The wait window is owned by this dialog and shares the OAuth model, so the
                    // code entered there is stored on the same object the sign-in began with.
                    var window = new EmailWaitCodeWindow
                    {
                        Owner = this,
                        DataContext = model.EmailOauth
                    };
                    window.ShowDialog();
                }
            }
        }

        void TypeOnChanged(object sender, RoutedEventArgs e)
        {
            BindingExpression bindingExpression;
            // Both named text boxes are null-checked because the fields are not yet set if this
            // handler fires before those controls are created.
            if (UserNameTextBox != null)
            {
                bindingExpression = UserNameTextBox.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
            }
 
            if (SmtpServerNameTextBox != null)
            {
                bindingExpression = SmtpServerNameTextBox.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
            }
            //Workaround to clear error binding when unchecked
            bindingExpression = PasswordBox.GetBindingExpression(DataContextProperty);
            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
        }

        void EmailAdvancedSetting_OnSourceInitialized(object sender, EventArgs e)
        {
            this.RemoveIcon();
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so a replaced
        /// model can no longer rewrite this box, and then loads and validates the new password.
        /// </summary>
        void PasswordBox_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = e.OldValue as EmailAdvancedSettingsModel;
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= AdvancedSettingOnPropertyChanged;
            }

            var newModel = e.NewValue as EmailAdvancedSettingsModel;
            if (newModel != null)
            {
                newModel.PropertyChanged += AdvancedSettingOnPropertyChanged;
                PasswordBox.Password = newModel.Password;
                PasswordBox.ValidatePasswordBox(nameof(newModel.Password));
            }
        }

        void AdvancedSettingOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IEmailAdvancedSettings.Password))
            {
                EmailAdvancedSettingsModel model = sender as EmailAdvancedSettingsModel;
                // The comparison stops a loop: setting Password raises PasswordChanged, which
                // writes the model and raises PropertyChanged again, but on that second pass the
                // values match and nothing is set.
                if (PasswordBox.Password != model.Password)
                {
                    PasswordBox.Password = model.Password;
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The progress manager is disposed here only while DataContext is the settings model.
            if (DataContext is EmailAdvancedSettingsModel)
            {
                _testProgressManager?.Dispose();
            }
        }

        void EmailAdvancedSetting_OnLoaded(object sender, RoutedEventArgs e)
        {
            var model = DataContext as EmailAdvancedSettingsModel;
            if (model != null)
            {
                // On success an information box titled with the window title is shown; on failure
                // the exception message is shown with an empty caption.
                _testProgressManager = new AsynсCommandProgressManager(model.TestEmailCommand, this, Resource.Ui_TestEmailLabel,
                    () => { MessageBox.Show(this, Resource.Ui_TestEmailSuccessMessage, Title, MessageBoxButton.OK, MessageBoxImage.Information);}, 
                    (exception) => { MessageBox.Show(this, exception.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);}
                );
                // Gives the PasswordBox its starting value, since it has no binding to fill it.
                PasswordBox.Password = model.Password;
            }
        }

        void SuccessBackupTypes_OnFilter(object sender, FilterEventArgs e)
        {
            EnumSelectModel<BackupType> enumModel = e.Item as EnumSelectModel<BackupType>;
            // Keeps only EnumSelectModel<BackupType> items whose Value is above
            // BackupType.Unknown; any other item is rejected.
            e.Accepted = enumModel != null && enumModel.Value > BackupType.Unknown;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Clearing the field after disposal means a second call, from Unloaded, OnClosed or
            // Dispose(), does nothing.
            if (_testProgressManager != null)
            {
                _testProgressManager.Dispose();
                _testProgressManager = null;
            }
        }
    }
}
