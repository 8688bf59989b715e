using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.Restore;
using PRINORA.Channel.Contract.DataContract.Restore;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>The settings of a restore job: what it restores (<see cref="RestoreJobInfo"/>, edited through <see cref="JobInfo"/>, saved by <see cref="SaveRestoreJobInfoCommand"/>).</summary>
	public class RestoreJobSettingsModel : BaseJobSettingsModel
	{
		private RestoreJobInfo _restoreJobInfo;

		public RestoreJobSettingsModel(int? jobId = null, DesktopChannelHandler channel = null)
			: base(Job.JobType.SqlRestore, jobId, channel)
		{
			base.JobInfo = new RestoreJobInfoModel(channel) { JobId = jobId, JobSettings = this };
			SaveRestoreJobInfoCommand = CommandFactory.Create(p => Save(), p => RestoreJobInfo != null);
		}

		public RestoreJobInfo RestoreJobInfo
		{
			get { return _restoreJobInfo; }
			set
			{
				if (SetField(ref _restoreJobInfo, value))
				{
					JobInfo.Load(value);
				}
			}
		}

		/// <summary>What the job restores, as the page's restore controls edit it.</summary>
		public new RestoreJobInfoModel JobInfo => (RestoreJobInfoModel)base.JobInfo;

		protected override void OnJobIdChanged(int? jobId)
		{
			if (JobInfo != null)
			{
				JobInfo.JobId = jobId;
			}
		}

		public DelegateCommand SaveRestoreJobInfoCommand { get; }

		private void Save()
		{
			var jobId = JobId;
			var info = RestoreJobInfo = JobInfo.ToContract();
			JobId = Channel.RunF(s => s.SaveRestoreJobInfo(jobId, info)).GetValueOrThrow();
		}
	}
}
