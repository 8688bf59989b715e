using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
	public partial class CommonBackupJobSettingsControl : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML; nothing else happens here.
		/// </summary>
		public CommonBackupJobSettingsControl()
		{
			InitializeComponent();
		}
	}
}
