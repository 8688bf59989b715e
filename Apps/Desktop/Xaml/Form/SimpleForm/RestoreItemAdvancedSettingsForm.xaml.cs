using System.Windows;

namespace Net.Tortevik.SQLBackupAndFTP.Form.SimpleForm
{
	public partial class RestoreItemAdvancedSettingsForm : Window
	{
		public RestoreItemAdvancedSettingsForm()
		{
			InitializeComponent();
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window opened with ShowDialog closes it and makes
			// ShowDialog return true.
			DialogResult = true;
		}
	}
}
