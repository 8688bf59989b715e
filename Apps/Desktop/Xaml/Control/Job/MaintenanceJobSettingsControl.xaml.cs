using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
	public partial class MaintenanceJobSettingsControl : UserControl
	{
		public MaintenanceJobSettingsControl()
		{
			InitializeComponent();
		}
	}
}
