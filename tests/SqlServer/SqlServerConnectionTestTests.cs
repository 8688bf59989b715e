using System;
using DorneDex.Stubs.WebService;
using DorneDex.Tests.Service;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.ChannelToService.OperationHandlers.Service;
using Net.Tortevik.PRINORA.Context.Model.JobCredentials;
using PRINORA.Channel.Contract.DataContract;
using Xunit;

namespace Tests.SqlServer
{
	/// <summary>
	/// A remote SQL Server connection tested from the connection window (CredentialsModel's test
	/// over the desktop channel) against a closed loopback port, the service started behind the
	/// signature check: the answer is the client's connection error, without the password, and
	/// the service goes on answering (the saved connections, which also looks for SQL Servers
	/// around: none under Mono).
	/// </summary>
	public class SqlServerConnectionTestTests
	{
		[Fact]
		public void ARemoteConnectionTest_AnswersTheClientsErrorAndTheServiceGoesOn()
		{
			var server = "127.0.0.1," + LocalPorts.FreePort();
			var portBase = Environment.GetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE");
			var portRange = Environment.GetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE");
			using (var web = new WebServiceStandIn().Start())
			using (var service = new ServiceConsole(web.BaseAddress.TrimEnd('/'), behind: true).Start())
			{
				try
				{
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", service.PortBase.ToString());
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", "5000");
					using (DorneDex.Tests.Behind.PassSignatureCheck(typeof(WcfExtensions).Assembly))
					using (var channel = new DesktopChannelHandler(new DesktopAppServiceCallback("tests")))
					{
						// The service opens its desktop channel after its "Compleate.".
						for (var i = 0; i < 60 && !ServiceHandler.PingService(channel); i++)
							System.Threading.Thread.Sleep(1000);
						var credentials = new CredentialsModel(null, channel);
						var item = CredentialsItemModel.FromContract(new RemoteSqlCredentialsInfo { Name = server, ServerName = server, UserName = "sa", Password = "Pw-4e1b9", Timeout = 5 });
						var args = new CredentialsTestArgsModel(item);
						credentials.TestCredentialsCommand.Execute(args);

						Assert.False(args.IsSucces);
						Assert.Contains("(provider: ", args.ErrorMessage);
						Assert.DoesNotContain("Pw-4e1b9", args.ErrorMessage);

						credentials.LoadCredentialsCommand.Execute(null);
						Assert.Empty(credentials.CredentialsCollection);
					}
					Assert.DoesNotContain("UNHANDLED", service.Output);
					service.Stop();
				}
				finally
				{
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", portBase);
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", portRange);
				}
			}
		}
	}
}
