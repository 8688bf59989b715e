/*
 * Handles the file-system side of logging: it works out where NLog configuration and log files
 * live, clears log folders and configuration files, and packs a log folder into archive parts. The
 * archive parts go into a per-session folder under the system temp directory. The PRINORA
 * configuration path is under common application data, and read access to it is granted to
 * everyone each time the path is requested. Compress or GetTemporyFolder(sessionId) creates the
 * session folder, and DeleteUploadSessionFolder removes it. ChunkSize is a public static field
 * shared by every Compress call.
 */
using System;
using System.IO;
using System.Threading;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Net.Tortevik.DorneDex.Job.Compression;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Defs.Storage;
using Net.Tortevik.DorneDex.Tools.DynamicLog;
using CompressionInfo = Net.Tortevik.DorneDex.Job.Business.Common.Job.CompressionInfo;

namespace Tortevik.Net.DorneDex.Service.Logging
{
    public static class LogFileMovedHandler
    {
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        public const String LogSubfolderName = "Log";

        public const String ArchiveSubfolderName = "Archive";

        private const String LogNodePath = "Log";

        private const String ConfigurationFileName = "nlog.config";

        /// <summary>
        /// Adds an Allow rule for the well-known Everyone SID with read and execute rights,
        /// inherited by files and subfolders. NoPropagateInherit keeps the rule to the folder's
        /// direct children, and the rule is added again on every call.
        /// </summary>
        private static void GrantAccess(String fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
            new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null)
            , System.Security.AccessControl.FileSystemRights.ReadAndExecute
            , System.Security.AccessControl.InheritanceFlags.ObjectInherit | System.Security.AccessControl.InheritanceFlags.ContainerInherit
            , System.Security.AccessControl.PropagationFlags.NoPropagateInherit
            , System.Security.AccessControl.AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
        } 

