using System;
using System.IO;
using System.Linq;
using System.Threading;
using DorneDex.Stubs.WebService;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The service as its program (038 Program.cs) runs it in a console: started with -console, it
	/// opens its settings database and local channels, prints "Compleate." and starts its jobs'
	/// context (scheduler);
	/// "stop" on standard input ends it.
	/// </summary>
	public class ServiceStartTests
	{
		[Fact]
		public void TheServiceStartsInTheConsole_CreatesItsSettingsDatabase_AndEndsOnStop()
		{
			using (var service = new ServiceConsole().Start())
			{
				var folders = service.Folders;
				Assert.Contains(folders, x => File.Exists(Path.Combine(x, "Service", "context.db")));
				// The jobs' context starts in the background: its scheduler opens the routines database.
				for (int i = 0; i < 300 && !folders.Any(x => File.Exists(Path.Combine(x, "Service", "routines.db"))); i++)
					Thread.Sleep(100);
				Assert.Contains(folders, x => File.Exists(Path.Combine(x, "Service", "routines.db")));

				service.Send("help");
				service.Stop();
				Assert.StartsWith("Starting...", service.Output);
				Assert.Contains("Unknow command.", service.Output);
			}
		}

		[Fact]
		public void ALocalAgent_RegistersWithTheWebService_AndKeepsItsInstallationGuid()
		{
			using (var web = new WebServiceStandIn().Start())
			using (var service = new ServiceConsole(web.BaseAddress.TrimEnd('/')).Start())
			{
				for (int i = 0; i < 300 && !web.Requests.Any(x => x.Operation == "RegisterAnonymousAgent"); i++)
					Thread.Sleep(100);
				var registered = web.Requests.First(x => x.Operation == "RegisterAnonymousAgent");
				Thread.Sleep(2000);
				service.Stop();

				// The key the agent made and registered under, and its installation guid, are what it keeps.
				var agent = service.Folders.Select(x => Path.Combine(x, "Service", "Agent")).Single(Directory.Exists);
				Assert.Equal(registered.Value("AgentKey"), File.ReadAllText(Path.Combine(agent, "AgentKey")));
				Assert.NotEqual(Guid.Empty, Guid.Parse(File.ReadAllText(Path.Combine(agent, "AgentGuid"))));
			}
		}
	}
}
