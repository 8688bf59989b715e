using System;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Log.Plan;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;

namespace Tortevik.Net.DorneDex.Service.Plans
{
    /// <summary>
    /// The agent's plan (monitoring allowed, connection check interval), kept in the settings
    /// database's Plan table. PlanInfo is read from there on first use; with no stored plan it is
    /// the empty plan (no monitoring, no check). PlanUpdated tells the monitoring services; setting PlanInfo only replaces
    /// the plan in force (the caller stores it).
    /// </summary>
    public class PlanSourceService
    {
        private readonly object _syncRoot = new object();
        private volatile PlanInfo _planInfo;

        public PlanSourceService(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        public ServiceContext ServiceContext { get; }

        public event EventHandler<PlanUpdateRoutedEventArgs> PlanUpdated;

        public PlanInfo PlanInfo
        {
            get
            {
                if (_planInfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_planInfo == null)
                            _planInfo = Load();
                    }
                }
                return _planInfo;
            }
            set { _planInfo = value; }
        }

        /// <summary>
        /// Reads the plan again from the settings database and tells the listeners.
        /// </summary>
        public void UpdatePlan()
        {
            Log.Debug("{0}. Begin.", nameof(UpdatePlan));
            RaisePlanUpdate(Load());
            Log.Debug("{0}. Return.", nameof(UpdatePlan));
        }

        /// <summary>
        /// Stores <paramref name="planInfo"/> in the settings database and makes it the plan in force.
        /// </summary>
        public void SavePlan(PlanInfo planInfo)
        {
            if (planInfo == null) throw new ArgumentNullException(nameof(planInfo));
            using (var dh = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                dh.Plan.SavePlan(planInfo);
            }
            RaisePlanUpdate(planInfo);
        }

        public void RaisePlanUpdate(PlanInfo planInfo)
        {
            _planInfo = planInfo ?? new PlanInfo();
            PlanUpdated?.Invoke(this, new PlanUpdateRoutedEventArgs(_planInfo));
        }

        private PlanInfo Load()
        {
            try
            {
                using (var dh = new ContextDatabaseHandler(ServiceContext.Handler))
                {
                    return dh.Plan.LoadPlan() ?? new PlanInfo();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. Failed to read the plan.", nameof(Load));
                return new PlanInfo();
            }
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
