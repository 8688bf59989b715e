/*
 * Shows an invalid-version notice and opens any link clicked in it through Process.Start,
 * reporting launch failures with App.ShowErrorMessage instead of letting them escape the handler.
 */
using System.Diagnostics;
using System.Windows.Navigation;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Tools
{
    public partial class InvalidAppVersionNotificationControl
    {
        public InvalidAppVersionNotificationControl()
        {
            InitializeComponent();
        }

        private void AdvancedTextBlock_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The returned Process, which may be null, is disposed at once; the launched
                // program is not tracked.
                using (Process.Start(e.Uri.ToString()))
                {
                }
            }
            catch (System.Exception ex)
            {
                App.ShowErrorMessage(ex);
            }
        }
    }
}
