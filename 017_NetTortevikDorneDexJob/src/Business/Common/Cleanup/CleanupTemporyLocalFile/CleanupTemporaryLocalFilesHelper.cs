/*
 * Tracks and removes temporary local files and folders. Each path is first recorded in the job
 * trace service with its job, backup and type. Later the records are loaded by job, by backup or
 * with no filter, and DeleteObjects removes each one from disk: a folder recursively, anything
 * else as a file. After every delete attempt the path is reported through
 * TraceDeleteLocalBackupFile, whether or not the delete worked. MoveKeepedFiles moves a temp
 * folder's contents to a new location. All file system calls go through
 * TaskTools.TryWithSystemImpersonalization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Task;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using Logger = NLog.Logger;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile
{
	public static class CleanupTemporaryLocalFilesHelper
	{
		#region DB job (delete after using)

		/// <summary>
		/// Makes one service call per path, so an empty sequence makes no calls.
		/// </summary>
		internal static void TraceTemporaryFiles(JobId jobid, long backupId, LocalBackupFileType fileType, IEnumerable<string> filePaths)
		{
			var log = Log;
			log.Trace("{0}. Begin. JobId: \"{1}\"; BackupId: \"{2}\"; FileType: \"{3}\".", nameof(TraceTemporaryFiles), jobid, backupId, fileType);
			foreach (var path in filePaths)
			{
				TraceTemporaryObject(jobid, backupId, fileType, path);
			}

			log.Trace("{0}. Return.", nameof(TraceTemporaryFiles));
		}

		/// <summary>
		/// Each record stores the job, backup, type and path, so later loads can filter by job or
		/// by backup.
		/// </summary>
		internal static void TraceTemporaryObject(JobId jobid, long backupId, LocalBackupFileType fileType, string pathToFile)
		{
			LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.SaveLocalBackupFile(new LocalBackupFileInfo { BackupId = backupId, JobId = jobid, FileType = fileType, FilePath = pathToFile }));
		}

		public static void CleanupTemporaryFiles(IJobShortInfo info)
		{
			// Loads this job's records with no backup filter and deletes them.
			DeleteObjects(LocalChannels.CreateJobTraceChannelFactory().UsingF(x => x.LoadLocalBackupFiles(info.Id, null)));
		}

		#endregion

		/// <summary>
		/// Moves each top-level subfolder and file of oldTempPath into newTempPath under the same
		/// name, and does nothing if oldTempPath does not exist. If any move fails, for example
		/// because a name already exists at the destination, the error is logged. oldTempPath is
		/// then deleted recursively with everything still in it, so items not yet moved are lost. A
		/// failure of that delete is only logged.
		/// </summary>
		public static void MoveKeepedFiles(IJobShortInfo jobShortInfo, string oldTempPath, string newTempPath)
		{
			try
			{
				if (
					TaskTools.TryWithSystemImpersonalization(() => { return Directory.Exists(oldTempPath); }, x => !x)
				)
				{

					TaskTools.TryWithSystemImpersonalization(() =>
					{
						// Subfolders are moved before files; after full success oldTempPath itself
						// remains, empty.
						foreach (var dir in Directory.GetDirectories(oldTempPath))
						{
							var newPath = Path.Combine(newTempPath, Path.GetFileName(dir));
							Directory.Move(dir, newPath);
						}

						foreach (string oldFilePath in Directory.GetFiles(oldTempPath))
						{
							string destFileName = Path.Combine(newTempPath, Path.GetFileName(oldFilePath));
							File.Move(oldFilePath, destFileName);
						}
					}, typeof(UnauthorizedAccessException));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "{0}. Failed to move folders. OldPath: \"{1}\"; NewPath: \"{2}\".", nameof(MoveKeepedFiles), oldTempPath, newTempPath);
				try
				{
					TaskTools.TryWithSystemImpersonalization(() => { Directory.Delete(oldTempPath, recursive: true); }, typeof(UnauthorizedAccessException));
				}
				catch (Exception exx)
				{
					Log.Error(exx, "{0}. Failed to delete old folder. Path: \"{1}\".", nameof(MoveKeepedFiles), oldTempPath);
				}
			}
		}

		/// <summary>
		/// Treats every path as a file: a folder path fails File.Exists, so it is only reported as
		/// deleted.
		/// </summary>
		internal static void DeleteFiles(IEnumerable<string> files)
		{
			foreach (var file in files)
			{
				DeleteFile(file);
			}
		}

		/// <summary>
		/// TemporaryFolder records get a recursive folder delete; every other type is deleted as a
		/// single file.
		/// </summary>
		public static void DeleteObjects(IEnumerable<LocalBackupFileInfo> files)
		{
			foreach (var file in files)
			{
				if (file.FileType == LocalBackupFileType.TemporaryFolder)
				{
					DeleteFolder(file.FilePath);
				}
				else
				{
					DeleteFile(file.FilePath);
				}
			}
		}

		/// <summary>
		/// Only reports the path to the trace service; nothing on disk is touched.
		/// </summary>
		public static void UndoDeleteFile(string pathToFile)
		{
			LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.TraceDeleteLocalBackupFile(pathToFile));
		}

		public static void DeleteFile(string pathToFile)
		{
			var log = Log;
			log.Debug("{0}. Begin. PathToFile: \"{1}\".", nameof(DeleteFile), pathToFile);
			try
			{
				// A missing file is not an error; the path is still reported as deleted below.
				if (TaskTools.TryWithSystemImpersonalization(() => { return File.Exists(pathToFile); }, x => !x))
				{
					log.Trace("{0}. The file exists. Delete the file: \"{1}\".", nameof(DeleteFile), pathToFile);

					TaskTools.TryWithSystemImpersonalization(() => { File.Delete(pathToFile); }, typeof(UnauthorizedAccessException));
				}
				else
				{
					log.Trace("{0}. The file does not exist. File: \"{1}\".", nameof(DeleteFile), pathToFile);
				}

				LocalChannels.CreateJobTraceChannelFactory().UsingA((x) => x.TraceDeleteLocalBackupFile(pathToFile));
			}
			catch (Exception ex)
			{
				// On failure the path is still reported, so a file that could not be removed is
				// reported the same way as one that was.
				log.Error(ex, nameof(DeleteObjects));
				LocalChannels.CreateJobTraceChannelFactory().UsingA((x) => x.TraceDeleteLocalBackupFile(pathToFile));
			}

			log.Debug("{0}. Return.", nameof(DeleteFile));
		}

		public static void DeleteFolder(DirectoryInfo pathToFolder)
		{
			DeleteFolder(pathToFolder.FullName);
		}

		/// <summary>
		/// Deletes the folder and everything in it. Errors are logged, not thrown. The finally
		/// block reports the path whether the delete worked, failed or found no folder, and a
		/// failure of that report is also only logged.
		/// </summary>
		public static void DeleteFolder(string pathToFolder)
		{
			var log = Log;

			log.Debug("{0}. Begin. PathToFolder: \"{1}\".", nameof(DeleteFolder), pathToFolder);
			try
			{
				if (TaskTools.TryWithSystemImpersonalization(() => { return System.IO.Directory.Exists(pathToFolder); }, x => !x))
				{
					log.Trace("{0}. The folder exists. Delete the folder: \"{1}\".", nameof(DeleteFolder), pathToFolder);
					TaskTools.TryWithSystemImpersonalization(() => { Directory.Delete(pathToFolder, recursive: true); }, typeof(UnauthorizedAccessException));
				}
				else
				{
					log.Trace("{0}. The folder does not exist. Folder: \"{1}\".", nameof(DeleteFolder), pathToFolder);
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, "Failed to delete the folder. Path: \"{1}\".", nameof(DeleteFolder), pathToFolder);
			}
			finally
			{
				try
				{
					LocalChannels.CreateJobTraceChannelFactory().UsingA((x) => x.TraceDeleteLocalBackupFile(pathToFolder));
				}
				catch (Exception ex)
				{
					log.Error(ex, "{0}. Failed to trace deleting.", nameof(DeleteFolder));
				}
			}

			log.Debug("{0}. Return.", nameof(DeleteFolder));
		}

		internal static void CleanupTemporaryFiles(long backupId)
		{
			// Selects records by backup id alone, with no job filter.
			DeleteObjects(LocalChannels.CreateJobTraceChannelFactory().UsingF((x) => x.LoadLocalBackupFiles(null, backupId)));
		}


		public static void CleanAllTemporaryFiles()
		{
			var log = Log;
			log.Debug(nameof(CleanAllTemporaryFiles));
			try
			{
				// Passing null for both job and backup sets no filter on the load; any error,
				// including one from DeleteObjects, is logged and swallowed.
				var files = LocalChannels.CreateJobTraceChannelFactory()
					.UsingF((x) => x.LoadLocalBackupFiles(jobId: null, backupId: null));
				DeleteObjects(files);
			}
			catch (Exception ex)
			{
				Log.Error(ex, nameof(CleanAllTemporaryFiles));
			}
			log.Debug("{0}. Return", nameof(CleanAllTemporaryFiles));
		}

		/// <summary>
		/// The logger is fetched on each use rather than kept in a field.
		/// </summary>
		private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
	}
}
