using System;
using System.ServiceModel;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using AgentProfile = Net.Tortevik.DorneDex.Defs.Model.AgentProfile;
using Xunit;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Tests.Defs
{
	public class LocalChannelsTests
	{
		public LocalChannelsTests()
		{
			// Fresh ports keep this host off the addresses of any running service or other test.
			global::Tests.LocalPorts.UseFreshPorts();
		}

		/// <summary>
		/// ServiceHost given an object instance requires InstanceContextMode.Single. Other modes
		/// make the host throw.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
		private class ConfigServiceProbe : IConfigService
		{
			public ProductVersion GetProductVersion() => new ProductVersion(3, 2, 1, 0);
			public AgentIdentificator GetAgentIdentificator() => null;
			public void WriteAgentIdentificator(AgentIdentificator agentIdentificator, bool toOriginalDb, bool notify, bool removeEncryptionPassword) { }
			public AgentProfile GetAgentProfile() => new AgentProfile { WorkingDir = "/tmp/work" };
			public void WriteAgentProfile(AgentProfile agentProfile, bool notify) { }
			public AgentConnectionShortInfo GetAgentConnectionShortInfo(long connectionId) => null;
			public JobId FindJobByName(string jobName) => null;
			/// <summary>
			/// Echoes its argument so the test sees a short cross the pipe and come back.
			/// </summary>
			public short? GetAlgorithmId(short defaultAlgorithmId) => defaultAlgorithmId;
			public bool IsActive { get; set; }
			public ConnectionSettings ConnectionSettings => ConnectionSettings.GetDefault();
			public void ReloadConnectionSettings() { }
			public AgentScriptsInfo GetAgentScriptsInfo() => new AgentScriptsInfo();
			public AppSettingsGroupInfo GetAppSettings(AppSettingsGroup group) => new AppSecuritySettingsInfo { AllowRunningDBMSScripts = true };
			public AppSettingsInfo LoadAppSettings() => null;
			public void SaveAppSettings(AppSettingsInfo appSettings) { }
			public void WriteAgentInfo(Net.Tortevik.DorneDex.Defs.Model.AgentInfo agentInfo, bool encryptionChanged) { }
			public void DeleteAdvancedLogFiles() { }
			public void SendAdvancedLogFilesToDevs() { }
		}

		[Fact]
		public void ConfigurationServiceChannel_ReachesTheServiceAtTheProductsAddress()
		{
			var communicationInfo = ProductProvider.CommunicationInfo;
			// Opened as DorneDexService.StartConfigService opens it.
			var host = new ServiceHost(new ConfigServiceProbe(), new Uri(communicationInfo.ConfigurationServiceLocation));
			// Same binding and endpoint as the client's factory, or the channel would find nothing
			// at that address.
			host.AddServiceEndpoint(typeof(IConfigService), BindingDefs.DefaultNamedPipeBinding, communicationInfo.ConfigurationServiceEndpoint);
			host.Open();
			try
			{
				var factory = LocalChannels.CreateConfigurationServiceFactory();
				var channel = factory.CreateChannel();

				// A zero revision is dropped: 3,2,1,0 shows as "3.2.1".
				Assert.Equal("3.2.1", channel.GetProductVersion().ToString());
				Assert.Equal("/tmp/work", channel.GetAgentProfile().WorkingDir);
				Assert.Equal((short)1, channel.GetAlgorithmId(1));
				// The derived settings type must arrive as itself for this cast to work.
				Assert.True(((AppSecuritySettingsInfo)channel.GetAppSettings(AppSettingsGroup.Security)).AllowRunningDBMSScripts);

				((IClientChannel)channel).Abort();
				// Abort tears the channel down without the closing exchange.
				factory.Abort();
			}
			finally
			{
				// Closed in finally so a failed assertion does not keep the pipe address taken.
				host.Close();
			}
		}
	}
}
