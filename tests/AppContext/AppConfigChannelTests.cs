using System;
using System.ServiceModel;
using System.Threading.Tasks;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App.Settings;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Xunit;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace DorneDex.Tests.AppContext
{
	/// <summary>
	/// The settings window's Save, through App Config's controller and the local configuration
	/// channel, to a configuration service at the product's address.
	/// </summary>
	public class AppConfigChannelTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test starts after its own call to
		/// UseFreshPorts.
		/// </summary>
		public AppConfigChannelTests()
		{
			global::Tests.LocalPorts.UseFreshPorts();
		}

		/// <summary>
		/// ServiceHost is given a ready-made instance below, and WCF opens such a host only with
		/// InstanceContextMode.Single.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
		private class ConfigServiceProbe : IConfigService
		{
			/// <summary>
			/// The service writes this during the call. The test reads it only after SaveAsync has
			/// returned.
			/// </summary>
			public AppSettingsInfo Saved;
			public ProductVersion GetProductVersion() => new ProductVersion(1, 0, 0, 0);
			public AgentIdentificator GetAgentIdentificator() => null;
			public void WriteAgentIdentificator(AgentIdentificator agentIdentificator, bool toOriginalDb, bool notify, bool removeEncryptionPassword) { }
			public AgentProfile GetAgentProfile() => null;
			public void WriteAgentProfile(AgentProfile agentProfile, bool notify) { }
			public AgentConnectionShortInfo GetAgentConnectionShortInfo(long connectionId) => null;
			public JobId FindJobByName(string jobName) => null;
			public short? GetAlgorithmId(short defaultAlgorithmId) => defaultAlgorithmId;
			public bool IsActive { get; set; }
			public ConnectionSettings ConnectionSettings => ConnectionSettings.GetDefault();
			public void ReloadConnectionSettings() { }
			public AgentScriptsInfo GetAgentScriptsInfo() => new AgentScriptsInfo();
			public AppSettingsGroupInfo GetAppSettings(AppSettingsGroup group) => null;
			public AppSettingsInfo LoadAppSettings() => null;
			public void SaveAppSettings(AppSettingsInfo appSettings) { Saved = appSettings; }
			public void WriteAgentInfo(AgentInfo agentInfo, bool encryptionChanged) { }
			public void DeleteAdvancedLogFiles() { }
			public void SendAdvancedLogFilesToDevs() { }
		}

		[Fact]
		public async Task SettingsSave_ReachesTheConfigService_ThenStopsAtTheSignatureCheck()
		{
			var probe = new ConfigServiceProbe();
			var communicationInfo = ProductProvider.CommunicationInfo;
			// The host listens at the product's own configuration address, so the settings model's
			// channel reaches it without being told where it is.
			var host = new ServiceHost(probe, new Uri(communicationInfo.ConfigurationServiceLocation));
			host.AddServiceEndpoint(typeof(IConfigService), BindingDefs.DefaultNamedPipeBinding, communicationInfo.ConfigurationServiceEndpoint);
			host.Open();
			try
			{
				var settings = new AppSettingsModel();
				settings.AppGeneralSettings.TestDbmsConnectionBeforeSave = true;
				settings.AppAdvancedLogSettings.FolderPath = "/tmp/advanced-log";

				// The call goes through; WcfExtensions then checks the program's code signature,
				// which this build does not pass (the protection stays in force).
				await Assert.ThrowsAnyAsync<Exception>(() => settings.SaveAsync());

				// Saved is set even though SaveAsync threw, because the service call completes
				// before the failure.
				Assert.NotNull(probe.Saved);
				Assert.True(probe.Saved.AppGeneralSettings.TestDbmsConnectionBeforeSave);
				// The advanced-log folder travels as AppLogSettings.PathToLogFolder, not under an
				// advanced-log group.
				Assert.Equal("/tmp/advanced-log", probe.Saved.AppLogSettings.PathToLogFolder);
				// A failed save still leaves the model out of editing.
				Assert.False(settings.IsEditing);
			}
			finally
			{
				// Closing in finally releases the pipe address even when an assert fails.
				host.Close();
			}
		}
	}
}
