/*
 * Runs EmailCollectorHandler.CheckAndSend on a schedule, giving the base scheduler a 30-minute
 * start delay (1800 s) and a 5-hour repeat interval (18000 s), both in seconds.
 */
using System;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using NLog;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Email.Collector
{
	public class EmailCollectorSourceService : BaseServiceSchedule
	{
		public EmailCollectorSourceService(ServiceContext serviceContext) : base(serviceContext)
		{
		}

		/// <inheritdoc />
		protected override string ServiceName => "EmailCollectorSourceService";

		/// <inheritdoc />
		protected override int RepeatInterval => (int)TimeSpan.FromHours(5).TotalSeconds;

		/// <inheritdoc />
		protected override int DeleayAfterStart => (int)TimeSpan.FromMinutes(30).TotalSeconds;

		/// <inheritdoc />
		public override void Action()
		{
			// Any exception is logged here, so a failing pass ends with an error entry instead of
			// escaping Action.
			try
			{
				EmailCollectorHandler.CheckAndSend(ServiceContext);
			}
			catch (Exception exception)
			{
				Log.Error(exception, nameof(Action));
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
