/*
 * Schedules the web log collector every 24*3600/6 = 14400 seconds (four hours), starting 180
 * seconds after the service starts, through the shared single instance.
 */
using _Context = Tortevik.Net.DorneDex.Service.Context;

using NLog;
using System;

using _Def = Tortevik.Net.DorneDex.Service.Scheduler;
using _Ctx = Net.Tortevik.DorneDex.Context.Context.Data;

namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
    public class WebLogCollectorSourceService : _Def.BaseServiceSchedule
    {
        public WebLogCollectorSourceService(_Context.ServiceContext serviceContext) : base(serviceContext)
        { }

        protected override string ServiceName => "WebLogCollectorSourceService";
        protected override int RepeatInterval => 24 * 3600 / 6;         // in sec, 6 per day
        protected override int DeleayAfterStart => 180;  // in sec, initial interval to delay

        /// <summary>
        /// Errors from the run are logged and not rethrown, so they never reach the scheduler.
        /// </summary>
        public override void Action()
        {
            try
            {
                WebLogCollectorSource.Instanse.Run(ServiceContext);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "{0}. Error collect web log.", "Action");
            }
        }

        #region private
        private static NLog.Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }
        #endregion private
    }
}
