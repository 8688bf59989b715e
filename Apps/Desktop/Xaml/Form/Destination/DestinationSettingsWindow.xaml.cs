using System;
using System.Diagnostics;
using System.Windows;
using Net.Tortevik.PRINORA.Context.Model;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Destination;
using PRINORA.Channel.Contract.DataContract.Destination.Ftp;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.SQLBackupAndFTP.Form.Destination
{
	/// <summary>
	/// A new destination of a job, of the kind chosen in the destination type popup: the service's
	/// default settings of that kind (<c>LoadDefaultDestinationSettings</c>), with its name and the
	/// job's folder in it; OK saves it with the job (<c>SaveDestinationSettings</c>) and keeps the
	/// service's answer (<see cref="Saved"/>). An FTP/SFTP destination's server, login and test come
	/// from its control (FtpSettingsControl on JobDestinationFtpInfoModel); the keys and bucket of S3,
	/// S3-compatible, Azure and Backblaze are bound on the destination itself; the other kinds sign in
	/// (<see cref="SignIn"/>): Sign in opens the service's sign-in page, Confirm changes the code the
	/// page showed for the token the destination keeps.
	/// </summary>
	public partial class DestinationSettingsWindow : Window
	{
		public DestinationSettingsWindow(int jobId, DestinationTypeItemModel destinationType)
		{
			InitializeComponent();
			DestinationType = destinationType.DestinationType;
			Title = destinationType.Name;
			// The defaults may be another job's last destination of the kind: it becomes this job's.
			var info = AppModel.Instance.AppController.ChannelHandler.RunF(s => s.LoadDefaultDestinationSettings(jobId, DestinationType, null)).GetValueOrThrow();
			info.JobId = jobId;
			// An FTP/SFTP destination is edited through its model (FtpSettingsControl: server, login, test).
			DataContext = info is JobDestinationFtpInfo ftp ? JobDestinationFtpInfoModel.FromContract(ftp) : (object)info;
			SignIn = new DestinationSignInModel(DestinationType, info);
		}

		public DestinationType DestinationType { get; }

		/// <summary>The sign-in of a kind signed in to (Dropbox, Google Drive, OneDrive, Box, Yandex Disk).</summary>
		public DestinationSignInModel SignIn { get; }

		/// <summary>The destination as the service saved it, once OK went through.</summary>
		public JobLinkDestinationShortInfo Saved { get; private set; }

		private void SignInButton_OnClick(object sender, RoutedEventArgs e)
		{
			// A failure is shown by the app's error box and leaves no address to open.
			SignIn.GetAuthUrlCommand.Execute(null);
			if (SignIn.AuthUrl != null)
			{
				using (Process.Start(new ProcessStartInfo(SignIn.AuthUrl) { UseShellExecute = true }))
				{
				}
			}
		}

		private void OkButton_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (DataContext is JobDestinationFtpInfoModel ftp)
				{
					// The model checks the settings and saves them; a failure is shown by the app's error box.
					ftp.SaveCommand.Execute(null);
					Saved = ftp.Saved;
					if (Saved != null)
					{
						DialogResult = true;
					}
					return;
				}
				var info = (BaseJobDestintionInfo)DataContext;
				Saved = AppModel.Instance.AppController.ChannelHandler.RunF(s => s.SaveDestinationSettings(DestinationType, info)).GetValueOrThrow();
				DialogResult = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
