using System;
using System.Windows.Controls;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
	public partial class RestoreJobSettingsControl : UserControl, IDisposable
	{
		public RestoreJobSettingsControl()
		{
			InitializeComponent();
		}

		public void Dispose()
		{
			DataContext = null;
		}
	}
}
