using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using AgentProfile = Net.Tortevik.DorneDex.Defs.Model.AgentProfile;

namespace Net.Tortevik.DorneDex.Defs.Service
{
	/// <summary>
	/// The configuration service of the back end, which the jobs, the command line and the desktop
	/// apps reach over the local channel (LocalChannels.CreateConfigurationServiceFactory): the
	/// agent's identity, profile and version, and look-ups in the settings database.
	/// </summary>
	[ServiceContract]
	public interface IConfigService
	{
		[OperationContract]
		ProductVersion GetProductVersion();

		[OperationContract]
		AgentIdentificator GetAgentIdentificator();

		/// <summary>
		/// Stores the agent's identity; <paramref name="notify"/> tells the services that watch it.
		/// </summary>
		[OperationContract]
		void WriteAgentIdentificator(AgentIdentificator agentIdentificator, bool toOriginalDb = true, bool notify = true, bool removeEncryptionPassword = false);

		[OperationContract]
		AgentProfile GetAgentProfile();

		[OperationContract]
		void WriteAgentProfile(AgentProfile agentProfile, bool notify);

		/// <summary>
		/// The connection (job credentials) <paramref name="connectionId"/> and its agent, or null.
		/// </summary>
		[OperationContract]
		AgentConnectionShortInfo GetAgentConnectionShortInfo(long connectionId);

		/// <summary>
		/// The id of the job named <paramref name="jobName"/>, or null.
		/// </summary>
		[OperationContract]
		JobId FindJobByName(string jobName);

		/// <summary>
		/// The cleanup algorithm configured for the agent, given the one to use when none is.
		/// </summary>
		[OperationContract]
		short? GetAlgorithmId(short defaultAlgorithmId);

		/// <summary>
		/// Whether the web service counts the agent active (set by the service; not a channel
		/// operation).
		/// </summary>
		bool IsActive { get; set; }

		/// <summary>
		/// The back end's network settings (web proxy, service point, Expect: 100-continue), read
		/// in the service (not a channel operation).
		/// </summary>
		ConnectionSettings ConnectionSettings { get; }

		/// <summary>
		/// Reads the network settings again after a desktop app changed them.
		/// </summary>
		[OperationContract]
		void ReloadConnectionSettings();

		/// <summary>
		/// Whether the agent's jobs use command or SQL scripts.
		/// </summary>
		[OperationContract]
		AgentScriptsInfo GetAgentScriptsInfo();

		/// <summary>
		/// One group of the application's settings: an <see cref="AppGeneralSettingsInfo"/>,
		/// <see cref="AppSecuritySettingsInfo"/>, <see cref="AppProtectionSettingsInfo"/> or
		/// <see cref="AppLogSettingsInfo"/>.
		/// </summary>
		[OperationContract]
		AppSettingsGroupInfo GetAppSettings(AppSettingsGroup group);

		[OperationContract]
		AppSettingsInfo LoadAppSettings();

		[OperationContract]
		void SaveAppSettings(AppSettingsInfo appSettings);

		/// <summary>
		/// Stores what a registration brought (the agent's identity and profile); with
		/// <paramref name="encryptionChanged"/> the encryption password stored for the old identity goes.
		/// </summary>
		[OperationContract]
		void WriteAgentInfo(AgentInfo agentInfo, bool encryptionChanged = false);

		/// <summary>
		/// Deletes the files of the advanced log (App Config's settings window).
		/// </summary>
		[OperationContract]
		void DeleteAdvancedLogFiles();

		/// <summary>
		/// Sends the files of the advanced log to the product's developers (App Config's settings window).
		/// </summary>
		[OperationContract]
		void SendAdvancedLogFilesToDevs();
	}
}
