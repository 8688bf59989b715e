using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Job.JobInfo;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>The settings of a maintenance job: its name, connection and schedule (the base's), and its scripts.</summary>
	public class MaintenanceJobSettingsModel : BaseJobSettingsModel
	{
		public MaintenanceJobSettingsModel(int? jobId = null, DesktopChannelHandler channel = null)
			: base(Job.JobType.Maintenance, jobId, channel)
		{
			base.JobInfo = new MaintenanceJobInfoModel(channel) { JobId = jobId, JobSettings = this };
		}

		public new MaintenanceJobInfoModel JobInfo => (MaintenanceJobInfoModel)base.JobInfo;

		protected override void OnJobIdChanged(int? jobId)
		{
			if (JobInfo != null)
			{
				JobInfo.JobId = jobId;
			}
		}
	}
}
