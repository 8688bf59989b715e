/*
 * Runs a database restore job. It reloads the job's restore settings through the job trace channel
 * and makes a fresh temporary subfolder for the run. It then either restores one database from a
 * given file, or searches the first destination for backup files, builds a backup chain for each
 * requested database, downloads and unpacks those files and passes them to the connection's
 * Restore with the oldest first. Temporary files and folders are registered with the cleanup
 * helper as they appear, and the cleanup for the run's local backup id runs when the job ends.
 * Restore outcomes are reported back through the job trace channel.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.CleanupTemporyLocalFile;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Job.Compression.Ext;
using Net.Tortevik.DorneDex.Job.Ext;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Core.Ext;
using Net.Tortevik.DorneDex.Log.RestoreJob;
using Net.Tortevik.DorneDex.Log.Routines;
using Net.Tortevik.DorneDex.Log.Trace;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Files;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Tortevik.SqlServerMeta.ServerFeature;
using DorneDex.Destination.Provider.Data;
using BackupObjectShortInfo = Net.Tortevik.DorneDex.Log.Trace.BackupObjectShortInfo;

namespace Net.Tortevik.DorneDex.Job.Core.RestoreJob
{
  internal static class RestoreJobHandler
  {
    #region Properties

    private static NLog.Logger Log
    {
      // Looks the logger up again on every access instead of keeping it in a field.
      get { return NLog.LogManager.GetCurrentClassLogger(); }
    }

    #endregion

    #region Routine methods

    /// <summary>
    /// Entry point of the job. Requires runInfo.BackupIdLocal to have a value, because .Value is
    /// read for folder tracking and for the final cleanup. Any exception from the chosen restore
    /// path is logged and rethrown after the cleanup has run.
    /// </summary>
    internal static void RestoreJob(IDatabaseConnectionInfo connectionInfo,
      DestinationBackupHelper[] destinations,
      IJob job,
      IJobRunInfo runInfo,
      IJobInfo jobInfo,
      IDestinationHandler destinationHandler,
      IDatabaseHandler databaseHandler,
      string tempFolder,
      long? backupId)
    {
      Log.Debug("{0}. TempFolder: \"{1}\"; BackupId: \"{2}\"", nameof(RestoreJob), tempFolder, backupId);

      // Restore settings are deserialized from job data fetched by the job's id rather than read
      // from jobInfo directly. A missing job throws here, before any folder is created or tracked.
      RestoreJobInfo restoreJobInfo = ReloadJobInfo(jobInfo);

      // A GUID-named subfolder keeps this run's downloads and unpacked files apart from other
      // contents of the temp folder. If the subfolder can't be made, the base temp folder itself
      // is returned.
      var tempFolderForEachRestore = CreateTemporyRestoreSubFolder(tempFolder);

      // Registered under the job id and the local backup id, which is the same id the finally
      // block below passes to the cleanup call.
      CleanupTermporyLocalFileHelper.TraceTemporyObject(
        job.JobInfo.Id,
        runInfo.BackupIdLocal.Value,
        LocalBackupFileType.TempFolder,
        tempFolderForEachRestore.FullName);

      try
      {        
        using (var cancellationTokenSource = new CancellationTokenSource())
        {
          List<IRestoreJobItemInfo> restoreJobInfos = restoreJobInfo.RetoreJobInfos;

          // Ties the job's cancel event to this token. The token is checked between steps and is
          // also handed to decompression and to Restore.
          CancellationToken cancelationToken = SubscribeCancellationToken(runInfo, cancellationTokenSource);
          
          // ByFile restores one database from RestoreSingleInfo.PathToFile. Every other operation
          // type goes through the destination search.
          if (restoreJobInfo.RestoreOperationType == RestoreOperationType.ByFile)
          {
            RetoreByFile(connectionInfo,
                         job,
                         runInfo,
                         jobInfo,
                         backupId,
                         restoreJobInfo,
                         tempFolderForEachRestore,
                         cancelationToken);
          }
          else
          {
            // An empty restore list is only logged. The search still opens and scans the
            // destination, and with no items FindRestoreObjects returns an empty map, so no
            // database is restored.
            if (restoreJobInfo.RetoreJobInfos.Count == 0)
            {
              runInfo.Logger.LogError(nameof(Strings.Job_EmptyRestoreJob));
            }

            RestoreBySearchOnDestination(connectionInfo,
                                         destinations,
                                         job,
                                         runInfo,
                                         jobInfo,
                                         databaseHandler,
                                         backupId,
                                         restoreJobInfos,
                                         cancelationToken,
                                         tempFolderForEachRestore,
                                         restoreJobInfo);
          }
        }
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(RestoreJob));
        throw;
      }
      finally
      {
        // Runs whether the restore succeeded or threw.
        CleanupTermporyLocalFileHelper.CleanupTemporyFile(runInfo.BackupIdLocal.Value);
      }

      Log.Debug("{0}. Return", nameof(RestoreJob));
    }

    #endregion

    /// <summary>
    /// Restores every requested database found on the first destination. Items are handled one at a
    /// time inside their own try. A failed item is logged and traced as unsuccessful, and the loop
    /// moves on to the next item. Failures in opening, scanning or matching files escape to the
    /// caller. The destination helper is disposed at the end in every case.
    /// </summary>
    private static void RestoreBySearchOnDestination(IDatabaseConnectionInfo connectionInfo,
      DestinationBackupHelper[] destinations,
      IJob job,
      IJobRunInfo runInfo,
      IJobInfo jobInfo,
      IDatabaseHandler databaseHandler,
      long? backupId,
      List<IRestoreJobItemInfo> restoreJobInfos,
      CancellationToken cancelationToken,
      DirectoryInfo tempFolder,
      RestoreJobInfo restoreJobInfo)
    {
      Log.Debug(nameof(RestoreBySearchOnDestination));

      // Only the first helper is used. With an empty array, destination is null, the exception
      // below is thrown, and the finally block has nothing to dispose.
      DestinationBackupHelper destination = destinations.FirstOrDefault();

      try
      {
        if (destination == null)
          throw new InvalidOperationException("Destination not found");

        IFileHandler destinationFileHandler = OpenDestinationConnection(runInfo, destination);

        // With exactly one item the search is narrowed to names starting with its object name; for
        // example, ObjectName "Sales" gives "Sales*". With zero or several items every file
        // matches "*.*".
        string mask = GetSearchMask(restoreJobInfos);

        // Checked once before the potentially long scan. After that, the token is checked at the
        // start of each item.
        cancelationToken.ThrowIfCancellationRequested();

        IDestinationFileInfo[] destinationFiles = ScanDestination(destination, destinationFileHandler, mask);

        runInfo.Logger.LogDebug(nameof(Strings.Dst_FoundedFiles1), "FoundCount", destinationFiles.Length.ToString());

        // For name parsing, files that share a name without extension are collapsed to the first
        // one found, so "Sales_1.bak" and "Sales_1.zip" count once. The full, ungrouped list is
        // still passed to the download step, so every extension of a chosen name is fetched.
        foreach (var restoredItem in FindRestoreObjects(restoreJobInfos, 
                                                        destinationFiles.GroupBy(info => Path.GetFileNameWithoutExtension(info.Name)).Select((IGrouping<string, IDestinationFileInfo> infos) => infos.First()).ToArray(),
                                                        databaseHandler.GetBackupExtensions(),
                                                        runInfo.Logger))
        {
          string sourceDatabaseName = restoredItem.Key.ObjectName;

          try
          {
            cancelationToken.ThrowIfCancellationRequested();

            // The target name is RenameTo when it is non-empty, otherwise the source name.
            string restoreDestinationDatabase = GetRestoreDatabaseName(restoredItem);
            // The reported backup time is the newest timestamp in the item's chain. For example, a
            // full backup at T1 followed by a differential at a later T2 gives T2.
            DateTime restoredAt = ReCaluclateDateTime(restoredItem);

            runInfo.Logger.LogDebug(nameof(Strings.Job_RestoreDatabaseByDate3),
                                    "Date", restoredAt.ToString("f"),
                                    "SourceDatabase", sourceDatabaseName,
                                    "DestinationDatabase", restoreDestinationDatabase);

            // The archive password is passed only when decryption is enabled. Otherwise
            // string.Empty is passed.
            Dictionary<FileInfo, ObjectType> filesToRestore = DownloadAndUnzipFilesToRestore(runInfo,
                                                                                             jobInfo,
                                                                                             cancelationToken,
                                                                                             restoredItem,
                                                                                             destinationFiles,
                                                                                             tempFolder,
                                                                                             destinationFileHandler,
                                                                                             restoreJobInfo.DecryptionInfo.IsDecryptionEnabled ? restoreJobInfo.DecryptionInfo.Password : string.Empty);

            // An empty map is only logged as an error. No trace record is sent for the item in
            // that case.
            if (filesToRestore.Count > 0)
            {
              try
              {
                runInfo.Logger.LogDebug(nameof(Strings.Job_RestoreDatabaseByFiles),
                  "Files", string.Join(",", filesToRestore.Select(pair => pair.Key.Name)),
                  "DestinationDatabase", restoreDestinationDatabase);

                // CheckBackupType returns its exception instead of throwing it. Throwing it here
                // sends it to the per-item catch, so the item is traced as failed.
                if (!CheckBackupType(connectionInfo, filesToRestore, out InvalidOperationException ex))
                  throw ex;

                try
                {
                  // The map was filled in chain order, newest first (for example log,
                  // differential, full). Reversing it puts the full backup first and the later
                  // backups after it.
                  connectionInfo.Restore(restoreDestinationDatabase,
                    filesToRestore.Reverse().ToDictionary(pair => pair.Key, pair => pair.Value),
                    cancelationToken);
                }
                catch (SqlException exception)
                {
                  Log.Error(exception, "{0}. Failed restore.", nameof(RestoreBySearchOnDestination));
                  // Only SQL error number 3201 triggers a second attempt. The files are moved into
                  // the folder returned by GetBackupFolder and the restore runs once more. Any
                  // other SqlException, or a failure of the retry itself, reaches the per-item
                  // catch.
                  if (exception.Number == 3201)
                  {
                    Log.Debug("{0}. Try restore by backup folder.", nameof(RestoreBySearchOnDestination));
                    runInfo.Logger.LogWarning(nameof(Strings.Job_FailedRestoreItem),
                                              "SourceDatabase", restoredItem.Key.ObjectName,
                                              "Error", exception.GetFullMessage());

                    string backupFolder = connectionInfo.GetBackupFolder();
                    runInfo.Logger.LogDebug(nameof(Strings.Job_TryRestoreByDefaultSqlServerFolder),
                      "Path", backupFolder);

                    // MoveFile returns the same FileInfo instance, which now points at the moved
                    // path. The rebuilt map, and the deletion in the finally block, therefore
                    // refer to the new locations.
                    filesToRestore = filesToRestore.ToDictionary(
                        pair => MoveFile(pair.Key, backupFolder, job.JobInfo.Id, runInfo.BackupIdLocal.Value),
                        pair => pair.Value);

                    connectionInfo.Restore(restoreDestinationDatabase,
                      filesToRestore.Reverse().ToDictionary(pair => pair.Key, pair => pair.Value),
                      cancelationToken);
                  }
                  else
                    throw;
                }

                runInfo.Logger.LogDebug(nameof(Strings.Job_DatabaseRestored), "Database", restoredItem.Key.ObjectName);
              }
              finally
              {
                // The collected files are deleted whether or not the restore worked. After a
                // retry, this map holds the moved paths.
                CleanupTermporyLocalFileHelper.DeleteFiles(filesToRestore.Select(pair => pair.Key.FullName));
              }

              // A success record is sent only after Restore returns. BackupAt carries the chain's
              // newest timestamp, and RestoredObjectName carries the possibly renamed target.
              WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(),
                f => f.TraceRestoreObjectInfo(new RestoreObjectInfo
                {
                  BackupId = backupId,
                  DestinationId = destination.Destination.Configuration.Id ?? throw new InvalidOperationException("Destination not found."),
                  ObjectName = sourceDatabaseName,
                  ObjectType = (byte)BackupItemType.Database,
                  JobId = job.JobInfo.Id,
                  IsSuccess = true,
                  BackupAt = restoredAt,
                  RestoredAt = DateTime.UtcNow,
                  RestoredObjectName = restoreDestinationDatabase
                }));
            }
            else
            {
              runInfo.Logger.LogError(nameof(Strings.Job_RestoreFilesNotFound));
            }
          }
          catch (Exception ex)
          {
            // Any failure in this item, including a cancellation request, is logged and traced as
            // a failed restore with no BackupAt and an empty RestoredObjectName. The loop then
            // continues with the next item.
            runInfo.Logger.LogError(ex, nameof(Strings.Job_FailedRestoreItem), "SourceDatabase", restoredItem.Key.ObjectName, "Error", ex.GetFullMessage());

            WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(),
              f => f.TraceRestoreObjectInfo(new RestoreObjectInfo
              {
                BackupId = backupId,
                DestinationId = destination.Destination.Configuration.Id ?? throw new InvalidOperationException("Destination not found."),
                ObjectName = sourceDatabaseName,
                ObjectType = (byte)BackupItemType.Database,
                JobId = job.JobInfo.Id,
                IsSuccess = false,
                RestoredAt = DateTime.UtcNow,
                RestoredObjectName = string.Empty,
              }));
          }
        }
      }
      finally
      {
        // Disposes the helper even when opening, scanning or matching threw.
        destination?.Dispose();
      }

      Log.Debug("{0}. Return.", nameof(RestoreBySearchOnDestination));
    }

    /// <summary>
    /// Moves a file into another folder and returns the same FileInfo instance, which now points at
    /// the new path. The new path is registered as a temporary file under the given job and local
    /// backup id, and the old path is then passed to DeleteFile. Errors are logged and rethrown.
    /// </summary>
    private static FileInfo MoveFile(FileInfo sourceFileInfo, string destinationDirectoryPath, JobId jobId, long backupId)
    {
      Log.Debug("{0}. SourceFile: {1}. DestinationPath: {2}", nameof(MoveFile), sourceFileInfo.FullName, destinationDirectoryPath);

      try
      {
        string sourceName = sourceFileInfo.FullName;
        string destinationFileName = Path.Combine(destinationDirectoryPath, sourceFileInfo.Name);

        // A file with the same name in the target folder is removed first, because
        // FileInfo.MoveTo(string) throws when the target already exists.
        if (File.Exists(destinationFileName))
          File.Delete(destinationFileName);

        sourceFileInfo.MoveTo(destinationFileName);

        CleanupTermporyLocalFileHelper.TraceTemporyObject(jobId, backupId, LocalBackupFileType.File, destinationFileName);
        CleanupTermporyLocalFileHelper.DeleteFile(sourceName);

        return sourceFileInfo;
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(MoveFile));
        throw;
      }
    }

    /// <summary>
    /// Restores a single database from a path given in the job. A file whose extension is in the
    /// archive list is unpacked into the run's temp folder, and the first new file is used; any
    /// other file is restored in place. Only an unpacked temporary file may be moved into the
    /// server's backup folder on error 3201, so a file supplied by the user is never moved. The
    /// success trace has no destination id and no backup time.
    /// </summary>
    private static void RetoreByFile(IDatabaseConnectionInfo connectionInfo,
      IJob job,
      IJobRunInfo runInfo,
      IJobInfo jobInfo,
      long? backupId,
      RestoreJobInfo restoreJobInfo,
      DirectoryInfo backupFolder,
      CancellationToken cancelationToken)
    {
      Log.Debug(nameof(RetoreByFile));

      string dbSourceName = restoreJobInfo.RestoreSingleInfo.ObjectName;
      // The rename flag decides the target name. GetRestoreDatabaseName, by contrast, only checks
      // whether RenameTo is non-empty.
      string objectName = restoreJobInfo.RestoreSingleInfo.IsUseRenaming
        ? restoreJobInfo.RestoreSingleInfo.RenameTo
        : restoreJobInfo.RestoreSingleInfo.ObjectName;

      Log.Debug("{0}. Restore by file. Database: \"{1}\"", nameof(RetoreByFile), objectName);

      var pathToFile = restoreJobInfo.RestoreSingleInfo.PathToFile;
      // Path.GetExtension returns the last extension including its dot; for example, "x.tar.gz"
      // gives ".gz".
      string extension = Path.GetExtension(pathToFile);

      FileInfo fileInfoToRestore;
      bool isTemporyFile = false;

      if (ArchiveHandlerExt.GetFileExtensions().Contains(extension))
      {
        runInfo.Logger.LogDebug(nameof(Strings.Job_UncompressedBackup1),
                                "Files", pathToFile,
                                "ArchiveEngine", jobInfo.CompressionInfo.Engine.GetName());

        IEnumerable<FileInfo> uncompressedFiles = Uncompress(pathToFile,
                                                             backupFolder,
                                                             restoreJobInfo.DecryptionInfo.IsDecryptionEnabled ? restoreJobInfo.DecryptionInfo.Password : string.Empty,
                                                             jobInfo.CompressionInfo.Priority,
                                                             cancelationToken);

        // First throws when the archive produced no new file. With several new files, the pick
        // follows the order GetFiles returned them in.
        fileInfoToRestore = uncompressedFiles.First();
        isTemporyFile = true;

        // The unpacked file is not deleted in this method. It is only registered, so the cleanup
        // for the local backup id covers it.
        CleanupTermporyLocalFileHelper.TraceTemporyObject(job.JobInfo.Id, runInfo.BackupIdLocal.Value, LocalBackupFileType.File, fileInfoToRestore.FullName);
      }
      else
      {
        fileInfoToRestore = new FileInfo(pathToFile);
      }

      try
      {
        runInfo.Logger.LogDebug(nameof(Strings.Job_RestoreDatabaseByFiles),
          "Files", fileInfoToRestore.Name,
          "DestinationDatabase", objectName);

        var filesToRestore = new Dictionary<FileInfo, ObjectType>()
        {
          { fileInfoToRestore, ObjectType.Database }
        };

        connectionInfo.Restore(objectName, filesToRestore, cancelationToken);
      }
      catch(SqlException exception)
      {
        Log.Error(exception, "{0}. Failed restore.", nameof(RestoreBySearchOnDestination));
        // Outside the 3201 case, or for a file that wasn't unpacked here, the exception is
        // rethrown to RestoreJob.
        if (isTemporyFile && exception.Number == 3201)
        {
          Log.Debug("{0}. Try restore by backup folder.", nameof(RestoreBySearchOnDestination));
          runInfo.Logger.LogWarning(nameof(Strings.Job_FailedRestoreItem),
                                    "SourceDatabase", objectName,
                                    "Error", exception.GetFullMessage());

          string backupPath = connectionInfo.GetBackupFolder();
          runInfo.Logger.LogDebug(nameof(Strings.Job_TryRestoreByDefaultSqlServerFolder), "Path", backupPath);

          FileInfo[] movedTemporyFile = new[] { MoveFile(fileInfoToRestore, backupPath, job.JobInfo.Id, runInfo.BackupIdLocal.Value) };
          connectionInfo.Restore(objectName,
                                 new Dictionary<FileInfo, ObjectType>() { { movedTemporyFile[0], ObjectType.Database } },
                                 cancelationToken);
        }
        else
          throw;
      }

      WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(),
        f => f.TraceRestoreObjectInfo(new RestoreObjectInfo
        {
          BackupId = backupId,
          DestinationId = null,
          ObjectName = dbSourceName, 
          ObjectType = (byte) BackupItemType.Database,
          JobId = job.JobInfo.Id,
          IsSuccess = true,
          RestoredAt = DateTime.UtcNow,
          RestoredObjectName = objectName
        }));

      Log.Debug("{0}. Return.", nameof(RetoreByFile));
    }

    /// <summary>
    /// Returns the newest restore-point timestamp among the item's chain files. Errors are logged
    /// and rethrown.
    /// </summary>
    private static DateTime ReCaluclateDateTime(KeyValuePair<IRestoreJobItemInfo, Dictionary<IDestinationFileInfo, RestorePointInfo>> restoredItem)
    {
      Log.Debug(nameof(ReCaluclateDateTime));

      try
      {
        var latestPair = restoredItem.Value.OrderByDescending(pair => pair.Value.TimeStamp).FirstOrDefault();

        return latestPair.Value.TimeStamp;
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(ReCaluclateDateTime));
        throw;
      }
    }

    private static string GetRestoreDatabaseName(KeyValuePair<IRestoreJobItemInfo, Dictionary<IDestinationFileInfo, RestorePointInfo>> restoredItem)
    {
      if (!string.IsNullOrEmpty(restoredItem.Key.RenameTo))
        return restoredItem.Key.RenameTo;
      else
        return restoredItem.Key.ObjectName;
    }

    /// <summary>
    /// Creates a uniquely named subfolder under tempFolder and lets it inherit the parent's
    /// permissions. If that inheritance fails, the error is only logged and the folder is still
    /// used. If any other step fails, the base folder is returned instead, so callers always get a
    /// usable directory object.
    /// </summary>
    private static DirectoryInfo CreateTemporyRestoreSubFolder(string tempFolder)
    {
      Log.Debug(nameof(CreateTemporyRestoreSubFolder));

      DirectoryInfo newSubFolder;
      try
      {
        newSubFolder = new DirectoryInfo(Path.Combine(tempFolder, Guid.NewGuid().ToString()));

        if (!newSubFolder.Exists)
        {
          newSubFolder.Create();
          try
          {
            FileUtil.InheritParentPermissions(newSubFolder);
          }
          catch (Exception exception)
          {
            Log.Error(exception, "{0}. Can't grant access to: \"{1}\"", nameof(CreateTemporyRestoreSubFolder), newSubFolder.FullName);
          }
          Log.Debug("{0}. The directory has created. Path: \"{1}\"", nameof(CreateTemporyRestoreSubFolder), newSubFolder);
        }
        else
          Log.Debug("{0}. The directoty alredy exists. Path: \"{1}\"", nameof(CreateTemporyRestoreSubFolder), newSubFolder);
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(CreateTemporyRestoreSubFolder));
        return new DirectoryInfo(tempFolder);
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(CreateTemporyRestoreSubFolder), newSubFolder);

      return newSubFolder;
    }

    /// <summary>
    /// Lists the files matching the mask on the destination. With no configured path, the handler's
    /// search is used without a folder. With a configured path, that path is resolved only while
    /// the handler sits at its root folder; otherwise the handler's current folder is searched and
    /// the configured path is not used. Non-file results are dropped by OfType.
    /// </summary>
    private static IDestinationFileInfo[] ScanDestination(DestinationBackupHelper destination, IFileHandler destinationFileHandler, string mask)
    {
      Log.Debug("{0}. Mask: \"{1}\"; Path: \"{2}\"", nameof(ScanDestination), mask, destination.JobDestinationInfo.Path);

      IDestinationFileInfo[] destinationFiles;

      if (string.IsNullOrEmpty(destination.JobDestinationInfo.Path))
      {
        destinationFiles = destinationFileHandler.Search(mask, DestinationItemType.File)
          .OfType<IDestinationFileInfo>().ToArray();
      }
      else
      {
        IDestinationFolderInfo destinationCurrentFolderInfo =
          destinationFileHandler.GetRootFolderInfo.Path == destinationFileHandler.CurrentFolder.Path
            ? destinationFileHandler.GetFolderByPath(destination.JobDestinationInfo.Path)
            : destinationFileHandler.CurrentFolder;

        // A configured path that can't be resolved stops the whole search with a formatted
        // not-found message.
        if (destinationCurrentFolderInfo == null)
          throw new InvalidOperationException(string.Format(Strings.Ws_FolderNotFound, destination.JobDestinationInfo.Path));

        destinationFiles = destinationFileHandler.Search(destinationCurrentFolderInfo, mask, DestinationItemType.File)
            .OfType<IDestinationFileInfo>().ToArray();
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(ScanDestination), destinationFiles);

      return destinationFiles;
    }

    private static string GetSearchMask(List<IRestoreJobItemInfo> restoreJobInfos)
    {
      var mask = "*.*";

      if (restoreJobInfos.Count == 1)
      {
        mask = $"{restoreJobInfos.First().ObjectName}" + "*";
      }

      return mask;
    }

    /// <summary>
    /// Opens the destination connection and returns its file handler, which is read before the
    /// connection is opened. The run's logger is attached to the destination after a successful
    /// open. Failures are logged and rethrown.
    /// </summary>
    private static IFileHandler OpenDestinationConnection(IJobRunInfo runInfo, DestinationBackupHelper destination)
    {
      Log.Debug(nameof(OpenDestinationConnection));

      IFileHandler destinationFileHandler;
      try
      {
        runInfo.Logger.LogInfo(nameof(Strings.Dst_OpenConnection2), "Destination", destination.Destination.Name, "Configuration", destination.Destination.Configuration.Name);

        destinationFileHandler = destination.Destination.FileHandler;

        destination.Destination.Connection.Open(true);
        destination.Destination.Logger = runInfo.Logger;
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(OpenDestinationConnection));
        throw;
      }

      Log.Debug("{0}. Return", nameof(OpenDestinationConnection));

      return destinationFileHandler;
    }

    /// <summary>
    /// Fetches the stored job data by id through the job trace channel and deserializes its JobInfo
    /// into a new RestoreJobInfo. When no job data exists for the id, it throws.
    /// </summary>
    private static RestoreJobInfo ReloadJobInfo(IJobInfo jobInfo)
    {
      Log.Debug(nameof(ReloadJobInfo));

      RestoreJobInfo restoreJobInfo;
      try
      {
        JobDataInfo jobDataInfo = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(),
                                                      (IJobTrace f) => f.GetJobDataInfo(jobInfo.Id, false));
        
        if (jobDataInfo == null)
          throw new InvalidOperationException(string.Format(Strings.Cli_JobNotFoundError1, jobInfo.Id));

        restoreJobInfo = new RestoreJobInfo();

        Log.Debug("{0}. Parse the job info", nameof(ReloadJobInfo));
        using (var ds = new XDataSerializer(true))
          ds.LoadRef(jobDataInfo.JobInfo, ref restoreJobInfo);
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(ReloadJobInfo));
        throw;
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(ReloadJobInfo), restoreJobInfo);

      return restoreJobInfo;
    }

    /// <summary>
    /// Reports whether every file's extension appears in the server type's backup extensions,
    /// compared without regard to case. An empty map passes. On failure, the exception lists the
    /// offending extensions; for example, files a.bak and b.zip against a list holding only ".bak"
    /// give ".zip".
    /// </summary>
    private static bool CheckBackupType(IDatabaseConnectionInfo connectionInfo, Dictionary<FileInfo, ObjectType> filesToRestore, out InvalidOperationException exception)
    {
      Log.Debug("{0}. ConnectionInfo: \"{1}\"", nameof(CheckBackupType), connectionInfo);

      bool result;
      try
      {
        var server_info = connectionInfo.ServerType;
        var sqlServerFeatures = ServerFeaturesFactory.GetServerFeatures(server_info);

        result = filesToRestore.Select(x => x.Key.Extension).All(x1 => sqlServerFeatures.GetDatabaseBackupFileExtensions().Any(x2 => x1.Equals(x2, StringComparison.OrdinalIgnoreCase)));

        if (result)
          exception = null;
        else
        {
          // Reached only when at least one extension failed the check, so Aggregate always has an
          // element to start from.
          string excest_ext = filesToRestore.Select(x => x.Key.Extension).Where(x1 => sqlServerFeatures.GetDatabaseBackupFileExtensions().All(x2 => !x1.Equals(x2, StringComparison.OrdinalIgnoreCase))).Aggregate((x1, x2) => x1 + ", " + x2);

          exception = new InvalidOperationException(string.Format(Strings.Sql_InvalidBackupFileExtError2, excest_ext, server_info));
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, nameof(CheckBackupType));
        throw;
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(CheckBackupType), result);

      return result;
    }

    /// <summary>
    /// Makes the job's cancel event cancel the given source, and returns that source's token.
    /// </summary>
    private static CancellationToken SubscribeCancellationToken(IJobRunInfo runInfo, CancellationTokenSource tokenSource)
    {
      Log.Debug(nameof(SubscribeCancellationToken));

      var cancelationTokenSource = tokenSource;

      EventHandler<CloseRequestEventArgs> onCancelJob = (o, e) => cancelationTokenSource.Cancel();

      runInfo.Logger.OnCancelJob += onCancelJob;

      CancellationToken ct = tokenSource.Token;

      Log.Debug("{0}. Return: \"{1}\"", nameof(SubscribeCancellationToken), ct);

      return ct;
    }

    /// <summary>
    /// Builds the file set for one database, keyed by local file with each file's backup type.
    /// Every chain file is downloaded together with all destination files sharing its base name. If
    /// the only download is a non-archive, it is moved into the temp folder; if every download is
    /// an archive, the chosen one is unpacked and all downloads are deleted; otherwise the
    /// non-archive downloads are used. GetBackupFile then picks the file matching the base name.
    /// Entries follow the chain's order, newest first.
    /// </summary>
    private static Dictionary<FileInfo, ObjectType> DownloadAndUnzipFilesToRestore(IJobRunInfo runInfo,
                                                                                   IJobInfo jobInfo,
                                                                                   CancellationToken cancellationToken,
                                                                                   KeyValuePair<IRestoreJobItemInfo, Dictionary<IDestinationFileInfo, RestorePointInfo>> restoredItem,
                                                                                   IDestinationFileInfo[] destinationFiles,
                                                                                   DirectoryInfo tempFolder,
                                                                                   IFileHandler destinationFileHandler,
                                                                                   string archivePassword)
    {
      Log.Debug(nameof(DownloadAndUnzipFilesToRestore));

      Dictionary<FileInfo, ObjectType> result = new Dictionary<FileInfo, ObjectType>();
      foreach (var restoredObject in restoredItem.Value)
      {
        FileInfo[] backupFiles;
        List<FileInfo> downloadedBackupFiles = null;
        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(restoredObject.Key.Name);

        // Files are matched by name without extension and de-duplicated by full name, so each
        // distinct extension is downloaded once.
        downloadedBackupFiles = DownloadBackup(jobInfo.Id,
                                               runInfo,
                                               destinationFiles.Where(info => Path.GetFileNameWithoutExtension(info.Name) == fileNameWithoutExtension)
                                                         .GroupBy(info => info.Name)
                                                         .Select(infos => infos.First()),
                                               tempFolder,
                                               destinationFileHandler);

        // A chain file with nothing to download aborts the whole item with the logged message
        // text.
        if (downloadedBackupFiles.Count == 0)
        {
          throw new InvalidOperationException(runInfo.Logger.LogError(nameof(Strings.Job_RestoreObjectNotFoundError),
            "SourceDatabase", restoredObject.Key.Name).GetMessageText());
        }

        // Picks the name that is longest once digits are removed; stable ordering keeps download
        // order on ties. For example, "Sales_12.zip" reduces to "Sales_.zip" (10 characters) and
        // "Sales_12.z01" reduces to "Sales_.z" (8 characters), so the .zip file is chosen.
        var fileNameToArchiveUncompress = downloadedBackupFiles
                                          .OrderByDescending(info => Regex.Replace(info.Name, @"\d", string.Empty).Length)
                                          .First().FullName;

        if (downloadedBackupFiles.Count == 1 && !ArchiveHandlerExt.GetFileExtensions().Contains(downloadedBackupFiles.First().Extension))
        {
          // The single backup file is moved under its own name into the run's temp folder and
          // given the parent's permissions.
          FileInfo destination = new FileInfo(Path.Combine(tempFolder.FullName, downloadedBackupFiles.First().Name));
          File.Move(downloadedBackupFiles.First().FullName, destination.FullName);
          FileUtil.InheritParentPermissions(destination);
          backupFiles = new[] { destination };
        }
        else
        {
          if (downloadedBackupFiles.All(x => x.Name.IsArchive()))
          {
            try
            {
              runInfo.Logger.LogDebug(nameof(Strings.Job_UncompressedBackup1),
                                      "Files", fileNameToArchiveUncompress,
                                      "ArchiveEngine", jobInfo.CompressionInfo.Engine.GetName());

              backupFiles = Uncompress(fileNameToArchiveUncompress,
                                       tempFolder,
                                       archivePassword,
                                       jobInfo.CompressionInfo.Priority,
                                       cancellationToken);

              CleanupTermporyLocalFileHelper.TraceTemporyFiles(
                jobInfo.Id, 
                runInfo.BackupIdLocal.Value, 
                LocalBackupFileType.File,
                backupFiles.Select(info => info.FullName));
            }
            finally
            {
              // Downloaded archives are deleted whether or not unpacking succeeded. The unpacked
              // output was registered for cleanup just before this.
              CleanupTermporyLocalFileHelper.DeleteFiles(downloadedBackupFiles.Select(info => info.FullName));
            }
          }
          else
          {
            // When at least one download isn't an archive, the archives are set aside and the
            // other files are used as they are.
            backupFiles = downloadedBackupFiles.Where(x => !x.Name.IsArchive()).ToArray();
            foreach (var file in backupFiles)
            {
              FileUtil.InheritParentPermissions(file);
            }
          }
        }

        // With several candidates, the one whose base name matches the chain file is taken.
        FileInfo backupFile = GetBackupFile(backupFiles, fileNameWithoutExtension);

        result.Add(backupFile, restoredObject.Value.ObjectType);
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(DownloadAndUnzipFilesToRestore), result);

      return result;
    }

    /// <summary>
    /// Downloads each given destination file into the temp folder and returns the local files in
    /// the same order. Each local path is registered as a temporary object before its download
    /// starts, so it stays registered even if that download throws. The run's logger is reassigned
    /// on the destination before each download. Any failure is logged and rethrown, and the files
    /// fetched before it are not returned.
    /// </summary>
    private static List<FileInfo> DownloadBackup(JobId jobId,
      IJobRunInfo runInfo,
      IEnumerable<IDestinationFileInfo> destinationFiles,
      DirectoryInfo temporyFolder,
      IFileHandler destinationFileHandler)
    {
      Log.Debug(nameof(DownloadBackup));

      List<FileInfo> downloadedBackupFiles = new List<FileInfo>();

      try
      {
        foreach (var destinationFile in destinationFiles)
        {
          Log.Debug("{0}. Downloading file... File: \"{1}\"", nameof(DownloadBackup), destinationFile);
          using (var destinationFileDownloadHandler = new FileDownloadToFolderHandler(destinationFile, new DirectoryInfo(temporyFolder.FullName)))
          {
            CleanupTermporyLocalFileHelper.TraceTemporyObject(jobId, runInfo.BackupIdLocal.Value, LocalBackupFileType.DownloadedFile, destinationFileDownloadHandler.LocalFileInfo.FullName);

            destinationFileHandler.Destination.Logger = runInfo.Logger;

            destinationFileHandler.DownloadFile(destinationFileDownloadHandler);

            downloadedBackupFiles.Add(destinationFileDownloadHandler.LocalFileInfo);
          }
        }
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(DownloadBackup));
        throw;
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(DownloadBackup), downloadedBackupFiles);

      return downloadedBackupFiles;
    }

    /// <summary>
    /// Chooses one file from a set. Several files are matched by base name, ignoring case; one file
    /// is returned whatever its name; an empty set throws. For example, [Sales_1.bak, Sales_1.trn]
    /// with "sales_1" matches neither uniquely, so the first case-insensitive match, Sales_1.bak,
    /// is returned.
    /// </summary>
    private static FileInfo GetBackupFile(FileInfo[] uncompressedFiles, string fileNameWithoutExtension)
    {
      Log.Debug("{0}. FileNameWithoutException: \"{1}\"", nameof(GetBackupFile), fileNameWithoutExtension);

      FileInfo backupFile;
      try
      {
        if (uncompressedFiles.Length > 1)
        {
          backupFile = uncompressedFiles.FirstOrDefault(info => string.Equals(Path.GetFileNameWithoutExtension(info.FullName), fileNameWithoutExtension, StringComparison.InvariantCultureIgnoreCase));

          if (backupFile == null)
            throw new InvalidOperationException("Backup file not found.");
        }
        else if (uncompressedFiles.Length == 1)
        {
          backupFile = uncompressedFiles.First();
        }
        else
        {
          throw new InvalidOperationException("Backup file not found.");
        }
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(GetBackupFile));
        throw;
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(GetBackupFile), backupFile.FullName);

      return backupFile;
    }

    /// <summary>
    /// Unpacks an archive into a folder and returns the files that appeared. The folder's file
    /// names are recorded before unpacking, and only names absent at that point count as output; a
    /// file that replaced one with the same name is not returned. Each new file is given the parent
    /// folder's permissions. Errors are logged and rethrown.
    /// </summary>
    private static FileInfo[] Uncompress(string archivePath,
                                         DirectoryInfo uncompressDirrectory,
                                         string password,
                                         CompressionPriority priority,
                                         CancellationToken cancellationToken)
    {
      Log.Debug("{0}. ArchivePath: \"{1}\"", nameof(Uncompress), archivePath);

      FileInfo[] files;
      try
      {
        string[] beforeUncompressed = uncompressDirrectory.GetFiles().Select(info => info.Name).ToArray();

        // The 7-Zip handler is used only when 7-Zip is installed and the extension is exactly
        // ".7z" in a case-sensitive comparison. An extension such as ".7Z", and every other
        // archive, goes to the Xceed handler.
        IArchiverHandler archiverHandle = Zip7ArchiverHandler.Is7ZipInstalled && Path.GetExtension(archivePath) == ".7z"
          ? new Zip7ArchiverHandler() as IArchiverHandler
          : new XceedArchiverHandler();

        archiverHandle.Uncompress(archivePath, uncompressDirrectory.FullName, password, priority, cancellationToken);

        files = uncompressDirrectory.GetFiles().Where(file => beforeUncompressed.All(s => s != file.Name)).ToArray();

        Log.Debug("{0}. Uncompressed files count: \"{1}\"", nameof(Uncompress), files.Length);
        if (Log.IsTraceEnabled)
        {
          foreach (var file in files)
          {
            Log.Trace("{0}. UncompressedFile: {1}", nameof(Uncompress), file);
          }
        }

        foreach (var file in files)
        {
          FileUtil.InheritParentPermissions(file);
        }
      }
      catch (Exception exception)
      {
        Log.Error(exception, nameof(Uncompress));
        throw;
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(Uncompress), files);

      return files;
    }

    /// <summary>
    /// Maps each requested item to its restore-point files. File names starting with the item's
    /// object name are parsed by the trace service, and entries whose object name is not an exact
    /// match are dropped; for example, "Sales2" files are removed for item "Sales". A dated item
    /// needs an entry with exactly that BackupAt, while an undated item takes the newest dated
    /// entry. Items that are not found or that fail are logged and left out, so the map can hold
    /// fewer items than requested.
    /// </summary>
    private static Dictionary<IRestoreJobItemInfo, Dictionary<IDestinationFileInfo, RestorePointInfo>> FindRestoreObjects(
      List<IRestoreJobItemInfo> restoreJobInfos,
      IDestinationFileInfo[] destinationFiles,
      IEnumerable<string> fileExtensions,
      ILogger logger)
    {
      Log.Debug(nameof(FindRestoreObjects));

      var destinationMap = new Dictionary<IRestoreJobItemInfo, Dictionary<IDestinationFileInfo, RestorePointInfo>>();

      foreach (var restoreJobItem in restoreJobInfos)
      {
        try
        {
          var backupObjectShortInfos = WcfExtensions.UsingF(LocalChannels.CreateJobTraceChannelFactory(),
              (IJobTrace f) => f.ParseFileNames(destinationFiles.Where(info => info.Name.StartsWith(restoreJobItem.ObjectName)).Select(info => info.Name).ToArray(), fileExtensions))
              .Where(info => info.ObjectName == restoreJobItem.ObjectName).ToArray();
          Log.Debug("{0}. Backup chain parsed. ObjectName: \"{1}\"; IsLast: \"{2}\"", nameof(FindRestoreObjects),
                    restoreJobItem.ObjectName, restoreJobItem.DateTime == null);

          if (restoreJobItem.DateTime != null)
          {
            // The date must match exactly. A restore point that differs by any amount of time is
            // reported as not found.
            var neededObjectToRestore = backupObjectShortInfos.FirstOrDefault(info => info.BackupAt == restoreJobItem.DateTime);
            if (neededObjectToRestore != null)
            {
              var chain = FindChain(neededObjectToRestore, backupObjectShortInfos, logger);

              Dictionary<IDestinationFileInfo, RestorePointInfo> restorePointInfos =
                MergeChaniBackupObjectAndDestinationFile(destinationFiles, chain);

              destinationMap.Add(restoreJobItem, restorePointInfos);
            }
            else
            {
              logger.LogError(nameof(Strings.Job_RestoreObjectNotFoundError),
                              "SourceDatabase", restoreJobItem.ObjectName,
                              "Date", restoreJobItem.DateTime?.ToString("g"));
            }
          }
          else
          {
            var lastBackup =
              backupObjectShortInfos
                .Where(info => info.BackupAt.HasValue)
                .OrderByDescending(info => info.BackupAt).FirstOrDefault();

            if (lastBackup != null)
            {
              var chain = FindChain(lastBackup, backupObjectShortInfos, logger);

              var restorePointInfos = MergeChaniBackupObjectAndDestinationFile(destinationFiles, chain);
              destinationMap.Add(restoreJobItem, restorePointInfos);
            }
            else
            {
              logger.LogError(nameof(Strings.Job_RestoreLastObjectNotFoundError),
                "SourceDatabase", restoreJobItem.ObjectName);
            }
          }
        }
        catch (Exception exception)
        {
          logger.LogError(exception, nameof(Strings.Job_FailedRestoreItem), "SourceDatabase", restoreJobItem.ObjectName, "Error", exception.GetFullMessage());
        }
      }

      Log.Debug("{0}. Return: \"{1}\"", nameof(FindRestoreObjects), destinationMap);

      return destinationMap;
    }

    /// <summary>
    /// Pairs each dated chain entry with the destination file of the same name, in chain order.
    /// Undated entries are skipped. A chain entry whose file is not in the list throws and aborts
    /// the item.
    /// </summary>
    private static Dictionary<IDestinationFileInfo, RestorePointInfo>
      MergeChaniBackupObjectAndDestinationFile(IDestinationFileInfo[] destinationFiles, List<BackupObjectShortInfo> chain)
    {
      var map = new Dictionary<IDestinationFileInfo, RestorePointInfo>();

      foreach (var backupObject in chain.Where(info => info.BackupAt.HasValue))
      {
        var destinationFile = destinationFiles.FirstOrDefault(f => f.Name == backupObject.FileName);
        if (destinationFile == null)
          throw new InvalidOperationException("Object " + backupObject.ObjectName + " not found.");

        var restorePointInfo = new RestorePointInfo((ObjectType)backupObject.ObjectType, backupObject.BackupAt.Value);
        map.Add(destinationFile, restorePointInfo);
      }

      return map;
    }

    /// <summary>
    /// Builds the list of backups needed to restore to the selected one, starting with the newest.
    /// A Database, Diff or Log selection is taken alone, but the final check then accepts only a
    /// Database, so a lone Diff or Log selection throws. A DifferentialBackup selection adds the
    /// newest Database entry at or before it. LogBackup and Increment selections walk back to a
    /// full backup. An undated selection returns an empty list.
    /// </summary>
    private static List<BackupObjectShortInfo> FindChain(BackupObjectShortInfo selectedObject,
      BackupObjectShortInfo[] backupObjectShortInfos,
      ILogger logger)
    {
      var chain = new List<BackupObjectShortInfo>();

      if (selectedObject.BackupAt.HasValue) //Need to exclude log files without date
      {
        switch ((ObjectType)selectedObject.ObjectType)
        {
          case ObjectType.Database:
          case ObjectType.Diff:
          case ObjectType.Log:
            chain.Add(selectedObject);
            break;
          case ObjectType.DifferentialBackup:
            // For example, a DifferentialBackup at T5 with Database entries at T1, T3 and T7 keeps
            // T3 and T1, so the chain becomes [DifferentialBackup T5, Database T3].
            backupObjectShortInfos = backupObjectShortInfos
              .OrderByDescending(info => info.BackupAt)
              .Where(info => info.ObjectType == (byte)ObjectType.Database
                             && selectedObject.BackupAt >= info.BackupAt).ToArray();

            chain.Add(selectedObject);

            var fullBackupObject = backupObjectShortInfos.FirstOrDefault();
            if (fullBackupObject == null)
              throw new InvalidOperationException(logger.LogError(nameof(Strings.Job_FullBackupNotFoundError)).GetMessageText());

            chain.Add(fullBackupObject);
            break;
          case ObjectType.LogBackup:
          case ObjectType.Increment:

            // Keeps entries from the same moment as the selection, plus older Diff, Log and
            // Database entries, newest first. The loop walks back through Log entries, and the first older
            // Diff ends the walk together with the newest Database entry before it.
            backupObjectShortInfos = backupObjectShortInfos
                .OrderByDescending(info => info.BackupAt)
                .Where(info => selectedObject.BackupAt == info.BackupAt || selectedObject.BackupAt >= info.BackupAt &&
                               (info.ObjectType == (byte) ObjectType.Diff ||
                                info.ObjectType == (byte) ObjectType.Log ||
                                info.ObjectType == (byte) ObjectType.Database)).ToArray();

            // For example, with entries sorted newest first as selected T5, Log T4, Log T3, Diff
            // T2, Database T1, the chain becomes T5, T4, T3, T2, and then T1, which is added as
            // the Database before the Diff. A Database met before any Diff is added and also ends
            // the walk.
            foreach (var backupObjectShortInfo in backupObjectShortInfos)
            {
              if (selectedObject.BackupAt == backupObjectShortInfo.BackupAt
                  || backupObjectShortInfo.ObjectType == (byte) ObjectType.Log)
              {
                chain.Add(backupObjectShortInfo);
              }
              else if (backupObjectShortInfo.ObjectType == (byte) ObjectType.Diff)
              {
                chain.Add(backupObjectShortInfo);
                // The comparison is strictly earlier than the Diff, so a Database entry with the
                // same timestamp as the Diff is not chosen.
                var fullBackup = backupObjectShortInfos.Where(info => info.BackupAt < backupObjectShortInfo.BackupAt)
                  .FirstOrDefault(info => info.ObjectType == (byte) ObjectType.Database);

                if (fullBackup == null)
                  throw new InvalidOperationException(logger.LogError(nameof(Strings.Job_FullBackupNotFoundError)).GetMessageText());

                chain.Add(fullBackup);
                break;
              }
              else
              {
                chain.Add(backupObjectShortInfo);
                break;
              }
            }

            break;
          default:
            throw new InvalidOperationException($"Unexpected backup type: {(ObjectType)selectedObject.ObjectType}");
        }

        // Every dated chain must contain a Database or DifferentialBackup entry; otherwise an
        // error is logged and its text is thrown.
        if (chain.All(info => info.ObjectType != (byte)ObjectType.Database && info.ObjectType != (byte)ObjectType.DifferentialBackup))
          throw new InvalidOperationException(logger.LogError(nameof(Strings.Job_FullBackupNotFoundError)).GetMessageText());
      }
      return chain;
    }
    #region Methods

    /// <summary>
    /// Returns null for a job without an id. Otherwise the raw credentials string is fetched
    /// through the client content channel. An empty or null string yields a default JobCredentials,
    /// and any other string is deserialized.
    /// </summary>
    internal static JobCredentials GetJobCredentials(RestoreJobInfo restoreJobInfo)
    {
      if (restoreJobInfo.Id == null)
        return null;

      var jobCreadentialsString = WcfExtensions.UsingF(
                                    LocalChannels.CreateClientContentChannelFactory(),
                                    f => f.GetJobCredentialsRaw(new JobCredentialsRequest { JobId = restoreJobInfo.Id }));
      return string.IsNullOrEmpty(jobCreadentialsString)
               ? new JobCredentials()
               : XDataSerializer.LoadInstance<JobCredentials>(jobCreadentialsString, true);
    }

    #endregion
  }
}
