/*
 * Exposes the account content operations as a WCF service that mostly forwards each call to a
 * remote account web client. Inputs are converted to web data and responses are mapped back to
 * local types with the ToWebData and ToLocalData extensions. Each call logs its start, its result
 * or a failure, and rethrows any exception unchanged. Registration and update calls attach
 * operating system details and a session GUID that is created once and kept on the shared
 * ServiceContext. Get checks the locally stored protection password first, UpdateAgent then
 * refreshes the cached security state, and GetUpdateInfo compares the local product version with
 * the newest version the server reports.
 */
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Common;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.OS;
using Net.Tortevik.DorneDex.Tools.Update;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using NLog;
using Tortevik.Net.DorneDex.Service.Account.Content.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using ConfigService = Tortevik.Net.DorneDex.Service.Data.ConfigService;
using Tortevik.Net.DorneDex.Service.State.States;
using System;
using System.Linq;
using System.ServiceModel;
using AccountContentClient = Net.Tortevik.DorneDex.Web.Client.AccountContent.AccountContentClient;
using AgentInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo;
using AgentProfile = Net.Tortevik.DorneDex.Defs.AccountContent.AgentProfile;
using CheckUpdateRequestInfo = Net.Tortevik.DorneDex.Web.Client.AccountContent.CheckUpdateRequestInfo;
using RegisterAgentRequestDto = Net.Tortevik.DorneDex.Web.Client.AccountContent.RegisterAgentRequestDto;

namespace Tortevik.Net.DorneDex.Service.Account.Content
{
    /// <summary>
    /// With a single instance and multiple concurrency, one object serves all callers in parallel,
    /// so every request reads and writes the same Context, including its SessionId.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class AccountContentService : IAccountContent
    {
        #region .ctor

        /// <summary>
        /// The context is the only source of the session ID, the service states and the agent
        /// identificator that the operations below read and update.
        /// </summary>
        public AccountContentService(ServiceContext context)
        {
            Context = context;
        }

        #endregion

        #region IAccountContent Members

        /// <summary>
        /// Builds the registration request from the caller's request, the local system info and the
        /// session ID, sends it with the secret key, and returns the mapped agent info, or null
        /// when the server returns null.
        /// </summary>
        public AgentInfo RegisterAgent2(string secretKey, RegisterAgentRequest request)
        {
            Log.Debug("{0}. Begin. Request: \"{1}\".", nameof(RegisterAgent2), request);

            RegisterAgentRequestDto webRequest;
            try
            {
                // Extract system info
                var productProvider = ProductInfo.ProductProvider;
                var productInfo = productProvider.ProductInfo;
                // System info is gathered again on every call from the product and environment
                // settings; the session ID on the next lines is created only when Context has none
                // yet, so later calls reuse it.
                var systemInfo = OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName, productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName);

                // Generate the session ID
                var sessionId = (Guid)(Context.SessionId ?? (Context.SessionId = GuidTools.CreateSequentialGuid()));

                // Convert request to web data
                webRequest = request.ToWebDorneDexData(sessionId, systemInfo);

                var response = WcfExtensions.UsingF(CreateClient, client => client.RegisterAgent2(secretKey, webRequest));
                // The null-conditional call turns a null response into a null result instead of an
                // exception.
                var result = response?.ToLocalData();

                Log.Debug("{0}. Return: \"{1}\".", nameof(RegisterAgent2), result);
                return result;
            }
            catch
            {
                // The bare throw keeps the original exception and its stack trace; only this log
                // line is added.
                Log.Error("{0}. Failed to register the agent.", nameof(RegisterAgent2));
                throw;
            }
        }

