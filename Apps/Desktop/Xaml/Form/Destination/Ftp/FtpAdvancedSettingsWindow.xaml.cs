using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Destination.Ftp
{
	public partial class FtpAdvancedSettingsWindow : Window
	{
		public FtpAdvancedSettingsWindow()
		{
			InitializeComponent();
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult also closes a window opened with ShowDialog.
			DialogResult = true;
		}
	}
}
