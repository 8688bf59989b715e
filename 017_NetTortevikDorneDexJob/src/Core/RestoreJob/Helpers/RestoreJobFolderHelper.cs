/*
 * Creates the temporary folders a restore works in and prepares files extracted into them. The
 * four folder methods build a path with RestoreJobKeepFilesHelper and pass it to
 * CreateFolderAndGrantPermissions, which creates the folder if needed and then adjusts its access
 * rules. Only the job and common variants pass a database connection, so only they also copy
 * permissions from the database backup folder. Uncompress extracts an archive into a folder and
 * returns only the files that newly appeared there. MoveFile relocates a file and records it for
 * temporary-file cleanup.
 */
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Tools.Files;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.Client.Common.SyncToGlobalDB;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob.Helpers
{
    /// <summary>
    /// Helper class for restore job.
    /// </summary>
    public static class RestoreJobFolderHelper
    {
        /// <summary>
        /// Creates sub folder for restore point in the temp folder.
        /// </summary>
        internal static DirectoryInfo CreateRestorePointSubFolder(this DirectoryInfo tempFolder, DateTime restorePoint)
        {
            // Repeated calls for the same timestamp reuse one folder, because an existing folder
            // is not recreated.
            return CreateFolderAndGrantPermissions(RestoreJobKeepFilesHelper.GetTempPathForRestorePoint(tempFolder.FullName, restorePoint));
        }

        /// <summary>
        /// Creates temporary folder for database backups.
        /// </summary>
        internal static DirectoryInfo CreateDatabaseSubFolder(this DirectoryInfo tempFolder, string objectName)
        {
            // No connection info is passed, so this folder gets only parent permissions and not
            // those of the backup folder.
            return CreateFolderAndGrantPermissions(RestoreJobKeepFilesHelper.GetTempPathForDatabase(tempFolder.FullName, objectName));
        }

        /// <summary>
        /// Creates and prepares job subfolder.
        /// </summary>
        /// <param name="tempFolder">The source folder.</param>
        /// <param name="jobOid">Job oid.</param>
        /// <param name="databaseConnectionInfo">Database connection info.</param>
        public static DirectoryInfo CreateJobSubFolder(this string tempFolder, Guid jobOid, IDatabaseConnectionInfo databaseConnectionInfo)
        {
            // The path lies under the KeepedFiles subfolder and is keyed by job oid, so restores
            // of the same job share this folder.
            return CreateFolderAndGrantPermissions(RestoreJobKeepFilesHelper.GetTempPathForJob(tempFolder, jobOid), databaseConnectionInfo);
        }

        ///<summary>
        ///Creates and prepares job subfolder.
        ///</summary>
        internal static DirectoryInfo CreateCommonJobSubFolder(this string tempFolder, IDatabaseConnectionInfo databaseConnectionInfo)
        {
            // Each call gets a folder with a new random GUID name, so callers receive a fresh
            // folder rather than a shared one.
            return CreateFolderAndGrantPermissions(RestoreJobKeepFilesHelper.GetCommonTempPath(tempFolder), databaseConnectionInfo);
        }

        /// <summary>
        /// Creates folder.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// Folder info.
        /// </returns>
        internal static DirectoryInfo CreateFolderAndGrantPermissions(
            string path, 
            IDatabaseConnectionInfo databaseConnectionInfo = null, 
            string subFolder = null)
        {
            // The logger is read once into a local because the Log property asks LogManager again
            // on every read.
            Logger logger = Log;
            logger.Debug("{0}. Begin. Path: \"{1}\".", "CreateFolderAndGrantPermissions", path);
            DirectoryInfo result;
            try
            {
                result = new DirectoryInfo(path);
                // An existing folder is reused as it is, and its contents are not cleared.
                if (result.Exists)
                {
                    logger.Debug("{0}. The directory alredy exists. Path: \"{1}\".", "CreateFolderAndGrantPermissions", result);
                }
                else
                {
                    result.Create();
                    logger.Debug("{0}. The directory has created. Path: \"{1}\".", "CreateFolderAndGrantPermissions", result);
                }

                // The permission steps have their own try, so a failure to change access rules is
                // only logged and the folder is still returned. Failures while creating the folder
                // reach the outer handler and are rethrown.
                try
                {
                    result.InheritParentPermissions();

                     if (databaseConnectionInfo != null)
                     {
                        // subFolder is null by default and is passed to GetBackupFolder to choose
                        // the folder whose permissions are copied.
                        result.InheretPermissionsAsCopy(new DirectoryInfo(databaseConnectionInfo.GetBackupFolder(subFolder)));
                     }
                }
                catch (Exception exception)
                {
                    logger.Error(exception, "{0}. Can't grant access to: \"{1}\".", "CreateFolderAndGrantPermissions", result.FullName);
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, "CreateFolderAndGrantPermissions");
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", "CreateFolderAndGrantPermissions", result);
            return result;
        }

        /// <summary>
        /// Uncompresses.
        /// </summary>
        /// <param name="archivePath">The archive path.</param>
        /// <param name="backupFolder">The backup folder.</param>
        /// <returns>
        /// The uncompressed files.
        /// </returns>
        internal static FileInfo[] Uncompress(string archivePath, DirectoryInfo backupFolder, string archivePassword, CancellationToken cancellationToken)
        {
            Logger logger = Log;
            logger.Debug("{0}. Begin. ArchivePath: \"{1}\".", "Uncompress", archivePath);
            FileInfo[] result;
            try
            {
                // Names present before extraction are recorded so that afterwards only new names
                // count. A file the archive overwrites under an existing name is therefore left
                // out. GetFiles lists the top level only. Example: before {a.bak}, after {a.bak,
                // b.bak}, result {b.bak}.
                var fileNamesBefore = backupFolder.GetFiles().Select(info => info.Name).ToArray();
                // The 7-Zip handler is used only when the engine is E7Zip, and any other engine
                // falls back to the Xceed handler.
                IArchiverHandler archiverHandler = BaseArchiverHandler.GetArchiveEngine(archivePath) != ArchiveEngine.E7Zip ? (IArchiverHandler)new XceedArchiverHandler() : new Zip7ArchiverHandler();
                archiverHandler.Uncompress(archivePath, backupFolder.FullName, archivePassword, CompressionPriority.Normal, cancellationToken);
                result = backupFolder.GetFiles().Where(file => fileNamesBefore.All(s => s != file.Name)).ToArray();
                logger.Debug("{0}. Uncompressed files count: \"{1}\".", "Uncompress", result.Length);
                if (logger.IsTraceEnabled)
                {
                    foreach (FileInfo fileInfo in result)
                    {
                        logger.Trace("{0}. UncompressedFile: \"{1}\".", "Uncompress", fileInfo);
                    }
                }
                // A permission failure on one file is only a warning, so the remaining files are
                // still processed.
                foreach (FileInfo fileInfo in result)
                {
                    try
                    {
                        fileInfo.InheritParentPermissions();
                    }
                    catch (Exception exception2)
                    {
                        logger.Warn(exception2, "{0}. Failed to inherit parent permissions for the file: \"{1}\".", "Uncompress", fileInfo);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Uncompress");
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", "Uncompress", result);
            return result;
        }

        /// <summary>
        /// Moves a file into destinationDirectoryPath under the same name, replacing any file
        /// already there, and records the new location as a decrypted temporary file of this job
        /// and backup.
        /// </summary>
        public static FileInfo MoveFile(FileInfo sourceFileInfo, string destinationDirectoryPath, JobId jobId, long backupId)
        {
            Logger logger = Log;
            logger.Debug("{0}. Begin. SourceFile: \"{1}\"; DestinationPath: \"{2}\".", "MoveFile", sourceFileInfo.FullName, destinationDirectoryPath);
            try
            {
                // The original path is captured before MoveTo, since MoveTo repoints this FileInfo
                // at the destination. The returned object therefore describes the moved file.
                var sourceFileName = sourceFileInfo.FullName;

                var destinationFileName = Path.Combine(destinationDirectoryPath, sourceFileInfo.Name);
                // MoveTo throws when the target already exists, so a file with the same name is
                // deleted first.
                if (File.Exists(destinationFileName))
                {
                    File.Delete(destinationFileName);
                }
                sourceFileInfo.MoveTo(destinationFileName);

                CleanupTemporaryLocalFilesHelper.TraceTemporaryObject(jobId, backupId, LocalBackupFileType.Decrypted, destinationFileName);
                CleanupTemporaryLocalFilesHelper.DeleteFile(sourceFileName);
            }
            catch (Exception exception2)
            {
                logger.Error(exception2, "MoveFile");
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", "MoveFile", sourceFileInfo);
            return sourceFileInfo;
        }

        /// <summary>
        /// Inherits parent permissions.
        /// </summary>
        /// <param name="file">The file.</param>
        public static void InheritParentPermissions(FileInfo file)
        {
            // Setting isProtected to false turns inheritance from the parent back on.
            // preserveInheritance matters only when protecting, so its value has no effect here.
            FileSecurity accessControl = file.GetAccessControl();
            accessControl.SetAccessRuleProtection(isProtected: false, preserveInheritance: false);
            file.SetAccessControl(accessControl);
        }

        #region Common

        /// <summary>
        /// Logger.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        #endregion
    }
}
