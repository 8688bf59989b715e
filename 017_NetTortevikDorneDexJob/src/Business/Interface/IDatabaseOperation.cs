/*
 * Declares the contract for a database engine backend: listing user and system databases,
 * reporting versions, checking connectivity, running scripts, and backing up, restoring,
 * verifying, locating and deleting backup files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Log.Backup;
using ObjectType = Net.Tortevik.DorneDex.Log.Backup.ObjectType;

namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
  public interface IDatabaseOperation
  {
    IDatabaseConnectionInfo DatabaseConnectionInfo { get; }

    string[] GetSystemDatabases();
    string[] GetDatabases();
    XElement GetVersionInfo();
    string GetShortVersionInfo();

    /// <summary>
    /// The result comes back as a bool, with error text passed out through errorMessage.
    /// </summary>
    bool CheckConnection(out string errorMessage);

    /// <summary>
    /// Script output goes to the optional callback, each message tagged with whether it is an
    /// error.
    /// </summary>
    void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, System.Threading.CancellationToken cancellationToken, EventHandler<(bool isError, string message)> onReciveMessage = null);

    DatabaseBackupMediaInfo BackupDatabase(string databaseName, string outFileName, ObjectType objectType, IDatabaseBackupOptions backupOptions, System.Threading.CancellationToken cancellationToken);
    /// <summary>
    /// restorePoint maps each backup file to its ObjectType, so one restore can combine several
    /// files.
    /// </summary>
    void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, bool disconnectAllApp, System.Threading.CancellationToken cancellationToken);
    void DeleteBackupFile(DatabaseBackupMediaInfo backupInfo);
    /// <summary>
    /// Returns whether media was found, with its details in backupInfo.
    /// </summary>
    bool GetBackupMedia(string path, string databaseName, XmlDocument detailedInfo, out DatabaseBackupMediaInfo backupInfo);
    void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, System.Threading.CancellationToken cancellationToken);

    (string toolsName, string toolsVersion) GetBackupToolsInfo();
  }
}
