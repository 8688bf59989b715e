using System;
using System.ComponentModel;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.Schedule;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using ContractJobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>
	/// The settings of a job as its page edits them: its id (null until first saved), name and
	/// kind, its schedule, and where its saving stands. <see cref="SaveJobMetaInfoCommand"/> saves
	/// the name and kind (a new job gets its id so); <see cref="RunJobCommand"/> has the service
	/// run it now, once <see cref="CheckBeforeRun"/> finds nothing missing.
	/// </summary>
	public abstract class BaseJobSettingsModel : ModelBase, IDataErrorInfo, IWithJobCredentials
	{
		public const int MaxJobNameLength = 128;

		private readonly DesktopChannelHandler _channel;
		private int? _jobId;
		private string _jobName = string.Empty;
		private EnumModel<SaveJobState> _saveJobStatus = EnumModel<SaveJobState>.GetInstanse(SaveJobState.None);
		private ScheduleInfoModel _scheduleInfo;

		protected BaseJobSettingsModel(JobType jobType, int? jobId, DesktopChannelHandler channel)
		{
			JobType = EnumModel<JobType>.GetInstanse(jobType);
			_jobId = jobId;
			_channel = channel;
			_scheduleInfo = ScheduleInfoModel.FromContract(jobId, null, channel);
			JobCredentials = new JobCredentialsModel(this, channel);
			SaveJobMetaInfoCommand = CommandFactory.Create(p => SaveJobMetaInfo());
			RunJobCommand = CommandFactory.Create(p => Run(p is BackupType type ? type : BackupType.Full), p => JobId != null);
		}

		public int? JobId
		{
			get { return _jobId; }
			set
			{
				if (SetField(ref _jobId, value))
				{
					ScheduleInfo.JobId = value;
					OnJobIdChanged(value);
					OnPropertyChanged(nameof(ViewStatus));
				}
			}
		}

		public string JobName
		{
			get { return _jobName; }
			set { SetField(ref _jobName, value ?? string.Empty); }
		}

		public EnumModel<JobType> JobType { get; }

		/// <summary>What the job does (null: a kind whose page edits none).</summary>
		public JobInfo.JobInfoModel JobInfo { get; protected set; }

		/// <summary>New until the job is saved, then edited.</summary>
		public EnumModel<ViewStatus> ViewStatus => EnumModel<ViewStatus>.GetInstanse(JobId == null ? Model.ViewStatus.New : Model.ViewStatus.Edit);

		/// <summary>The job list the job was opened from (null: none).</summary>
		public JobItemsModel JobItems { get; set; }

		/// <summary>The connection the job backs up through.</summary>
		public JobCredentialsModel JobCredentials { get; }

		public EnumModel<SaveJobState> SaveJobStatus
		{
			get { return _saveJobStatus; }
			set { SetField(ref _saveJobStatus, value); }
		}

		public ScheduleInfoModel ScheduleInfo
		{
			get { return _scheduleInfo; }
			set { SetField(ref _scheduleInfo, value ?? ScheduleInfoModel.FromContract(JobId, null, _channel)); }
		}

		public DelegateCommand SaveJobMetaInfoCommand { get; }

		/// <summary>Runs the job now; the parameter is the kind of backup (a full one when none).</summary>
		public DelegateCommand RunJobCommand { get; }

		protected DesktopChannelHandler Channel => _channel ?? AppModel.Instance.AppController.ChannelHandler;

		public string Error => this[nameof(JobName)];

		public virtual string this[string columnName]
		{
			get
			{
				if (columnName != nameof(JobName))
				{
					return null;
				}
				if (JobName.Trim().Length == 0)
				{
					return "Enter the job's name.";
				}
				if (JobName.Length > MaxJobNameLength)
				{
					return "The job's name is longer than " + MaxJobNameLength + " characters.";
				}
				return JobName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0
					? "The job's name can't hold characters that a file name can't."
					: null;
			}
		}

		/// <summary>Gives the job's new id to the parts that save through it.</summary>
		protected virtual void OnJobIdChanged(int? jobId)
		{
		}

		/// <summary>What the job lacks to run (nothing: OK).</summary>
		public virtual JobStartManuallyResultState CheckBeforeRun()
		{
			return JobStartManuallyResultState.OK;
		}

		public ContractJobType ContractJobType
		{
			get
			{
				switch (JobType.Value)
				{
					case Job.JobType.SqlRestore: return ContractJobType.Restore;
					case Job.JobType.Maintenance: return ContractJobType.Maintenance;
					default: return ContractJobType.Backup;
				}
			}
		}

		private void SaveJobMetaInfo()
		{
			var error = Error;
			if (error != null)
			{
				throw new InvalidOperationException(error);
			}
			var meta = new JobMetaInfo { Name = JobName.Trim(), JobType = ContractJobType };
			var jobId = JobId;
			JobId = Channel.RunF(s => s.SaveJobMetaInfo(jobId, meta)).GetValueOrThrow();
		}

		private void Run(BackupType backupType)
		{
			var state = CheckBeforeRun();
			if (state != JobStartManuallyResultState.OK)
			{
				throw new JobCannotStartException(state);
			}
			var jobId = JobId.Value;
			var key = Channel.SubscriptionId;
			Channel.RunF(s => s.RunJob(jobId, backupType, key)).GetValueOrThrow();
		}
	}
}
