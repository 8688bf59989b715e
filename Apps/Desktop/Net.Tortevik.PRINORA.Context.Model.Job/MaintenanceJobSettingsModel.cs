using Net.Tortevik.PRINORA.Context.ChannelToService;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>The settings of a maintenance job: its name, connection and schedule (the base's).</summary>
	public class MaintenanceJobSettingsModel : BaseJobSettingsModel
	{
		public MaintenanceJobSettingsModel(int? jobId = null, DesktopChannelHandler channel = null)
			: base(Job.JobType.Maintenance, jobId, channel)
		{
		}
	}
}
