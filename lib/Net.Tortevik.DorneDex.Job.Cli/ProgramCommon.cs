using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Job.Cli.Business;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Net.Tortevik.DorneDex.Job.Cli
{
	/// <summary>
	/// Command line helpers shared by the programs (the service reads its start options with them).
	/// An option is a name such as "-ConfigurePath", matched without regard to case, followed by its
	/// value as the next argument ("-ConfigurePath FILE") or joined to it by ':' or '='
	/// ("-ConfigurePath=FILE").
	/// </summary>
	public static partial class ProgramCommon
	{
		#region Commands

		/// <summary>
		/// A command of the command line: the process action it runs as and what it does with the
		/// program's arguments.
		/// </summary>
		public sealed class ProcessActionDef
		{
			internal ProcessActionDef(ProcessAction processAction, Action<CommandProcess, string[]> action)
			{
				ProcessAction = processAction;
				Action = action;
			}

			public ProcessAction ProcessAction { get; }

			internal Action<CommandProcess, string[]> Action { get; }
		}

		/// <summary>
		/// The command keys (the program's first argument, matched without regard to case) and
		/// their commands. DecodeSignal, DecodeError, Version and CopyFiles run alone; every other
		/// command runs subscribed to the service.
		/// </summary>
		private static readonly Dictionary<string, ProcessActionDef> ProcessActions = new Dictionary<string, ProcessActionDef>(StringComparer.OrdinalIgnoreCase)
		{
			{ @"-decodeSignal", new ProcessActionDef(ProcessAction.DecodeSignal, (p, args) => DecodeSignal(args)) },
			{ @"-decodeError", new ProcessActionDef(ProcessAction.DecodeError, (p, args) => DecodeError(args)) },
			{ @"-version", new ProcessActionDef(ProcessAction.Version, (p, args) => WriteVersion()) },
			{ @"-copyFiles", new ProcessActionDef(ProcessAction.CopyFiles, (p, args) => CopyFiles(args)) },
			{ @"-writeSqlEnvironmentInfo", new ProcessActionDef(ProcessAction.WriteSqlEnvironmentInfo, WriteSqlEnvironmentInfo) },
			{ @"-testWorkingDir", new ProcessActionDef(ProcessAction.TestWorkingDir, (p, args) => EnvironmentCommands.TestWorkingDirectory(GetStringArgument(args, @"-requestId"), GetStringArgument(args, @"-path") ?? throw new ArgumentException(string.Format(Strings.Cli_PathNotPassError1, @"-path")))) },
			{ @"-downloadDatabaseBackup", new ProcessActionDef(ProcessAction.DownloadDatabaseBackup, DownloadBackup) },
			{ @"-downloadFolderBackup", new ProcessActionDef(ProcessAction.DownloadFolderBackup, DownloadBackup) },
			{ @"-configuration", new ProcessActionDef(ProcessAction.Configuration, (p, args) => EnvironmentCommands.ConfigureClient(GetBoolArgument(args, @"-keepLogLocal"), GetBoolArgument(args, @"-isServiceLocal"))) },
			{ @"-runJob", new ProcessActionDef(ProcessAction.RunJob, RunJob) },
			{ @"-restoreDatabase", new ProcessActionDef(ProcessAction.RestoreDatabase, RestoreDatabase) },
			{ @"-restoreFolder", new ProcessActionDef(ProcessAction.RestoreFolder, RestoreFolder) },
		};

		/// <summary>The command keys, in the order of the table.</summary>
		public static IEnumerable<string> CommandKeys => ProcessActions.Keys;

		public static bool TryGetProcessAction(string key, out ProcessActionDef actionDef)
		{
			actionDef = null;
			return key != null && ProcessActions.TryGetValue(key, out actionDef);
		}

		/// <summary>
		/// The callback object of this run, which the service reaches over the duplex channel;
		/// -messageId is the service's message that started the run, when it did.
		/// </summary>
		internal static CommandProcess CreateCommandProcess(string processId, string[] args)
		{
			return new CommandProcess(processId)
			{
				MessageId = GetLongArgument(args, @"-messageId")
			};
		}

		/// <summary>
		/// [-server S] [-userName U -password P] [-databases] [-requestId ID]: the SQL Servers of
		/// this machine (or server S alone), with their databases when -databases is given; Windows
		/// authentication without -userName. With -requestId the lines also go to the service.
		/// </summary>
		private static void WriteSqlEnvironmentInfo(CommandProcess process, string[] args)
		{
			var userName = GetStringArgument(args, @"-userName");
			var connectionInfo = new DatabaseConnectionInfo
			{
				Server = GetStringArgument(args, @"-server"),
				IntegratedSecurity = string.IsNullOrEmpty(userName),
				UserName = userName,
				Password = GetStringArgument(args, @"-password")
			};
			EnvironmentCommands.WriteSqlEvironment(GetStringArgument(args, @"-requestId"), connectionInfo, GetBoolArgument(args, @"-databases") ?? false, process);
		}

		/// <summary>
		/// -backupObjectId N [-keepLocal]: downloads the files of a backup object (a database's or
		/// a folder's backup) from its destination and prints where they are; with -keepLocal the
		/// files of a local folder destination are used where they are. A close request from the
		/// service cancels the download.
		/// </summary>
		private static void DownloadBackup(CommandProcess process, string[] args)
		{
			var backupObjectId = GetLongArgument(args, @"-backupObjectId")
			                     ?? throw new ArgumentException(string.Format(Strings.Cli_BackupObjectNotPassError1, @"-backupObjectId"));
			process.BackupObjectId = backupObjectId;
			using (var cancellation = new CancellationTokenSource())
			{
				EventHandler<CloseRequestEventArgs> onCloseRequest = (sender, e) => cancellation.Cancel();
				process.CloseRequest += onCloseRequest;
				try
				{
					var download = DownloadCommands.DownloadBackupObject(backupObjectId, process.MessageId, process, cancellation.Token, GetBoolArgument(args, @"-keepLocal") ?? false);
					foreach (var file in download.Files ?? new FileInfo[0])
						Console.Out.WriteLine(file.FullName);
				}
				finally
				{
					process.CloseRequest -= onCloseRequest;
				}
			}
		}

		/// <summary>
		/// -jobId N | -jobName NAME [-runMode Manually|Schedule|Cli] [-backupType Full|Diff|LogTran|...]
		/// [-databases a,b] [-databasesOnly] [-sendLogs false] [-applicationKey K]: runs the job in this process
		/// (a run typed by a user is a Cli run of a full backup); its log goes to the console and the exit
		/// code tells how it ended. Every run, the service's and one typed by a user, is recorded with the
		/// service (its history, log and backup objects) unless -sendLogs false.
		/// </summary>
		private static void RunJob(CommandProcess process, string[] args)
		{
			var jobId = GetLongArgument(args, @"-jobId");
			var jobStartArgs = new JobStartArgs
			{
				JobId = jobId.HasValue ? new JobId((int)jobId.Value) : null,
				JobName = GetStringArgument(args, @"-jobName")
			};
			if (jobStartArgs.JobId == null && string.IsNullOrEmpty(jobStartArgs.JobName))
				throw new ArgumentException(string.Format(Strings.Cli_RequiredArgumentError1, @"-jobId"));
			JobCommands.RunJob(process, jobStartArgs,
				GetEnumArgument(args, @"-runMode", RunMode.Cli),
				GetEnumArgument(args, @"-backupType", SqlBackupType.Full),
				GetStringArgument(args, @"-databases")?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
				GetBoolArgument(args, @"-databasesOnly") ?? false,
				GetBoolArgument(args, @"-sendLogs") ?? true,
				process.MessageId,
				GetStringArgument(args, @"-applicationKey"));
		}

		/// <summary>
		/// -backupObjectId N -serverType NAME -data D: restores a database from a backup object as the
		/// restore message D asks (see EncodeData): the connection, the database's name, the archives'
		/// password, the scripts before and after and the files' places.
		/// </summary>
		private static void RestoreDatabase(CommandProcess process, string[] args)
		{
			var data = DecodeRestoreData(process, args);
			RestoreCommands.RestoreDatabase(GetEnumArgument(args, @"-serverType", ServerType.Undefined), data.JobCredentialsId, data.ConnectionInfo, data.ObjectName,
				data.ArchivesPassword, process, process.MessageId,
				new CommonRestoreOptions { CustomScripts = data.Scripts, LocalSqlServerSettings = data.LocalSqlServerSettings });
		}

		/// <summary>-backupObjectId N -folderName X -folderPath P [-data D]: restores a folder's backup object into P.</summary>
		private static void RestoreFolder(CommandProcess process, string[] args)
		{
			var data = DecodeRestoreData(process, args);
			RestoreCommands.RestoreFolder(process.BackupObjectId.Value, GetStringArgument(args, @"-folderName") ?? data.ObjectName, GetRequiredArgument(args, @"-folderPath"),
				data.ArchivesPassword, process.MessageId, process);
		}

		private static RestoreDataInfo DecodeRestoreData(CommandProcess process, string[] args)
		{
			process.BackupObjectId = GetLongArgument(args, @"-backupObjectId")
			                         ?? throw new ArgumentException(string.Format(Strings.Cli_BackupObjectNotPassError1, @"-backupObjectId"));
			var data = GetStringArgument(args, DataOption);
			return string.IsNullOrEmpty(data) ? new RestoreDataInfo { BackupObjectId = process.BackupObjectId.Value } : RestoreDataInfo.CreateInstance(data.DecryptString());
		}

		/// <summary>-code N: the name of close code N, the request the service sends a process to end it.</summary>
		private static void DecodeSignal(string[] args)
		{
			var code = GetRequiredIntArgument(args, @"-code");
			Console.Out.WriteLine(Enum.IsDefined(typeof(ProcessCloseCode), code) ? ((ProcessCloseCode) code).ToString() : string.Format(Strings.Cli_EnumArgValueNotSuppotedError2, @"-code", code));
		}

		/// <summary>-code N: the system's message for error code N.</summary>
		private static void DecodeError(string[] args)
		{
			var code = GetRequiredIntArgument(args, @"-code");
			Console.Out.WriteLine(new Win32Exception(code).Message);
		}

		private static void WriteVersion()
		{
			Console.Out.WriteLine(typeof(ProgramCommon).Assembly.GetName().Version);
		}

		/// <summary>
		/// -source PATH -target FOLDER [-overwrite]: copies a file, or a folder's files and
		/// subfolders, into FOLDER (made when missing). Without -overwrite an existing file stops
		/// the copy with its error.
		/// </summary>
		private static void CopyFiles(string[] args)
		{
			var source = GetRequiredArgument(args, @"-source");
			var target = GetRequiredArgument(args, @"-target");
			var overwrite = GetBoolArgument(args, @"-overwrite") ?? false;

			if (File.Exists(source))
			{
				Directory.CreateDirectory(target);
				File.Copy(source, Path.Combine(target, Path.GetFileName(source)), overwrite);
				return;
			}
			if (!Directory.Exists(source))
				throw new FileNotFoundException(Strings.Cli_FileNotFoundError, source);

			foreach (var folder in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(Path.Combine(target, folder.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
			Directory.CreateDirectory(target);
			foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				var copy = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
				File.Copy(file, copy, overwrite);
				Console.Out.WriteLine(copy);
			}
		}

		#endregion

		#region Arguments

		/// <summary>The value of option <paramref name="name"/>; a missing one stops the command.</summary>
		internal static string GetRequiredArgument(string[] args, string name)
		{
			return GetStringArgument(args, name) ?? throw new ArgumentException(string.Format(Strings.Cli_RequiredArgumentError1, name));
		}

		internal static int GetRequiredIntArgument(string[] args, string name)
		{
			var value = GetRequiredArgument(args, name);
			return int.TryParse(value, out var result) ? result : throw new ArgumentException(string.Format(Strings.Cli_CastArgError3, name, value, typeof(int).Name));
		}

		internal static T GetEnumArgument<T>(string[] args, string name, T defaultValue) where T : struct
		{
			var value = GetStringArgument(args, name);
			if (value == null)
				return defaultValue;
			return Enum.TryParse(value, true, out T result) ? result : throw new ArgumentException(string.Format(Strings.Cli_CastArgError3, name, value, typeof(T).Name));
		}

		internal static long? GetLongArgument(string[] args, string name)
		{
			var value = GetStringArgument(args, name);
			if (value == null)
				return null;
			return long.TryParse(value, out var result) ? result : throw new ArgumentException(string.Format(Strings.Cli_CastArgError3, name, value, typeof(long).Name));
		}

		#endregion

		/// <summary>
		/// The value of option <paramref name="name"/>, or <paramref name="defaultValue"/> when the
		/// option is missing or has no value.
		/// </summary>
		public static string GetStringArgument(string[] args, string name, string defaultValue = null)
		{
			return TryGetArgument(args, name, out var found, out var value) && found && value != null ? value : defaultValue;
		}

		/// <summary>
		/// Null when option <paramref name="name"/> is missing; its value when it is followed by
		/// true/false (or 1/0); true when it stands alone, as a switch.
		/// </summary>
		public static bool? GetBoolArgument(string[] args, string name)
		{
			if (!TryGetArgument(args, name, out var found, out var value) || !found)
				return null;
			if (value == null)
				return true;
			if (bool.TryParse(value, out var result))
				return result;
			if (value == "1")
				return true;
			if (value == "0")
				return false;
			return true;
		}

		private static bool TryGetArgument(string[] args, string name, out bool found, out string value)
		{
			found = false;
			value = null;
			if (args == null || string.IsNullOrEmpty(name))
				return false;

			for (var i = 0; i < args.Length; i++)
			{
				var arg = args[i];
				if (arg == null)
					continue;
				if (string.Equals(arg, name, StringComparison.OrdinalIgnoreCase))
				{
					found = true;
					// The next argument is the value unless it is another option.
					if (i + 1 < args.Length && !IsOption(args[i + 1]))
						value = args[i + 1];
					return true;
				}
				if (arg.Length > name.Length && arg.StartsWith(name, StringComparison.OrdinalIgnoreCase) && (arg[name.Length] == ':' || arg[name.Length] == '='))
				{
					found = true;
					value = arg.Substring(name.Length + 1);
					return true;
				}
			}
			return true;
		}

		private static bool IsOption(string arg)
		{
			return arg != null && arg.Length > 1 && arg[0] == '-' && !char.IsDigit(arg[1]);
		}
	}
}
