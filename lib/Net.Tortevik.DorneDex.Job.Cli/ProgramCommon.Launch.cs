using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Net.Tortevik.DorneDex.Provider.Def;
using Net.Tortevik.DorneDex.Tools.Encryption;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Cli
{
	/// <summary>
	/// How the service starts the command line for a command: the command's key as the table of
	/// commands defines it, the run's -processId (the id the run subscribes to the service with),
	/// then the command's options.
	/// </summary>
	public static partial class ProgramCommon
	{
		/// <summary>The option that carries the id a run subscribes to the service with.</summary>
		public const string ProcessIdOption = @"-processId";

		/// <summary>The option that carries a message's data, encrypted (see <see cref="EncodeData"/>).</summary>
		public const string DataOption = @"-data";

		/// <summary>
		/// The key of the command that runs as <paramref name="processAction"/>; a process action
		/// that the command line has no command for can't be started.
		/// </summary>
		public static string GetCommandKey(ProcessAction processAction)
		{
			foreach (var pair in ProcessActions)
			{
				if (pair.Value.ProcessAction == processAction)
					return pair.Key;
			}
			throw new NotSupportedException($"The command line has no command for \"{processAction}\".");
		}

		/// <summary>
		/// The arguments of a run of the command for <paramref name="processAction"/>: its key,
		/// -processId, then each option that has a value (a true flag stands alone, a false or
		/// null one is left out), values quoted as the command line reads them back.
		/// </summary>
		public static string BuildCommandLine(ProcessAction processAction, string processId, IEnumerable<KeyValuePair<string, object>> options = null)
		{
			var args = new List<string> { GetCommandKey(processAction) };
			if (!string.IsNullOrEmpty(processId))
			{
				args.Add(ProcessIdOption);
				args.Add(processId);
			}

			foreach (var option in options ?? Enumerable.Empty<KeyValuePair<string, object>>())
			{
				switch (option.Value)
				{
					case null:
					case false:
						continue;
					case true:
						args.Add(option.Key);
						continue;
					case Enum value:
						args.Add(option.Key);
						args.Add(value.ToString());
						continue;
					case IEnumerable<string> values:
						args.Add(option.Key);
						args.Add(string.Join(",", values));
						continue;
					default:
						args.Add(option.Key);
						args.Add(Convert.ToString(option.Value, System.Globalization.CultureInfo.InvariantCulture));
						continue;
				}
			}

			return string.Join(" ", args.Select(Quote));
		}

		/// <summary>
		/// Starts the command line (next to this library) for <paramref name="processAction"/> with
		/// a new process id, as the user of <paramref name="credentials"/> when it names one;
		/// returns the process id. Under Mono the program is run through mono. What the run writes
		/// goes to the log line by line (and its error lines to <paramref name="onError"/>), read
		/// as it comes so the run never waits on a full pipe.
		/// </summary>
		public static string StartCommand(ProcessAction processAction, UserCredentials credentials, IEnumerable<KeyValuePair<string, object>> options, out Process process, Action<string> onError = null)
		{
			var processId = Guid.NewGuid().ToString();
			var arguments = BuildCommandLine(processAction, processId, options);
			var program = Path.Combine(Path.GetDirectoryName(typeof(ProgramCommon).Assembly.Location) ?? string.Empty, EnvironmentDefs.CliFileName);
			var isMono = Type.GetType("Mono.Runtime") != null;

			var startInfo = new ProcessStartInfo
			{
				FileName = isMono ? "mono" : program,
				Arguments = isMono ? Quote(program) + " " + arguments : arguments,
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = Path.GetDirectoryName(program) ?? string.Empty,
			};

			if (!string.IsNullOrEmpty(credentials?.UserName))
			{
				startInfo.UserName = credentials.UserName;
				startInfo.Domain = string.IsNullOrEmpty(credentials.Domain) ? null : credentials.Domain;
				startInfo.Password = ToSecureString(credentials.Password);
				startInfo.LoadUserProfile = true;
			}

			Log.Debug("{0}. Action: \"{1}\"; ProcessId: \"{2}\"; User: \"{3}\".", nameof(StartCommand), processAction, processId, credentials?.UserName);
			process = new Process { StartInfo = startInfo };
			process.OutputDataReceived += (sender, e) =>
			{
				if (e.Data != null)
					Log.Debug("{0}: {1}", processId, e.Data);
			};
			process.ErrorDataReceived += (sender, e) =>
			{
				if (e.Data == null)
					return;
				Log.Warn("{0}: {1}", processId, e.Data);
				onError?.Invoke(e.Data);
			};
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			return processId;
		}

		/// <summary>
		/// Starts the restore of a database from a backup object, as the restore message asks it
		/// (the whole message goes to the run as <see cref="DataOption"/>); returns the run's
		/// process id. The run ends on its own; the service follows it through its subscription.
		/// </summary>
		public static string RestoreDatabase(RestoreDataInfo data, long messageId)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			var processId = StartCommand(ProcessAction.RestoreDatabase, null, new Dictionary<string, object>
			{
				{ @"-backupObjectId", data.BackupObjectId },
				{ @"-messageId", messageId },
				{ DataOption, EncodeData(data) },
			}, out _);
			return processId;
		}

		/// <summary>
		/// A message's data as the command line takes it: serialized and encrypted, so that the
		/// passwords it carries do not stand in the process list.
		/// </summary>
		public static string EncodeData(object data)
		{
			return data == null ? null : DataSerialization.Serialize(data).EncryptString();
		}

		/// <summary>
		/// Quotes an argument as the Windows (and Mono's) command line splits it back: in double
		/// quotes when it is empty or holds a space or quote, inner quotes and the backslashes
		/// before them escaped.
		/// </summary>
		internal static string Quote(string arg)
		{
			if (arg == null)
				return "\"\"";
			if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
				return arg;

			var result = new StringBuilder("\"");
			var backslashes = 0;
			foreach (var c in arg)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				result.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
				backslashes = 0;
				result.Append(c);
			}
			result.Append('\\', backslashes * 2);
			return result.Append('"').ToString();
		}

		private static SecureString ToSecureString(string value)
		{
			var result = new SecureString();
			foreach (var c in value ?? string.Empty)
				result.AppendChar(c);
			result.MakeReadOnly();
			return result;
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
