/*
 * Scheduled heartbeat for the down-alert feature. Each Action calls PrinoraDownAlertsHandler.Pulse
 * when the license permits down alerts and the feature is active, and no more often than the
 * license ping interval allows. Creating the service also uploads the agent's down-alert settings
 * once. _running and _lastRunAt are shared by overlapping Action calls and guarded by _syncRoot,
 * so only one pulse runs at a time.
 */
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using PrinoraSubscriptionFeatureState = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.PrinoraSubscriptionFeatureState;
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DownAlerts
{
    public class PrinoraPulseService : BaseServiceSchedule
    {
        private readonly object _syncRoot = new object();
        private bool _running;
        private DateTime _lastRunAt;

        public PrinoraPulseService(ServiceContext serviceContext)
            : base(serviceContext)
        {
            // DateTime.MinValue lets the first permitted Action pulse without waiting out an
            // interval.
            _lastRunAt = DateTime.MinValue;
            PrinoraDownAlertsHandler.SendDownAlertsSettings(serviceContext);
        }

        protected override string ServiceName => nameof(PrinoraPulseService);

        protected override int RepeatInterval => 60;

        protected override int DeleayAfterStart => 16;

        private static ILogger Log => LogManager.GetCurrentClassLogger();

        public override void Action()
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(Action));
            try
            {
                Pulse();
            }
            catch (Exception ex)
            {
                // Pulse rethrows everything except OperationCanceledException, and all of it is
                // caught and logged here, so a failed heartbeat never reaches the scheduler.
                log.Error(ex, nameof(Action));
            }
            log.Debug("{0}. Return.", nameof(Action));
        }

        private bool IsAllowed()
        {
            // Same precedence as in PrinoraMonitoringDbmsService: agent setting first, then the
            // license default, missing means false. E-mail permission is not required here.
            bool isActive = ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveDownAlert
                    ?? ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.DownAlertFeature.IsActivyByDefault == true;
            return ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.DownAlertFeature.PrinoraSubscriptionFeatureState == PrinoraSubscriptionFeatureState.Allow && isActive;
        }

        private void Pulse()
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(Pulse));

            // check allowed
            if (!this.IsAllowed())
            {
                log.Debug("{0}. Return (not allowed).", nameof(Pulse));
                return;
            }

            // check running
            DateTime utcNow = DateTime.UtcNow;
            // The check and the claim happen under one lock, so two overlapping ticks cannot both
            // pass.
            lock (this._syncRoot)
            {
                if (_running)
                {
                    log.Debug("{0}. Return (already running).", nameof(Pulse));
                    return;
                }
                long interval = ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.DownAlertFeature.PingInterval ?? 0;
                if (interval == 0)
                {
                    interval = 60 * 5;
                }
                // Five seconds of slack applies: with the default 300, a last run at 12:00:00
                // admits the next pulse from 12:04:55 on. A negative interval stops pulses
                // entirely.
                if (interval <= 0 || _lastRunAt.AddSeconds(interval - 5) > utcNow)
                {
                    log.Debug("{0}. Return (the waiting period \"{1}\"sec has not expired yet).", nameof(Pulse), interval);
                    return;
                }
                _running = true;
                // Both values are set before the send, so a failed pulse still counts as a run and
                // the next one waits a full interval.
                _lastRunAt = utcNow;
            }

            try
            {
                // send
                PrinoraDownAlertsHandler.Pulse(ServiceContext);
            }
            catch (OperationCanceledException)
            {
                log.Warn("{0}. Cancelled.", nameof(Pulse));
            }
            finally
            {
                // Other exceptions propagate to Action, so the flag is reset in finally; without
                // this, every later pulse would return as already running.
                lock (this._syncRoot)
                {
                    _running = false;
                }
            }

            log.Debug("{0}. Return.", nameof(Pulse));
        }
    }
}
