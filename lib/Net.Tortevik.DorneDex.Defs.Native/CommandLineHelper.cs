using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Net.Tortevik.DorneDex.Defs.Native
{
	/// <summary>
	/// What the product needs to talk to console programs.
	/// </summary>
	public static class CommandLineHelper
	{
		/// <summary>
		/// The encoding console programs write in: the OEM code page of the system's language on
		/// Windows, UTF-8 elsewhere.
		/// </summary>
		public static Encoding GetCliEncoding()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				try
				{
					return Encoding.GetEncoding(CultureInfo.InstalledUICulture.TextInfo.OEMCodePage);
				}
				catch (ArgumentException)
				{
				}
				catch (NotSupportedException)
				{
				}
			}

			return new UTF8Encoding(false);
		}

		/// <summary>
		/// Runs the lines of a command-line script as one batch file (cmd.exe /C on Windows, /bin/sh
		/// elsewhere), each variable set in its environment, in the working folder when one is given.
		/// Each line it writes goes to onOutput or onError. A timeout above zero, or the token, kills
		/// it (the token's cancel then throws). Returns its exit code.
		/// </summary>
		public static int ExecuteScript(IEnumerable<string> lines, IDictionary<string, object> variables, TimeSpan timeout, string workingDirectory,
			Action<string> onOutput, Action<Process> onStarted, Action<string> onError, CancellationToken cancellationToken)
		{
			bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + (isWindows ? ".bat" : ".sh"));
			Encoding encoding = GetCliEncoding();
			File.WriteAllLines(file, lines ?? new string[0], encoding);
			try
			{
				var startInfo = new ProcessStartInfo(isWindows ? "cmd.exe" : "/bin/sh", isWindows ? "/C \"" + file + "\"" : "\"" + file + "\"")
				{
					UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
					StandardOutputEncoding = encoding, StandardErrorEncoding = encoding,
					WorkingDirectory = workingDirectory ?? string.Empty
				};
				if (variables != null)
				{
					foreach (var variable in variables)
					{
						startInfo.EnvironmentVariables[variable.Key] = Convert.ToString(variable.Value, CultureInfo.InvariantCulture);
					}
				}
				using (var process = new Process { StartInfo = startInfo })
				{
					process.OutputDataReceived += (sender, args) => { if (args.Data != null) onOutput?.Invoke(args.Data); };
					process.ErrorDataReceived += (sender, args) => { if (args.Data != null) onError?.Invoke(args.Data); };
					process.Start();
					onStarted?.Invoke(process);
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();
					DateTime end = timeout > TimeSpan.Zero ? DateTime.UtcNow + timeout : DateTime.MaxValue;
					while (!process.WaitForExit(250))
					{
						if (cancellationToken.IsCancellationRequested || DateTime.UtcNow >= end)
						{
							process.Kill();
							cancellationToken.ThrowIfCancellationRequested();
							throw new TimeoutException(string.Format(CultureInfo.InvariantCulture, "The script has not ended in {0}.", timeout));
						}
					}
					process.WaitForExit();
					return process.ExitCode;
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
