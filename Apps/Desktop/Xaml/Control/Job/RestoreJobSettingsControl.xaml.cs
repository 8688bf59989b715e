using System;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;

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
