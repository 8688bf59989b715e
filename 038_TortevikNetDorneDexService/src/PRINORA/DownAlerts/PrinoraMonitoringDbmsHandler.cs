/*
 * Passes the DBMS states collected by the base monitoring handler to the PRINORA down-alerts
 * sender. It logs entry and exit at trace level, and wraps any failure from that sender in
 * MonitoringDbmsException so callers see a single exception type.
 */
using System;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Log.StateDbms;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.MonitoringDbms;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DownAlerts
{
	/// <summary>
	/// Sends database-down alerts through the PRINORA down-alerts handler.
	/// </summary>
	public class PrinoraMonitoringDbmsHandler : BaseMonitoringDbmsHandler
	{
		public PrinoraMonitoringDbmsHandler(ServiceContext context) : base(context)
		{
		}

		/// <inheritdoc />
		protected override void SendNotifications(StateDbmsInfo[] stateDbmsInfos)
		{
			var log = Log;
			// The guard skips building the interpolated count message when trace output is off.
			if (log.IsTraceEnabled)
			{
				log.Trace($"{nameof(SendNotifications)}. Begin. StateDbmsInfos: \"{stateDbmsInfos.Count()}\".");
			}

			try
			{
				PrinoraDownAlertsHandler.SendNotifications(_context, stateDbmsInfos);
			}
			catch (Exception exception)
			{
				throw new MonitoringDbmsException("Failed to send DBMS monitoring notifications.", exception);
			}

			log.Trace($"{nameof(SendNotifications)}. Return.");
		}
	}
}
