using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Destination;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>The settings of a backup job: what it backs up and where it stores the backups.</summary>
	public class BackupJobSettingsModel : BaseJobSettingsModel
	{
		public BackupJobSettingsModel(int? jobId = null, DesktopChannelHandler channel = null, JobType jobType = Job.JobType.SqlBakup)
			: base(jobType, jobId, channel)
		{
			base.JobInfo = new BackupJobInfoModel(channel) { JobId = jobId, JobSettings = this };
			_systemCredentials = new SystemCredentialsModel(channel);
			// The databases are read through the job's connection.
			JobCredentials.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(JobCredentialsModel.Id))
				{
					JobInfo.DatabaseItems.CredentialsId = JobCredentials.Id;
				}
			};
		}

		private SystemCredentialsModel _systemCredentials;

		public new BackupJobInfoModel JobInfo => (BackupJobInfoModel)base.JobInfo;

		/// <summary>The Windows account the job runs under.</summary>
		public SystemCredentialsModel SystemCredentials
		{
			get { return _systemCredentials; }
			set { SetField(ref _systemCredentials, value ?? new SystemCredentialsModel()); }
		}

		protected override void OnJobIdChanged(int? jobId)
		{
			if (JobInfo != null)
			{
				JobInfo.JobId = jobId;
			}
		}

		public JobDestinationItemsModel DestinationItems { get; } = new JobDestinationItemsModel();

		/// <summary>A backup runs with at least one database and one destination.</summary>
		public override JobStartManuallyResultState CheckBeforeRun()
		{
			var state = JobStartManuallyResultState.None;
			if (!JobInfo.DatabaseItems.HasAny)
			{
				state |= JobStartManuallyResultState.DbListEmpty;
			}
			if (DestinationItems.JobDestinationItems.Count == 0)
			{
				state |= JobStartManuallyResultState.DestinationListEmpty;
			}
			return state == JobStartManuallyResultState.None ? JobStartManuallyResultState.OK : state;
		}
	}
}
