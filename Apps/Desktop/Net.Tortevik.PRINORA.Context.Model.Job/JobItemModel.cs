using System;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Enum;
using ContractJobType = PRINORA.Channel.Contract.DataContract.Enum.JobType;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>
	/// A job of the job list: its id, name, kind, state and next start; <see cref="RunJobCommand"/>
	/// has the service run it now (a full backup, or the kind given as parameter).
	/// </summary>
	public class JobItemModel : ModelBase
	{
		private readonly Func<DesktopChannelHandler> _channel;
		private string _jobName;
		private EnumModel<JobStatus> _jobRunStatus;
		private DateTime? _nextStartTime;

		public JobItemModel(JobShortInfo info, Func<DesktopChannelHandler> channel)
		{
			_channel = channel;
			JobId = info.JobId;
			ContractJobType = info.JobType;
			JobType = EnumModel<JobType>.GetInstanse(ToApplicationModel(info.JobType));
			Update(info);
			RunJobCommand = CommandFactory.Create(p => Run(p as BackupType? ?? BackupType.Full));
		}

		public int JobId { get; }

		public ContractJobType ContractJobType { get; }

		public EnumModel<JobType> JobType { get; }

		public string JobName
		{
			get { return _jobName; }
			set { SetField(ref _jobName, value); }
		}

		public EnumModel<JobStatus> JobRunStatus
		{
			get { return _jobRunStatus; }
			set { SetField(ref _jobRunStatus, value); }
		}

		public DateTime? NextStartTime
		{
			get { return _nextStartTime; }
			set { SetField(ref _nextStartTime, value); }
		}

		public DelegateCommand RunJobCommand { get; }

		/// <summary>The service no longer holds the job (found when opening it).</summary>
		public bool IsDeleted
		{
			get { return _isDeleted; }
			set { SetField(ref _isDeleted, value); }
		}

		private bool _isDeleted;

		/// <summary>Takes the name, state and next start the service tells.</summary>
		public void Update(JobShortInfo info)
		{
			JobName = info.JobName;
			JobRunStatus = EnumModel<JobStatus>.GetInstanse(info.JobStatus);
			NextStartTime = info.NextStartTime;
		}

		public static JobType ToApplicationModel(ContractJobType type)
		{
			switch (type)
			{
				case ContractJobType.Restore: return Job.JobType.SqlRestore;
				case ContractJobType.Maintenance: return Job.JobType.Maintenance;
				default: return Job.JobType.SqlBakup;
			}
		}

		private void Run(BackupType backupType)
		{
			var channel = _channel();
			var jobId = JobId;
			var key = channel.SubscriptionId;
			channel.RunF(s => s.RunJob(jobId, backupType, key)).GetValueOrThrow();
		}
	}
}
