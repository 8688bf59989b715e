using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.BackupOption;
using Net.Tortevik.PRINORA.Context.Model.NotificationChannel;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo
{
	/// <summary>
	/// What a job does, as its page edits it: the options of its server's backup, saved through
	/// the service by <see cref="SaveJobInfoCommand"/> once the job has an id.
	/// </summary>
	public abstract class JobInfoModel : ModelBase
	{
		private readonly DesktopChannelHandler _channel;
		private BaseBackupOptionsModel _backupOptions;

		protected JobInfoModel(DesktopChannelHandler channel)
		{
			_channel = channel;
			SaveJobInfoCommand = CommandFactory.Create(p => SaveJobInfo());
		}

		/// <summary>The settings of the job this info belongs to (null: none); they set it.</summary>
		public BaseJobSettingsModel JobSettings { get; set; }

		/// <summary>The job's id (null until the job is first saved); its settings model sets it.</summary>
		public int? JobId
		{
			get { return _jobId; }
			set
			{
				if (SetField(ref _jobId, value))
				{
					OnJobIdChanged(value);
				}
			}
		}

		private int? _jobId;

		protected virtual void OnJobIdChanged(int? jobId)
		{
		}

		public BaseBackupOptionsModel BackupOptions
		{
			get { return _backupOptions; }
			set { SetField(ref _backupOptions, value); }
		}

		/// <summary>The job's notification channels (each saved by its settings window).</summary>
		public JobNotificationChannelsModel NotificationChannels { get; } = new JobNotificationChannelsModel();

		public DelegateCommand SaveJobInfoCommand { get; }

		protected DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		private void SaveJobInfo()
		{
			if (JobId == null)
			{
				throw new InvalidOperationException("The job is not saved yet.");
			}
			JobId = Save(Channel, JobId.Value);
		}

		/// <summary>Sends the job's info to the service; returns the job's id.</summary>
		protected abstract int Save(DesktopChannelHandler channel, int jobId);
	}
}
