using System.Windows;
using Net.Tortevik.PRINORA.Context.Model.Job;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.SQLBackupAndFTP.Form;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.JobSettingsDetail.Ext
{
	/// <summary>The job pages' shared steps.</summary>
	public static class JobAuthorizationExt
	{
		/// <summary>
		/// Edits the Windows account the job runs under on a copy (<see cref="SystemCredentialsWindow"/>,
		/// owned by the window of <paramref name="owner"/>); on OK the copy replaces the job's and is
		/// saved for the job. Returns the window's answer.
		/// </summary>
		public static bool? SetupJobAuthorization(this BackupJobSettingsModel model, DependencyObject owner)
		{
			if (!(model.SystemCredentials.Clone() is SystemCredentialsModel systemCredentials))
			{
				return null;
			}
			var result = new SystemCredentialsWindow
			{
				Owner = owner == null ? null : Window.GetWindow(owner),
				DataContext = systemCredentials
			}.ShowDialog();
			if (result == true)
			{
				model.SystemCredentials = systemCredentials;
				systemCredentials.SaveJobSystemCredentialsCommand.Execute(model);
			}
			return result;
		}
	}
}
