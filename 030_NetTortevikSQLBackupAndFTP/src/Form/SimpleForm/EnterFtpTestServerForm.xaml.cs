/*
 * Collects an FTP test server address and port through bindings on the form itself. Static fields
 * carry the last values into the next instance. The constructor copies them in, and closing copies
 * them back.
 */
using System;
using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm
{
    /// <summary>
    /// Interaction logic for EnterFtpTestServerForm.xaml
    /// </summary>
    public partial class EnterFtpTestServerForm
    {
        /// <summary>
        /// Shared by all instances, so the previous dialog's entries prefill the next one; the
        /// defaults are null and 0.
        /// </summary>
        private static string _Address;
        private static int _Port;

        public EnterFtpTestServerForm()
        {
            InitializeComponent();
            this.Address = _Address;
            this.Port = _Port;
            // The plain auto-properties raise no change notifications, so the values are assigned
            // before the DataContext, so the bindings read them when they first evaluate.
            this.DataContext = this;
        }

        public string Address { get; set; }
        public int Port { get; set; }

        private void EnterFtpTestServerForm_OnClosed(object sender, EventArgs e)
        {
            // Runs on every close, OK or not, so the cancelled entries are also remembered.
            _Address = this.Address;
            _Port = this.Port;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
