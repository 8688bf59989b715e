/*
 * Wraps SQL Server access for one stored connection description: it lists databases, reads the
 * server version, probes connectivity, runs scripts and restores databases. Each call that reaches
 * the server opens and disposes its own SqlConnection, so no connection outlives a call. The only
 * state shared between calls is the connection info given to the constructor. Subclasses must
 * supply backup file verification and may override the system database list and the restore.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Tools;
using Tortevik.NET.DorneDex.Job.Sql.Business;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    public abstract class BaseDatabaseOperation : IDatabaseOperation
    {
        /// <summary>
        /// Set once by the constructor and used by every call that reaches the server.
        /// </summary>
        private readonly IDatabaseConnectionInfo _databaseConnectionInfo;

        protected BaseDatabaseOperation(IDatabaseConnectionInfo databaseConnectionInfo)
        {
            _databaseConnectionInfo = databaseConnectionInfo;
        }

        public virtual string[] GetSystemDatabases()
        {
            return SqlEnvironment.GetSystemDatabases().ToArray();
        }

        public string[] GetDatabases()
        {
            // Each database name is the Key of an entry returned by SqlEnvironment; both null
            // arguments are passed through unchanged.
            return SqlEnvironment.GetDatabases(_databaseConnectionInfo, null, null).Select(x => x.Key).ToArray();
        }

        public XElement GetVersionInfo()
        {
            // Both version methods connect to DefaultDatabaseName from the connection info rather
            // than to a caller-chosen database.
            using (SqlConnection sqlConnection = SqlServerHelper.CreateSqlConnection(_databaseConnectionInfo, _databaseConnectionInfo.DefaultDatabaseName, true))
            {
                sqlConnection.Open();

                // The helper's version result is wrapped in a SqlServerVersionInfo element, so
                // callers get XML instead of the plain string GetShortVersionInfo returns.
                return new XElement("SqlServerVersionInfo", SqlServerHelper.GetSqlServerVersion(sqlConnection));
            }
        }

        public string GetShortVersionInfo()
        {
            string versionInfo;
            using (SqlConnection sqlConnection = SqlServerHelper.CreateSqlConnection(_databaseConnectionInfo, _databaseConnectionInfo.DefaultDatabaseName, true))
            {
                sqlConnection.Open();

                versionInfo = SqlServerHelper.GetSqlServerVersionString(sqlConnection);
            }

            return versionInfo;
        }

        public bool CheckConnection(out string errorMessage)
        {
            try
            {
                // Listing databases serves as the connectivity probe: its result is discarded and
                // only whether it throws matters.
                SqlEnvironment.GetDatabases(_databaseConnectionInfo, null, null);
                errorMessage = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                // Any exception, whatever its type, is turned into a false result with a formatted
                // message instead of propagating to the caller.
                errorMessage = e.GetFullMessage((byte)128, " > ");
                return false;
            }
        }

        public void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken)
        {
            if (preDefinedVariables.Count != 0)
                throw new NotFiniteNumberException("Not implement handling preDefinedVariables.");

            // The script's connection passes an empty database name, unlike the
            // DefaultDatabaseName used by the version methods.
            using (SqlConnection sqlConnection = SqlServerHelper.CreateSqlConnection(_databaseConnectionInfo, string.Empty, true))
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = SqlServerHelper.CreateCommand(sqlConnection, script, 43200))
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        public DatabaseBackupMediaInfo BackupDatabase(string databaseName, string outFileName, ObjectType objectType, IDatabaseBackupOptions backupOptions, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public virtual void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, bool disconnectAllApp, CancellationToken cancellationToken)
        {
            
            // Each dictionary entry becomes one BackupPoint whose file is the key and whose backup
            // type is built from the ObjectType value cast to byte, with false as the second
            // argument. The array follows the dictionary's enumeration order.
            SqlServerHelper.RestoreDatabase(_databaseConnectionInfo, dbName, disconnectAllApp,
                restorePoint.Select(types => new BackupPoint
                {
                    BackupFile = types.Key,
                    BackupType = new DbSqlBackupType((byte)types.Value, false)
                }).ToArray(), cancellationToken);
        }

        /// <summary>
        /// Subclasses decide how a backup file is checked and report their findings through the
        /// warning and error arrays.
        /// </summary>
        public abstract void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken);

        public (string toolsName, string toolsVersion) GetBackupToolsInfo()
        {
            return (string.Empty, string.Empty);
        }
    }
}
