using Quartz;
using Tortevik.Net.DorneDex.Service.Scheduler;

namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase
{
	/// <summary>
	/// The Quartz job that the log services (038 PRINORA/Logging UploadLogSourceService and
	/// ConfigLogUpdateSourceService) schedule: it runs the Action of its job data under "action",
	/// one run at a time, as the service's other repeating helpers do (ActionScheduleJob).
	/// </summary>
	[DisallowConcurrentExecution]
	public class MonitoringDataBaseJob : ActionScheduleJob
	{
	}
}
