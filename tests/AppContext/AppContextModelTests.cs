using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceProcess;
using DorneDex.Agent.Config.Controller;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.App.Settings;
using DorneDex.App.Context.Model.App.Settings.Ext;
using DorneDex.App.Context.Model.Connection;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Network;
using DorneDex.App.Context.Model.Registration;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Tools;
using Xunit;
using AgentRegistrationStatus = DorneDex.Agent.Config.Model.RegistrationStatus;
using AgentSettings = DorneDex.Agent.Config.Model.AgentSettings;

namespace DorneDex.Tests.AppContext
{
	/// <summary>
	/// The rules of App Config's model (034) and of Agent Config's settings that the windows rest
	/// on, without a window.
	/// </summary>
	public class AppContextModelTests
	{
		[Theory]
		[InlineData("db.example.local", "backup", true)]
		[InlineData("127.0.0.1", "backup", true)]
		[InlineData("", "backup", false)]
		[InlineData("bad host!", "backup", false)]
		[InlineData("db", " ", false)]
		public void MySqlConnection_NeedsAValidHostAndAUser(string host, string user, bool valid)
		{
			var connection = new NetworkMySqlServerConnectionModel { HostName = host, UserName = user };

			Assert.Equal(valid, connection.IsValid);
			Assert.Equal(valid, connection.Error == null);
		}

		[Fact]
		public void MySqlConnection_IsNamedAfterItsHostAndPort()
		{
			var connection = new NetworkMySqlServerConnectionModel { HostName = "db", MySqlPort = 3307 };

			Assert.Equal("db:3307", connection.Name);
		}

		[Theory]
		[InlineData(false, "", AuthenticationMethod.Password, null, true)]
		[InlineData(true, "ssh.local", AuthenticationMethod.Password, null, true)]
		[InlineData(true, "", AuthenticationMethod.Password, null, false)]
		[InlineData(true, "ssh.local", AuthenticationMethod.PublicKey, null, false)]
		[InlineData(true, "ssh.local", AuthenticationMethod.PublicKey, "KEY", true)]
		public void MySqlConnection_SshTunnelCountsOnlyWhenUsed(bool useSsh, string sshHost, AuthenticationMethod method, string key, bool valid)
		{
			var connection = new NetworkMySqlServerConnectionModel
			{
				HostName = "db",
				UserName = "backup",
				UseSSH = useSsh,
				SSHHostName = sshHost,
				SSHUserName = "tunnel",
				SSHAuthenticationMethod = method,
				SSHPrivateKey = key?.ToSecureString()
			};

			Assert.Equal(valid, connection.IsSSHValid);
		}

		[Fact]
		public void PostgreSqlConnection_SshTunnelByPublicKeyNeedsTheKey()
		{
			var connection = new NetworkPostgreSqlServerConnectionModel
			{
				UseSSH = true, SSHHostName = "ssh.local", SSHUserName = "tunnel", SSHAuthenticationMethod = AuthenticationMethod.PublicKey
			};

			Assert.False(connection.IsSSHValid);
		}

		[Theory]
		[InlineData(RegistrationStatus.Unregistered, typeof(AppRegistrationModel))]
		[InlineData(RegistrationStatus.Registering, typeof(AppRegistrationModel))]
		[InlineData(RegistrationStatus.Registered, typeof(AppConfigurationModel))]
		[InlineData(RegistrationStatus.PasswordNeeded, typeof(AppPasswordNeededModel))]
		[InlineData(RegistrationStatus.InvalidPassword, typeof(AppPasswordNeededModel))]
		[InlineData(RegistrationStatus.Error, typeof(AppErrorModel))]
		[InlineData(RegistrationStatus.NtServiceOffline, null)]
		public void RegistrationStatus_ChoosesTheMainSpace(RegistrationStatus status, Type mainSpace)
		{
			var app = new AppModel();

			app.Machine.RegistrationStatus = status;

			Assert.Equal(mainSpace, app.MainSpace?.GetType());
		}

		[Fact]
		public void Loading_KeepsTheMainSpaceShown()
		{
			var app = new AppModel();
			app.Machine.RegistrationStatus = RegistrationStatus.Registered;
			var shown = app.MainSpace;

			app.Machine.RegistrationStatus = RegistrationStatus.Loading;

			Assert.Same(shown, app.MainSpace);
		}

		[Fact]
		public void PasswordNeeded_UnlocksOnlyWithAPassword()
		{
			var app = new AppModel();
			app.Machine.RegistrationStatus = RegistrationStatus.PasswordNeeded;

			Assert.False(app.UnlockCommand.CanExecute(null));
			((AppPasswordNeededModel)app.MainSpace).Password = "secret".ToSecureString();
			Assert.True(app.UnlockCommand.CanExecute(null));
		}

