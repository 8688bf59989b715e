using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DorneDex.Stubs.WebService;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using Newtonsoft.Json.Linq;
using PRINORA.Channel.Contract.DataContract;
using Tests.MySql;
using Tortevik.SqlServerMeta;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// A network agent (the service behind the signature check, IsServiceLocal false) registered as
	/// App Config does, with a MySQL connection saved over the desktop channel: the web service's
	/// stand-in hands it, as a user posts them, a folder destination, a job and the job's run; the
	/// agent saves them under their web ids and launches the run, the run (typed as the launch
	/// gives it) stores its archive in the folder, and its record reaches the stand-in.
	/// </summary>
	public class NetworkAgentJobTests : IClassFixture<MariaDbServer>
	{
		private readonly MariaDbServer _maria;

		public NetworkAgentJobTests(MariaDbServer maria)
		{
			_maria = maria;
		}

		[MariaDbFact]
		public void AJobHandedToTheAgentThroughTheStandIn_RunsAndItsRecordReachesTheStandIn()
		{
			_maria.Sql("CREATE DATABASE netjob; CREATE TABLE netjob.items (id INT PRIMARY KEY);");
			var store = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dornedex-netjob-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
			ServiceConsole service = null;
			try
			{
				using (var web = new WebServiceStandIn().Start())
				{
					Environment.SetEnvironmentVariable("DORNEDEX_ISSERVICELOCAL", "false");
					service = new ServiceConsole(web.BaseAddress.TrimEnd('/'), behind: true);
					Environment.SetEnvironmentVariable("DORNEDEX_ISSERVICELOCAL", null);
					service.Start();
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_BASE", service.PortBase.ToString());
					Environment.SetEnvironmentVariable("DORNEDEX_NETPIPE_PORT_RANGE", "5000");
					using (Behind.PassSignatureCheck(typeof(WcfExtensions).Assembly))
					{
						var agent = LocalChannels.CreateAccountContentServiceFactory().UsingF(x => x.RegisterAgent2("secret", new RegisterAgentRequest { AgentName = "net", AgentVersion = new AgentVersion(3, 4, 6, 1) }));
						LocalChannels.CreateConfigurationServiceFactory().UsingA(x => x.WriteAgentInfo(agent.ToLocalData(), true));
						long connectionId;
						using (var channel = new DesktopChannelHandler(new DesktopAppServiceCallback("net")))
						{
							for (int i = 0; !channel.IsOpened; i++)
							{
								try { Assert.NotNull(channel.ClientService); } // the jobs' context starts once the agent is seen active
								catch (System.Net.Sockets.SocketException) when (i < 120) { Thread.Sleep(1000); }
							}
							connectionId = channel.RunF(s => s.SaveCredentials(new LocalMySqlCredentialsInfo
							{
								Name = "MariaDB", ServerType = ServerType.MySqlServer, HostName = "127.0.0.1", MySqlPort = _maria.Port,
								UserName = MariaDbServer.User, Password = MariaDbServer.Password, PathToBinFolder = _maria.Tools, Timeout = 60
							})).GetValueOrThrow().Id.GlobalId.Value;
						}

						var destination = new JObject { ["DestinationId"] = 7, ["DestinationName"] = "store", ["DestinationType"] = 1, ["DestinationVersion"] = 1,
							["DestinationSettings"] = $"<FolderConfiguration Path=\"{store}\" />", ["AccessInfo"] = "<FolderAccessInfo />" };
						Hand(web, agent.AgentKey, 101, destination);
						Hand(web, agent.AgentKey, 1, new JObject { ["JobId"] = 5, ["JobName"] = "Net", ["JobCredentialsId"] = connectionId, ["JobVersion"] = 1,
							["JobInfo"] = "<MySqlJobInfo JobType=\"Backup\"><DatabaseBackupInfo><Databases><Database>netjob</Database></Databases></DatabaseBackupInfo></MySqlJobInfo>",
							["ScheduleInfo"] = "<ScheduleInfo />", ["Destinations"] = new JArray(destination), ["JobTriggers"] = new JArray(),
							["JobDestinations"] = new JArray(new JObject { ["DestinationId"] = 7, ["Configuration"] = "<FolderJobDestinationInfo />" }) });
						Hand(web, agent.AgentKey, 3, new JObject { ["JobId"] = 5, ["JobName"] = "Net" });
						var run = JObject.Parse(Answer(web, 3));
						Assert.True((bool)run["IsSuccess"], (string)run["Message"]);

						var typed = service.RunCommandLine("-runJob", "-jobId", (string)run["JobInfo"]["JobId"]["LocalId"]);

						Assert.True(typed.Item1 == 0, typed.Item2);
						Assert.Single(Directory.GetFiles(store, "*.zip", SearchOption.AllDirectories));
						var record = Assert.Single(web.Backups).Value.First();
						Assert.Contains(record.Descendants(), x => x.Attribute("ObjectName")?.Value == "netjob");
					}

					service.Stop();
				}
			}
			finally
			{
				service?.Dispose();
				Directory.Delete(store, true);
			}
		}

		/// <summary>A message for the agent, posted to the stand-in as a user does.</summary>
		private static void Hand(WebServiceStandIn web, string agentKey, short type, JObject data)
		{
			using (var client = new WebClient())
				client.UploadString($"{web.BaseAddress}messages/{agentKey}?type={type}", data.ToString());
		}

		/// <summary>The agent's answer to its message of that type (its next check comes within a minute).</summary>
		private static string Answer(WebServiceStandIn web, short type)
		{
			for (var i = 0; i < 120; i++, Thread.Sleep(1000))
			{
				var answer = web.Replies.FirstOrDefault(x => x.Elements().Any(e => e.Name.LocalName == "MessageType" && e.Value == type.ToString()));
				if (answer != null)
					return answer.Elements().First(x => x.Name.LocalName == "Data").Value;
			}
			throw new TimeoutException("No answer to the message of type " + type + ".");
		}
	}
}
