using System;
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
	/// from its control (FtpSettingsControl on JobDestinationFtpInfoModel); what only the other kinds
	/// have (a server, an account) keeps the defaults here: their controls are not built (see README).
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
		}

		public DestinationType DestinationType { get; }

		/// <summary>The destination as the service saved it, once OK went through.</summary>
		public JobLinkDestinationShortInfo Saved { get; private set; }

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
