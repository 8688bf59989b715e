/*
 * Gates and runs a DBMS monitoring handler each time the scheduler calls Action. A subclass
 * decides whether monitoring is enabled (IsAllowed) and how many seconds must pass between runs
 * (GetCurrentRepeatInterval). CollectDbmsStateInfos checks these under _syncRoot, together with
 * the _running flag and _lastRunAt, and only then runs the lazily created handler with the
 * context's cancellation token. Overlapping calls and calls that come too early return without
 * running the handler.
 */
namespace Tortevik.Net.DorneDex.Service.MonitoringDbms {
    using System;
    using NLog;
    using Tortevik.Net.DorneDex.Service.Context;
    using Tortevik.Net.DorneDex.Service.Scheduler;


    public abstract class BaseMonitoringDbmsService<THandler> : BaseServiceSchedule
        where THandler : BaseMonitoringDbmsHandler {

        protected readonly object _syncRoot = new Object();
        protected bool _running;
        protected DateTime _lastRunAt;

        protected THandler _handler;

        public BaseMonitoringDbmsService(ServiceContext serviceContext)
            : base(serviceContext) {
            _lastRunAt = DateTime.MinValue;
        }

        protected ILogger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The handler is created on first use by double-checked locking, so THandler needs a
        /// public constructor that takes a ServiceContext.
        /// </summary>
        protected THandler Handler {
            get {
                if(_handler == null) {
                    lock(_syncRoot) {
                        if(_handler == null) {
                            _handler = Activator.CreateInstance(typeof(THandler), ServiceContext) as THandler;
                        }
                    }
                }
                return _handler;
            }
        }

        protected abstract bool IsAllowed();

        protected abstract int GetCurrentRepeatInterval();


        /// <summary>
        /// Exceptions from a run are logged here and not rethrown, so one failed run does not stop
        /// the schedule.
        /// </summary>
        public override void Action() {
            const string act = nameof(Action);
            ILogger log = Log;
            log.Debug("{0}. Begin.", act);
            try {
                CollectDbmsStateInfos();
            } catch(Exception ex) {
                log.Error(ex, act);
            }
            log.Debug("{0}. Return.", act);
        }

        protected void CollectDbmsStateInfos() {
            const string act = nameof(CollectDbmsStateInfos);
            ILogger log = Log;
            log.Debug("{0}. Begin.", act);
            if(!IsAllowed()) {
                log.Debug("{0}. Return (not allowed).", act);
                return;
            }
            DateTime nowUtc = DateTime.UtcNow;
            lock(_syncRoot) {
                if(_running) {
                    log.Debug("{0}. Return (already running).", act);
                    return;
                }
                int repeatInterval = GetCurrentRepeatInterval();
                // Five seconds of slack absorb timer jitter; with an interval of 300 and a last
                // run at 10:00:00, a call at 10:04:55 runs. An interval of zero or less never
                // runs.
                if(repeatInterval <= 0  ||  _lastRunAt.AddSeconds(repeatInterval - 5D) > nowUtc) {
                    log.Debug("{0}. Return (the waiting period \"{1}\"sec has not expired yet).", act, repeatInterval);
                    return;
                }
                _running = true;
                // The time is stored before the handler runs, so a run that fails or is cancelled
                // still waits the full interval.
                _lastRunAt = nowUtc;
            }
            try {
                Handler.Execute(ServiceContext.CancellationToken);
            } catch(OperationCanceledException) {
                log.Warn("{0}. Cancelled.", act);
            } finally {
                lock(_syncRoot) {
                    _running = false;
                }
            }
            log.Debug("{0}. Return.", act);
        }

    }
}
