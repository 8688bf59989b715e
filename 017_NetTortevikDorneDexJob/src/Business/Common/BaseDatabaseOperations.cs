/*
 * Shared base for database engine operations. It fixes the connection info at construction and
 * implements the engine-neutral steps of backup, backup-media lookup, backup-file deletion,
 * connection testing and typed queries. Engine work goes to the abstract Do* methods and
 * ExecuteParametersQuery. The public entry points wrap their protected counterparts with logging
 * or error handling. BackupDatabase makes sure the output folder exists before DoBackupDatabase
 * runs. GetBackupMedia polls for the backup file until a timeout, then asks DoGetDatabaseLogInfo
 * for the hash and last bin log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Net.Tortevik.DorneDex.Tools.Files;
using Net.Tortevik.DorneDex.Tools.Task;
using NLog;

namespace Net.Tortevik.DorneDex.Job.Business.Common
{
    public abstract class BaseDatabaseOperations : IDatabaseOperations
    {
        #region Properties
        /// <summary>
        /// The logger is looked up through LogManager on every access instead of being kept in a
        /// field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
        #endregion

        #region ctor
        protected BaseDatabaseOperations(IDatabaseConnectionInfo databaseConnectionInfo)
        {
            // A null connection info is rejected here, so later members such as GetServerTypeName
            // and DoGetBackupMedia can read DatabaseConnectionInfo.ServerType without a null
            // check.
            DatabaseConnectionInfo = databaseConnectionInfo ?? throw new ArgumentNullException(nameof(databaseConnectionInfo));
        }
        #endregion

        #region Methods
        public IDatabaseConnectionInfo DatabaseConnectionInfo { get; }

        public abstract string[] GetSystemDatabases();
        public abstract string[] GetDatabases();

        /// <summary>
        /// Every database name maps to the same inner dictionary instance, whose keys are the
        /// requested properties and whose values are all empty strings. Example: properties
        /// {"Size"} with databases a and b gives {a:{Size:""}, b:{Size:""}}, and both entries share
        /// one dictionary. A null properties array maps every database to null. Duplicate property
        /// names, or duplicate names from GetDatabases(), make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public virtual Dictionary<string, Dictionary<string, string>> GetDatabases(params string[] properties)
        {
            var values = properties?.ToDictionary(x => x, x => string.Empty);
            return GetDatabases().ToDictionary(x => x, x => values);
        }

        public abstract XElement GetVersionInfo();

        public string GetShortVersionInfo()
        {
            try
            {
                return DoGetShortVersionInfo();
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown with a bare throw, so callers still get
                // the original exception and stack trace.
                Log.Error(ex, nameof(GetShortVersionInfo));
                throw;
            }
        }

        protected abstract string DoGetShortVersionInfo();

        public abstract bool CheckConnection(out string errorMessage);

        public abstract void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken, EventHandler<(bool isError, string message)> onReciveMessage = null, TimeSpan? timeout = null);

        public DatabaseBackupMediaInfo BackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken)
        {
            Log.Debug($"{nameof(BackupDatabase)}. Begin. DatabaseName: \"{databaseName}\"; OutFileName: \"{outFileName}\"; ObjectType: \"{objectType}\"; JobInfo: \"{jobInfo}\".");

            // The folder is taken from outFileName and created before DoBackupDatabase runs, so
            // derived classes can write outFileName without creating its directory themselves.
            var pathToFolder = Path.GetDirectoryName(outFileName);
            // Both the existence check and the folder creation run through
            // TaskTools.TryWithSystemImpersonalization. The check passes x => !x to the helper
            // along with its result.
            var isFolderExist = TaskTools.TryWithSystemImpersonalization(() => Directory.Exists(pathToFolder), x => !x);

            Log.Trace($"{nameof(BackupDatabase)}. PathToFolder: \"{pathToFolder}\"; IsFolderExist: \"{isFolderExist}\".");
            if (!isFolderExist)
            {
                Log.Trace($"{nameof(BackupDatabase)}. Create folder. Path: \"{pathToFolder}\".");
                TaskTools.TryWithSystemImpersonalization(
                    () => Directory.CreateDirectory(pathToFolder),
                    typeof(UnauthorizedAccessException));
            }

            Log.Debug($"{nameof(BackupDatabase)}. Doing the database backup. DatabaseName: \"{databaseName}\"; OutFileName: \"{outFileName}\"; ObjectType: \"{objectType}\"; JobInfo: \"{jobInfo}\".");
            var result = DoBackupDatabase(jobInfo, databaseName, outFileName, objectType, cancellationToken);

            Log.Debug($"{nameof(BackupDatabase)}. Return: \"{result}\".");
            return result;
        }

        protected abstract DatabaseBackupMediaInfo DoBackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken);

        /// <summary>
        /// Only forwards to DoGetBackupMedia. Derived classes can replace the polling logic while
        /// callers keep this entry point.
        /// </summary>
        public bool GetBackupMedia(RequestBackupMediaInfo request, XmlDocument detailedInfo, out DatabaseBackupMediaInfo backupInfo, TimeSpan? timeout = null)
        {
            return DoGetBackupMedia(request, detailedInfo, out backupInfo, timeout);
        }

        /// <summary>
        /// Polls every 250 ms until request.Path exists or the timeout runs out. The loop body
        /// always runs at least once, so result and backupInfo are always assigned. backupInfo is
        /// null when false is returned.
        /// </summary>
        protected virtual bool DoGetBackupMedia(RequestBackupMediaInfo request, XmlDocument detailedInfo, out DatabaseBackupMediaInfo backupInfo, TimeSpan? timeout)
        {
            Log.Debug($"{nameof(DoGetBackupMedia)}. Begin. Request: \"{request}\"; DetailedInfo: \"{detailedInfo}\"; Timeout: \"{timeout}\".");

            bool result;
            const int AttemptDelayMiliseconds = 250;
            // A null timeout falls back to GetNetworkBackupMediaTimeout, which is 15 seconds
            // unless a derived class overrides it.
            timeout ??= GetNetworkBackupMediaTimeout;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var attemptDelay = TimeSpan.FromMilliseconds(AttemptDelayMiliseconds);
            var serverType = new DbSqlServerType(DatabaseConnectionInfo.ServerType);

            int attempt = 0;
            try
            {
                do
                {
                    result = FileUtil.FileExists(request.Path);

                    Log.Debug($"{nameof(DoGetBackupMedia)}. File exists: \"{result}\"; Attempt: \"{attempt}\".");

                    if (result)
                    {
                        // Runs only once the file is found. By default databaseHash and lastBinLog
                        // stay null, and overrides of DoGetDatabaseLogInfo supply them.
                        DoGetDatabaseLogInfo(request, out var databaseHash, out var lastBinLog);

                        backupInfo = new SqlDatabaseBackupMediaInfo(serverType, request.DatabaseName, request.Path, true, detailedInfo, databaseHash, lastBinLog);
                        break;
                    }
                    else
                    {
                        backupInfo = null;

                        // The loop stops before a sleep that would reach the timeout. With 15 s
                        // and 250 ms, the check at about 14.75 s exits without sleeping. That
                        // gives roughly 60 checks, and the wait never runs past the timeout.
                        if (sw.Elapsed.Add(attemptDelay) >= timeout.Value)
                            break;

                        Log.Debug($"{nameof(DoGetBackupMedia)}. Sleep and try again. Pause: \"{attemptDelay}\"; Timeout: \"{timeout}\".");
                        System.Threading.Thread.Sleep(attemptDelay);

                        attempt++;
                    }
                }
                while (sw.Elapsed < timeout.Value);

                Log.Debug($"{nameof(DoGetBackupMedia)}. Elapsed: \"{sw.Elapsed}\"; NetworkBackupMediaTimeout: \"{timeout}\".");
            }
            finally
            {
                sw?.Stop();
            }

            // Drive diagnostics are gathered only when debug logging is on, the file was not
            // found, and the path does not start with \\ (a UNC path).
            if (Log.IsDebugEnabled && !result && !request.Path.StartsWith(@"\\"))
            {
                Log.Debug($"{nameof(DoGetBackupMedia)}. Backup media not found. UserName: \"{Environment.UserName}\"; UserDomainName: \"{Environment.UserDomainName}\".");
                try
                {
                    // GetFullPath resolves a relative path before its root is taken. Any failure
                    // reading the drive is only logged, so the false result is still returned.
                    var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(request.Path)));

                    Log.Debug($"{nameof(DoGetBackupMedia)}. Backup media not found. DriveName: \"{drive.Name}\"; DriveVolumeLabel: \"{drive.VolumeLabel}\"; DriveIsReady: \"{drive.IsReady}\"; DriveType: \"{drive.DriveType}\".");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"{nameof(DoGetBackupMedia)}. Can't read drive info. Path: \"{request.Path}\".");
                }
            }

            Log.Debug($"{nameof(DoGetBackupMedia)}. Return: \"{result}\". BackupInfo: \"{backupInfo}\".");
            return result;
        }

        /// <summary>
        /// The default supplies no log info. Engines with a hash or binary log override this.
        /// </summary>
        protected virtual void DoGetDatabaseLogInfo(RequestBackupMediaInfo request, out string databaseHash, out string lastBinLog) {
            databaseHash = null;
            lastBinLog = null;
        }

        public virtual TimeSpan GetNetworkBackupMediaTimeout => TimeSpan.FromSeconds(15);

        /// <summary>
        /// backupInfo must not be null, because its BackupPath is read in the first log line.
        /// </summary>
        public void DeleteBackupFile(DatabaseBackupMediaInfo backupInfo)
        {
            Log.Debug($"{nameof(DeleteBackupFile)}. Begin. BackupPath: \"{backupInfo.BackupPath}\".");

            DoDeleteBackupFile(backupInfo);

            Log.Debug($"{nameof(DeleteBackupFile)}. Return.");
        }

        /// <summary>
        /// Files are deleted only when IsBackupFilesCopy is set. Each enumerated file is tried even
        /// after an earlier one fails. The failures are collected and thrown together as one
        /// AggregateException after the loop.
        /// </summary>
        protected virtual void DoDeleteBackupFile(DatabaseBackupMediaInfo backupInfo)
        {
            List<Exception> exceptions = null;

            if (backupInfo.IsBackupFilesCopy)
            {
                foreach (var backupFile in backupInfo.EnumerateBackupFiles())
                {
                    try
                    {
                        TaskTools.TryWithSystemImpersonalization(() => { File.Delete(backupFile); }, typeof(UnauthorizedAccessException));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"{nameof(DoDeleteBackupFile)}. Failed to delete backup file. File: \"{backupFile}\".");

                        exceptions ??= new List<Exception>();

                        exceptions.Add(ex);
                    }
                }
            }

            // exceptions stays null when every deletion succeeds, so nothing is thrown.
            if (exceptions != null && exceptions.Any())
                throw new AggregateException(exceptions);
        }

        public abstract void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, IRestoreOptions restoreOptions, CancellationToken cancellationToken);
        public abstract void RestoreDatabase(string targetDatabaseName, IEnumerable<IRestorePointInfo> backups, IRestoreOptions restoreOptions, CancellationToken cancellationToken);
        public abstract void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken);
        public abstract (string, string) GetBackupToolsInfo();

        public abstract void RenameDb(string oldName, string newName);

        public abstract void DeleteDb(string dbname);

        public virtual string GetServerTypeName()
        {
            return DatabaseConnectionInfo.ServerType.GetName();
        }

        /// <summary>
        /// Returns true only when DoTestConnection finishes without throwing. Any exception is
        /// caught and handed back through the out parameter instead of escaping.
        /// </summary>
        public bool TestConnection(out Exception exception)
        {
            Log.Debug($"{nameof(TestConnection)}. Begin.");

            try
            {
                DoTestConnection();
                exception = null;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            bool result = exception == null;

            Log.Debug($"{nameof(TestConnection)}. Return: \"{result}\"; Exception: \"{exception}\".");

            return result;
        }

        protected abstract void DoTestConnection();

        /// <summary>
        /// cols gives the expected type of each column by position. Each returned row is an object
        /// array in that order.
        /// </summary>
        protected abstract IEnumerable<object[]> ExecuteParametersQuery(string script, Dictionary<string, object> preDefinedVariables, Type[] cols);
        #endregion

        #region Nested Types

        /// <summary>
        /// Pairs one backup file with the time it was taken and its object type. ToString tolerates
        /// a null BackupFile.
        /// </summary>
        protected class RestorePointInfo : IRestorePointInfo
        {
            public FileInfo BackupFile { get; set; }
            public DateTime BackupAt { get; set; }
            public ObjectType ObjectType { get; set; }

            public override string ToString()
            {
                return $"{nameof(BackupFile)}:\"{BackupFile?.FullName}\"; {nameof(BackupAt)}:\"{BackupAt}\"; {nameof(ObjectType)}: {ObjectType}";
            }
        }

        #endregion

        #region IDatabaseOperations Members

        /// <summary>
        /// Null by default. Engines without a binary log object keep this.
        /// </summary>
        public virtual string BinLogObjectName => null;

        /// <summary>
        /// Each row's first three values are cast to T, T1 and T2 by position. Select is deferred,
        /// so the casts happen only while the caller enumerates, and a type mismatch throws
        /// InvalidCastException at that point.
        /// </summary>
        public IEnumerable<(T, T1, T2)> ExecuteQuery<T, T1, T2>(string script, Dictionary<string, object> preDefinedVariables)
        {         
            return ExecuteParametersQuery(script, preDefinedVariables, new Type[] { typeof(T), typeof(T1), typeof(T2) }).Select(objects => ((T)objects[0], (T1)objects[1], (T2)objects[2]));
        }

        /// <summary>
        /// Same positional casting as the three-column overload, for two columns.
        /// </summary>
        public IEnumerable<(T, T1)> ExecuteQuery<T, T1>(string script, Dictionary<string, object> preDefinedVariables)
        {            
            return ExecuteParametersQuery(script, preDefinedVariables, new Type[] { typeof(T), typeof(T1) }).Select(objects => ((T)objects[0], (T1)objects[1]));
        }

        public IEnumerable<T> ExecuteQuery<T>(string script, Dictionary<string, object> preDefinedVariables)
        {
            // Single-column form. Each row's first value is cast to T when the sequence is
            // enumerated.
            return ExecuteParametersQuery(script, preDefinedVariables, new Type[] { typeof(T) }).Select(objects => (T)objects[0]);
        }

        #endregion
    }
}
