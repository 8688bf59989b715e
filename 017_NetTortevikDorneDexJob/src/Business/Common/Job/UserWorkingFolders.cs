/*
 * Works out where a job keeps backups and temporary files. GetTempFolder picks the user's
 * temporary folder. Both GetWorkingFolders overloads build a WorkingFolders value from a database
 * connection's backup folder and a temporary path, and fall back to temporary locations when the
 * connection has no backup folder defined. The constructor fills the instance properties in a
 * similar way but adds no product subfolders. Failures while building the folders are logged and
 * rethrown.
 */
using System;
using System.IO;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Provider.Context;

using Environment=System.Environment;

using NLog;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
  public class UserWorkingFolders
  {
    public const string TempEnvironmentVariableName = "Temp";
    public const string TmpEnvironmentVariableName = "Tmp";

    /// <summary>
    /// Unlike GetWorkingFolders, TempFolder here is the bare user temporary folder with no
    /// producer, product or subfolder appended. The connection is asked for its backup folder
    /// without checking IsDefined.
    /// </summary>
    public UserWorkingFolders(IDatabaseConnectionInfo connectionInfo, String subFolder)
    {
      BackupFolder = connectionInfo.GetBackupFolder(subFolder);
      TempFolder = GetTempFolder().GetTempPath();
    }

    public static WorkingFolders GetWorkingFolders(IDatabaseConnectionInfo connectionInfo, String subFolder)
    {
      var log = Log;
      log.Debug("{0}. Getting a working folder... ConnectionInfo.IsDefined: \"{1}\"; SubFolder: \"{2}\".",
                 nameof(GetWorkingFolders), connectionInfo.IsDefined, subFolder);
      WorkingFolders folders;
      try {
        var productInfo = ProductInfo.ProductProvider.ProductInfo;

        // With temp path T, producer P, short name S and subFolder "Job1", TempFolder becomes
        // T\P\S\Job1. BackupFolder is the connection's folder when IsDefined is true; otherwise it
        // is the bare T, not the product subfolder.
        folders = new WorkingFolders {
                                          BackupFolder =
                                              connectionInfo.IsDefined
                                                  ? connectionInfo.GetBackupFolder(subFolder)
                                                  : GetTempFolder().GetTempPath(),
                                          TempFolder =
                                              String.IsNullOrEmpty(subFolder)
                                                  ? Path.Combine(GetTempFolder().GetTempPath(), productInfo.ProducerName,
                                                                 productInfo.ProductShortName)
                                                  : Path.Combine(GetTempFolder().GetTempPath(), productInfo.ProducerName,
                                                                 productInfo.ProductShortName, subFolder)
                                         };
      }
      catch (Exception ex) {
        log.Error(ex, nameof(GetWorkingFolders));
        throw;
      }

      // This covers a defined connection that still yields no backup folder: the product temp
      // folder then serves as both.
      if (String.IsNullOrEmpty(folders.BackupFolder)) {
        log.Debug("{0}. The backup folder is null. Use the temporary folder as backup. TempFolder: \"{1}\"", nameof(GetWorkingFolders),
                   folders.TempFolder);
        folders.BackupFolder = folders.TempFolder;
      }
      log.Debug("{0}. Retirn: \"{1}\".", nameof(GetWorkingFolders), folders);
      return folders;
    }

    /// <summary>
    /// Takes the temporary folder as given and appends nothing to it. connectionInfo may be null,
    /// in which case tempFolder serves as both folders. An empty backup folder from the connection
    /// is returned as it is, without the replacement the other overload applies.
    /// </summary>
    public static WorkingFolders GetWorkingFolders(IDatabaseConnectionInfo connectionInfo, String tempFolder, String subFolder)
    {
      var log = Log;
      log.Debug("{0}. Getting a working folder with a specified temporary folder... TempFolder: \"{1}\"; ConnectionInfo.IsDefined: \"{2}\"",
                nameof(GetWorkingFolders), tempFolder, connectionInfo?.IsDefined);

      try {
        var folders =
            connectionInfo != null
                ? new WorkingFolders {
                                      BackupFolder = connectionInfo.IsDefined ? connectionInfo.GetBackupFolder(subFolder) : tempFolder,
                                      TempFolder = tempFolder
                                     }
                : new WorkingFolders {
                                      BackupFolder = tempFolder,
                                      TempFolder = tempFolder
                                     };
        return folders;
      }
      catch (Exception ex) {
        log.Error(ex, nameof(GetWorkingFolders));
        throw;
      }
    }

    public String BackupFolder { get; private set; }
    public String TempFolder { get; private set; }

    /// <summary>
    /// Возвращает временную папку пользователя
    /// </summary>
    public static TempFolderInfo GetTempFolder()
    {
      var log = Log;
      log.Debug("{0}. Getting user temporary folder for user \"{1}\"; OSVersion: \"{2}\"",
                nameof(GetTempFolder), Environment.UserName, Environment.OSVersion.Version);
      TempFolderInfo tempFolderInfo;

      // если win2003, возвращаем папку пользователя. Папка "C:\Users\USER\AppData\Local\" для win2003 недоступна
      if (Environment.OSVersion.Version.Major <= 5) {
        tempFolderInfo = new TempFolderInfo(Path.GetTempPath());
      }
      else {
        //Получение временной папки пользователя
        //"C:\Users\USER\AppData\Local\Temp"
        String result;
        try {
          // SpecialFolderOption.Create asks the runtime to create the base folder if it is
          // missing. The Temp subfolder under it is used only when it already exists; otherwise
          // Path.GetTempPath is taken.
          result = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
          if (String.IsNullOrEmpty(result)) {
            log.Debug("{0}. Temporary folder at LocalApplicationData is empty. Invoke GetTempPath...", nameof(GetTempFolder));
            result = Path.GetTempPath();
          }
          else {
            result = Path.Combine(result, TempEnvironmentVariableName);
            if (!Directory.Exists(result)) {
              log.Debug("{0}. {1} does not exist. Invoke GetTempPath...", nameof(GetTempFolder), result);
              result = Path.GetTempPath();
            }
          }
        }
        catch (PlatformNotSupportedException) {
          result = Path.GetTempPath();
        }
        tempFolderInfo = new TempFolderInfo(result);
      }
      log.Debug("{0}: The user's temporary folder is \"{1}\"", nameof(GetTempFolder), tempFolderInfo);
      return tempFolderInfo;
    }

    /// <summary>
    /// Fetches the logger on every access, so each method copies it into a local variable first.
    /// </summary>
    private static Logger Log
    {
      get { return LogManager.GetCurrentClassLogger(); }
    }
  }
}
