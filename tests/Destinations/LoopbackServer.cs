using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests.Destinations
{
	/// <summary>Runs a test only where a server's program is installed (.ci/run installs them).</summary>
	public sealed class ServerFactAttribute : FactAttribute
	{
		public ServerFactAttribute(string program, string install)
		{
			if (LoopbackServer.Find(program) == null)
				Skip = $"{program} is not installed ({install}).";
		}
	}

	/// <summary>Runs cases only where a server's program is installed (.ci/run installs them).</summary>
	public sealed class ServerTheoryAttribute : TheoryAttribute
	{
		public ServerTheoryAttribute(string program, string install)
		{
			if (LoopbackServer.Find(program) == null)
				Skip = $"{program} is not installed ({install}).";
		}
	}

	/// <summary>A server program of the tests' own, listening on a free loopback port until disposed.</summary>
	public sealed class LoopbackServer : IDisposable
	{
		private readonly Process _process;

		public LoopbackServer(string program, Func<int, string> arguments, IDictionary<string, string> environment = null, int port = 0)
		{
			Port = port == 0 ? LocalPorts.FreePort() : port;
			var info = new ProcessStartInfo(Find(program) ?? program, arguments(Port))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			foreach (var pair in environment ?? new Dictionary<string, string>())
				info.EnvironmentVariables[pair.Key] = pair.Value;
			_process = Process.Start(info);
			_process.OutputDataReceived += (s, e) => { };
			_process.ErrorDataReceived += (s, e) => { };
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			WaitForPort(Port);
		}

		public int Port { get; }

		public static string Find(string program)
		{
			if (Path.IsPathRooted(program))
				return File.Exists(program) ? program : null;
			var dirs = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(':')
				.Concat(new[] { "/usr/sbin", "/usr/local/bin", "/root/.pyenv/shims" });
			return dirs.Select(d => Path.Combine(d, program)).FirstOrDefault(File.Exists);
		}

		private void WaitForPort(int port)
		{
			for (int i = 0; i < 300; i++)
			{
				if (_process.HasExited)
					throw new InvalidOperationException($"{_process.StartInfo.FileName} stopped with {_process.ExitCode}.");
				try
				{
					using (var client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new TimeoutException($"{_process.StartInfo.FileName} does not listen on {port}.");
		}

		public void Dispose()
		{
			try
			{
				if (!_process.HasExited)
				{
					_process.Kill();
					_process.WaitForExit(5000);
				}
			}
			catch (InvalidOperationException)
			{
			}
			_process.Dispose();
		}
	}
}
