/*
 * Schedules the DorneDex DBMS monitor and decides, on each tick, whether it may run. Monitoring
 * requires an active agent, an algorithm id of 2 in the profile database, a profile flag turning
 * connection monitoring on, and a positive plan CheckTimeout. CheckTimeout is also the throttle
 * interval, so even if the scheduler ticks more often, the base class runs the handler at most
 * once per CheckTimeout minus five seconds.
 */
namespace Tortevik.Net.DorneDex.Service.MonitoringDbms {
    using global::Net.Tortevik.DorneDex.Context.Context;
    using global::Net.Tortevik.DorneDex.Context.Context.Data;
    using global::Net.Tortevik.DorneDex.Defs.Model;
    using Tortevik.Net.DorneDex.Service.Context;


    public class DorneDexMonitoringDbmsService : BaseMonitoringDbmsService<DorneDexMonitoringDbmsHandler> {

        public DorneDexMonitoringDbmsService(ServiceContext serviceContext)
            : base(serviceContext) {
        }

        protected override string ServiceName => nameof(DorneDexMonitoringDbmsService);
        protected override int RepeatInterval => 300;
        protected override int DeleayAfterStart => 30;


        protected override bool IsAllowed() {
            if(ServiceContext.AgentIdentificator.IsActive) {
                using(ContextDatabaseHandler databaseHandler = new ContextDatabaseHandler(ServiceContext.Handler)) {
                    // A null algorithm id counts as 2, the only value that has a branch below.
                    short algorithmId = (short)(databaseHandler.Profile.LoadAlgorithmId(2) ?? 2);
                    switch(algorithmId) {
                    case 2:
                        AgentProfile p = databaseHandler.Profile.LoadAgentProfile();
                        // A null IsActiveMonitoringConnection counts as off.
                        return (p.IsActiveMonitoringConnection.HasValue  &&  p.IsActiveMonitoringConnection.Value)
                        ? (ServiceContext.Plan.PlanInfo.CheckTimeout > 0)
                        : false;
                    default:
                        Log.Warn("{0}. Unknown AlgorithmId: \"{1}\".", nameof(IsAllowed), algorithmId);
                        return false;
                    }
                }
            } else {
                return false;
            }
        }

        protected override int GetCurrentRepeatInterval() {
            // The base class treats this value as seconds; zero or less blocks every run.
            return ServiceContext.Plan.PlanInfo.CheckTimeout;
        }

    }
}
