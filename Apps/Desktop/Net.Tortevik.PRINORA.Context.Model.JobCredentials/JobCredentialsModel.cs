using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job;
using PRINORA.Channel.Contract.DataContract.Credentials;
using Tortevik.SqlServerMeta;
using Tortevik.SqlServerMeta.ServerFeature;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>
	/// The connection a job backs up through: the saved connection's id (null: none chosen yet),
	/// its name and server kind, and what that kind can do. <see cref="SaveJobCredentialsCommand"/>
	/// links the connection given as parameter to the job through the service.
	/// </summary>
	public class JobCredentialsModel : ModelBase
	{
		private readonly BaseJobSettingsModel _job;
		private readonly DesktopChannelHandler _channel;
		private long? _id;
		private string _name;
		private EnumModel<ServerType> _serverType;

		public JobCredentialsModel(BaseJobSettingsModel job, DesktopChannelHandler channel = null)
		{
			_job = job;
			_channel = channel;
			SaveJobCredentialsCommand = CommandFactory.Create(p => Save(p as CredentialsItemModel));
		}

		public long? Id
		{
			get { return _id; }
			set { SetField(ref _id, value); }
		}

		public string Name
		{
			get { return _name; }
			set { SetField(ref _name, value); }
		}

		/// <summary>The server's kind (null: no connection yet).</summary>
		public EnumModel<ServerType> ServerType
		{
			get { return _serverType; }
			set
			{
				if (SetField(ref _serverType, value))
				{
					OnPropertyChanged(nameof(Features));
				}
			}
		}

		/// <summary>What the server's kind can do; nothing while no connection is chosen.</summary>
		public ISqlServerFeatures Features => ServerType == null || ServerType.Value == global::Tortevik.SqlServerMeta.ServerType.Undefined
			? new EmptyServerFeatures()
			: ServerFeaturesFactory.GetServerFeatures(ServerType.Value);

		public DelegateCommand SaveJobCredentialsCommand { get; }

		/// <summary>Takes the connection the service gave for the job (null: none).</summary>
		public void Load(CredentialsShortInfo info)
		{
			Id = info?.Id?.LocalId;
			Name = info?.Name;
			ServerType = info == null ? null : EnumModel<ServerType>.GetInstanse(info.ServerType);
		}

		private void Save(CredentialsItemModel credentials)
		{
			var jobId = _job?.JobId ?? throw new InvalidOperationException("The job is not saved yet.");
			var id = credentials?.Id ?? throw new InvalidOperationException("The connection is not saved yet.");
			var channel = _channel ?? AppModel.Instance.AppController.ChannelHandler;
			channel.RunF(s => s.SaveJobCredentials(jobId, id)).GetValueOrThrow();
			if (_job is BackupJobSettingsModel backup && credentials.ServerType != null && credentials.ServerType.Value != ServerType?.Value)
			{
				// Another kind of server: the job takes that kind's backup options (the page's options row edits them).
				var serverType = credentials.ServerType.Value;
				backup.JobInfo.BackupOptions = Job.JobInfo.BackupOption.BaseBackupOptionsModel.FromContract(channel.RunF(s => s.GetDefaultBackupOptions(serverType)).GetValueOrThrow());
			}
			else if (_job is MaintenanceJobSettingsModel maintenance)
			{
				// The service reads a job's info as its server kind's, which the link has just set: its scripts are saved again as that kind's.
				maintenance.JobInfo.SaveJobInfoCommand.Execute();
			}
			Id = id;
			Name = credentials.Name;
			ServerType = credentials.ServerType;
		}
	}
}
