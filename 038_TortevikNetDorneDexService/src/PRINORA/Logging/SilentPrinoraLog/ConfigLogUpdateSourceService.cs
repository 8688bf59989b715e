/*
 * Schedules a periodic refresh of the silent log configuration through the BaseServiceSchedule
 * base class. On each run, Action passes the shared ServiceContext to
 * SilentLogHandler.RefreshLogConfiguration.
 */
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Logging.SilentPrinoraLog
{
    /// <summary>
    /// The service to periodically refresh the silent log configuration.
    /// </summary>
    public class ConfigLogUpdateSourceService : BaseServiceSchedule
    {
        public ConfigLogUpdateSourceService(ServiceContext serviceContext) : base(serviceContext)
        {
        }

        protected override string ServiceName => nameof(ConfigLogUpdateSourceService);
        /// <summary>
        /// The base class decides how these two numbers are read.
        /// </summary>
        protected override int RepeatInterval => 14400;
        protected override int DeleayAfterStart => 60;

        public override void Action()
        {
            try
            {
                // Catching every exception here means a failed refresh is only logged and never
                // escapes Action.
                SilentLogHandler.RefreshLogConfiguration(ServiceContext);
            }
            catch (Exception e)
            {
                Log.Error(e, $"{nameof(Action)}. Failed to refresh the log configuration.");
            }
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