        /// <summary>
        /// Unlike RegisterAgent2, this uses the separate client from CreatePrinoraAccountClient and
        /// sends no session ID, only the registration info converted together with the system info.
        /// </summary>
        public AgentInfo RegisterAnonymousAgent(AgentRegistrationInfo agentRegistrationInfo, bool useAttempts)
        {
            Log.Debug("{0}. Begin. AgentName: \"{1}\"; AgentVersion: \"{2}\".", nameof(RegisterAnonymousAgent), agentRegistrationInfo.AgentName, agentRegistrationInfo.AgentVersion);

            AgentInfo result;
            try
            {
                // Extract system info
                var productProvider = ProductInfo.ProductProvider;
                var productInfo = productProvider.ProductInfo;
                var systemInfo = OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName, productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName);

                // Convert request to web data
                var webdata = agentRegistrationInfo.ToWebPrinoraData(systemInfo);

                // The key and name are logged from the converted web data, so they show exactly
                // what is sent.
                Log.Debug("{0}. Register agent. AgentKey: \"{1}\"; AgentName: \"{2}\".", nameof(RegisterAnonymousAgent), webdata.AgentKey, webdata.AgentName);

                var response = WcfExtensions.UsingF(ServiceProvider.CreatePrinoraAccountClient, client => client.RegisterAnonymousAgent(webdata));

                // A null response gives a null result, which is logged and returned rather than
                // treated as an error.
                result = response?.ToLocalData();
                if (result == null)
                    Log.Debug("{0}. The response is null.", nameof(RegisterAnonymousAgent));
                else
                    Log.Debug("{0}. The app is registered. AgentId: \"{1}\"; AgentKey: \"{2}\"; AgentName: \"{3}\".", nameof(RegisterAnonymousAgent), result.AgentId, result.AgentKey, result.AgentName);
            }
            catch
            {
                Log.Error("{0}. Failed to register the agent.", nameof(RegisterAnonymousAgent));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(RegisterAnonymousAgent), result);
            return result;
        }

        public string ResetData()
        {
            return null;
        }

        /// <summary>
        /// Converts the settings to web data inside the client callback, sends them through
        /// UpdateAgentSettings2, and returns the agent info mapped from the reply.
        /// </summary>
        public AgentInfo UpdateAgentSettings(string agentKey, AgentSettings settings)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\"; Settings: \"{2}\".", nameof(UpdateAgentSettings), agentKey, settings);

            AgentInfo result;
            try
            {
                result = WcfExtensions.UsingF(CreateClient, client =>
                {
                    // Convert to web data
                    var webSettings = settings.ToWebData();

                    // Call client
                    return client.UpdateAgentSettings2(agentKey, webSettings);

                }).ToLocalData();
            }
            catch
            {
                Log.Error("{0}. Failed to update the agent settings.", nameof(UpdateAgentSettings));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(UpdateAgentSettings), result);
            return result;
        }

        /// <summary>
        /// Returns an empty response for an empty agent key without a remote call. Otherwise the
        /// remote Get runs only when no protection password is set or the caller's password matches
        /// it. Example: stored password "abc"; a null password gives PasswordNeeded, "x" gives
        /// InvalidPassword, and "abc" makes the call.
        /// </summary>
        public ResponseInfo<AgentInfo> Get(string agentKey, string password)
        {
            // Only the hash code of the password is logged, never the text.
            Log.Debug("{0}. Begin. AgentKey: \"{1}\"; PasswordHashCode: \"{2}\".", nameof(Get), agentKey, password?.GetHashCode());

            ResponseInfo<AgentInfo> result;
            try
            {
                if (string.IsNullOrEmpty(agentKey))
                {
                    result = new ResponseInfo<AgentInfo>();
                }
                else
                {
                    // Load protection password
                    var passwordState = Context.ServiceStates.ProtectionState.StateObject;
                    // The stored password counts only when the protection state exists and is
                    // enabled; otherwise it is null and the check below always passes.
                    var loadedPassword = passwordState?.IsEnabled == true ? passwordState.Password : null;

                    // Do not perform an account connection attempt without entering a password (assume the password is not applicable)
                    bool cancelAttempt = string.IsNullOrEmpty(loadedPassword) || loadedPassword == password;

                    // Despite its name, cancelAttempt being true is the case where the remote call
                    // is made.
                    if (cancelAttempt)
                    {
                        // Call client
                        var response = WcfExtensions.UsingF(CreateClient, client => client.Get(agentKey));

                        var data = response?.ToLocalData();
                        result = new ResponseInfo<AgentInfo>(data);
                    }
                    else
                    {
                        // Return the request cancelled error
                        var code = string.IsNullOrEmpty(password) ? ResponseCode.PasswordNeeded : ResponseCode.InvalidPassword;
                        // The error response carries a null value together with the code, so
                        // callers must read the code to tell a refusal from an empty answer.
                        result = new ResponseInfo<AgentInfo>(null, code);
                    }
                }

                // Value is null in three cases: an empty key, a password refusal, or a null server
                // response.
                if (result.Value == null)
                    Log.Debug("{0}. The response is null.", nameof(Get));
                else
                    Log.Debug("{0}. App data received. AgentId: \"{1}\"; AgentKey: \"{2}\"; AgentName: \"{3}\".", nameof(Get), result.Value.AgentId, result.Value.AgentKey, result.Value.AgentName);
            }
            catch
            {
                Log.Error("{0}. Failed to get the agent information.", nameof(Get));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(Get), result);
            return result;
        }

        /// <summary>
        /// Returns null without contacting the server when the key is empty; otherwise forwards
        /// both the key and the ID.
        /// </summary>
        public AgentShortInfo GetShort(string agentKey, int agentId)
        {
            Log.Debug("{0}. Begin. AgentId: \"{1}\"; AgentKey: \"{2}\".", nameof(GetShort), agentId, agentKey);

            AgentShortInfo result;
            try
            {
                // The null-conditional mapping also turns a null server reply into a null result.
                result = string.IsNullOrEmpty(agentKey) ? null : WcfExtensions.UsingF(CreateClient, client => client.GetShort(agentKey, agentId))?.ToLocalData();

                if (result == null)
                    Log.Debug("{0}. The response is null.", nameof(GetShort));
                else
                    Log.Debug("{0}. App data received. AgentName: \"{1}\"; IsActive: \"{2}\"; IsDeleted: \"{3}\".", nameof(GetShort), result.AgentName, result.IsActive, result.IsDeleted);
            }
            catch
            {
                Log.Error("{0}. Failed to get the agent information.", nameof(GetShort));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetShort), result);
            return result;
        }

        /// <summary>
        /// Same empty-key rule as GetShort; the secret key is passed through, and only its length
        /// is written to the log.
        /// </summary>
        public AgentInfo GetEx(string secretKey, string agentKey)
        {
            Log.Debug("{0}. Begin. SecretKey.Length: \"{1}\"; AgentKey: \"{2}\".", nameof(GetEx), secretKey?.Length, agentKey);

            AgentInfo result;
            try
            {
                result = string.IsNullOrEmpty(agentKey) ? null : WcfExtensions.UsingF(CreateClient, client => client.GetEx(secretKey, agentKey))?.ToLocalData();

                if (result == null)
                    Log.Debug("{0}. The response is null.", nameof(GetEx));
                else
                    Log.Debug("{0}. App data received. AgentId: \"{1}\"; AgentKey: \"{2}\"; AgentName: \"{3}\"", nameof(GetEx), result.AgentId, result.AgentKey, result.AgentName);
            }
            catch
            {
                Log.Error("{0}. Failed to get the agent information.", nameof(GetEx));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetEx), result);
            return result;
        }

        /// <summary>
        /// Forwards the ID and key as given, with no empty-key check, and returns nothing.
        /// </summary>
        public void RemoveAgent(int agentId, string agentKey)
        {
            Log.Debug("{0}. Begin. AgentId: \"{1}\"; AgentKey: \"{2}\".", nameof(RemoveAgent), agentId, agentKey);

            try
            {
                WcfExtensions.UsingA(CreateClient, client => client.RemoveAgent(agentId, agentKey));
            }
            catch
            {
                Log.Error("{0}. Failed to remove the agent.", nameof(RemoveAgent));
                throw;
            }

            Log.Debug("{0}. Return.", nameof(RemoveAgent));
        }

        /// <summary>
        /// Sends the version together with system info and the shared session ID, then fills the
        /// cached security state from the configuration's script info when that state has never
        /// been loaded or reports that it needs syncing.
        /// </summary>
        public void UpdateAgent(string agentKey, AgentVersion agentVersion)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\"; AgentVersion: \"{2}\".", nameof(UpdateAgent), agentKey, agentVersion);

            try
            {
                // Extract computer info
                var productProvider = ProductInfo.ProductProvider;
                var productInfo = productProvider.ProductInfo;
                var systemInfo = OsUtils.GetSystemInfo(productInfo.ProductName, productInfo.ProducerName, productInfo.SoftwareUpdateFolder, productProvider.EnvironmentInfo.NtServiceDisplayedName);

                // Generate the session ID
                var sessionId = (Guid)(Context.SessionId ?? (Context.SessionId = GuidTools.CreateSequentialGuid()));

                // Convert request to web data
                WcfExtensions.UsingA(CreateClient, client => client.UpdateAgent(agentKey, agentVersion.ToWebData(systemInfo, sessionId)));

                // Update the state if app security has not been loaded ever
                var securityState = Context.ServiceStates.SecurityState.StateObject;
                // The state is touched only after the remote update has returned; if that call
                // throws, the catch below rethrows and the state stays as it was.
                if (securityState == null || securityState.NeedToSync())
                {
                    // Script info is read before EditState so the edit callback only copies two
                    // flags.
                    var agentScriptsInfo = Context.Service.ConfigurationService.GetAgentScriptsInfo();

                    Context.ServiceStates.SecurityState.EditState(x =>
                    {
                        // A missing state object is created here so the first sync also has an
                        // object to fill.
                        if (x == null)
                            x = new AppSecurityState();

                        // System scripts are allowed exactly when command scripts exist, and DBMS
                        // scripts when SQL scripts exist.
                        x.AllowRunningSystemScripts = agentScriptsInfo.HasCmdScripts;
                        x.AllowRunningDBMSScripts = agentScriptsInfo.HasSqlScripts;
                        // Setting IsSynced marks the state as loaded for the NeedToSync check on
                        // later calls.
                        x.IsSynced = true;

                        return x;
                    });
                }
            }
            catch
            {
                Log.Error("{0}. Failed to update the agent.", nameof(UpdateAgent));
                throw;
            }

            Log.Debug("{0}. Return.", nameof(UpdateAgent));
        }

        /// <summary>
        /// Returns the server's flag as is; the key is not checked locally.
        /// </summary>
        public bool GetIsActive(string agentKey)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\".", nameof(GetIsActive), agentKey);

            bool result;
            try
            {
                result = WcfExtensions.UsingF(CreateClient, client => client.GetIsActive(agentKey));
            }
            catch
            {
                Log.Error("{0}. Failed to get the agent status.", nameof(GetIsActive));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetIsActive), result);
            return result;
        }

        /// <summary>
        /// Forwards the new status without a local check and returns nothing.
        /// </summary>
        public void SetIsActive(string agentKey, bool isActive)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\"; IsActive: \"{2}\".", nameof(SetIsActive), agentKey, isActive);

            try
            {
                WcfExtensions.UsingA(CreateClient, client => client.SetIsActive(agentKey, isActive));
            }
            catch
            {
                Log.Error("{0}. Failed to set the agent status.", nameof(SetIsActive));
                throw;
            }

            Log.Debug("{0}. Return.", nameof(SetIsActive));
        }

        /// <summary>
        /// The local profile version is sent along with the key; an empty key or a null reply
        /// yields null.
        /// </summary>
        public AgentProfile GetProfile(string agentKey, int localVersion)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\"; LocalVersion: \"{2}\".", nameof(GetProfile), agentKey, localVersion);

            AgentProfile result;
            try
            {
                result = string.IsNullOrEmpty(agentKey) ? null : WcfExtensions.UsingF(CreateClient, client => client.GetProfile(agentKey, localVersion))?.ToLocalData();

                if (result == null)
                    Log.Debug("{0}. The response is null.", nameof(GetProfile));
                else
                    Log.Debug("{0}. App data received. AgentId: \"{1}\"; Version: \"{2}\".", nameof(GetProfile), result.AgentId, result.Version);
            }
            catch
            {
                Log.Error("{0}. Failed to get the agent profile.", nameof(GetProfile));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetProfile), result);
            return result;
        }

        public FeatureInfo[] GetFeatures(string agentKey)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\".", nameof(GetFeatures), agentKey);

            FeatureInfo[] result;
            try
            {
                // Each returned feature is mapped one by one; a null reply gives a null array
                // rather than an empty one.
                result = string.IsNullOrEmpty(agentKey) ? null : WcfExtensions.UsingF(CreateClient, client => client.GetFeatures(agentKey))?.Select(x => x.ToLocalData()).ToArray();

                if (result == null)
                    Log.Debug("{0}. The response is null.", nameof(GetFeatures));
                else
                    Log.Debug("{0}. App data received.", nameof(GetFeatures));
            }
            catch
            {
                Log.Error("{0}. Failed to get the agent features.", nameof(GetFeatures));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetFeatures), result);
            return result;
        }

        public PrivateLabelInfo GetPrivateLabel(string agentKey)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\".", nameof(GetPrivateLabel), agentKey);

            PrivateLabelInfo result;
            try
            {
                // An empty key or a null reply yields null; otherwise the mapped label is returned
                // and its SiteHome is logged.
                result = string.IsNullOrEmpty(agentKey) ? null : WcfExtensions.UsingF(CreateClient, client => client.GetPrivateLabel(agentKey))?.ToLocalData();

                if (result == null)
                    Log.Debug("{0}. The response is null.", nameof(GetPrivateLabel));
                else
                    Log.Debug("{0}. App data received. SiteHome: \"{1}\".", nameof(GetPrivateLabel), result.SiteHome);
            }
            catch
            {
                Log.Error("{0}. Failed to get the private label information.", nameof(GetPrivateLabel));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetPrivateLabel), result);
            return result;
        }

        public void UpdateAgentConnection(string agentKey, AgentConnectionInfo connectionInfo)
        {
            Log.Debug("{0}. Begin. AgentKey: \"{1}\"; ConnectionInfo: \"{2}\".", nameof(UpdateAgentConnection), agentKey, connectionInfo);

            try
            {
                // With an empty key the call is skipped without an error, and the method still
                // logs a normal return.
                if (!string.IsNullOrEmpty(agentKey))
                    WcfExtensions.UsingA(CreateClient, client => client.UpdateAgentConnection(agentKey, connectionInfo.ToWebData()));
            }
            catch
            {
                Log.Error("{0}. Failed to update the agent connection.", nameof(UpdateAgentConnection));
                throw;
            }

            Log.Debug("{0}. Return.", nameof(UpdateAgentConnection));
        }

        /// <summary>
        /// The agent key comes from Context.AgentIdentificator, not from the caller; only the mode
        /// string is passed in and used for the update mode and the update token.
        /// </summary>
        public UpdateDataInfo GetUpdateInfo(string mode)
        {
            Log.Debug("{0}. Begin. Mode: \"{1}\".", nameof(GetUpdateInfo), mode);

            UpdateDataInfo result;
            try
            {
                var identificator = Context.AgentIdentificator;
                var agentKey = identificator.AgentKey;
                // An agent with no key, an unregistered one or an inactive one gets a result with
                // UpdateIsAvailable false and no server request.
                if (string.IsNullOrEmpty(agentKey) || identificator.IsUnregistered || !identificator.IsActive)
                {
                    Log.Debug("{0}. Skip the update request. AgentKey: \"{1}\"; IsUnregistered: \"{2}\"; IsActive: \"{3}\".", nameof(GetUpdateInfo), identificator.AgentKey, identificator.IsUnregistered, identificator.IsActive);

                    result = new UpdateDataInfo()
                    {
                        UpdateIsAvailable = false
                    };
                }
                else
                {
                    #region Check for updates

                    // The mode string is converted to the web client's update mode before the
                    // request is sent.
                    var requestInfo = new CheckUpdateRequestInfo()
                    {
                        UpdateMode = AccountContentExt.GetUpdateMode(mode)
                    };

                    var response = WcfExtensions.UsingF(CreateClient, client => client.CheckUpdateStatus2(agentKey, requestInfo));

                    // The local version is read from the static product configuration and
                    // converted to a Version for comparison.
                    var currentVersion = ConfigService.GetStaticProductVersion();
                    var currentSqlakVersion = global::Net.Tortevik.DorneDex.Web.Client.Model.Ext.ProductVersionExt.ToVersion(currentVersion, false);
                    var webSqlakVersion = response.MaxVersion.ToVersion(0);

                    // An update is offered only when the server's maximum is strictly newer; for
                    // example 1.2.3 against 1.2.4 gives true, while equal versions give false.
                    bool updateIsAvailable = currentSqlakVersion < webSqlakVersion;

                    Log.Debug("{0}. CurrentVersion: \"{1}\"; MaxVersion: \"{2}\"; IsUpdateAvail: \"{3}\".", nameof(GetUpdateInfo), currentSqlakVersion, webSqlakVersion, updateIsAvailable);

                    #endregion

                    // The reply is mapped together with the computed flag and an update token
                    // built from the agent key, the software update folder and the mode.
                    result = response.ToLocalData(updateIsAvailable, UpdateRequestHelper.GetDorneDexUpdateToken(agentKey, ProductInfo.ProductProvider.ProductInfo.SoftwareUpdateFolder, mode));
                }
            }
            catch
            {
                Log.Error("{0}. Failed to get the application update information.", nameof(GetUpdateInfo));
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetUpdateInfo), result);
            return result;
        }

        #endregion

        #region Private members

        /// <summary>
        /// The logger is looked up on each access instead of being stored in a field; its name
        /// comes from the calling class.
        /// </summary>
        private static NLog.ILogger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed as the client factory to the WcfExtensions helpers by every operation except
        /// RegisterAnonymousAgent.
        /// </summary>
        private static AccountContentClient CreateClient()
        {
            return ServiceProvider.CreateAccountContentClient();
        }

        /// <summary>
        /// Set once in the constructor; the operations above share it and write to it, for example
        /// SessionId and the security state.
        /// </summary>
        public ServiceContext Context { get; }

        #endregion
    }
}
