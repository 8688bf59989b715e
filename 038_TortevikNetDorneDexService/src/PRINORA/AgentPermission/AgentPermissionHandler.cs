/*
 * Periodically asks the account service whether this agent may run, and records the answer in
 * shared service state. On each scheduled tick the service calls UpdatePermission. That method
 * signs a request with the agent key and OS signature, checks the signature on the reply, and
 * stores Allowed, Forbidden or None in the permission state. Its boolean result steers the
 * scheduler: success keeps the long interval and failure switches to the short retry interval.
 */
using System;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Net.Tortevik.DorneDex.Web.Client.Model;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Scheduler;
using Tortevik.Net.DorneDex.Service.State.States;
using Net.Tortevik.DorneDex.Tools.Encryption;

namespace Tortevik.Net.DorneDex.Service.PRINORA.AgentPermission
{
    [Obsolete("Use license info", true)]
    public class AgentPermissionSourceService : BaseServiceSchedule
    {
        const int DellayAfterStartService = 40;
        /// <summary>
        /// 82800 seconds is 23 hours, the interval used while checks succeed; ForceIntervalSec's
        /// 900 seconds (15 minutes) is the retry interval after a failed check.
        /// </summary>
        const int DefaultIntervalSec = 82800;
        const int ForceIntervalSec = 900;

        /// <summary>
        /// Starts at the long interval and is switched only by Action; RepeatInterval reports this
        /// value.
        /// </summary>
        private int _currentInterval = DefaultIntervalSec;

        public AgentPermissionSourceService(ServiceContext serviceContext) : base(serviceContext) { }

        protected override string ServiceName
        {
            get { return "AgentPermissionSourceService"; }
        }

        protected override int RepeatInterval
        {
            get
            {
                return _currentInterval;
            }
        }
        protected override int DeleayAfterStart
        {
            get
            {
                return DellayAfterStartService;
            }
        }

        public override void Action()
        {
            var log = Log;
            log.Debug(nameof(Action));
            try
            {
                if (AgentPermissionHandler.UpdatePermission(ServiceContext))
                {
                    // The service restarts only when the interval actually changes, so repeated
                    // successes don't reset the schedule on every tick; Stop then Start
                    // reschedules with the value just set.
                    if (RepeatInterval != DefaultIntervalSec)
                    {
                        _currentInterval = DefaultIntervalSec;
                        Stop();
                        Start();
                    }
                }
                else
                {
                    if (RepeatInterval != ForceIntervalSec)
                    {
                        _currentInterval = ForceIntervalSec;
                        Stop();
                        Start();
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and swallowed, which leaves the current interval
                // unchanged.
                log.Error(exception, nameof(Action));
            }
        }

        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }
    }

    /// <summary>
    /// None means no valid answer was obtained, which differs from an explicit refusal (Forbidden).
    /// </summary>
    public enum StateCanRun : byte
    {
        None,
        Forbidden,
        Allowed
    }

    public static class AgentPermissionHandler
    {
        [Obsolete("Use update license info", true)]
        public static bool UpdatePermission(ServiceContext serviceContext)
        {
            var log = Log;
            log.Debug(nameof(UpdatePermission));
            AgentPermissionDataInfo agentSourceConfigurationDataInfo;
            try
            {
                // The same OS signature is sent in the request and passed with the agent key to
                // Cryptography.Sign to build the access token.
                var osSignature = OsUtils.GetOsSignature();
                agentSourceConfigurationDataInfo = WcfExtensions.UsingF<PrinoraAccountClient, AgentPermissionDataInfo>(ServiceProvider.CreatePrinoraAccountClient,
                    client =>
                {
                    var request = new AgentPermissionRequestDataInfo
                    {
                        AccessToken = Cryptography.Sign(serviceContext.AgentIdentificator.AgentKey, osSignature),
                        AgentKey = serviceContext.AgentIdentificator.AgentKey,
                        OsSignature = osSignature
                    };
                    return client.GetAgentPermissions(request);
                }, true, 3);
                // A reply whose token fails validation against the agent key throws inside the
                // try. It is then handled like a transport failure: the result becomes null, the
                // state is set to None and the method returns false.
                if (!Cryptography.ValidSign(agentSourceConfigurationDataInfo.AccessToken, serviceContext.AgentIdentificator.AgentKey))
                    throw new AccessViolationException("Bad access token");

            }
            catch (Exception e)
            {
                log.Error(e, "{0}. Failed update agent permission", nameof(UpdatePermission));
                agentSourceConfigurationDataInfo = null;
            }

            serviceContext.ServiceStates.PrinoraAgentPermissionManager.EditState(oldState =>
            {
                // On the first run there is no stored state, so LastAllowedDate holds
                // DateTime.MinValue until an Allowed answer arrives.
                var state = oldState ?? new PrinoraAgentPermission { LastAllowedDate = DateTime.MinValue };
                if (agentSourceConfigurationDataInfo != null)
                {
                    state.StateCanRun = agentSourceConfigurationDataInfo.CanRun? StateCanRun.Allowed : StateCanRun.Forbidden;
                    state.Detail = agentSourceConfigurationDataInfo.Detail;
                }
                else
                {
                    // Detail is left as it was, so the last detail from the server survives a
                    // failed check.
                    state.StateCanRun = StateCanRun.None;
                }

                // LastAllowedDate is stamped in UTC only on Allowed, so it keeps the time of the
                // most recent allowed check through later Forbidden and None results.
                if (state.StateCanRun == StateCanRun.Allowed)
                {
                    state.LastAllowedDate = DateTime.UtcNow;
                }
                return state;
            });

            // True only when a reply arrived and its token validated, even if that reply says
            // Forbidden.
            return agentSourceConfigurationDataInfo != null;
        }

        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
