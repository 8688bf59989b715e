/*
 * Decides whether to run database maintenance and, if allowed, runs it. The decision reads
 * persisted MaintenanceState. Nothing happens unless NeedMaintenanceDate is set. When it is set,
 * maintenance runs if the date is more than 30 days old, or if no CLI or config process is running
 * and the next scheduled backup leaves room for the run. After the run, the date is cleared and
 * the run's duration is stored, and the next check uses that duration as its estimate.
 */
using System;
using System.Linq;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Context.Update;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.MaintenanceAppDb
{
	internal static class MaintenanceAppDbHandler
	{
		private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The duration estimate used when no earlier run has recorded PrevMaintenanceDuration.
		/// </summary>
		private static TimeSpan DefaultCleanupDurationSpan { get; } = new TimeSpan(0, 0, 8, 0);
		/// <summary>
		/// A safety margin added to the duration estimate before comparing it with the time left
		/// until the next backup.
		/// </summary>
		private static TimeSpan AddededTime { get; } = new TimeSpan(0, 0, 2, 0);

		/// <summary>
		/// Thirty days. Once the date is this overdue, the process and schedule checks are skipped.
		/// </summary>
		private static TimeSpan ForceCleanupTimeSpan { get; } = new TimeSpan(30, 0, 0, 0);

		internal static void CheckAndRunCleanup(ServiceContext serviceContext)
		{
			var l = Log;
			l.Debug("CheckAndRunCleanup");

			var cleanupState = serviceContext.ServiceStates.MaintanenseState.StateObject;
			// Both a null state and a null date end the check here. Otherwise the || in the next
			// condition short-circuits, so CheckAllowMaintenance is not even called when the force
			// span has passed. Any exception that CheckAllowMaintenance rethrows escapes to the
			// caller, because that call sits outside the try.
			if (cleanupState?.NeedMaintenanceDate.HasValue != true)
			{
				l.Debug($"{nameof(CheckAndRunCleanup)}. CleanupState.NeedCleanupDate is null.");
			}
			else if (DateTime.UtcNow - cleanupState.NeedMaintenanceDate > ForceCleanupTimeSpan ||
					 CheckAllowMaintenance(serviceContext, cleanupState))
			{
				var start = DateTime.UtcNow;
				try
				{
					RunMaintenance(serviceContext);
					// RunMaintenance logs and swallows its own exceptions, so this edit also runs
					// after a Maintenance call that threw. Clearing NeedMaintenanceDate stops
					// further runs until the date is set again.
					serviceContext.ServiceStates.MaintanenseState.EditState(state =>
					{
						state = state ?? new MaintenanceState();
						state.NeedMaintenanceDate = null;
						// The duration is measured from just before RunMaintenance, so the next
						// CheckAllowMaintenance compares against how long this run actually took.
						state.PrevMaintenanceDuration = DateTime.UtcNow - start;
						return state;
					});
				}
				catch (Exception e)
				{
					l.Error(e, $"{nameof(CheckAndRunCleanup)}. Cleanup failed");
				}
			}
			else
			{
				l.Debug($"{nameof(CheckAndRunCleanup)}. Cleanup is not allowed.");
			}

			l.Debug($"{nameof(CheckAndRunCleanup)}. Return");
		}

		private static void RunMaintenance(ServiceContext serviceContext)
		{
			var l = Log;
			l.Debug($"RunMaintenance");

			try
			{
				using var dataBaseHandler = new RoutinesDatabaseHandler(serviceContext.Handler);
				dataBaseHandler.Maintenance();
			}
			catch (Exception ex)
			{
				l.Error(ex, $"RunMaintenance");
			}
			finally
			{
				l.Debug($"{nameof(RunMaintenance)}. Return");
			}
		}


		internal static bool CheckAllowMaintenance(ServiceContext serviceContext, MaintenanceState cleanupState)
		{
			var l = Log;
			l.Debug($"CheckAllowMaintenance");

			bool result;
			try
			{
				// Either kind of process running refuses maintenance, whatever the schedule says.
				if (UpdateHelper.IsAnyProcessRunning(serviceContext,
				  ProcessType.CliProcess) ||
			  UpdateHelper.IsAnyProcessRunning(serviceContext,
				  ProcessType.ConfigProcess))
				{
					l.Debug($"{nameof(CheckAllowMaintenance)}. Cli or config process is running");
					result = false;
				}
				else
				{
					var nextExecutionTime = GetNextJobExecutionTime(serviceContext);

					// If no scheduled job has a future execution time, nothing needs protecting
					// and the result is true.
					if (nextExecutionTime != null)
					{
						l.Debug($"{nameof(CheckAllowMaintenance)}. Next execution time: \"{nextExecutionTime}\"");
						// Allowed when it ends (previous duration + 2 min) before the next backup.
						// With an 8-minute duration: backup in 5 min, refused; backup in 11 min,
						// allowed.
						result = nextExecutionTime.Value - DateTime.UtcNow >
								 (cleanupState?.PrevMaintenanceDuration ?? DefaultCleanupDurationSpan) + AddededTime;
					}
					else
						result = true;
				}
			}
			catch (Exception ex)
			{
				l.Error(ex, $"{nameof(CheckAllowMaintenance)}");
				// The exception is rethrown after logging, so the caller's decision fails rather
				// than defaulting either way.
				throw;
			}

			l.Debug($"{nameof(CheckAllowMaintenance)}. Return: \"{result}\"");
			return result;
		}

		/// <summary>
		/// Returns the earliest future BackupTime among scheduled jobs. Jobs with no next
		/// execution, and times not after now, are dropped, and the result is null when none
		/// remain.
		/// </summary>
		private static DateTime? GetNextJobExecutionTime(ServiceContext serviceContext)
		{
			using var scope = new ContextDatabaseHandler(serviceContext.Handler);
			var nextJobTimesInfo = scope.Jobs.GetJobs()
				.Where(info => info.IsScheduled)
				.Select(info => serviceContext.JobTraceSerivce.GetNextExecution(info.Id))
				.Where(info => info != null)
				.Where(info => info.BackupTime > DateTime.UtcNow)
				.OrderBy(info => info.BackupTime)
				.FirstOrDefault();

			return nextJobTimesInfo?.BackupTime;
		}
	}
}
