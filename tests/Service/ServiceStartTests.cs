using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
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
			var company = "DorneDexTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
			var folders = new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.LocalApplicationData }
				.Select(x => Path.Combine(Environment.GetFolderPath(x), company)).ToArray();
			var exe = Path.Combine(Path.GetDirectoryName(typeof(ServiceStartTests).Assembly.Location), "Service.exe");
			var psi = new ProcessStartInfo("mono", $"\"{exe}\" -console")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = Path.GetDirectoryName(exe),
			};
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["DORNEDEX_COMPANYNAME"] = company;
			psi.EnvironmentVariables["DORNEDEX_APPNAME"] = "Service";
			// The web service and the local channels' ports: this machine only, apart from other runs.
			psi.EnvironmentVariables["DORNEDEX_SERVICEHOMEPAGE"] = "http://127.0.0.1:9";
			psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_BASE"] = (30000 + new Random().Next(0, 20000)).ToString();
			psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_RANGE"] = "5000";

			var output = new StringBuilder();
			var completed = new ManualResetEventSlim();
			using (var process = new Process { StartInfo = psi })
			{
				process.OutputDataReceived += (s, e) =>
				{
					if (e.Data == null) return;
					lock (output) output.AppendLine(e.Data);
					if (e.Data == "Compleate.") completed.Set();
				};
				process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				try
				{
					Assert.True(completed.Wait(TimeSpan.FromSeconds(90)), "No \"Compleate.\": " + output);
					Assert.Contains(folders, x => File.Exists(Path.Combine(x, "Service", "context.db")));
					// The jobs' context starts in the background: its scheduler opens the routines database.
					for (int i = 0; i < 300 && !folders.Any(x => File.Exists(Path.Combine(x, "Service", "routines.db"))); i++)
						Thread.Sleep(100);
					Assert.Contains(folders, x => File.Exists(Path.Combine(x, "Service", "routines.db")));

					process.StandardInput.WriteLine("help");
					process.StandardInput.WriteLine("stop");
					Assert.True(process.WaitForExit(60000), "Still running after \"stop\": " + output);
					Assert.StartsWith("Starting...", output.ToString());
					Assert.Contains("Unknow command.", output.ToString());
				}
				finally
				{
					if (!process.HasExited) process.Kill();
					foreach (var folder in folders.Where(Directory.Exists))
						Directory.Delete(folder, true);
				}
			}
		}
	}
}
