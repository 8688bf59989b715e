/*
 * Runs a scheduled check of database connectivity, but only while a stored profile flag says
 * monitoring is on and the plan's check timeout is positive. Start decides whether scheduling
 * begins by calling IsActiveMonitoring, and every plan update stops and restarts the service, so
 * that decision is made again. Action delegates to CheckState. CheckState uses a flag and a lock
 * so one check runs at a time on the lazily created handler. The handler sends any changed states
 * through SendEmail.
 */
#region usings

using System;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Plans;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;

#endregion

namespace Tortevik.Net.DorneDex.Service.MonitoringStateDbms
{
    [Obsolete]
    public class MonitoringStateDbmsService : BaseServiceSchedule
    {
        #region Fields

        /// <summary>
        /// Volatile so the double-checked creation in Handler reads the published reference, not a
        /// stale null, from other threads.
        /// </summary>
        volatile MonitoringStateDbmsSourceHandler _handler;
        /// <summary>
        /// Guards only the one-time creation of _handler; _padLock separately serializes check runs
        /// in CheckState.
        /// </summary>
        readonly object _syncRoot;
        readonly object _padLock;

        #endregion

        #region Constructors

        public MonitoringStateDbmsService(ServiceContext serviceContext) : base(serviceContext)
        {
            // Any plan update restarts the schedule through PlanUpdated, so a changed CheckTimeout
            // or activation flag takes effect.
            ServiceContext.Plan.PlanUpdated += PlanUpdated;

            _syncRoot = new object();

            _padLock = new object();
        }

        ~MonitoringStateDbmsService()
        {
            ServiceContext.Plan.PlanUpdated -= PlanUpdated;
        }

        #endregion

        #region Overrides

        protected override string ServiceName => "MonitoringStateDbmsService";

        /// <summary>
        /// Read from the current plan each time it is asked for; IsActiveMonitoring refuses to
        /// start when this is zero or negative.
        /// </summary>
        protected override int RepeatInterval => ServiceContext.Plan.PlanInfo.CheckTimeout;

        protected override int DeleayAfterStart => 30;

        /// <summary>
        /// CheckState already logs and rethrows, so a failing run is logged twice here but never
        /// escapes Action.
        /// </summary>
        public override void Action()
        {
            try
            {
                CheckState();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(Action));
            }
        }

        /// <summary>
        /// Exceptions from IsActiveMonitoring are rethrown, so they reach Start's caller, including
        /// PlanUpdated, instead of being swallowed.
        /// </summary>
        public override void Start()
        {
            if (!IsActiveMonitoring())
            {
                Log.Debug("{0}. The monitoring is not active", nameof(Start));
                return;
            }
            base.Start();
        }

        #endregion

        #region Properties

        protected MonitoringStateDbmsSourceHandler Handler
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the handler
                // exists, and the second test stops two racing threads from each creating one.
                if (_handler == null)
                {
                    lock (_syncRoot)
                    {
                        if (_handler == null)
                        {
                            _handler = new MonitoringStateDbmsSourceHandler(ServiceContext);
                        }
                    }
                }
                return _handler;
            }
        }                       

        #endregion

        #region Methods

        /// <summary>
        /// Stop first so a running schedule is torn down, then Start re-runs the activation check;
        /// if monitoring is now off, the service stays stopped.
        /// </summary>
        private void PlanUpdated(object sender, PlanUpdateRoutedEventArgs planUpdateRoutedEventArgs)
        {
            Stop();
            Start();
        }

        bool IsActiveMonitoring()
        {
            var log = Log;
            log.Debug(nameof(IsActiveMonitoring));
            bool result;
            using (var handlerDb = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                // A missing algorithm id is treated as 2; any other loaded id makes the method
                // return false without reading the profile.
                var algorithmId = ((short?)handlerDb.Profile.LoadAlgorithmId(2)) ?? 2;
                if (algorithmId == 2)
                {
                    try
                    {
                        // load profileInfo from database
                        var profileInfo = handlerDb.Profile.LoadAgentProfile();
                        // load active sign from database
                        bool? isActive = profileInfo.IsActiveMonitoringConnection;
                        // The web service is asked only when the local flag is null; the fetched
                        // value is saved only if it differs from that null, so later calls use the
                        // stored value.
                        if (!profileInfo.IsActiveMonitoringConnection.HasValue)
                        {
                            log.Debug("{0}. The sign IsActiveMonitoring does not exist. Loading the sign...", nameof(IsActiveMonitoring));

                            // load active sign from cloud
                            isActive = WcfExtensions.UsingF(ServiceProvider.CreateMonitoringDataBaseClient, client =>
                                                             client.GetSignOfNotifyAboutBadConnectionWithDbms(ServiceContext.AgentIdentificator.AgentKey),
                                                             true);

                            // save active sign to database
                            if (profileInfo.IsActiveMonitoringConnection != isActive)
                            {
                                profileInfo.IsActiveMonitoringConnection = isActive;
                                handlerDb.Profile.SaveAgentProfile(profileInfo, false);
                            }
                        }

                        var timeout = ServiceContext.Plan.PlanInfo.CheckTimeout;
                        // For example, a flag of true with timeout 0 gives false, and a null flag
                        // gives false whatever the timeout.
                        result = isActive == true && timeout > 0;

                        log.Debug("{0}. IsActive: \"{1}\"; CheckTimeout: \"{2}\"",
                                  nameof(IsActiveMonitoring), isActive, timeout);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, nameof(IsActiveMonitoring));
                        throw;
                    }
                }
                else
                {
                    log.Debug("{0}. The monitoring is not active", nameof(IsActiveMonitoring));
                    result = false;
                }
            }

            log.Debug("{0}. Return. Result: \"{1}\"", nameof(IsActiveMonitoring), result);
            return result;
        }


        /// <summary>
        /// Set only while a check runs inside _padLock; a caller that reads it as true before the
        /// lock returns at once instead of queuing.
        /// </summary>
        bool IsProgressMonitoring { get; set; }

        public void CheckState()
        {
            var log = Log;
            log.Debug(nameof(CheckState));
            try
            {
                if (!IsProgressMonitoring)
                {
                    lock (_padLock)
                    {
                        if (!IsProgressMonitoring)
                        {
                            try
                            {
                                IsProgressMonitoring = true;
                                // Check invokes the callback only with states that changed, and
                                // SendEmail posts that batch.
                                Handler.Check(list =>
                                {
                                    Handler.SendEmail(list);
                                });
                            }
                            finally
                            {
                                // Reset in finally so a failed check does not leave the flag set
                                // and block every later run.
                                IsProgressMonitoring = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(CheckState));
                throw;
            }
            log.Debug("{0}. Return", nameof(CheckState));
        }

        #endregion

        #region Logging

        /// <summary>
        /// The logger is looked up on each access rather than cached.
        /// </summary>
        static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
