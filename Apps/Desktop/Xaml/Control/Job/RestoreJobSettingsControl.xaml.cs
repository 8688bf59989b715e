using System;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Watcher;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job
{
	public partial class RestoreJobSettingsControl : UserControl, IDisposable
	{
		// As on the backup and maintenance pages: a new name in the header is saved as it changes.
		private readonly ModelWatcher _jobMetaInfoWatcher = new ModelWatcher(false, "JobName");

		public RestoreJobSettingsControl()
		{
			InitializeComponent();
			_jobMetaInfoWatcher.PropertyChanged += (s, e) => (DataContext as RestoreJobSettingsModel)?.SaveJobMetaInfoCommand.Execute();
		}

		private void RestoreJobSettingsControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			_jobMetaInfoWatcher.Model = e.NewValue as RestoreJobSettingsModel;
		}

		public void Dispose()
		{
			DataContext = null;
		}
	}
}
