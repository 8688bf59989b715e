using System;
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Cli;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Messages.Data.Restore;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Shell.Helpers;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tortevik.Net.DorneDex.Service.Shell
{
	/// <summary>
	/// Starts the command line for the work the service does in a process of its own (running a
	/// job, restoring, downloading a backup, testing a folder), by the command keys the command
	/// line defines (<see cref="ProgramCommon"/>), as the user the work must run as. A run
	/// subscribes to the service with the process id it is given, which the launch returns.
	/// </summary>
	internal static class AppLauncher
	{
		/// <summary>How long a folder test may take before it counts as failed.</summary>
		private static readonly TimeSpan TestWorkingDirectoryTimeout = TimeSpan.FromMinutes(2);

		/// <summary>
		/// Starts a run of a job as the job's system account. A differential or log backup that
		/// would run beside another run of the job, or in the same minute as the last one, is
		/// refused with the error DuplexJobHelper gives.
		/// </summary>
		internal static string RunJob(ServiceContext context, JobId jobId, RunMode runMode, DbSqlBackupType backupType,
			string[] specifiedDatabases = null, bool specifiedDatabasesOnly = false, long? messageId = null, string applicationKey = null)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (jobId == null) throw new ArgumentNullException(nameof(jobId));
			if (backupType == null) throw new ArgumentNullException(nameof(backupType));
			Log.Debug("{0}. JobId: \"{1}\"; RunMode: \"{2}\"; BackupType: \"{3}\"; MessageId: \"{4}\".", nameof(RunJob), jobId, runMode, backupType, messageId);

			var duplex = DuplexJobHelper.FindDuplexJob(jobId);
			if (duplex.DuplexProcess != null && !DuplexJobHelper.HandleDuplexJob(context, runMode, jobId, backupType, duplex, out var duplexError))
				throw duplexError;
			if (!DuplexJobHelper.CheckPreviosExecution(context, jobId, backupType, out var previousError))
				throw previousError;

			SystemCredentials credentials;
			using (var db = new ContextDatabaseHandler(context.Handler))
			{
				credentials = db.Jobs.LoadJobSysCredentials(jobId);
			}

			return ProgramCommon.StartCommand(ProcessAction.RunJob, credentials, new Dictionary<string, object>
			{
				{ @"-jobId", jobId.LocalId },
				{ @"-runMode", runMode },
				{ @"-backupType", backupType.BackupType },
				{ @"-databases", specifiedDatabases != null && specifiedDatabases.Length > 0 ? specifiedDatabases : null },
				{ @"-databasesOnly", specifiedDatabasesOnly },
				{ @"-messageId", messageId },
				{ @"-applicationKey", applicationKey },
			}, out _);
		}

		/// <summary>
		/// Starts the restore of a database from a backup object into the server of a connection,
		/// as <paramref name="credentials"/>' user; returns the run's process id. A restore always
		/// disconnects the database's other users (RestoreDataInfo.DisconnectApplications is
		/// "always true"), so <paramref name="disconnectApplications"/> changes nothing.
		/// </summary>
		internal static string RestoreDatabase(long backupObjectId, ServerType serverType, long? jobCredentialsId, string connectionInfo,
			string databaseName, string archivesPassword, bool disconnectApplications, JobCredentials credentials, long? messageId = null)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\"; ServerType: \"{2}\"; DatabaseName: \"{3}\".", nameof(RestoreDatabase), backupObjectId, serverType, databaseName);
			var data = new RestoreDataInfo
			{
				BackupObjectId = backupObjectId,
				JobCredentialsId = jobCredentialsId,
				ConnectionInfo = connectionInfo,
				ObjectName = databaseName,
				ArchivesPassword = archivesPassword,
			};
			return ProgramCommon.StartCommand(ProcessAction.RestoreDatabase, credentials, new Dictionary<string, object>
			{
				{ @"-backupObjectId", backupObjectId },
				{ @"-serverType", serverType },
				{ @"-messageId", messageId },
				{ ProgramCommon.DataOption, ProgramCommon.EncodeData(data) },
			}, out _);
		}

		/// <summary>
		/// Starts the restore of a folder's backup object into <paramref name="folderPath"/>;
		/// returns the run's process id.
		/// </summary>
		internal static string RestoreFolder(long backupObjectId, string folderName, string folderPath, string archivesPassword,
			JobCredentials credentials, long? messageId = null)
		{
			Log.Debug("{0}. BackupObjectId: \"{1}\"; FolderName: \"{2}\"; FolderPath: \"{3}\".", nameof(RestoreFolder), backupObjectId, folderName, folderPath);
			return ProgramCommon.StartCommand(ProcessAction.RestoreFolder, credentials, new Dictionary<string, object>
			{
				{ @"-backupObjectId", backupObjectId },
				{ @"-folderName", folderName },
				{ @"-folderPath", folderPath },
				{ @"-messageId", messageId },
				{ ProgramCommon.DataOption, ProgramCommon.EncodeData(new RestoreDataInfo { BackupObjectId = backupObjectId, ObjectName = folderName, ArchivesPassword = archivesPassword }) },
			}, out _);
		}

		/// <summary>Starts the download of a database's backup object; returns the run's process id.</summary>
		internal static string DownloadDatabaseBackup(long backupObjectId, JobCredentials credentials = null, long? messageId = null)
		{
			return Download(ProcessAction.DownloadDatabaseBackup, backupObjectId, credentials, messageId);
		}

		/// <summary>Starts the download of a folder's backup object; returns the run's process id.</summary>
		internal static string DownloadFolderBackup(long backupObjectId, JobCredentials credentials = null, long? messageId = null)
		{
			return Download(ProcessAction.DownloadFolderBackup, backupObjectId, credentials, messageId);
		}

		private static string Download(ProcessAction action, long backupObjectId, JobCredentials credentials, long? messageId)
		{
			Log.Debug("{0}. Action: \"{1}\"; BackupObjectId: \"{2}\"; MessageId: \"{3}\".", nameof(Download), action, backupObjectId, messageId);
			return ProgramCommon.StartCommand(action, credentials, new Dictionary<string, object>
			{
				{ @"-backupObjectId", backupObjectId },
				{ @"-messageId", messageId },
			}, out _);
		}

		/// <summary>
		/// Whether <paramref name="credentials"/>' user can work in folder <paramref name="path"/>:
		/// the command line tests it as that user; a run that fails or does not end in time gives
		/// its error lines (or the time out) as <paramref name="failMessage"/>.
		/// </summary>
		internal static bool TestWorkingDirectory(ServiceContext context, JobCredentials credentials, string path, out string failMessage)
		{
			Log.Debug("{0}. Path: \"{1}\"; User: \"{2}\".", nameof(TestWorkingDirectory), path, credentials?.UserName);
			var errors = new List<string>();
			ProgramCommon.StartCommand(ProcessAction.TestWorkingDir, credentials, new Dictionary<string, object>
			{
				{ @"-path", path },
			}, out var process, line => { lock (errors) errors.Add(line); });

			using (process)
			{
				if (!process.WaitForExit((int)TestWorkingDirectoryTimeout.TotalMilliseconds))
				{
					try { process.Kill(); } catch (InvalidOperationException) { }
					failMessage = $"The test of the folder \"{path}\" did not end in {TestWorkingDirectoryTimeout.TotalSeconds} s.";
					return false;
				}
				process.WaitForExit();

				lock (errors)
				{
					failMessage = process.ExitCode == 0 ? null : errors.Count > 0 ? string.Join(Environment.NewLine, errors) : $"The test of the folder \"{path}\" failed (exit code {process.ExitCode}).";
				}
				return process.ExitCode == 0;
			}
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
