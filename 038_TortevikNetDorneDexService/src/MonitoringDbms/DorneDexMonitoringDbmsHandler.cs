/*
 * Sends the state records collected by the base handler to the remote monitoring-database service
 * as one call through a WCF client. Each log-side StateDbmsInfo is converted to its web form, and
 * the agent key from the context identifies the sender. Any failure in the client call comes back
 * as a MonitoringDbmsException with the original as its inner exception.
 */
namespace Tortevik.Net.DorneDex.Service.MonitoringDbms {
    using System;
    using System.Linq;
    using global::Net.Tortevik.DorneDex.Log.StateDbms;
    using global::Net.Tortevik.DorneDex.Tools.Wcf;
    using global::Net.Tortevik.DorneDex.Web.Client.Model;
    using NLog;
    using Tortevik.Net.DorneDex.Service.Context;
    using Tortevik.Net.DorneDex.Service.MonitoringDbms.Ext;


    public class DorneDexMonitoringDbmsHandler : BaseMonitoringDbmsHandler {

        public DorneDexMonitoringDbmsHandler(ServiceContext context)
            : base(context) {
        }

        protected override void SendNotifications(StateDbmsInfo[] stateDbmsInfos) {
            // The count is only computed when trace logging is on.
            if(Log.IsTraceEnabled) {
                Log.Trace("{0}. Begin. StateDbmsInfos: \"{1}\".", nameof(SendNotifications), stateDbmsInfos.Count());
            }
            try {
                WcfExtensions.UsingA(
                    ServiceProvider.CreateMonitoringDataBaseClient,
                    client => {
                        client.NotifyAboutBadConnectionWithDbms(
                            _context.AgentIdentificator.AgentKey,
                            stateDbmsInfos.Select(x => x.ToWebData()).ToArray()
                        );
                    },
                    true,
                    3);
            } catch(Exception ex) {
                throw new MonitoringDbmsException("Failed to send DBMS monitoring notifications.", ex);
            }
            Log.Trace("{0}. Return.", nameof(SendNotifications));
        }

    }
}
