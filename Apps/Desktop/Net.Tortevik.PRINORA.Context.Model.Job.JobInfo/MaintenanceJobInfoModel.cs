using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Scripts;
using PRINORA.Channel.Contract.DataContract.JobInfo;
using PRINORA.Channel.Contract.DataContract.JobInfo.BackupOption.Common;
using PRINORA.Channel.Contract.DataContract.Maintenance;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo
{
	/// <summary>
	/// What a maintenance job runs, its scripts (on for a job that has none saved yet), saved with
	/// its mail and whether its runs go to the web log, as the service gave them.
	/// </summary>
	public class MaintenanceJobInfoModel : JobInfoModel
	{
		private readonly DesktopChannelHandler _channel;
		private ScriptsInfoModel _scriptsInfo;
		private EmailInfoModel _emailInfo;
		private bool _publishWebLog;

		public MaintenanceJobInfoModel(DesktopChannelHandler channel = null)
			: base(channel)
		{
			_channel = channel;
			_scriptsInfo = new ScriptsInfoModel(this) { IsEnabled = true };
			_emailInfo = new EmailInfoModel(channel);
		}

		/// <summary>The scripts the job runs.</summary>
		public ScriptsInfoModel ScriptsInfo
		{
			get { return _scriptsInfo; }
			set { SetField(ref _scriptsInfo, value ?? new ScriptsInfoModel(this)); }
		}

		/// <summary>Takes the job's info as the service gave it (none: a job saved without one).</summary>
		public void Load(BackupJobInfo info)
		{
			if (info != null)
			{
				ScriptsInfo = ScriptsInfoModel.FromContract(info.ScriptsInfo, this);
				_emailInfo = EmailInfoModel.FromContract(info.EmailInfo, JobId, _channel);
				_publishWebLog = info.CommonBackupOptionsInfo?.PublishWebLog ?? false;
			}
		}

		public MaintenanceJobInfo ToContract()
		{
			return new MaintenanceJobInfo
			{
				ScriptsInfo = ScriptsInfo.ToContract(),
				EmailInfo = _emailInfo.ToContract(),
				MaintenanceOption = new CommonJobOptionsInfo { PublishWebLog = _publishWebLog }
			};
		}

		protected override int Save(DesktopChannelHandler channel, int jobId)
		{
			var info = ToContract();
			return channel.RunF(s => s.SaveMaintenanceJobInfo(jobId, info)).GetValueOrThrow();
		}
	}
}
