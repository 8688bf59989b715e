/*
 * Static helpers for the down-alert feature of one agent: Pulse sends a heartbeat carrying the
 * agent GUID through the quick-listener WCF client. SendNotifications e-mails one down alert for
 * each given DBMS state to the addresses stored in the agent settings state.
 * SendDownAlertsSettings uploads the current down-alert settings to the account service on a
 * background task. Settings uploads share two static locks and a counter across all callers, so
 * concurrent requests collapse into at most one running and one queued upload. Both
 * SendNotifications and SendDownAlertsSettings read the agent settings state when they run and
 * stop early once the context's cancellation token is set.
 */
using Net.Tortevik.DorneDex.Log.StateDbms;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.Parser;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using Net.Tortevik.DorneDex.Web.Client.PrinoraQuickListener;
using Net.Tortevik.DorneDex.Job.Business.Common.Email;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Email;
using Tortevik.Net.DorneDex.Service.State.States.Business;
using System;
using System.Linq;
using System.Threading.Tasks;
using EmailType = Net.Tortevik.DorneDex.Job.Business.Common.Email.EmailType;

namespace Tortevik.Net.DorneDex.Service.PRINORA.DownAlerts
{
    public class PrinoraDownAlertsHandler
    {
        /// <summary>
        /// _sendRequestCount counts uploads that have started but not finished, running plus
        /// queued, and is read or changed only under _counterLock. _sendLock makes the uploads
        /// themselves run one after another.
        /// </summary>
        private static readonly object _counterLock = new object();
        private static readonly object _sendLock = new object();
        private static int _sendRequestCount = 0;

        protected static ILogger Log => LogManager.GetCurrentClassLogger();

        public static void Pulse(ServiceContext serviceContext)
        {
            WcfExtensions.UsingA<PrinoraQuickListenerClient>(ServiceProvider.CreatePrinoraQuickListenerClient, client => client.Pulse(serviceContext.AgentIdentificator.AgentGuid), true, 3);
        }

        public static void SendNotifications(ServiceContext serviceContext, StateDbmsInfo[] stateDbmsInfos)
        {
            var log = Log;

            if (EmailHandler.CheckLicenseAllowed(serviceContext, EmailType.DorneDex))
            {
                // A missing settings state or missing address list is passed on as an empty
                // string, never null.
                string[] mailRecipients = ParserHelper.ParseEmailAddresses(serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject?.EmailsForDownAlert ?? string.Empty);
                if (mailRecipients.Any())
                {
                    EmailAdvancedSettings emailAdvancedSettings = new EmailAdvancedSettings { EmailType = EmailType.DorneDex };
                    using (IEmailClient emailService = EmailClientFactory.CreateEmailClient(emailAdvancedSettings, serviceContext))
                    {
                        foreach (StateDbmsInfo stateDbmsInfo in stateDbmsInfos)
                        {
                            // The last argument is always true here, because the e-mail type was
                            // set to DorneDex just above.
                            var emailContent = EmailContentFactory.CreateSqlDownAlertEmailContent(
                                mailRecipients, stateDbmsInfo, emailAdvancedSettings.EmailType == EmailType.DorneDex);
                            emailService.Send(emailContent);
                            // Cancellation is checked only after a send, so a call that is already
                            // in the loop still sends the current alert before it stops.
                            if (serviceContext.CancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                log.Debug("{0}. Email notification is not allowed with the current license.", nameof(SendNotifications));
            }
        }

        public static void SendDownAlertsSettings(ServiceContext serviceContext)
        {
            lock (_counterLock)
            {
                // At most two uploads can be pending. With the count at 0, call A raises it to 1
                // and runs, call B raises it to 2 and waits on _sendLock, and call C sees 2 and
                // returns. Dropping C loses nothing, because B reads the settings state only once
                // it holds the lock, after A is done.
                if (_sendRequestCount > 1)
                {
                    return;
                }
                _sendRequestCount++;
            }
            Task.Run(() =>
            {
                lock (_sendLock)
                {
                    try
                    {
                        if (!serviceContext.CancellationToken.IsCancellationRequested)
                        {
                            // A default settings state is used when none is stored, so the upload
                            // still goes out.
                            var prinoraAgentSettings = serviceContext.ServiceStates.PrinoraAgentSettingsStateManager.StateObject ?? new State.States.PrinoraAgentSettingsState();
                            var agentKey = serviceContext.AgentIdentificator.AgentKey;
                            var dto = new PrinoraAgentSettingsDto
                            {
                                AgentKey = agentKey,
                                AccessToken = Cryptography.Sign(agentKey),
                                DownAlertEmailTo = prinoraAgentSettings.EmailsForDownAlert,
                                IsActiveDownAlert = prinoraAgentSettings.IsActiveDownAlert,

                            };
                            WcfExtensions.UsingA<PrinoraAccountClient>(ServiceProvider.CreatePrinoraAccountClient, client => client.SaveAgentSettings(dto), true, 3);

                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are only logged, because the caller returned before the task
                        // ran and never sees them.
                        Log.Error(ex, nameof(SendDownAlertsSettings));
                    }
                    finally
                    {
                        lock (_counterLock)
                        {
                            // This is done in finally so a failed or cancelled upload still frees
                            // its slot; otherwise the count could stay at 2 and block every later
                            // request.
                            _sendRequestCount--;
                        }
                    }
                }
            });
        }
    }
}
