/*
 * Works out the backup and temporary folders a job uses. GetTempFolder picks the user's temporary
 * folder, preferring a Temp subfolder of local application data and otherwise falling back to the
 * system temporary path, and wraps the result in TempFolderInfo so that a path inside the Windows
 * directory gets a per-user subfolder. The GetWorkingFolders overloads and the UserWorkingFolders
 * constructor combine that folder with the connection's backup folder. The WorkingFolders struct
 * fills an empty field from GetTempFolder when it is read. Failures are logged and then rethrown.
 */
using System;
using NLog;
using System.IO;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public struct WorkingFolders
    {
        public string BackupFolder;
        public string TempFolder;

        /// <summary>
        /// Uses one path for both folders; a null or empty value is resolved later, when the
        /// getters are called.
        /// </summary>
        public WorkingFolders(string commonPath)
        {
            BackupFolder = commonPath;
            TempFolder = commonPath;
        }

        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }

        public string GetBackupFolder()
        {
            // Falls back to the user temporary folder only when the field is null or empty; the
            // field itself is not updated, so every call resolves the folder again.
            var backupFolder = BackupFolder;
            if (string.IsNullOrEmpty(backupFolder))
            {
                try
                {
                    backupFolder = UserWorkingFolders.GetTempFolder().GetTempPath();
                }
                catch (Exception ex)
                {
                    // Logs with the method name, then rethrows with the original stack trace
                    // intact.
                    Log.Error(ex, "GetBackupFolder");
                    throw;
                }
            }
            return backupFolder;
        }

        /// <summary>
        /// Uses the same fallback as GetBackupFolder, applied to the temporary folder.
        /// </summary>
        public string GetTempFolder()
        {
            var tempFolder = TempFolder;
            if (string.IsNullOrEmpty(tempFolder))
            {
                try
                {
                    tempFolder = UserWorkingFolders.GetTempFolder().GetTempPath();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "GetTempFolder");
                    throw;
                }
            }
            return tempFolder;
        }
    }

    public class UserWorkingFolders
    {
        /// <summary>
        /// Name of the subfolder that GetTempFolder appends to the local application data folder.
        /// </summary>
        public const string TempEnvironmentVariableName = "Temp";

        public const string TmpEnvironmentVariableName = "Tmp";

        #region Constructors

        /// <summary>
        /// Takes the connection's backup folder as it is, without the fallback for an empty value
        /// that GetWorkingFolders applies, and resolves the temporary folder right away.
        /// </summary>
        public UserWorkingFolders(IDatabaseConnectionInfo connectionInfo)
        {
            BackupFolder = connectionInfo.GetBackupFolder();

            TempFolder = GetTempFolder().GetTempPath();
        }

        #endregion Constructors

        #region Private methods

        private static Logger Log
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion Private methods

        #region Public methods

        #region Static methods

        /// <summary>
        /// Uses the connection's backup folder only when the connection is defined, and the
        /// temporary path otherwise; if the result is still null or empty, the temporary folder is
        /// used for both.
        /// </summary>
        public static WorkingFolders GetWorkingFolders(IDatabaseConnectionInfo connectionInfo)
        {
            Log.Debug("{0}. Getting a working folder... ConnectionInfo.IsDefined: \"{1}\"", "GetWorkingFolders",  connectionInfo.IsDefined);
            WorkingFolders folders;
            try
            {
                folders = new WorkingFolders
                              {
                                  BackupFolder = connectionInfo.IsDefined ? connectionInfo.GetBackupFolder() : GetTempFolder().GetTempPath(),
                                  TempFolder = GetTempFolder().GetTempPath(),
                              };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GetWorkingFolders");
                throw;
            }
            // Covers a defined connection whose GetBackupFolder returns null or empty.
            if (string.IsNullOrEmpty(folders.BackupFolder))
            {
                Log.Trace("{0}. The backup folder is null. Use the temporary folder as backup. TempFolder: \"{1}\"", "GetWorkingFolders", folders.TempFolder);
                folders.BackupFolder = folders.TempFolder;
            }
            return folders;
        }
        /// <summary>
        /// Uses the caller's temporary folder as given, without resolving it through
        /// TempFolderInfo, and unlike the other overload it does not replace an empty backup
        /// folder.
        /// </summary>
        public static WorkingFolders GetWorkingFolders(IDatabaseConnectionInfo connectionInfo, string tempFolder)
        {
            Log.Debug("{0}. Getting a working folder with a specified temporary folder... TempFolder: \"{1}\"; ConnectionInfo.IsDefined: \"{2}\"", "GetWorkingFolders", tempFolder, connectionInfo.IsDefined);
            WorkingFolders folders;
            try
            {
                folders = new WorkingFolders
                              {
                                  BackupFolder = connectionInfo.IsDefined ? connectionInfo.GetBackupFolder() : tempFolder,
                                  TempFolder = tempFolder,
                              };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GetWorkingFolders");
                throw;
            }
            return folders;
        }

        /// <summary>
        /// Gets a temporary folder through Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create ).
        /// </summary>
        public static TempFolderInfo GetTempFolder()
        {
            Log.Debug("{0}. Getting user temporary folder for user \"{1}\"; OSVersion: \"{2}\"", "GetTempFolder", Environment.UserName, Environment.OSVersion.Version);

            // If the operating system is XP or 2000 systems
            if (Environment.OSVersion.Version.Major <= 5)
            {
                // For these versions the local application data lookup is skipped entirely.
                return new TempFolderInfo(Path.GetTempPath());
            }

            var folder = string.Empty;

            try
            {
                // SpecialFolderOption.Create makes the framework create the local application data
                // folder if it is missing.
                folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                // An empty result falls back to the system temporary path.
                if (string.IsNullOrEmpty(folder))
                {
                    Log.Trace("{0}. Temporary folder at LocalApplicationData is empty. Invoke GetTempPath...", "GetTempFolder");
                    folder = Path.GetTempPath();
                }
                else
                {
                    // Next code must be existence before 'if (!Directory.Exists(folder))...' code
                    folder = Path.Combine(folder, TempEnvironmentVariableName);
                    // The Temp subfolder is only checked and never created; when it is missing,
                    // the system temporary path is used instead.
                    if (!Directory.Exists(folder))
                    {
                        Log.Trace("{0}. {1} does not exist. Invoke GetTempPath...", "GetTempFolder", folder);
                        folder = Path.GetTempPath();
                    }
                }
            }
            catch (PlatformNotSupportedException)
            {
                // Only PlatformNotSupportedException is caught here, so any other exception from
                // the lookup reaches the caller.
                folder = Path.GetTempPath();
            }

            // For example, a local application data folder of C:\Users\a\AppData\Local gives
            // C:\Users\a\AppData\Local\Temp when that folder exists.
            var info = new TempFolderInfo(folder);

            Log.Debug("{0}: The user's temporary folder is \"{1}\"", "GetTempFolder", info);
            return info;
        }



        #endregion Static methods

        #endregion Public methods

        #region Properties

        /// <summary>
        /// Set only by the constructor, and may be null or empty if the connection returns no
        /// backup folder.
        /// </summary>
        public string BackupFolder { get; private set; }

        public string TempFolder { get; private set; }

        #endregion Properties
    }
}
