using System;
using System.Reflection;
using System.ServiceModel;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Defs.Storage;
using AgentProfile = Net.Tortevik.DorneDex.Defs.Model.AgentProfile;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Data.Ext;
using Tortevik.Net.DorneDex.Service.State.States;

namespace Tortevik.Net.DorneDex.Service.Data
{
    /// <summary>
    /// The configuration service the service hosts on its local channel (one instance for every
    /// caller): the agent's identity, profile and version from the settings database, and the
    /// network settings of the "Client" settings node.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ConfigService : IConfigService
    {
        private static volatile ConfigService _current;
        private readonly object _syncRoot = new object();
        private volatile ConnectionSettings _connectionSettings;

        public ConfigService(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
            _current = this;
        }

        public ServiceContext ServiceContext { get; }

        /// <summary>
        /// Whether the web service counts this agent as active (network mode).
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// The version of the service's program.
        /// </summary>
        public static ProductVersion GetStaticProductVersion()
        {
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            return new ProductVersion(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        /// <summary>
        /// Asks the web service for this agent: isLoaded when it knows the agent and counts it
        /// active, isDeleted when the agent was removed there.
        /// </summary>
        public static void GetAgentStatus(out bool isLoaded, out bool isDeleted)
        {
            var service = _current ?? throw new InvalidOperationException("The configuration service is not started.");
            var ident = service.ServiceContext.AgentIdentificator;
            if (ident == null || ident.IsUnregistered)
            {
                isLoaded = false;
                isDeleted = false;
                return;
            }
            var info = service.ServiceContext.AccountContentService.GetShort(ident.AgentKey, ident.AgentId);
            isDeleted = info != null && info.IsDeleted;
            isLoaded = info != null && info.IsActive;
        }

        public ProductVersion GetProductVersion() => GetStaticProductVersion();

        public AgentIdentificator GetAgentIdentificator() => ServiceContext.AgentIdentificator;

        public void WriteAgentIdentificator(AgentIdentificator agentIdentificator, bool toOriginalDb = true, bool notify = true, bool removeEncryptionPassword = false)
        {
            if (agentIdentificator == null) throw new ArgumentNullException(nameof(agentIdentificator));
            Log.Debug("{0}. Begin. {1}; ToOriginalDb: \"{2}\"; Notify: \"{3}\".", nameof(WriteAgentIdentificator), agentIdentificator, toOriginalDb, notify);
            ServiceContext.SetAgentIdentificator(agentIdentificator, updateSiteInfo: notify);
            agentIdentificator.Save();
            Log.Debug("{0}. Return.", nameof(WriteAgentIdentificator));
        }

        /// <summary>
        /// The stored profile. On the first start (a new settings database) an empty profile is
        /// stored first: the service's parts read the agent's profile as always there.
        /// </summary>
        public AgentProfile GetAgentProfile()
        {
            using (var dh = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                var profile = dh.Profile.LoadAgentProfile();
                if (profile == null)
                {
                    profile = new AgentProfile();
                    dh.Profile.SaveAgentProfile(profile, false);
                }
                return profile;
            }
        }

        public void WriteAgentProfile(AgentProfile agentProfile, bool notify)
        {
            if (agentProfile == null) throw new ArgumentNullException(nameof(agentProfile));
            using (var dh = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                dh.Profile.SaveAgentProfile(agentProfile, notify);
            }
        }

        public AgentConnectionShortInfo GetAgentConnectionShortInfo(long connectionId)
        {
            // The agent is this one; the connection's name is not kept apart from its settings.
            var ident = ServiceContext.AgentIdentificator;
            return new AgentConnectionShortInfo
            {
                AgentId = ident?.AgentId ?? 0,
                AgentName = ident?.AgentName,
                AgentIsActive = ident?.IsActive ?? false,
                AgentIsDeleted = false,
                ConnectionId = connectionId,
            };
        }

        public JobId FindJobByName(string jobName)
        {
            if (string.IsNullOrEmpty(jobName)) return null;
            using (var dh = new ContextDatabaseHandler(ServiceContext.Handler))
            using (var connection = dh.CreateDbConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"select [{JobTable.JobIdFieldName}], [{JobTable.JobGlobalIdFieldName}] from [{JobTable.JobTableName}] where [{JobTable.JobNameFieldName}] = @JobName";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@JobName";
                parameter.Value = jobName;
                command.Parameters.Add(parameter);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    var localId = Convert.ToInt32(reader.GetValue(0));
                    return reader.IsDBNull(1) ? new JobId(localId) : new JobId(localId, Convert.ToInt32(reader.GetValue(1)));
                }
            }
        }

        public short? GetAlgorithmId(short defaultAlgorithmId)
        {
            using (var dh = new ContextDatabaseHandler(ServiceContext.Handler))
            {
                var value = dh.Profile.LoadAlgorithmId(defaultAlgorithmId);
                return value.HasValue ? (short?)value.Value : defaultAlgorithmId;
            }
        }

        /// <summary>
        /// Command and SQL scripts are allowed only when the web service says the agent's jobs use
        /// them; a local agent starts with neither.
        /// </summary>
        public AgentScriptsInfo GetAgentScriptsInfo()
        {
            return new AgentScriptsInfo();
        }

        /// <summary>
        /// The application's settings from the service's states (defaults for a state never saved).
        /// </summary>
        public AppSettingsInfo LoadAppSettings()
        {
            return ServiceContext.ServiceStates.ToServiceInfo(ServiceContext.Loggers.DorneDexAdvancedLogger);
        }

        public AppSettingsGroupInfo GetAppSettings(AppSettingsGroup group)
        {
            var settings = LoadAppSettings();
            switch (group)
            {
                case AppSettingsGroup.General:
                    return settings.AppGeneralSettings;
                case AppSettingsGroup.Security:
                    return settings.AppSecuritySettings;
                case AppSettingsGroup.Protection:
                    return settings.AppProtectionSettings;
                case AppSettingsGroup.Log:
                    return settings.AppLogSettings;
                default:
                    throw new ArgumentOutOfRangeException(nameof(group), group, null);
            }
        }

        /// <summary>
        /// Stores each group given into its state.
        /// </summary>
        public void SaveAppSettings(AppSettingsInfo appSettings)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            var states = ServiceContext.ServiceStates;
            if (appSettings.AppGeneralSettings != null)
                states.GeneralState.EditState(x => { x = x ?? new AppGeneralState(); x.Apply(appSettings.AppGeneralSettings); return x; });
            if (appSettings.AppSecuritySettings != null)
                states.SecurityState.EditState(x => { x = x ?? new AppSecurityState(); x.Apply(appSettings.AppSecuritySettings); return x; });
            if (appSettings.AppProtectionSettings != null)
                states.ProtectionState.EditState(x => { x = x ?? new AppProtectionState(); x.Apply(appSettings.AppProtectionSettings); return x; });
            if (appSettings.AppLogSettings != null)
                states.DorneDexLogStateManager.EditState(x => { x = x ?? new DorneDexLogState(); x.Apply(appSettings.AppLogSettings); return x; });
        }

        /// <summary>
        /// Stores what a registration brought: the identity (the old encryption password goes
        /// when the encryption changed) and the profile.
        /// </summary>
        public void WriteAgentInfo(global::Net.Tortevik.DorneDex.Defs.Model.AgentInfo agentInfo, bool encryptionChanged = false)
        {
            if (agentInfo == null) throw new ArgumentNullException(nameof(agentInfo));
            WriteAgentIdentificator(agentInfo.Identificator, true, true, encryptionChanged);
            if (agentInfo.Profile != null)
                WriteAgentProfile(agentInfo.Profile, true);
        }

        /// <summary>
        /// Deletes the files of the advanced log (its folder stays).
        /// </summary>
        public void DeleteAdvancedLogFiles()
        {
            var folder = LoadAppSettings()?.AppLogSettings?.PathToLogFolder;
            if (string.IsNullOrEmpty(folder) || !System.IO.Directory.Exists(folder))
                return;
            foreach (var file in System.IO.Directory.GetFiles(folder))
                System.IO.File.Delete(file);
        }

        /// <summary>
        /// The developers' receiving end is the product's web service, which has no operation for
        /// log files among the contracts here: the request is refused with that reason.
        /// </summary>
        public void SendAdvancedLogFilesToDevs()
        {
            throw new NotSupportedException("Sending the advanced log to the developers: the web service has no operation for it here.");
        }

        /// <summary>
        /// The network settings of the "Client" node ("ConnectionSettings"), or the defaults.
        /// </summary>
        public ConnectionSettings ConnectionSettings
        {
            get
            {
                if (_connectionSettings == null)
                {
                    lock (_syncRoot)
                    {
                        if (_connectionSettings == null)
                            _connectionSettings = LoadConnectionSettings();
                    }
                }
                return _connectionSettings;
            }
        }

        public void ReloadConnectionSettings()
        {
            _connectionSettings = LoadConnectionSettings();
        }

        private static ConnectionSettings LoadConnectionSettings()
        {
            try
            {
                var content = new SettingsStorage().CreateNode("Client").GetString("ConnectionSettings");
                if (!string.IsNullOrEmpty(content))
                    return global::DorneDex.Destination.Provider.Data.XDataSerializer.LoadInstance<ConnectionSettings>(content, true) ?? ConnectionSettings.GetDefault();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. Failed to read the connection settings.", nameof(LoadConnectionSettings));
            }
            return ConnectionSettings.GetDefault();
        }

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
