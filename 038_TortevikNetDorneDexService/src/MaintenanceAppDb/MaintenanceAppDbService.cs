/*
 * Runs the maintenance check on the base scheduler. The InProgress flag and the lock keep two runs
 * from overlapping, and every exception is logged here so none escapes to the scheduler.
 */
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using System;

namespace Tortevik.Net.DorneDex.Service.MaintenanceAppDb
{
	internal class MaintenanceAppDbService : BaseServiceSchedule
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();
		private readonly object _syncRoot;
		public MaintenanceAppDbService(ServiceContext serviceContext) : base(serviceContext)
		{
			_syncRoot = new object();
			InProgress = false;
		}

		protected override string ServiceName => "MaintenanceAppDbService";

		protected override int RepeatInterval => 18013;

		protected override int DeleayAfterStart => 37;

		public bool InProgress { get; set; }

		public override void Action()
		{
			var l = Log;
			l.Debug($"Action");
			// InProgress is read without the lock. A call that sees true skips this round, while
			// one that passes the check before the flag is set waits on the lock and then runs.
			if (InProgress)
				l.Debug($"{nameof(Action)}. The maintananse procedure is already running");
			else
				lock (_syncRoot)
				{
					try
					{
						InProgress = true;
						MaintenanceAppDbHandler.CheckAndRunCleanup(ServiceContext);
					}
					catch (Exception e)
					{
						l.Error(e, $"{nameof(Action)}");
					}
					finally
					{
						// Resetting the flag in finally keeps a failed run from blocking every
						// later run.
						InProgress = false;
					}
				}
			l.Debug($"{nameof(Action)}. Return");
		}
	}
}
