using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Registration;
using DorneDex.App.Context.Model.Service;
using DorneDex.Stubs.WebService;
using DorneDex.Tests.Service;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tests.MySql;
using Tests.PostgreSql;
using Tortevik.SqlServerMeta;
using Xunit;

namespace DorneDex.Tests.AppContext
{
	/// <summary>
	/// A network agent (the service behind the signature check, with the web service's stand-in)
	/// registered as App Config's AppUnregisteredControl does it: its jobs' context, and with it
	/// the client content channel App Config's connections go through, opens once the agent is seen
	/// active (within a minute).
	/// </summary>
	public sealed class RegisteredAgentFixture : IDisposable
	{
		private readonly string[] _environment = { "DORNEDEX_NETPIPE_PORT_BASE", "DORNEDEX_NETPIPE_PORT_RANGE", "DORNEDEX_ISSERVICELOCAL" };
		private readonly string[] _saved;
		private readonly WebServiceStandIn _web = new WebServiceStandIn().Start();
		private readonly ServiceConsole _service;
		private readonly IDisposable _behind;

		public RegisteredAgentFixture()
		{
			_saved = _environment.Select(Environment.GetEnvironmentVariable).ToArray();
			Environment.SetEnvironmentVariable("DORNEDEX_ISSERVICELOCAL", "false");
			_service = new ServiceConsole(_web.BaseAddress.TrimEnd('/'), behind: true).Start();
			_behind = Behind.PassSignatureCheck(typeof(WcfExtensions).Assembly);
			Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", _service.PortBase.ToString());
			Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", "5000");

			// App Config's start window, the service found running: Mono has no service manager for
			// the app's watcher (NtServiceModel), so the status it reports on Windows is set as it sets it.
			var app = new AppModel();
			typeof(NtServiceModel).GetProperty(nameof(NtServiceModel.ServiceExists)).SetValue(app.NtService, true);
			typeof(NtServiceModel).GetProperty(nameof(NtServiceModel.ServiceStatus)).SetValue(app.NtService, (EnumModel<ServiceControllerStatus>)ServiceControllerStatus.Running);
			app.LoadAsync().Wait();
			var registration = (AppRegistrationModel)app.MainSpace;
			registration.MachineName = "tests";
			registration.SecretKey = "secret key".ToSecureString();
			Assert.Null(((Task<Exception>)registration.RegisterCommand.ExecuteAsync(app)).Result);
			for (var i = 0; ; i++)
			{
				try
				{
					new ConnectionListModel().LoadAsync().Wait();
					break;
				}
				catch (AggregateException) when (i < 120)
				{
					Thread.Sleep(1000);
				}
			}
		}

		public void Dispose()
		{
			_behind.Dispose();
			_service.Stop();
			_service.Dispose();
			_web.Dispose();
			for (var i = 0; i < _environment.Length; i++)
				Environment.SetEnvironmentVariable(_environment[i], _saved[i]);
		}
	}

	/// <summary>
	/// App Config's connection window as its markup makes the calls (the server type's combo box,
	/// the type's control's boxes, Test, Save, the list of AppRegisteredControl).
	/// </summary>
	public class ConnectionEditTests : IClassFixture<RegisteredAgentFixture>
	{
		private static async Task<T> NewConnection<T>(ConnectionEditModel edit, ServerType serverType) where T : AbstractConnectionModel
		{
			edit.ServerType = edit.ServerTypes.First(x => x.ServerType.Value == serverType);
			await edit.LoadCommand.CurrentTask;
			return (T)edit.Value;
		}

		/// <summary>The window's Test (ConnectionTestWindow runs the model's command): the message, null when OK.</summary>
		private static async Task<string> Test(AbstractConnectionModel connection)
		{
			var test = new ConnectionTestModel(connection, ConnectionTestPurpose.Test);
			await test.RunCommand.ExecuteAsync(connection);
			Assert.Equal(test.MessageText == null ? TestStatus.Success : TestStatus.Failed, test.Status.Value);
			return test.MessageText;
		}

		/// <summary>Save, then the saved connections as AppRegisteredControl lists them again.</summary>
		private static async Task<string[]> SaveAndList(ConnectionEditModel edit)
		{
			Assert.True(edit.SaveCommand.CanExecute(edit.Value));
			Assert.Null(await (Task<Exception>)edit.SaveCommand.ExecuteAsync(edit.Value));
			var list = new ConnectionListModel();
			await list.LoadAsync();
			return list.Items.Select(x => x.DisplayName).ToArray();
		}

		[MariaDbFact]
		public async Task MySqlConnection_WrongPasswordGivesTheServersError_ThenTestsOkAndIsSavedAndListed()
		{
			using (var db = new MariaDbServer())
			{
				var edit = new ConnectionEditModel(new ConnectionListModel());
				var connection = await NewConnection<NetworkMySqlServerConnectionModel>(edit, ServerType.MySqlServer);
				Assert.False(edit.SaveCommand.CanExecute(connection));
				connection.HostName = "127.0.0.1";
				connection.MySqlPort = db.Port;
				connection.UserName = MariaDbServer.User;
				connection.PathToBinFolder = db.Tools;

				connection.Password = "wrong".ToSecureString();
				Assert.Contains("Access denied", await Test(connection));

				connection.Password = MariaDbServer.Password.ToSecureString();
				Assert.Null(await Test(connection));
				Assert.Contains("127.0.0.1:" + db.Port, await SaveAndList(edit));
			}
		}

		[PostgreSqlFact]
		public async Task PostgreSqlConnection_WrongPasswordGivesTheServersError_ThenTestsOkAndIsSavedAndListed()
		{
			using (var db = new PostgreSqlServer())
			{
				var edit = new ConnectionEditModel(new ConnectionListModel());
				var connection = await NewConnection<NetworkPostgreSqlServerConnectionModel>(edit, ServerType.PostgreSql);
				connection.ServerName = "127.0.0.1";
				connection.Port = db.Port;
				connection.UserName = "postgres";
				// Linux's libpq reads no password file the job writes (README): the password in the environment.
				connection.PasswordSetterType = connection.PasswordSetterItems.First(x => x.Value == PasswordSetterType.Environment);

				connection.Password = "wrong".ToSecureString();
				Assert.Contains("password authentication failed", await Test(connection));

				connection.Password = PostgreSqlServer.Password.ToSecureString();
				Assert.Null(await Test(connection));
				Assert.Contains("127.0.0.1:" + db.Port, await SaveAndList(edit));
			}
		}
	}
}