        /// <summary>
        /// Example: producer A and product B give the common application data folder plus
        /// A\B\Log\nlog.config. The folder is created and opened for reading before the path is
        /// returned, even when the file itself does not exist yet.
        /// </summary>
        public static String GetPrinoraConfigurationFilePath()
        {
            var productInfo = ProductInfo.ProductProvider.ProductInfo;
            var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                       productInfo.ProducerName, productInfo.ProductName, LogSubfolderName);
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            GrantAccess(logPath);
            return Path.Combine(logPath, ConfigurationFileName);
        }

        public static String GetConfigurationFilePath()
        {
            var storage = new SettingsStorage();
            var node = storage.CreateNode(LogNodePath);
            // Returns null when the settings storage yields no Log node; otherwise returns
            // nlog.config inside that node's full path.
            return node == null ? null : Path.Combine(storage.StorageHandler.GetFullPath(node.NodePath), ConfigurationFileName);
        }

        private static String GetDefaultConfiguration(ServiceContext context)
        {
            var log = Log;
            log.Debug("{0}. Getting default log configuration...", "GetDefaultConfiguration");
            // The agent profile's working directory is tried first, then the system Temp folder,
            // then the user temp path. The producer, product and Log subfolders are appended to
            // whichever is chosen.
            var workingDir = context.Service.ConfigurationService.GetAgentProfile()?.WorkingDir;
            if (String.IsNullOrEmpty(workingDir))
            {
                workingDir = Environment.ExpandEnvironmentVariables("%SystemRoot%\\Temp");
            }
            if (String.IsNullOrEmpty(workingDir))
            {
                workingDir = Path.GetTempPath();
            }
            var productInfo = ProductInfo.ProductProvider.ProductInfo;
            workingDir = Path.Combine(workingDir, productInfo.ProducerName, productInfo.ProductName, LogSubfolderName);
            log.Trace("{0}. The log folder is: \"{1}\"", "GetDefaultConfiguration", workingDir);
            // Example: working directory C:\Work fills $(log-path) with
            // C:\Work\producer\product\Log and fills $(archive-path) with that path plus \Archive.
            return Properties.Resources.DefaultNLogConfiguration.Replace("$(log-path)", workingDir)
                .Replace("$(archive-path)", Path.Combine(workingDir, ArchiveSubfolderName));
        }

        public static void CleanupConfigurationFile(String configFile)
        {
            if (File.Exists(configFile))
            {
                File.Delete(configFile);
            }
        }

        public static void CleanupLogFile(String configFile)
        {
            // The folder is the one holding the log file named by the configuration. All its
            // subfolders are deleted recursively, then its files, but the folder itself stays.
            var fileFolder = Path.GetDirectoryName(NLogHandler.GetPathOfLog(configFile));

            if (Directory.Exists(fileFolder))
            {
                var directories = Directory.GetDirectories(fileFolder);
                foreach (var directory in directories)
                {
                    Directory.Delete(directory, true);
                }
                var files = Directory.GetFiles(fileFolder);
                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
        }

        public static void DeleteUploadSessionFolder(String sessionId)
        {
            Log.Debug(String.Format("{0}. SessionId = {1}", "DeleteUploadSessionFolder", sessionId));
            // A failed delete, such as of a missing folder, is logged and not thrown.
            var deleteFolderName = GetTemporyFolder() + "\\" + sessionId;
            try
            {
                Log.Trace(String.Format("{0}. Delete folder {1}", "DeleteUploadSessionFolder", deleteFolderName));
                Directory.Delete(deleteFolderName, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, String.Format("{0}. Error to delete folder {1}", "DeleteUploadSessionFolder", deleteFolderName));
            }

        }

        /// <summary>
        /// Passed to the archiver on every Compress call; because it is a mutable static, a change
        /// affects all later calls.
        /// </summary>
        public static int ChunkSize = 16384;

        /// <summary>
        /// Creates the session folder if needed and returns its path; CreateDirectory does nothing
        /// when the folder already exists.
        /// </summary>
        public static String GetTemporyFolder(String sessionId)
        {
            var dir = Path.Combine(GetTemporyFolder(), sessionId);
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static String GetTemporyFolder()
        {
            try
            {
                Log.Debug("GetTemporyFolder");
                // GetTempPath ends with a separator, so appending the name yields a tortevik.net
                // subfolder of the temp directory.
                if (!Directory.Exists(Path.GetTempPath() + "tortevik.net"))
                {
                    Directory.CreateDirectory(Path.GetTempPath() + "tortevik.net");
                }
                return Path.GetTempPath() + "tortevik.net";
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}", "GetTemporyFolder");
                throw;
            }
        }

        private static String GetArchiveFileName(string pathOfLog)
        {
            // Compress is given a directory, so a log folder C:\x\Log gives the archive name
            // Log.zip.
            return Path.GetFileName(pathOfLog) + ".zip";
        }

		public static FileInfo[] Compress(String pathOfLog, String sessionId)
        {
            try
            {
                var archiveHandler = BaseArchiverHandler.CreateInstance(ArchiveEngine.EInternal);
                var sessionFolder = Path.Combine(GetTemporyFolder(), sessionId);
                if (!Directory.Exists(sessionFolder))
                {
                    Directory.CreateDirectory(sessionFolder);
                }
                // The internal engine with the MZip method writes under the session folder, and
                // the returned files are what UploadLog sends one by one. The token is linked only
                // to CancellationToken.None, so compression cannot be cancelled.
                return archiveHandler.Compress(pathOfLog, new CompressionInfo
                {
                    Method = ArchiveMethod.MZip,
                    Priority = CompressionPriority.Normal,
                    Engine = ArchiveEngine.EInternal
                }, Path.Combine(sessionFolder, GetArchiveFileName(pathOfLog)), ChunkSize,
                    CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.None).Token, null, null, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{0}. {1} {2}", "Compress", "Error compres file ", pathOfLog);
                throw;
            }
        }
    }
}
