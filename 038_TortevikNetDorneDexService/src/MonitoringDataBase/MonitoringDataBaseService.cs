/*
 * Collects monitoring information on the base scheduler through a MonitoringDataBaseHandler that
 * is created on first use. It runs only when the agent is active, the plan allows monitoring, and
 * the stored agent profile has both monitoring and activity enabled. A _running flag, guarded by
 * the same lock as the lazy creation, makes an overlapping call return at once instead of waiting.
 */
using System;
using NLog;
using Net.Tortevik.DorneDex.Context.Context;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;

namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase
{
	public class MonitoringDataBaseService : BaseServiceSchedule
	{
		private static ILogger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Volatile, so the unlocked read in the double-checked getter below sees a fully published
		/// handler.
		/// </summary>
		private volatile MonitoringDataBaseHandler _handler;
		private bool _running;
		private readonly object _syncRoot = new object();
		/// <summary>
		/// Double-checked creation: the lock is taken only until the handler exists, and the second
		/// null test stops two threads from each building one.
		/// </summary>
		protected MonitoringDataBaseHandler Handler
		{
			get
			{
				if (_handler == null)
				{
					lock (_syncRoot)
						if (_handler == null) _handler = new MonitoringDataBaseHandler(ServiceContext);
				}
				return _handler;
			}
		}
		public MonitoringDataBaseService(ServiceContext serviceContext)
			: base(serviceContext)
		{
		}
		protected override string ServiceName => "MonitoringDataBaseService";

		protected override int RepeatInterval => 3600;

		protected override int DeleayAfterStart => 30;

		public override void Action()
		{
			var l = Log;
			l.Debug($"{nameof(Action)}. Begin.");

			try
			{
				CollectMonitoringInfos();
			}
			catch (Exception ex)
			{
				l.Error(ex, $"{nameof(Action)}");
			}
			l.Debug($"{nameof(Action)}. Return.");
		}

		public void CollectMonitoringInfos()
		{
			var l = Log;
			l.Debug($"{nameof(CollectMonitoringInfos)}. Begin.");

			if (!IsAllowed())
			{
				l.Debug($"{nameof(CollectMonitoringInfos)}. Return (not allowed).");
				return;
			}
			lock (_syncRoot)
			{
				// The test and the set happen under one lock, so exactly one of several
				// simultaneous callers proceeds, and the rest return without running.
				if (_running)
				{
					l.Debug($"{nameof(CollectMonitoringInfos)}. Return (already running).");
					return;
				}
				_running = true;
			}
			try
			{
				Handler.Execute(ServiceContext.CancellationToken);
			}
			catch (OperationCanceledException)
			{
				l.Warn($"{nameof(CollectMonitoringInfos)}. Cancelled.");
			}
			finally
			{
				// Cleared in finally, so an exception or a cancellation does not leave the flag
				// stuck and block every later run.
				lock (_syncRoot)
				{
					_running = false;
				}
			}
			l.Debug($"{nameof(CollectMonitoringInfos)}. Return.");
		}

		private bool IsAllowed()
		{
			// The database profile is loaded only when both in-memory checks pass, which avoids
			// opening a context otherwise.
			if (ServiceContext.AgentIdentificator.IsActive && ServiceContext.Plan.PlanInfo.AllowMonitoring)
			{
				using var sourceScope = new ContextDatabaseHandler(ServiceContext.Handler);
				var agentProfile = sourceScope.Profile.LoadAgentProfile();
				return agentProfile.IsActiveMonitoring && agentProfile.IsActive;
			}

			return false;
		}
	}
}