		[Theory]
		[InlineData(true, RegistrationStatus.Registered)]
		[InlineData(false, RegistrationStatus.Unregistered)]
		public void AgentOfTheAccount_GivesTheRegistrationStatus(bool isActive, RegistrationStatus expected)
		{
			var agent = new Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo { AgentId = 7, AgentName = "srv", IsActive = isActive };

			Assert.Equal(expected, AppRegistrationController.GetRegistrationStatus(agent));
			Assert.Equal(RegistrationStatus.Unregistered, AppRegistrationController.GetRegistrationStatus(null));
		}

		[Theory]
		[InlineData("KEY", "srv", true)]
		[InlineData(null, "srv", false)]
		[InlineData("KEY", "", false)]
		public void Register_NeedsTheSecretKeyAndAMachineName(string key, string machineName, bool canRegister)
		{
			var app = new AppModel();
			app.Machine.RegistrationStatus = RegistrationStatus.Unregistered;
			var registration = (AppRegistrationModel)app.MainSpace;

			registration.SecretKey = key?.ToSecureString();
			registration.MachineName = machineName;

			Assert.Equal(canRegister, app.CanRegisterApp());
		}

		[Fact]
		public void Settings_GoToTheServiceAsTheyWereSet()
		{
			var settings = new AppSettingsModel();
			settings.AppGeneralSettings.TestDbmsConnectionBeforeSave = true;
			settings.AppSecuritySettings.AllowRunningDBMSScripts = true;
			settings.AppProtectionSettings.IsEnabled = true;
			settings.AppProtectionSettings.Password = "secret".ToSecureString();
			settings.AppAdvancedLogSettings.IsEnabled = true;
			settings.AppAdvancedLogSettings.LogLevel = AdvancedLogLevel.Trace;
			settings.AppAdvancedLogSettings.FolderPath = "/tmp/log";

			// As the configuration channel carries them.
			var serializer = new DataContractSerializer(typeof(AppSettingsInfo));
			var stream = new MemoryStream();
			serializer.WriteObject(stream, settings.ToServiceData());
			stream.Position = 0;
			var info = (AppSettingsInfo)serializer.ReadObject(stream);

			Assert.True(info.AppGeneralSettings.TestDbmsConnectionBeforeSave);
			Assert.True(info.AppSecuritySettings.AllowRunningDBMSScripts);
			Assert.False(info.AppSecuritySettings.AllowRunningSystemScripts);
			Assert.True(info.AppProtectionSettings.IsEnabled);
			Assert.Equal("secret", info.AppProtectionSettings.Password);
			Assert.True(info.AppLogSettings.IsAdvancedLogEnabled);
			Assert.Equal(AdvancedLogLevel.Trace, info.AppLogSettings.LogLevel);
			Assert.Equal("/tmp/log", info.AppLogSettings.PathToLogFolder);
		}

		[Theory]
		[InlineData(false, null, true)]
		[InlineData(true, null, false)]
		[InlineData(true, "secret", true)]
		public void Protection_NeedsAPasswordWhenOn(bool isEnabled, string password, bool valid)
		{
			var settings = new AppSettingsModel();
			var protection = settings.AppProtectionSettings;

			protection.IsEnabled = isEnabled;
			protection.Password = password?.ToSecureString();

			Assert.Equal(valid, protection.IsValid);
			// The settings window saves only valid pages.
			Assert.Equal(valid, settings.SaveCommand.CanExecute(settings));
		}

		[Theory]
		[InlineData(null, false, AgentRegistrationStatus.Unregistered)]
		[InlineData("KEY", true, AgentRegistrationStatus.Registered)]
		[InlineData("KEY", false, AgentRegistrationStatus.Error)]
		public void AgentConfig_RegistrationFollowsTheServicesIdentity(string agentKey, bool isActive, AgentRegistrationStatus expected)
		{
			var settings = new AgentSettings();
			var identificator = agentKey == null ? null : new AgentIdentificator(3, agentKey, null, "srv", isActive);

			AgentSettingsController.ApplyIdentificator(settings, identificator);

			Assert.Equal(expected, settings.RegistrationStatus);
		}

		[Theory]
		[InlineData(null)]
		[InlineData(ServiceControllerStatus.Stopped)]
		public void AgentConfig_ServiceNotRunning_IsOffline(ServiceControllerStatus? status)
		{
			var settings = new AgentSettings();
			settings.ServiceModel.ServiceName = "DorneDexTestService";

			new AgentSettingsController(settings, name => status).Refresh();

			Assert.Equal(status, settings.ServiceModel.ServiceStatus);
			Assert.Equal(AgentRegistrationStatus.NtServiceOffline, settings.RegistrationStatus);
		}
	}
}
