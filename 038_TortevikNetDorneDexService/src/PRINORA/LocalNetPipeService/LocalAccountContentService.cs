/*
 * Hosts the account-content contract locally as one shared WCF service object, backed by the
 * ServiceContext given at construction. Most contract members only log a warning. The working ones
 * forward to the remote account service. GetUpdateInfo asks for the allowed version and compares
 * it with the installed one. RegisterAnonymousAgent creates or reuses the agent key, registers it
 * and stores the returned license state, while ValidateAnonymousAgent makes the same registration
 * call without changing local state. ResetData clears the context database, then the routines
 * database, then the local message store, and joins their reports.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using JetBrains.Annotations;
using NLog;

using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Tools.Update;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;

using Tortevik.Net.DorneDex.Service.Account.Content.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Data;
using Tortevik.Net.DorneDex.Service.Handling.Messages;
using Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator;

using System.ServiceModel;

using PrinoraAccount = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using AgentInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo;
using AgentProfile = Net.Tortevik.DorneDex.Defs.AccountContent.AgentProfile;

namespace Tortevik.Net.DorneDex.Service.PRINORA.LocalNetPipeService
{
    /// <summary>
    /// Single instance mode with Multiple concurrency means one object serves every client and
    /// calls may overlap. ServiceContext and its AgentIdentificator are therefore shared by
    /// simultaneous requests. IncludeExceptionDetailInFaults sends exception details back to the
    /// caller inside faults.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single, 
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class LocalAccountContentService :
        IAccountContent
    {
        /// <summary>
        /// The context is kept for the lifetime of the single service instance and is used by every
        /// working member.
        /// </summary>
        public LocalAccountContentService([NotNull] ServiceContext serviceContext)
        {
            ServiceContext = serviceContext;
        }

        [NotNull] public ServiceContext ServiceContext { get; }

        #region IAccountContent Members

        /// <summary>
        /// This member and each one after it down to UpdateAgentConnection only logs a warning. It
        /// then returns null, returns nothing, or, for GetIsActive, returns true.
        /// </summary>
        public AgentInfo RegisterAgent2(string secretKey, RegisterAgentRequest request)
        {
            Log.Warn("{0}. Not supported.", nameof(RegisterAgent2));
            return null;
        }

        public AgentInfo UpdateAgentSettings(string agentKey, AgentSettings settings)
        {
            Log.Warn("{0}. Not supported.", nameof(UpdateAgentSettings));
            return null;
        }

        public ResponseInfo<AgentInfo> Get(string agentKey, string password)
        {
            Log.Warn("{0}. Not supported.", nameof(Get));
            return null;
        }

        public AgentShortInfo GetShort(string agentKey, int agentId)
        {
            Log.Warn("{0}. Not supported.", nameof(GetShort));
            return null;
        }

        public AgentInfo GetEx(string secretKey, string agentKey)
        {
            Log.Warn("{0}. Not supported.", nameof(GetEx));
            return null;
        }

        public void RemoveAgent(int agentId, string agentKey)
        {
            Log.Warn("{0}. Not supported.", nameof(RemoveAgent));
        }

        public void UpdateAgent(string agentKey, AgentVersion agentVersion)
        {
            Log.Warn("{0}. Not supported.", nameof(UpdateAgent));
        }

        /// <summary>
        /// Returning true means callers of this stub always see the agent as active.
        /// </summary>
        public bool GetIsActive(string agentKey)
        {
            Log.Warn("{0}. Not supported.", nameof(GetIsActive));
            return true;
        }

        public void SetIsActive(string agentKey, bool isActive)
        {
            Log.Warn("{0}. Not supported.", nameof(SetIsActive));
        }

        public AgentProfile GetProfile(string agentKey, int localVersion)
        {
            Log.Warn("{0}. Not supported.", nameof(GetProfile));
            return null;
        }

        public FeatureInfo[] GetFeatures(string agentKey)
        {
            Log.Warn("{0}. Not supported.", nameof(GetFeatures));
            return null;
        }

        public PrivateLabelInfo GetPrivateLabel(string agentKey)
        {
            Log.Warn("{0}. Not supported.", nameof(GetPrivateLabel));
            return null;
        }

        public void UpdateAgentConnection(string agentKey, AgentConnectionInfo connectionInfo)
        {
            Log.Warn("{0}. Not supported.", nameof(UpdateAgentConnection));
        }
        #endregion

        #region Supporting

        /// <summary>
        /// The mode argument only goes into the update token. The request itself always uses the
        /// PremiumPRINORA mode.
        /// </summary>
        public UpdateDataInfo GetUpdateInfo(string mode)
        {
            Log.Debug("{0}. Begin. Mode: \"{1}\".", nameof(GetUpdateInfo), mode);

            UpdateDataInfo result = null;

            try
            {
                ServiceContext ctx = ServiceContext;

                // The OS signature is read once and sent twice: raw, and signed together with the
                // agent key as the access token.
                string osSignature = OsUtils.GetOsSignature();

                // The lambda receives the client and identificator from PrinoraAgentKeyHandler,
                // and its result is passed back as checkUpdateInfo.
                PrinoraAccount.CheckUpdateInfo checkUpdateInfo = PrinoraAgentKeyHandler.PrinoraAccountApiInvoke(
                    ctx, (client, identificator) =>
                {
                    var requestInfo = new PrinoraAccount.CheckUpdateRequestInfo()
                    {
                        AgentKey = identificator.AgentKey,
                        AccessToken = Cryptography.Sign(identificator.AgentKey, osSignature),
                        OsSignature = osSignature,
                        Mode = PrinoraAccount.UpdateMode.PremiumPRINORA, 
                    };
                    return client.GetUpdateInfo(requestInfo);
                });

                // A missing MaxAllowedVersion or ReleaseInfo leaves the matching field null. The
                // token is built from the local AgentGuid and the caller's mode.
                result = new UpdateDataInfo()
                {
                    Version = checkUpdateInfo.MaxAllowedVersion?.ToLocalData(),
                    WarningMessage = checkUpdateInfo.Message,
                    UpdateToken = UpdateRequestHelper.GetPrinoraUpdateToken(
                        ctx.AgentIdentificator.AgentGuid, mode, false),
                    ReleaseInfo = checkUpdateInfo.ReleaseInfo?.ToLocalData()
                };

                if (result.Version is null)
                {
                    Log.Warn("{0}. Failed to get the update information. Version is null.", nameof(GetUpdateInfo));
                    result.UpdateIsAvailable = false;
                }
                else
                {
                    ProductVersion currentVersion = ConfigService.GetStaticProductVersion();

                    Log.Debug("{0}. CurrentVersion: \"{1}\"; UpdateVersion: \"{2}\".",
                        nameof(GetUpdateInfo), currentVersion, result.Version);

                    // Example: installed 2.4.0 against allowed 2.5.1 gives true. Equal versions,
                    // or an allowed version older than the installed one, give false.
                    result.UpdateIsAvailable = currentVersion.ToVersion() < result.Version.ToVersion();
                }

            }
            catch
            {
                // Only a generic message is logged here; the exception itself propagates unchanged
                // to the WCF caller.
                Log.Error("Failed to get the application update information.");
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetUpdateInfo), result);

            return result;
        }
        #endregion

        #region Implementation of IAccountContent

        /// <summary>
        /// With useAttempt true, the call retries every 15 minutes on the calling thread until
        /// registration succeeds. With false, it makes a single attempt and returns null on
        /// failure. Either way, errors are not rethrown.
        /// </summary>
        public AgentInfo RegisterAnonymousAgent(AgentRegistrationInfo agentRegistrationInfo, bool useAttempt)
        {
            Log.Debug("{0}. Begin. AgentName: \"{1}\".", nameof(RegisterAnonymousAgent), agentRegistrationInfo.AgentName);

            AgentInfo result;
            var productProvider = ProductInfo.ProductProvider;
            var productInfo = productProvider.ProductInfo;
            var systemInfo = OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName,
                productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName);

            global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.AgentInfo webInfo = null;

            // Key choice follows three cases. If both keys are empty, a new GUID is stored and
            // persisted before the API call, so every retry reuses it. If the service already has
            // a key, that key replaces the caller's. If only the caller has a key, it is sent
            // unchanged.
            if (string.IsNullOrEmpty(agentRegistrationInfo.AgentKey) &&
                string.IsNullOrEmpty(ServiceContext.AgentIdentificator.AgentKey))
            {
                // We can possibly save a data in case the api request successes.
                string ak = Guid.NewGuid().ToString();
                Log.Debug("{0}. Created agentKey: \"{1}\".", nameof(RegisterAnonymousAgent), ak);
                // Save a key to use below.
                ServiceContext.AgentIdentificator.AgentKey = ak;
                ServiceContext.AgentIdentificator.Save();
                // Use a key for the API request.
                agentRegistrationInfo.AgentKey = ServiceContext.AgentIdentificator.AgentKey;
            }
            else if (!string.IsNullOrEmpty(ServiceContext.AgentIdentificator.AgentKey))
            {
                // Use a key for the API request.
                agentRegistrationInfo.AgentKey = ServiceContext.AgentIdentificator.AgentKey;
            }

            do
            {
                // Invoke the API.
                try
                {
                    // The web request is rebuilt on each pass from the current
                    // agentRegistrationInfo and systemInfo.
                    global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.AgentRegistrationInfo webData = agentRegistrationInfo
                        .ToWebPrinoraData(systemInfo);

                    Log.Debug("{0}. Register agent. AgentKey: \"{1}\".", nameof(RegisterAnonymousAgent), webData.AgentKey);

                    webInfo = WcfExtensions.UsingF(
                        ServiceProvider.CreatePrinoraAccountClient,
                        x => x.RegisterAnonymousAgent(webData));

                    // After a successful call the stored AgentId is reset to 0 and persisted
                    // before leaving the loop.
                    ServiceContext.AgentIdentificator.AgentId = 0;
                    ServiceContext.AgentIdentificator.Save();

                    Log.Debug("{0}. Registered.", nameof(RegisterAnonymousAgent));
                    break;
                }
                catch (EndpointNotFoundException ex)
                {
                    // An unreachable endpoint is recorded as a bad license state with the full
                    // message. Other failures below go to the Windows event log under event id
                    // 10003 instead.
                    License.LicenseHandler.SaveBadState(ServiceContext,
                        errorMessage: ex.GetFullMessage());
            
                    Log.Error(ex, "{0}. Failed to invoke web API.", nameof(RegisterAnonymousAgent));
                    
                    if (useAttempt)
                        // Pause for 15 minutes.
                        Thread.Sleep((int)TimeSpan.FromMinutes(15.0).TotalMilliseconds);
                    else
                        break;
                    // After a pause the loop starts a new attempt. The break above ends the loop
                    // with webInfo still null.
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}. Failed to invoke web API.", nameof(RegisterAnonymousAgent));
                    System.Diagnostics.EventLog.WriteEntry(ProductInfo.ProductProvider.EnvironmentInfo.EventLogSource, 
                        ex.GetFullMessage(), System.Diagnostics.EventLogEntryType.Error, 10003);
                    
                    if (useAttempt)
                        // Pause for 15 minutes.
                        Thread.Sleep((int)TimeSpan.FromMinutes(15.0).TotalMilliseconds);
                    else
                        break;
                    continue;
                }
            } while (true);

            // License state is stored only when the answer carries it. A failed single attempt
            // leaves webInfo null, so both the save and the conversion are skipped.
            var licenseResponseData = webInfo?.LicenseResponseDataInfo;
            if (licenseResponseData != null)
                License.LicenseHandler.SaveState(ServiceContext, licenseResponseData);

            result = webInfo != null? webInfo.ToLocalData() : null;

            Log.Debug("{0}. Return: \"{1}\".", nameof(RegisterAnonymousAgent), result);

            return result;
        }

        #endregion

        #region Supporting

        /// <summary>
        /// string.Join enumerates the lazy ResetEntities sequence, and only that enumeration runs
        /// the three resets, in order.
        /// </summary>
        public string ResetData()
        {
            return string.Join(Environment.NewLine, ResetEntities(ServiceContext));
        }

        static NLog.Logger Log => LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// Unlike RegisterAnonymousAgent, this method sends the key exactly as given. It creates no
        /// key, does not retry, and changes neither AgentIdentificator nor the license state.
        /// Errors are logged and rethrown.
        /// </summary>
        public global::Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo ValidateAnonymousAgent(global::Net.Tortevik.DorneDex.Defs.AccountContent.AgentRegistrationInfo agentRegistrationInfo)
        {
            global::NLog.Logger Log = global::NLog.LogManager.GetCurrentClassLogger();
            Log.Debug("{0}. Begin. AgentName: \"{1}\".", nameof(ValidateAnonymousAgent), agentRegistrationInfo.AgentName);

            global::Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo result;
            try
            {
                var productProvider = global::Net.Tortevik.DorneDex.Provider.Context.ProductInfo.ProductProvider;
                var productInfo = productProvider.ProductInfo;
                var systemInfo = global::Net.Tortevik.DorneDex.Tools.OS.OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName,
                    productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName);

                global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.AgentRegistrationInfo webData = agentRegistrationInfo.ToWebPrinoraData(systemInfo);

                Log.Debug("{0}. Register agent. AgentKey: \"{1}\".", nameof(ValidateAnonymousAgent), webData.AgentKey);

                var data = global::Net.Tortevik.DorneDex.Tools.Wcf.WcfExtensions.UsingF(
                   global::Net.Tortevik.DorneDex.Web.Client.Model.ServiceProvider.CreatePrinoraAccountClient,
                   client => client.RegisterAnonymousAgent(webData));

                Log.Debug("{0}. Registered.", nameof(ValidateAnonymousAgent));

                result = data == null ? null : data.ToLocalData();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ValidateAnonymousAgent));

                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(ValidateAnonymousAgent), result);

            return result;
        }

        #region Implementation

        /// <summary>
        /// As an iterator, this runs nothing until enumerated. Each database handler is disposed
        /// before its message is yielded. A caller that stops early, or an exception in one reset,
        /// leaves the later stores untouched.
        /// </summary>
        internal static IEnumerable<string> ResetEntities([NotNull] global::Tortevik.Net.DorneDex.Service.Context.ServiceContext serviceContext)
        {
            string message;
            using (var context = new ContextDatabaseHandler(serviceContext.Handler))
            {
                message = context.ResetEntities();
            }
            yield return message;
            
            using (var context = new RoutinesDatabaseHandler(serviceContext.Handler))
            {
                message = context.ResetEntities();
            }
            yield return message;
            
            // The message store is built from the agent identificator and the context, and it
            // clears its own entities last.
            var messages = new MessagesLocalStorage(serviceContext.AgentIdentificator, serviceContext);
            yield return messages.ResetEntities();
        }
        #endregion
    }
}
