/*
 * Carries the backup and temporary folder paths for a job and builds the shared product working
 * folder. The instance getters fall back to the user's temporary folder when a path is empty,
 * without storing that fallback. The static helpers resolve a common folder from an explicit
 * directory or from the agent profile read through the local configuration service. They then
 * append the producer and product names.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
  /// <summary>
  /// Представляет информацию о рабочих папках
  /// </summary>
  public struct WorkingFolders
  {
    /// <summary>
    /// Инициализирует структуру переданными значениями
    /// </summary>
    /// <param name="commonPath">значение для резервной копии и временной папки</param>
    public WorkingFolders(String commonPath) : this()
    {
      BackupFolder = commonPath;
      TempFolder = commonPath;
    }

    /// <summary>
    /// Получает или задает папку резерной копии
    /// </summary>
    public String BackupFolder
    {
      get { return backupFolder; }
      set { backupFolder = value; }
    }

    /// <summary>
    /// Получает или задает временную папку
    /// </summary>
    public String TempFolder;
    private String backupFolder;

    /// <summary>
    /// Returns the stored path when it is set. An empty or null path yields the path from
    /// UserWorkingFolders.GetTempFolder, looked up again on each call, and any failure is logged
    /// and rethrown.
    /// </summary>
    public String GetBackupFolder()
    {
      String result = BackupFolder;
      if (String.IsNullOrEmpty(result))
        try {
          result = UserWorkingFolders.GetTempFolder().GetTempPath();
        }
        catch (Exception ex) {
          Log.Error(ex, nameof(GetBackupFolder));
          throw;
        }
      return result;
    }

    /// <summary>
    /// Applies the same fallback as GetBackupFolder, this time to TempFolder.
    /// </summary>
    public String GetTempFolder()
    {
      String result = TempFolder;
      if (String.IsNullOrEmpty(result))
        try {
          result = UserWorkingFolders.GetTempFolder().GetTempPath();
        }
        catch (Exception ex) {
          Log.Error(ex, nameof(GetTempFolder));
          throw;
        }
      return result;
    }

    public static String GetCommonFolder(String workingDir = null)
    {
      var log = Log;
      log.Debug("{0}. Begin. WorkingDir: \"{1}\".", nameof(GetCommonFolder), workingDir);

      String nonErrorCommonFolder;
      // Only a null workingDir queries the service. An explicit empty string skips the service and
      // then falls through to the temporary folder below.
      if (workingDir == null) {
        var agentProfile = WcfExtensions.UsingF<IConfigService, AgentProfile>(
            LocalChannels.CreateConfigurationServiceFactory(),
            service => service.GetAgentProfile(),
            true, 3, 1000);
        // A missing profile counts as having no working folder rather than as an error.
        nonErrorCommonFolder = agentProfile == null ? String.Empty : agentProfile.WorkingDir;
      }
      else {
        nonErrorCommonFolder = workingDir;
      }

      var productInfo = ProductInfo.ProductProvider.ProductInfo;

      if (String.IsNullOrEmpty(nonErrorCommonFolder)) {
        log.Debug(
            "{0}. The working folder of the client is not specified. Getting default folder...",
            nameof(GetCommonFolder));
        nonErrorCommonFolder = UserWorkingFolders.GetTempFolder().GetTempPath();
      }

      // For working directory D:\Work, producer P and short name S, the result is D:\Work\P\S.
      nonErrorCommonFolder = Path.Combine(nonErrorCommonFolder, productInfo.ProducerName, productInfo.ProductShortName);

      log.Debug("{0}. Result: \"{1}\".", nameof(GetCommonFolder), nonErrorCommonFolder);
      return nonErrorCommonFolder;
    }

    public static String GetCommonBackupFolder(String subFolder, String workingDir = null)
    {
      // Adds the optional subFolder and then "backup": D:\Work\P\S\Job1\backup, or
      // D:\Work\P\S\backup when subFolder is null or empty.
      return !String.IsNullOrEmpty(subFolder)
                 ? Path.Combine(GetCommonFolder(workingDir), subFolder, BackupFolderName)
                 : Path.Combine(GetCommonFolder(workingDir), BackupFolderName);
    }

    private static NLog.Logger Log
    {
      get { return NLog.LogManager.GetCurrentClassLogger(); }
    }

    public const string BackupFolderName = "backup";

    public const String KeepedFilesFolderName = "KeepedFiles";
  }
}
