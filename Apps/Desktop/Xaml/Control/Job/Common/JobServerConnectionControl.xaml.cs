using System;
using System.Windows;
using System.Windows.Controls;
using Net.Tortevik.PRINORA.Context.Events;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using Net.Tortevik.SQLBackupAndFTP.Form;

namespace Net.Tortevik.SQLBackupAndFTP.Control.Job.Common
{
	/// <summary>
	/// A job's server connection. <see cref="ExecSelectSqlServerDialog"/> opens the connection
	/// window on the saved connections (<see cref="DialogCreated"/> before it shows) and tells the
	/// choice (<see cref="ServerConnectionSelected"/>: the window's answer, the job, the connection).
	/// </summary>
	public partial class JobServerConnectionControl : UserControl
	{
		public JobServerConnectionControl()
		{
			InitializeComponent();
		}

		public event EventHandler<Action1EventArgs<Window>> DialogCreated;

		public event EventHandler<Action3EventArgs<bool?, IWithJobCredentials, CredentialsItemModel>> ServerConnectionSelected;

		public bool? ExecSelectSqlServerDialog()
		{
			var job = DataContext as IWithJobCredentials;
			var credentials = new CredentialsModel();
			var window = new JobCredentialsWindow
			{
				Owner = Window.GetWindow(this),
				DataContext = credentials,
				CurrentCredentialsId = job?.JobCredentials?.Id
			};
			DialogCreated?.Invoke(this, new Action1EventArgs<Window>(window));
			var result = window.ShowDialog();
			ServerConnectionSelected?.Invoke(this, new Action3EventArgs<bool?, IWithJobCredentials, CredentialsItemModel>(result, job, credentials.SelectedCredentialsItem));
			return result;
		}

		private void SelectButton_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				ExecSelectSqlServerDialog();
			}
			catch (Exception ex)
			{
				MessageBox.Show(Window.GetWindow(this), ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
