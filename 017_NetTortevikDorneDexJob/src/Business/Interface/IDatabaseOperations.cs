/*
 * Server-level operations behind one connection. They list databases (all, system only, or with
 * chosen properties), rename and delete databases, read version information, run scripts and typed
 * queries, and back up, restore, verify and delete backup files. A restore can take either files
 * mapped to object types or a sequence of restore points. The object points back to its connection
 * through DatabaseConnectionInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using System.IO;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IDatabaseOperations
    {
        IDatabaseConnectionInfo DatabaseConnectionInfo { get; }
        string[] GetSystemDatabases();
        string[] GetDatabases();
        /// <summary>
        /// The params array accepts any number of property names; a call with none binds to the
        /// parameterless GetDatabases overload instead, because C# prefers the non-params form.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetDatabases(params string[] properties);

        void RenameDb(string oldName, string newName);
        void DeleteDb(string dbname);
        XElement GetVersionInfo();
        string GetShortVersionInfo();

        bool CheckConnection(out string errorMessage);

        /// <summary>
        /// The callback receives a tuple that marks errors apart from plain messages; the timeout
        /// is optional.
        /// </summary>
        void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken,
            EventHandler<(bool isError, string message)> onReciveMessage = null, TimeSpan? timeout = null);
        /// <summary>
        /// The query overloads return one, two or three typed values for each result item, the
        /// wider ones as tuples.
        /// </summary>
        IEnumerable<T> ExecuteQuery<T>(string script, Dictionary<string, object> preDefinedVariables);
        IEnumerable<(T value1, T1 value2)> ExecuteQuery<T,T1>(string script, Dictionary<string, object> preDefinedVariables);
        IEnumerable<(T value1, T1 value2, T2 value3)> ExecuteQuery<T,T1,T2>(string script, Dictionary<string, object> preDefinedVariables);

        DatabaseBackupMediaInfo BackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken);

        void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, IRestoreOptions restoreOptions, CancellationToken cancellationToken);
        void RestoreDatabase(string targetDatabaseName, IEnumerable<IRestorePointInfo> backups, IRestoreOptions restoreOptions, CancellationToken cancellationToken);

        void DeleteBackupFile(DatabaseBackupMediaInfo backupInfo);
        /// <summary>
        /// Success comes back as a bool, and the media found comes back through the out parameter.
        /// </summary>
        bool GetBackupMedia(RequestBackupMediaInfo request, XmlDocument detailedInfo, out DatabaseBackupMediaInfo backupInfo, TimeSpan? timeout = null);

        /// <summary>
        /// Findings come back through out parameters as separate warning and error arrays, not as a
        /// return value.
        /// </summary>
        void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken);
        (string version, string executionPath) GetBackupToolsInfo();

        string GetServerTypeName();
        bool TestConnection(out Exception exception);

        string BinLogObjectName { get; }
    }
}
