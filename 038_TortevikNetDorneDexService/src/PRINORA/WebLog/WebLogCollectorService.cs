/*
 * Scheduled service that, on each run, passes the work to a single lazily created
 * WebLogCollectorHandler, but only when the application's web-log flag is on. It gives the base
 * scheduler the values 3600 and 300 for RepeatInterval and DeleayAfterStart. Action catches every
 * error so a failed run is only logged, and SendWebLogs turns cancellation into a warning.
 */
using Def = Net.Tortevik.PRINORA.Defs.Def;
namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
    using System;
    using NLog;
    using global::Net.Tortevik.PRINORA.Defs;
    using Context;
    using Scheduler;


    public class WebLogCollectorService : BaseServiceSchedule
    {
        /// <summary>
        /// The field is volatile so the unlocked null check sees a handler once another thread has
        /// published it.
        /// </summary>
        private volatile WebLogCollectorHandler _handler;

        private readonly object _lock = new object();

        public WebLogCollectorService(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        protected override string ServiceName => nameof(WebLogCollectorService);

        protected override int RepeatInterval => 3600;

        protected override int DeleayAfterStart => 300;

        protected ILogger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }

        protected WebLogCollectorHandler Handler
        {
            get
            {
                if (_handler == null)
                {
                    lock (_lock)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from each creating a handler.
                        if (_handler == null)
                        {
                            _handler = new WebLogCollectorHandler(ServiceContext);
                        }
                    }
                }

                return _handler;
            }
        }

        public override void Action()
        {
            ILogger log = Log;

            log.Debug($"{nameof(Action)}. Begin.");
            try
            {
                SendWebLogs();
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failing run never escapes Action.
                log.Error(ex, nameof(Action));
            }
            log.Debug($"{nameof(Action)}. Return.");
        }

        private void SendWebLogs()
        {
            ILogger log = Log;

            log.Debug($"{nameof(SendWebLogs)}. Begin.");

            // The flag is read on every run, so switching it takes effect on the next run without
            // recreating the handler.
            if (!Def.AboutApp.IsWebLogEnabled)
            {
                log.Debug($"{nameof(SendWebLogs)}. Return (disabled).");
                return;
            }

            try
            {
                Handler.Execute(ServiceContext.CancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends here as a warning, so Action does not log it as an error.
                log.Warn($"{nameof(SendWebLogs)}. Cancelled.");
            }

            log.Debug($"{nameof(SendWebLogs)}. Return.");
        }
    }
}
