using System;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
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

		/// <summary>The connection chosen in the connection window is linked to the job, as on the backup page.</summary>
		private void JobServerConnectionControl_OnServerConnectionSelected(object sender, Action3EventArgs<bool?, IWithJobCredentials, CredentialsItemModel> e)
		{
			if (e.Argument1 == true && e.Argument3 is { Id: { } })
			{
				e.Argument2.JobCredentials?.SaveJobCredentialsCommand.Execute(e.Argument3);
			}
		}
	}
}
