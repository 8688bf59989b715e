/*
 * Provides a base for database engine operations: derived classes supply listing, version, script,
 * backup, restore and verify logic, while this class keeps the connection info and implements
 * short-version lookup, backup-file lookup and deletion. Each of these three public methods
 * delegates to a protected Do counterpart, so derived classes change behavior by overriding the Do
 * method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Destination.Defs;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Tools.Task;
using NLog;
using ObjectType = Net.Tortevik.DorneDex.Log.Backup.ObjectType;

namespace Net.Tortevik.DorneDex.Job.Business.Common
{
  public abstract class BaseDatabaseOperation : IDatabaseOperation
  {
    /// <summary>
    /// Expression-bodied, so LogManager.GetCurrentClassLogger is called on every access rather than
    /// cached.
    /// </summary>
    private static Logger Log => LogManager.GetCurrentClassLogger();

    protected BaseDatabaseOperation(IDatabaseConnectionInfo databaseConnectionInfo)
    {
      // A null argument fails construction at once, so other members read DatabaseConnectionInfo
      // without null checks.
      DatabaseConnectionInfo = databaseConnectionInfo ?? throw new ArgumentNullException(nameof(databaseConnectionInfo));
    }

    public IDatabaseConnectionInfo DatabaseConnectionInfo { get; }

    public abstract string[] GetSystemDatabases();
    public abstract string[] GetDatabases();
    public abstract XElement GetVersionInfo();
    protected abstract string DoGetShortVersionInfo();

    /// <summary>
    /// Any exception from the derived lookup is logged and replaced by the fixed text "Unknown", so
    /// this call does not throw because of it.
    /// </summary>
    public string GetShortVersionInfo()
    {
      try
      {
        return DoGetShortVersionInfo();
      }
      catch (Exception e)
      {
        Log.Error(e, "GetShortVersionInfo");
        return "Unknown";
      }
    }

    public abstract bool CheckConnection(out string errorMessage);
    public abstract void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, System.Threading.CancellationToken cancellationToken, EventHandler<(bool isError, string message)> onReciveMessage = null);
    public abstract DatabaseBackupMediaInfo BackupDatabase(string databaseName, string outFileName, ObjectType objectType, IDatabaseBackupOptions backupOptions, System.Threading.CancellationToken cancellationToken);
    public abstract void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, bool disconnectAllApp, System.Threading.CancellationToken cancellationToken);

    public bool GetBackupMedia(string path, string databaseName, XmlDocument detailedInfo, out DatabaseBackupMediaInfo backupInfo)
    {
      return DoGetBackupMedia(path, databaseName, detailedInfo, out backupInfo);
    }

    protected virtual bool DoGetBackupMedia(string path, string databaseName, XmlDocument detailedInfo, out DatabaseBackupMediaInfo backupInfo)
    {
      // The existence check runs inside TaskTools.TryWithSystemImpersonalization; the second
      // argument is a predicate over the result that is true when the file was not found.
      var exists = TaskTools.TryWithSystemImpersonalization(
        () => File.Exists(path),
        x => !x);

      // Only a found file yields media info, built from the connection's server type, the name,
      // path and detailed XML; otherwise the out value is null and false is returned.
      backupInfo = exists ? new SqlDatabaseBackupMediaInfo(new DbSqlServerType(DatabaseConnectionInfo.ServerType), databaseName, path, false, detailedInfo, null, null) : null;

      return exists;
    }

    public void DeleteBackupFile(DatabaseBackupMediaInfo backupInfo)
    {
      DoDeleteBackupFile(backupInfo);
    }

    protected virtual void DoDeleteBackupFile(DatabaseBackupMediaInfo backupInfo)
    {
      // backupInfo must be non-null because its BackupPath is read; UnauthorizedAccessException is
      // handed to the helper as the exception type.
      TaskTools.TryWithSystemImpersonalization(() => File.Delete(backupInfo.BackupPath), typeof(UnauthorizedAccessException));
    }

    public abstract void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, System.Threading.CancellationToken cancellationToken);
    public abstract (string toolsName, string toolsVersion) GetBackupToolsInfo();
  }
}
