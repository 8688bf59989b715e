/*
 * Registers temporary backup files and folders with a job trace channel, and later deletes them
 * from disk and reports each deletion back. TraceTemporyFiles and TraceTemporyObject save a record
 * holding a job id, backup id, file type and path. The cleanup methods load those records for one
 * job, one backup or everything, and pass them to DeleteObjects. DeleteObjects sends each record
 * to DeleteFolder or DeleteFile. Each of those reports the path through TraceDeleteLocalBackupFile
 * whether the item existed, was deleted or failed to delete. A path must be registered before it
 * can be cleaned up through the registry.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Tools.Task;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;

#endregion

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile
{
    /// <summary>
    /// Содержит вспомогательные методы очистки временных файлов.
    /// </summary>
    public static class CleanupTermporyLocalFileHelper
    {
        #region Methods

        /// <summary>
        /// Registers each path one at a time with the same job, backup and type. An error on one
        /// path stops the loop, and the paths before it stay registered.
        /// </summary>
        internal static void TraceTemporyFiles(JobId jobid, long backupId, LocalBackupFileType fileType, IEnumerable<string> filePaths)
        {
            Log.Debug("{0}. JobId: \"{1}\"; BackupId: \"{2}\"; FileType: \"{3}\"", nameof(TraceTemporyFiles), jobid, backupId, fileType);
            foreach (var item in filePaths)
            {
                TraceTemporyObject(jobid, backupId, fileType, item);
            }

            Log.Debug("{0}. Return", nameof(TraceTemporyFiles));
        }

        internal static void TraceTemporyObject(JobId jobid, long backupId, LocalBackupFileType fileType, string pathOfFile)
        {
            Log.Debug("{0}. JobId: \"{1}\"; BackupId: \"{2}\"; FileType: \"{3}\"; FileName: \"{4}\"", nameof(TraceTemporyObject), jobid, backupId, fileType, pathOfFile);
            try
            {
                // The saved record carries both the job id and the backup id, so either cleanup
                // overload can select it later. The call passes attemptsCount 3.
                LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.SaveLocalBackupFile(new LocalBackupFileInfo
                {
                    BackupId = backupId,
                    FileType = fileType,
                    FilePath = pathOfFile,
                    JobId = jobid
                }), attemptsCount: 3);
            }
            catch (Exception exc)
            {
                Log.Error(exc, nameof(TraceTemporyObject));
                // Any failure is rethrown as InvalidOperationException with the original as the
                // inner exception, so the caller learns the path was not registered.
                throw new InvalidOperationException("Can't save path of temporary file.", exc);
            }

            Log.Debug("{0}. Return", nameof(TraceTemporyObject));
        }

        /// <summary>
        /// Обеспечивает вызов метода очиски временных локальных файлов по идентификатору задания.
        /// </summary>
        /// <param name="jobId">
        /// Идентификатор задания для которого проводится очистка. Если параметр имеет значения <null/> или <see cref="JobId.Empty"/>
        /// выбираются локальные файлы всех заданий.
        /// </param>
        public static void CleanupTemporyFile(JobId jobId)
        {
            Log.Debug("{0}. jobId: \"{1}\"", nameof(CleanupTemporyFile), jobId);
            try
            {
                // Loads the records for the given job with a null backup id and deletes each one.
                // Errors from loading, or from a trace call inside DeleteObjects, are wrapped in
                // InvalidOperationException.
                DeleteObjects(LocalChannels.CreateJobTraceChannelFactory().UsingF(x => x.LoadLocalBackupFiles(jobId, null), attemptsCount: 3));
            }
            catch (Exception exc)
            {
                Log.Error(exc, nameof(TraceTemporyObject));
                throw new InvalidOperationException("Can't save path of tempory file", exc);
            }

            Log.Debug("{0}. Return", nameof(CleanupTemporyFile));
        }

        /// <summary>
        /// Deletes plain paths without loading any records, and each one still goes through
        /// DeleteFile, which reports the deletion.
        /// </summary>
        internal static void DeleteFiles(IEnumerable<string> files)
        {
            Log.Debug("DeleteFiles");
            foreach (var file in files)
            {
                DeleteFile(file);
            }

            Log.Debug("{0}. Return", nameof(DeleteFiles));
        }

        internal static void DeleteObjects(IEnumerable<LocalBackupFileInfo> files)
        {
            Log.Debug("DeleteObjects");
            foreach (var data in files)
            {
                // Only TemporaryFolder records are removed as directories, and recursively. Every
                // other type is treated as a single file. DeleteFile and DeleteFolder catch their
                // own delete errors, so one failed item doesn't stop the rest.
                if (data.FileType == LocalBackupFileType.TemporaryFolder)
                {
                    DeleteFolder(data.FilePath);
                }
                else
                {
                    DeleteFile(data.FilePath);
                }
            }

            Log.Debug("{0}. Return", nameof(DeleteObjects));
        }

        /// <summary>
        /// Удаляет регистрацию временного файла или фильтра файлов при отмене операции.
        /// </summary>
        /// <param name="pathToFile">Локальный путь к файлу или шаблон имени файла фильтра.</param>
        public static void UndoDeleteFile(string pathToFile)
        {
            Log.Debug("{0}. PathToFile: \"{1}\"", nameof(UndoDeleteFile), pathToFile);
            // Reports the path as deleted without touching the file system. Unlike DeleteFile it
            // has no try block, so a channel failure reaches the caller.
            LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.TraceDeleteLocalBackupFile(pathToFile), attemptsCount: 3);
            Log.Debug($"{nameof(UndoDeleteFile)}. Return");

        }

        /// <summary>
        /// Обеспечивает удаление файла.
        /// </summary>
        /// <param name="pathToFile">Локальный путь к удаляемому файлу.</param>
        public static void DeleteFile(string pathToFile)
        {
            Log.Debug("{0}. PathToFile: \"{1}\"", nameof(DeleteFile), pathToFile);
            try
            {
                // The existence check runs through TaskTools.TryWithSystemImpersonalization. A
                // missing file is not an error; it only skips the delete.
                if (TaskTools.TryWithSystemImpersonalization(() => File.Exists(pathToFile), x => !x))
                {
                    Log.Trace("{0}. The file exists. Delete the file: \"{1}\"", nameof(DeleteFile), pathToFile);
                    TaskTools.TryWithSystemImpersonalization(() => File.Delete(pathToFile), typeof(UnauthorizedAccessException));
                }
                else
                {
                    Log.Trace("{0}. The file does not exist. File: \"{1}\"", nameof(DeleteFile), pathToFile);
                }

                // The deletion is reported whether or not the file existed, so records of already
                // missing files are reported too.
                LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.TraceDeleteLocalBackupFile(pathToFile), attemptsCount: 3);
            }
            catch (Exception exc)
            {
                Log.Error(exc, nameof(DeleteObjects));
                // The path is reported as deleted even after the check or the delete threw. An
                // exception from this report itself is not caught here.
                LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.TraceDeleteLocalBackupFile(pathToFile), attemptsCount: 3);
            }

            Log.Debug("{0}. Return", nameof(DeleteFile));
        }

        /// <summary>
        /// Обеспечивает удаление папки.
        /// </summary>
        /// <param name="pathToFolder">Локальный путь к удаляемой папке.</param>
        public static void DeleteFolder(string pathToFolder)
        {
            Log.Debug("{0}. PathToFolder: \"{1}\"", nameof(DeleteFolder), pathToFolder);
            try
            {
                if (TaskTools.TryWithSystemImpersonalization(() => Directory.Exists(pathToFolder), x => !x))
                {
                    Log.Trace("{0}. The folder exists. Delete the folder: \"{1}\"", nameof(DeleteFolder), pathToFolder);
                    // With recursive set to true the folder's contents are removed as well.
                    // Without it, a non-empty folder would make Directory.Delete throw
                    // IOException.
                    TaskTools.TryWithSystemImpersonalization(() => Directory.Delete(pathToFolder, recursive: true), typeof(UnauthorizedAccessException));
                }
                else
                {
                    Log.Trace("{0}. The folder does not exist. Folder: \"{1}\"", nameof(DeleteFolder), pathToFolder);
                }

                // As with files, the folder is reported whether it existed or not.
                LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.TraceDeleteLocalBackupFile(pathToFolder), attemptsCount: 3);
            }
            catch (Exception exc)
            {
                Log.Error(exc, nameof(DeleteFolder));
                LocalChannels.CreateJobTraceChannelFactory().UsingA(x => x.TraceDeleteLocalBackupFile(pathToFolder), attemptsCount: 3);
            }

            Log.Debug("{0}. Return", nameof(DeleteFolder));
        }

        /// <summary>
        /// Cleans the records of one backup, with a null job id. Unlike the JobId overload,
        /// exceptions pass out unwrapped.
        /// </summary>
        internal static void CleanupTemporyFile(long backupId)
        {
            Log.Debug("{0}. BackupId: \"{1}\"", nameof(CleanupTemporyFile), backupId);
            DeleteObjects(LocalChannels.CreateJobTraceChannelFactory().UsingF(x => x.LoadLocalBackupFiles(null, backupId), attemptsCount: 3));
            Log.Debug("{0}. Return", nameof(CleanupTemporyFile));
        }

        public static void CleanAllTemporyFile()
        {
            Log.Debug(nameof(CleanAllTemporyFile));
            try
            {
                // Both filters are null, which selects the records of every job and backup.
                DeleteObjects(LocalChannels.CreateJobTraceChannelFactory().UsingF(x => x.LoadLocalBackupFiles(null, null), attemptsCount: 3));
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so a failed full cleanup does not throw to the
                // caller.
                Log.Error(exc, nameof(CleanAllTemporyFile));
            }

            Log.Debug("{0}. Return", nameof(CleanAllTemporyFile));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The logger is resolved on every access rather than cached in a field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
