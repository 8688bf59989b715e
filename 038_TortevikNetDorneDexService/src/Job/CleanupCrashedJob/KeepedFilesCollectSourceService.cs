/*
 * Runs CleanupKeepedFilesHandler.Cleanup with the shared service context each time the base
 * scheduler fires, using the repeat interval and start delay declared here.
 */
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Job.CleanupKeepedFiles;
using Tortevik.Net.DorneDex.Service.Scheduler;

namespace Tortevik.Net.DorneDex.Service.Job.CleanupCrashedJob
{
	public class KeepedFilesCollectSourceService : BaseServiceSchedule
	{
		public KeepedFilesCollectSourceService(ServiceContext serviceContext)
			: base(serviceContext)
		{
		}

		protected override string ServiceName => "KeepedFilesCollectSourceService";

		protected override int RepeatInterval => 68400;

		protected override int DeleayAfterStart => 90;

		/// <summary>
		/// The scheduler calls this method. It adds no exception handling of its own.
		/// </summary>
		public override void Action()
		{
			CleanupKeepedFilesHandler.Cleanup(ServiceContext);
		}
	}
}
