using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract.Restore;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>The settings of a restore job: what it restores (<see cref="RestoreJobInfo"/>, saved by <see cref="SaveRestoreJobInfoCommand"/>).</summary>
	public class RestoreJobSettingsModel : BaseJobSettingsModel
	{
		private RestoreJobInfo _restoreJobInfo;

		public RestoreJobSettingsModel(int? jobId = null, DesktopChannelHandler channel = null)
			: base(Job.JobType.SqlRestore, jobId, channel)
		{
			SaveRestoreJobInfoCommand = CommandFactory.Create(p => Save(), p => RestoreJobInfo != null);
		}

		public RestoreJobInfo RestoreJobInfo
		{
			get { return _restoreJobInfo; }
			set { SetField(ref _restoreJobInfo, value); }
		}

		public DelegateCommand SaveRestoreJobInfoCommand { get; }

		private void Save()
		{
			var jobId = JobId;
			var info = RestoreJobInfo;
			JobId = Channel.RunF(s => s.SaveRestoreJobInfo(jobId, info)).GetValueOrThrow();
		}
	}
}
