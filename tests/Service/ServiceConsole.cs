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
	/// The service as its program (038 Program.cs) runs it in a console: Service.exe -console under
	/// mono, with settings folders and local channels' ports of its own (this machine only, apart
	/// from other runs); <see cref="Start"/> waits for its "Compleate.", <see cref="Stop"/> sends
	/// "stop" on standard input and waits for the end. Shared by the tests that need the running service.
	/// </summary>
	public sealed class ServiceConsole : IDisposable
	{
		private readonly Process _process;
		private readonly StringBuilder _output = new StringBuilder();
		private readonly ManualResetEventSlim _completed = new ManualResetEventSlim();

		/// <summary>
		/// The net.pipe stand-in's first port; a client in the test process takes the same. Its range
		/// ends below the system's ports for outgoing connections (32768 up), which wait a minute
		/// after they close: a listener of the service cannot take such a port under Mono.
		/// </summary>
		public int PortBase { get; } = 6000 + new Random().Next(0, 21000);

		/// <summary>The folders where the service keeps its settings (the common and the user's).</summary>
		public string[] Folders { get; }

		public string Output { get { lock (_output) return _output.ToString(); } }

		/// <param name="homePage">The web service's address (this machine's).</param>
		/// <param name="behind">Start it behind the code-signature check (tests/Behind), as the tries do.</param>
		public ServiceConsole(string homePage = "http://127.0.0.1:9", bool behind = false)
		{
			var company = "DorneDexTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Folders = new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.LocalApplicationData }
				.Select(x => Path.Combine(Environment.GetFolderPath(x), company)).ToArray();
			var exe = Path.Combine(Path.GetDirectoryName(typeof(ServiceConsole).Assembly.Location), "Service.exe");
			var behindExe = Path.Combine(Path.GetDirectoryName(exe), "Behind.exe");
			var psi = new ProcessStartInfo("mono", (behind ? $"\"{behindExe}\" " : "") + $"\"{exe}\" -console")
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
			psi.EnvironmentVariables["DORNEDEX_SERVICEHOMEPAGE"] = homePage;
			psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_BASE"] = PortBase.ToString();
			psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_RANGE"] = "5000";
			_process = new Process { StartInfo = psi };
			_process.OutputDataReceived += (s, e) =>
			{
				if (e.Data == null) return;
				lock (_output) _output.AppendLine(e.Data);
				if (e.Data == "Compleate.") _completed.Set();
			};
			_process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
		}

		/// <summary>Starts the service and waits for its "Compleate.".</summary>
		public ServiceConsole Start()
		{
			_process.Start();
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			Assert.True(_completed.Wait(TimeSpan.FromSeconds(90)), "No \"Compleate.\": " + Output);
			return this;
		}

		/// <summary>A line on the service's console (a command such as "stop").</summary>
		public void Send(string line)
		{
			_process.StandardInput.WriteLine(line);
		}

		/// <summary>
		/// The command line (DorneDex.Job.Cli.exe) as a user types it, behind the signature check
		/// (tests/Behind), with this service's settings and ports: its exit code and what it printed.
		/// </summary>
		public Tuple<int, string> RunCommandLine(params string[] args)
		{
			var dir = Path.GetDirectoryName(typeof(ServiceConsole).Assembly.Location);
			var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "Behind.exe")}\" \"{Path.Combine(dir, "DorneDex.Job.Cli.exe")}\" " + string.Join(" ", args))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = dir,
			};
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["DORNEDEX_COMPANYNAME"] = Path.GetFileName(Folders[0]);
			psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_BASE"] = PortBase.ToString();
			psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_RANGE"] = "5000";
			using (var process = Process.Start(psi))
			{
				var error = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEndAsync();
				if (!process.WaitForExit(300000))
					process.Kill();
				process.WaitForExit();
				return Tuple.Create(process.ExitCode, output.Result + error.Result);
			}
		}

		/// <summary>"stop", then waits for the service to end.</summary>
		public void Stop()
		{
			Send("stop");
			Assert.True(_process.WaitForExit(60000), "Still running after \"stop\": " + Output);
		}

		public void Dispose()
		{
			try
			{
				if (!_process.HasExited) _process.Kill();
			}
			catch (InvalidOperationException)
			{
				// Never started.
			}
			_process.Dispose();
			foreach (var folder in Folders.Where(Directory.Exists))
				Directory.Delete(folder, true);
		}
	}
}
