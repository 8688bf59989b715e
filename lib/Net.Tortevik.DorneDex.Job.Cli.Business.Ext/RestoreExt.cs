using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tortevik.SqlServerMeta;

namespace Net.Tortevik.DorneDex.Job.Cli.Business.Ext
{
	/// <summary>
	/// The steps of a restore that the command line takes before the server's own restore: the job
	/// and the backups of the object to restore, asked of the service, their files downloaded from
	/// the destination and uncompressed, and the progress told to the service.
	/// </summary>
	internal static class RestoreExt
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		/// <summary>The settings of the job that made the backup object, or null when the service knows no job for it.</summary>
		public static IJobInfo GetJobInfo(long backupObjectId)
		{
			var jobShortInfo = LocalChannels.CreateBackupLogChannelFactory().UsingF(f => f.GetBackupJobInfo(backupObjectId), true, 3, 1000);
			if (jobShortInfo?.JobId == null)
			{
				return null;
			}

			var jobDataInfo = LocalChannels.CreateJobTraceChannelFactory().UsingF(f => f.GetJobDataInfo(jobShortInfo.JobId, false, false), true, 3, 1000);
			return jobDataInfo?.ToJobInfo();
		}

		/// <summary>The backups that restore the object: the full backup and those made on it up to the object, in the order the service gives.</summary>
		public static BackupObjectInfo[] GetBackups(BackupObjectInfo backupObject)
		{
			long backupObjectId = backupObject.BackupObjectId ?? backupObject.Id ?? throw new InvalidOperationException("Object backup id is null.");
			return LocalChannels.CreateBackupLogChannelFactory().UsingF(f => f.GetBackupsForRestore(backupObjectId), true, 3, 1000)
				?? new BackupObjectInfo[0];
		}

		/// <summary>
		/// Downloads the files of each backup (a folder destination's files are read where they are).
		/// Stops at the first failure, which it gives in error; the backups downloaded so far are returned.
		/// </summary>
		public static List<BackupFileInfo> DownloadBackups(BackupObjectInfo backupObject, BackupObjectInfo[] backups, RestoreProgressInfo progressInfo,
			ICommandProcess commandProcess, CancellationToken cancellationToken, out Exception error)
		{
			error = null;
			var result = new List<BackupFileInfo>();
			foreach (var backup in backups)
			{
				long backupObjectId = backup.BackupObjectId ?? backup.Id ?? 0;
				var restoreBackup = new RestoreBackupInfo { BackupObjectId = backupObjectId, Status = RestoreBackupStatus.Downloading };
				progressInfo.Backups.Add(restoreBackup);
				TraceRestore(progressInfo);
				try
				{
					cancellationToken.ThrowIfCancellationRequested();
					var files = DownloadCommands.DownloadBackupObject(backupObjectId, null, commandProcess, cancellationToken, true, true);
					restoreBackup.DownloadId = files.DownloadId;
					restoreBackup.Status = RestoreBackupStatus.Downloaded;
					result.Add(new BackupFileInfo
					{
						BackupObject = backup,
						DownloadedFiles = files.Files,
						BackupFiles = files.Files,
						RestoreBackup = restoreBackup,
						IsDownloaded = files.IsDownloaded
					});
				}
				catch (Exception ex)
				{
					Log.Debug(ex, "{0}. Failed to download the backup. BackupObjectId: \"{1}\"; Object: \"{2}\".", nameof(DownloadBackups), backupObjectId, backupObject.ObjectName);
					restoreBackup.Status = RestoreBackupStatus.Failed;
					restoreBackup.Message = ex.Message;
					error = ex;
				}

				TraceRestore(progressInfo);
				if (error != null)
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Unpacks each downloaded archive (trying the passwords in turn) into the target folder, or beside
		/// the archive when none is given; with eachToOwnFolder every backup goes to a folder of its own named
		/// after its archive. A backup stored without compression keeps its downloaded files.
		/// </summary>
		public static void UncompressBackups(IEnumerable<BackupFileInfo> backupFiles, ServerType serverType, string targetFolder, RestoreProgressInfo progressInfo,
			string[] passwords, bool eachToOwnFolder, CancellationToken cancellationToken)
		{
			progressInfo.Status = RestoreStatus.Uncompressing;
			TraceRestore(progressInfo);
			foreach (var backupFile in backupFiles)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var names = (backupFile.DownloadedFiles ?? new FileInfo[0]).Select(x => x.FullName).ToArray();
				var handler = BaseArchiverHandler.CreateInstance(BaseArchiverHandler.GetArchiveEngine(names.FirstOrDefault()));
				var archive = handler.GetFirstVolume(names);
				if (archive == null || !IsArchive(handler, archive))
				{
					continue;
				}

				var folder = string.IsNullOrEmpty(targetFolder) ? Path.GetDirectoryName(archive) : targetFolder;
				if (eachToOwnFolder)
				{
					folder = Path.Combine(folder, Path.GetFileNameWithoutExtension(handler.GetArchiveName(Path.GetFileName(archive))));
				}

				Log.Debug("{0}. Uncompressing. ServerType: \"{1}\"; Archive: \"{2}\"; Folder: \"{3}\".", nameof(UncompressBackups), serverType, archive, folder);
				Directory.CreateDirectory(folder);
				var before = new HashSet<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories), StringComparer.OrdinalIgnoreCase);
				handler.Uncompress(archive, folder, passwords, CompressionPriority.Normal, cancellationToken);
				backupFile.BackupFiles = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(x => !before.Contains(x)).Select(x => new FileInfo(x)).ToArray();
				backupFile.IsUncompressed = true;
			}

			progressInfo.Status = RestoreStatus.Uncompressed;
			TraceRestore(progressInfo);
		}

		/// <summary>Tells the service how the restore goes.</summary>
		public static void TraceRestore(RestoreProgressInfo progressInfo)
		{
			LocalChannels.CreateRestoreTraceChannelFactory().UsingA(f => f.TraceRestore(progressInfo), true, 3, 1000);
		}

		private static bool IsArchive(IArchiverHandler handler, string fileName)
		{
			var name = handler.GetArchiveName(Path.GetFileName(fileName));
			var extension = Path.GetExtension(name);
			return string.Equals(extension, ".zip", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".7z", StringComparison.OrdinalIgnoreCase);
		}
	}
}
