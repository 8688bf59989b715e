/*
 * Code-behind for a dialog that takes an encryption password into a PasswordSetupModel. It has a
 * PasswordBox and a plain TextBox view of the same password, and text typed into the view is
 * copied into the PasswordBox. On the first activation after opening, focus goes to the
 * PasswordBox with its text selected, and links in the advanced text are opened with the system's
 * default handler.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Net.Tortevik.PRINORA.Context;
using Net.Tortevik.PRINORA.Context.Model.Security;
using Net.Tortevik.SQLBackupAndFTP.Form.Tools;

namespace Net.Tortevik.SQLBackupAndFTP.Form
{
    /// <summary>
    /// Interaction logic for EncryptionPasswordWindow.xaml
    /// </summary>
    public partial class EncryptionPasswordWindow
    {
        bool _shown;

        public EncryptionPasswordWindow()
        {
            InitializeComponent();
        }
        
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // _shown limits the focus and selection to the first activation, so switching back to
            // the window later keeps the caret where it was; OnClosed clears the flag.
            if (_shown == false)
            {
                _shown = true;

                PasswordBox.Focus();
                PasswordBox.SelectAll();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _shown = false;
        }

        void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordSetupModel passwordSetupModel = DataContext as PasswordSetupModel;
            if (passwordSetupModel != null)
            {
                PasswordBox passwordBox = sender as PasswordBox;
                // PasswordBox.Password cannot be bound, so each change is copied to the model by
                // hand.
                passwordSetupModel.Password = passwordBox.Password;
            }
        }

        void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }

        void EncryptionPasswordWindow_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the new DataContext and fills both the PasswordBox and its visible text view
            // from it.
            PasswordSetupModel oldModel = e.NewValue as PasswordSetupModel;
            if (oldModel != null)
            {
                PasswordBox.Password = oldModel.Password;
                PasswordBoxView.Text = oldModel.Password;
            }
        }

        void AdvancedTextBlock_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Process.Start opens the URI with the default handler, and the using block
                // disposes the returned Process; any exception is shown through
                // App.ShowErrorMessage.
                using (Process.Start(e.Uri.ToString()))
                {}
            }
            catch (Exception exception)
            {
                App.ShowErrorMessage(exception);
            }
        }

        void EncryptionPasswordWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            this.RemoveIcon();
        }

        void PasswordBoxView_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            // Copies only while the PasswordBox lacks focus, so text typed into the visible view
            // reaches the PasswordBox without overwriting the box while it is being typed in.
            if (!PasswordBox.IsFocused)
            {
                PasswordBox.Password = textBox?.Text ?? string.Empty;
            }
        }

        void PasswordBoxView_OnGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
