/*
 * Removes old backup files from the destinations a job wrote to successfully in this run. Cleanup
 * goes through the job's destinations and creates only those that have at least one successful
 * backup result in the run report. It forwards each destination's log records to the run logger
 * and passes the destination to CleanupDestination. That method opens the connection if needed and
 * finds each database's and folder's backup files by file-name prefix. A subclass's selection
 * method then decides which of those files to delete. The process close code is checked before
 * each destination, object and file, and JobCancelledException is rethrown while other errors are
 * logged instead of thrown.
 */
namespace Net.Tortevik.DorneDex.Job.Core
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using NLog;
  using Logger = NLog.Logger;
  using Net.Tortevik.Client.Common;
  using Net.Tortevik.DorneDex.Defs.Messages;
  using Net.Tortevik.DorneDex.Destination.Core;
  using Net.Tortevik.DorneDex.Job.Business.Interface;
  using Net.Tortevik.DorneDex.Job.Business.Common;
  using Net.Tortevik.DorneDex.Tools;
  using Net.Tortevik.DorneDex.Log.Core;
  using Net.Tortevik.DorneDex.Log.Utils;

  /// <summary>
  /// Subclasses supply the backup extensions and the rules that pick which found files to delete;
  /// this class does the searching, logging and deleting.
  /// </summary>
  public abstract class CleanupHandlerBase : ICleanupHandler
  {
    /// <summary>
    /// Tags each object so the switch in CleanupDestination can route it to database or folder
    /// selection.
    /// </summary>
    private enum ObjectItemType
    {
      Database,
      Folder,
    }

    /// <summary>
    /// There is no Equals or GetHashCode override, so the Union that builds the object list
    /// compares instances by reference and keeps every entry, even repeated names.
    /// </summary>
    private class ObjectItem
    {
      public ObjectItemType ItemType { get; set; }
      public string Name { get; set; }
    }

    #region ICleanuHandler Members

    public IEnumerable<string> BackupExtensionPatterns { get { return this.DoGetBackupExtensions(); } }
    /// <summary>
    /// Always null, so no alternate handler is offered.
    /// </summary>
    public Func<ICleanupHandler> CreateAlternateHandler { get { return null; } }

    #endregion

    protected CleanupHandlerBase()
    {
    }

    /// <summary>
    /// The logger is looked up again on each access, so CleanupDestination reads it once into a
    /// local.
    /// </summary>
    private static NLog.Logger Log
    {
      get
      {
        return LogManager.GetCurrentClassLogger();
      }
    }

    protected abstract IEnumerable<string> DoGetBackupExtensions();

    /// <summary>
    /// Receives the files whose names start with the object's file name and returns the ones to
    /// delete; keepInfo and incKeepInfo come from the job destination's settings.
    /// </summary>
    protected abstract IEnumerable<IBackupFileInfo> SelectToDeleteDatabaseBackups(IJob job, IJobRunInfo runInfo, string databaseName, IDestinationFileInfo[] files, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo);

    protected abstract IEnumerable<IBackupFileInfo> SelectToDeleteFolderBackup(IJob job, IJobRunInfo runInfo, string folderName, IDestinationFileInfo[] files, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo);

    public void Cleanup(IJob job, IJobRunInfo runInfo, IJobRunReport runReport)
    {
      Log.Debug("Cleanup");
      // Checked before any logging so that a run which is already cancelled stops at once and
      // carries its close code.
      if (runInfo.ProcessCloseCode.HasValue)
      {
        throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
      }

      runInfo.Logger.LogInfo("Cln_CleanupJob1", "JobName", job.JobInfo.Name);

      var destinationsUsed = job.JobInfo.Destinations;

      try
      {
        // A single delegate instance is kept so that the same handler can be removed in the
        // finally block; a new lambda there would not unsubscribe anything.
        EventHandler<LogRecordEventArgs> log =
          (o, args) =>
          {
            runInfo.Logger.Log(args.Record);
          };
        foreach (var dest in destinationsUsed)
        {
          // Destinations with no successful backup in this run are skipped, so a run that failed
          // there removes none of the existing backups.
          if (runReport.BackupResult.BackupResults
            .Any(x => x.DestinationId == dest.Configuration.Id &&
                              x.Result == BackupResult.Success))
          {
            using (var destination = dest.Configuration.CreateDestination())
            {
              destination.Logger.OnLog += log;
              try
              {
                if (runInfo.ProcessCloseCode.HasValue)
                {
                  throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
                }
                var jobDestination = dest.JobDestinationInfo;
                this.CleanupDestination(job, runInfo, destination, jobDestination.KeepInfo, jobDestination.IncKeepInfo, runReport);
              }
              finally
              {
                // Unsubscribing before the using block disposes the destination stops it from
                // writing into the run logger after cleanup.
                destination.Logger.OnLog -= log;
              }
            }
          }
        }
      }
      catch (JobCancelledException)
      {
        // Cancellation propagates to the caller; any other exception ends the loop, so the
        // remaining destinations are not cleaned, and is only logged.
        throw;
      }
      catch (Exception ex)
      {
        Log.Trace(ex, "Cleanup");
        runInfo.Logger.LogError(ex, "Cln_JobCleanupError2", 
          "JobName", job.JobInfo.Name,
          "Error", ex.GetFullMessage());
      }
    }

    public void CleanupDestination(IJob job, IJobRunInfo runInfo, IDestination destination, IKeepInfo keepInfo, IKeepInfo incKeepInfo, IJobRunReport runReport)
    {
      var log = Log;
      log.Debug("{0}. Destination: \"{1}\"", "CleanupDestination", destination.Name);
      runInfo.Logger.LogInfo("Cln_CleanupDestination2", 
        "Destination", destination.Name,
        "Configuration", destination.Configuration.Name);
      // Records whether the caller already had a connection, so that the finally block closes only
      // a connection this method opened.
      var wasOpen = destination.Connection.IsConnected;
      try
      {
        if (!wasOpen)
        {
          destination.Connection.Open(true);
        }

        var fileHandler = destination.FileHandler;

        // Databases come from the database handler and folders from the job's folder backup
        // settings, giving one list for both kinds.
        var objects = job.DatabaseHandler.GetDatabasesForBackup()
          .Select(x => new ObjectItem {ItemType = ObjectItemType.Database, Name = x})
          .Union(job.JobInfo.FolderBackupInfo.Folders
            .Select(x => new ObjectItem { ItemType = ObjectItemType.Folder, Name = x.Name }));

        foreach (var obj in objects)
        {
          if (runInfo.ProcessCloseCode.HasValue)
          {
            throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
          }

          // Only objects that were backed up successfully to this same destination are cleaned.
          if (runReport.BackupResult.BackupResults
            .Any(x => x.ObjectName == obj.Name &&
                              x.DestinationId == destination.Configuration.Id &&
                              x.Result == BackupResult.Success))
          {
            // The search uses a per-object subfolder when the job backs up to subfolders,
            // otherwise the current folder; a null folder means there is nothing to clean.
            var dfi = job.JobInfo.IsBackupToSubFolders ? fileHandler.GetFolder(obj.Name) : fileHandler.CurrentFolder;
            if (dfi != null)
            {
              var fileNameWithoutExtension = job.DatabaseHandler.GetValidFileName(obj.Name, false);
              // If GetValidFileName returns "Sales", the filter is "Sales*.*", which can also
              // match another object's files such as "Sales2", so the selection methods get the
              // full match set.
              var filter = string.Format("{0}*.*", fileNameWithoutExtension);
              // OfType keeps only file entries, and ToArray fixes the set so that its count can be
              // logged.
              var files = fileHandler.Search(dfi, filter, DestinationItemType.File).OfType<IDestinationFileInfo>().ToArray();
              IBackupFileInfo[] selectedFiles;
              switch (obj.ItemType)
              {
                case ObjectItemType.Database:
                  selectedFiles = SelectToDeleteDatabaseBackups(job, runInfo, fileNameWithoutExtension, files, destination, keepInfo, incKeepInfo).ToArray();
                  break;
                case ObjectItemType.Folder:
                  selectedFiles = SelectToDeleteFolderBackup(job, runInfo, fileNameWithoutExtension, files, destination, keepInfo, incKeepInfo).ToArray();
                  break;
                default:
                  throw new InvalidOperationException("Unknown object type.");
              }

              // The counts are formatted with the invariant culture so that log output does not
              // depend on the machine's locale.
              runInfo.Logger.LogInfo("Cln_SelectResult3", "ObjectName", obj.Name, "FoundCount", files.Length.ToString(CultureInfo.InvariantCulture), "SelectCount", selectedFiles.Length.ToString(CultureInfo.InvariantCulture));

              foreach (var file in selectedFiles)
              {
                // Checked before each deletion, so cancelling leaves the files already deleted
                // gone and the rest untouched.
                if (runInfo.ProcessCloseCode.HasValue)
                {
                  throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
                }

                runInfo.Logger.LogInfo("Cln_DeleteFile3", 
                  "ObjectName", file.ObjectName,
                  "BackupType", file.BackupType.ToString(),
                  "BackupAt", file.BackupAt.ToString(CultureInfo.InvariantCulture));

                fileHandler.DeleteFile(file.File);
              }
            }
          }
        }
      }
      catch (JobCancelledException)
      {
        // DorneDexException is caught before the general handler so its code is logged; neither
        // stops other destinations.
        throw;
      }
      catch (DorneDexException ex)
      {
        log.Trace(ex, "CleanupDestination");
        runInfo.Logger.LogError(ex, "DorneDex_DestinationCleanupError4", 
          "Code", ex.Info.ToString(),
          "Destination", destination.Name,
          "Configuration", destination.Configuration.Name,
          "Error", ex.GetFullMessage());
      }
      catch (Exception ex)
      {
        log.Trace(ex, "CleanupDestination");
        runInfo.Logger.LogError(ex, "Cln_DestinationCleanupError3",
          "Destination", destination.Name,
          "Configuration", destination.Configuration.Name,
          "Error", ex.GetFullMessage());
      }
      finally
      {
        // Closes the connection only when it was opened above, leaving a connection owned by the
        // caller open.
        if (!wasOpen)
        {
          destination.Connection.Close();
        }
      }
    }
  }
}
