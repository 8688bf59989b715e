// Stand-in for System.ServiceProcess.ServiceController (the Windows service manager): Mono does not
// implement it (every call throws NotImplementedException). On Windows each call goes to the real one. Under
// Mono a service counts as installed when a setting names its program: the environment variable
// DORNEDEX_SERVICE_EXE, else the appSetting "ServiceExe" of the calling program's config file (a relative
// path is taken from the calling program's folder). It runs when a process of this machine runs that
// program (its command line holds the program's full path, as `mono /.../Service.exe -console` does);
// Start launches it in console mode: `mono PROGRAM -console` for a .NET program, else `PROGRAM -console`, with
// its standard input read from the named pipe PROGRAM.stdin (made when missing), where `stop` stops it.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace Stubs.ServiceProcess
{
	public sealed class ServiceController : IDisposable
	{
		public const string EnvironmentVariable = "DORNEDEX_SERVICE_EXE";

		public const string SettingName = "ServiceExe";

		private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

		private readonly string _name;

		private readonly System.ServiceProcess.ServiceController _windows;

		public ServiceController(string name)
		{
			_name = name;
			if (!IsMono)
			{
				_windows = new System.ServiceProcess.ServiceController(name);
			}
		}

		/// <summary>The service's name; throws, as the service manager does, when it is not installed.</summary>
		public string DisplayName => _windows != null ? _windows.DisplayName : InstalledExe() != null ? _name : throw NotFound();

		public ServiceControllerStatus Status
		{
			get
			{
				if (_windows != null)
				{
					return _windows.Status;
				}
				string exe = InstalledExe() ?? throw NotFound();
				return FindProcessIds(exe).Any() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}

		public void Start()
		{
			if (_windows != null)
			{
				_windows.Start();
				return;
			}
			string exe = InstalledExe() ?? throw NotFound();
			if (FindProcessIds(exe).Any())
			{
				throw new InvalidOperationException($"Cannot start service {_name}: it is already running.");
			}
			bool managed = exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
			// A console service reads its commands ("stop") from standard input and ends at its end: its input is
			// a named pipe that it holds open for reading and writing itself, so a read waits until a line is
			// written there and never meets the end, whether or not the caller has a console or still runs.
			string program = managed ? $"\"{Process.GetCurrentProcess().MainModule.FileName}\" \"{exe}\"" : $"\"{exe}\"";
			var psi = new ProcessStartInfo
			{
				FileName = "/bin/sh",
				Arguments = $"-c '[ -p \"$0\" ] || mkfifo \"$0\" && exec \"$@\" -console <>\"$0\"' \"{ConsoleInput(exe)}\" {program}",
				WorkingDirectory = Path.GetDirectoryName(exe),
				UseShellExecute = false
			};
			using (Process.Start(psi))
			{
			}
		}

		public void Dispose()
		{
			_windows?.Dispose();
		}

		/// <summary>The named pipe that a service started here reads as its standard input: `echo stop > PIPE` stops it.</summary>
		public static string ConsoleInput(string exe)
		{
			return exe + ".stdin";
		}

		/// <summary>Full path of the service's program from the setting, or null when none is set or the file is missing.</summary>
		public static string ConfiguredExe()
		{
			string value = Environment.GetEnvironmentVariable(EnvironmentVariable);
			if (string.IsNullOrEmpty(value))
			{
				value = ConfigurationManager.AppSettings[SettingName];
			}
			return string.IsNullOrEmpty(value) ? null : Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value));
		}

		private static string InstalledExe()
		{
			string exe = ConfiguredExe();
			return exe != null && File.Exists(exe) ? exe : null;
		}

		private InvalidOperationException NotFound()
		{
			return new InvalidOperationException($"Service {_name} was not found on computer '.' (set {EnvironmentVariable} or the appSetting {SettingName}).");
		}

		/// <summary>Processes whose command line holds the program's full path; by process name where /proc is missing.</summary>
		private static int[] FindProcessIds(string exe)
		{
			if (!Directory.Exists("/proc/self"))
			{
				return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)).Select(p => p.Id).ToArray();
			}
			int self = Process.GetCurrentProcess().Id;
			return Directory.GetDirectories("/proc")
				.Select(d => int.TryParse(Path.GetFileName(d), out int pid) ? pid : 0)
				.Where(pid => pid > 0 && pid != self && CommandLine(pid).Any(arg => Path.IsPathRooted(arg) && SamePath(arg, exe)))
				.ToArray();
		}

		private static string[] CommandLine(int pid)
		{
			try
			{
				return File.ReadAllText($"/proc/{pid}/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
			}
			catch
			{
				// The process ended or is not ours to read.
				return new string[0];
			}
		}

		private static bool SamePath(string arg, string exe)
		{
			try
			{
				return string.Equals(Path.GetFullPath(arg), exe, StringComparison.Ordinal);
			}
			catch
			{
				return false;
			}
		}
	}
}
