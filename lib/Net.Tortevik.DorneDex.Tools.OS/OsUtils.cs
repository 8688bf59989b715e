using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.OS
{
	/// <summary>
	/// Facts about the operating system this program runs on, and running command line tools.
	/// </summary>
	public static class OsUtils
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The OS version, and the service pack as a version (0.0.0 when there is none).
		/// </summary>
		public static void GetOSVersion(out Version majorVersion, out Version spVersion)
		{
			var os = Environment.OSVersion;
			majorVersion = os.Version;
			spVersion = ParseServicePack(os.ServicePack);
		}

		/// <summary>
		/// "Service Pack 2" gives 2.0.0; an empty or unnumbered text gives 0.0.0.
		/// </summary>
		internal static Version ParseServicePack(string servicePack)
		{
			var match = Regex.Match(servicePack ?? string.Empty, @"(\d+)(?:\.(\d+))?");
			if (!match.Success)
				return new Version(0, 0, 0);
			var minor = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
			return new Version(int.Parse(match.Groups[1].Value), minor, 0);
		}

		/// <summary>
		/// What the web service keeps about the machine an application runs on: a SystemInfo element
		/// with the OS (version, service pack, platform, 64 bits), the machine (name, processors,
		/// CLR version, free space of each ready drive) and the product (name, producer, update
		/// folder, service name) as given by the caller.
		/// </summary>
		public static System.Xml.XmlElement GetSystemInfo(string productName, string producerName, string softwareUpdateFolder, string serviceName)
		{
			GetOSVersion(out var osVersion, out var spVersion);
			var document = new System.Xml.XmlDocument();
			var root = document.CreateElement("SystemInfo");
			document.AppendChild(root);
			void Add(System.Xml.XmlElement parent, string name, object value)
			{
				var element = document.CreateElement(name);
				element.InnerText = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
				parent.AppendChild(element);
			}

			Add(root, "OsVersion", osVersion);
			Add(root, "ServicePack", spVersion);
			Add(root, "Platform", Environment.OSVersion.Platform);
			Add(root, "Is64BitOperatingSystem", Environment.Is64BitOperatingSystem);
			Add(root, "MachineName", Environment.MachineName);
			Add(root, "ProcessorCount", Environment.ProcessorCount);
			Add(root, "ClrVersion", Environment.Version);
			Add(root, "ProductName", productName);
			Add(root, "ProducerName", producerName);
			Add(root, "SoftwareUpdateFolder", softwareUpdateFolder);
			Add(root, "ServiceName", serviceName);
			var drives = document.CreateElement("Drives");
			root.AppendChild(drives);
			foreach (var (name, availableFreeSpace) in GetDiskSpace())
			{
				var drive = document.CreateElement("Drive");
				drive.SetAttribute("Name", name);
				drive.SetAttribute("AvailableFreeSpace", availableFreeSpace.ToString(System.Globalization.CultureInfo.InvariantCulture));
				drives.AppendChild(drive);
			}
			return root;
		}

		/// <summary>
		/// A stable text that tells this machine's OS installation apart from others: Base64 of a
		/// SHA-256 over the machine name, the OS version and the machine id where the OS has one.
		/// </summary>
		public static string GetOsSignature()
		{
			var source = string.Join("|", Environment.MachineName, Environment.OSVersion.VersionString, ReadMachineId());
			using (var sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(source)));
		}

		private static string ReadMachineId()
		{
			try
			{
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
					using (var crypto = key.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
						return crypto?.GetValue("MachineGuid") as string ?? string.Empty;
				}
				foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
					if (File.Exists(path))
						return File.ReadAllText(path).Trim();
			}
			catch (Exception e)
			{
				Log.Debug(e, "{0}. The machine id could not be read.", nameof(ReadMachineId));
			}
			return string.Empty;
		}

		/// <summary>
		/// The free space of each ready drive, by drive name.
		/// </summary>
		public static IEnumerable<(string name, long availableFreeSpace)> GetDiskSpace()
		{
			return DriveInfo.GetDrives()
							.Where(d => d.IsReady)
							.Select(d => (d.Name, d.AvailableFreeSpace))
							.ToList();
		}

		/// <summary>
		/// Runs a command line tool, waits for it and returns its exit code. <paramref name="output"/>
		/// gets what it wrote to standard output, then what it wrote to standard error. The
		/// variables in <paramref name="environment"/> are set for the tool only. Cancelling kills
		/// the tool and throws <see cref="OperationCanceledException"/>.
		/// </summary>
		public static int ExecuteCliExe(string fileName, string arguments, IDictionary<string, string> environment, out string output, CancellationToken cancellationToken = default)
		{
			Log.Debug("{0}. Begin. FileName: \"{1}\".", nameof(ExecuteCliExe), fileName);

			var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardOutputEncoding = Encoding.UTF8,
				StandardErrorEncoding = Encoding.UTF8
			};
			if (environment != null)
				foreach (var pair in environment)
					startInfo.EnvironmentVariables[pair.Key] = pair.Value;

			var stdout = new StringBuilder();
			var stderr = new StringBuilder();
			using (var process = new Process { StartInfo = startInfo })
			{
				process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (stdout) stdout.AppendLine(e.Data); };
				process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (stderr) stderr.AppendLine(e.Data); };
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();

				using (cancellationToken.Register(() => Kill(process)))
					process.WaitForExit();

				cancellationToken.ThrowIfCancellationRequested();

				lock (stdout)
					lock (stderr)
						output = stdout.ToString() + stderr.ToString();

				Log.Debug("{0}. Return: {1}.", nameof(ExecuteCliExe), process.ExitCode);
				return process.ExitCode;
			}
		}

		private static void Kill(Process process)
		{
			try
			{
				if (!process.HasExited)
					process.Kill();
			}
			catch (Exception e)
			{
				Log.Debug(e, "{0}. The process could not be killed.", nameof(Kill));
			}
		}
	}
}
