/*
 * Configures the shared DBMS monitoring loop for the down-alert feature, with the base class
 * running PrinoraMonitoringDbmsHandler. Monitoring is allowed only when the license permits both
 * down alerts and e-mail notifications and the feature is active; the agent's own setting wins
 * over the license default. The current repeat interval is the license ping interval, or 300 when
 * that is missing, zero or cannot be read.
 */
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.MonitoringDbms;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using PrinoraSubscriptionFeatureState = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.PrinoraSubscriptionFeatureState;
using System;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DownAlerts
{
    public class PrinoraMonitoringDbmsService : BaseMonitoringDbmsService<PrinoraMonitoringDbmsHandler>
    {
        public PrinoraMonitoringDbmsService(ServiceContext serviceContext)
            : base(serviceContext)
        {
        }

        protected override string ServiceName => nameof(PrinoraMonitoringDbmsService);

        protected override int RepeatInterval => 60;

        protected override int DeleayAfterStart => 16;

        protected override bool IsAllowed()
        {
            // A null license state turns each comparison into a null-versus-value test that is
            // false. The middle term is false when neither the agent setting nor the license
            // default is present.
            return ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.DownAlertFeature.PrinoraSubscriptionFeatureState == PrinoraSubscriptionFeatureState.Allow &&
                (ServiceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.IsActiveDownAlert ?? ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.DownAlertFeature.IsActivyByDefault) == true &&
                ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.EmailNotificationFeature.PrinoraSubscriptionFeatureState == PrinoraSubscriptionFeatureState.Allow;
        }

        protected override int GetCurrentRepeatInterval()
        {
            int result;
            try
            {
                int? repeatInterval = (int?)ServiceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.DownAlertFeature.PingInterval;
                result = repeatInterval ?? 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetCurrentRepeatInterval));
                result = 0;
            }
            // Only zero is replaced here, and zero also stands for the null and exception cases.
            // Negative values pass through unchanged.
            if (result == 0)
            {
                result = 60 * 5;
            }
            return result;
        }
    }
}
