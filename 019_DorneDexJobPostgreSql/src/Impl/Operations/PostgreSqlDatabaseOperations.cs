/*
 * Provides backup, restore and administration for one PostgreSQL server, and sends each query
 * through a new PostgreSqlCliConnection that is disposed after the call. A backup writes a dump
 * file through PgDumpHelper, looks up its media info through the base class, and deletes the file
 * if any step fails. A restore accepts exactly one backup file, drops and recreates the target
 * database, then restores it by plain or archive format. CurrentDatabase starts at the
 * connection's default database and is the target of the base-class ExecuteScript override.
 * Renaming, deleting, verifying and parameter queries throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NLog;
using Net.Tortevik.DorneDex.Job;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using DorneDex.Job.PostgreSql.Business;
using DorneDex.Job.PostgreSql.Business.Def;
using DorneDex.Job.PostgreSql.Helper;
using DorneDex.Job.PostgreSql.Helper.CliArgs;
using DorneDex.Job.PostgreSql.Impl.Connection;
using DorneDex.Job.PostgreSql.Impl.Helpers;

namespace DorneDex.Job.PostgreSql.Impl.Operations
{
    public class PostgreSqlDatabaseOperations : BaseDatabaseOperations
    {
        private const string SelectVersionCommandText = "SELECT version();";

        public PostgreSqlDatabaseOperations(PostgreSqlConnectionInfo postgreConnection) :
            base(postgreConnection)
        {
            CurrentDatabase = postgreConnection.DefaultDatabaseName;

            // For the File password mode, PgpassConfHelper is called once here, before any
            // connection is opened.
            if (PostgreConnection.PasswordSetterType == PasswordSetterType.File)
            {
                PgpassConfHelper.SetPgpassConfPassword(postgreConnection);
            }
        }

        #region Database Properties

        public string CurrentDatabase { get; set; }

        public PostgreSqlConnectionInfo PostgreConnection => DatabaseConnectionInfo as PostgreSqlConnectionInfo;

        #endregion

        public override string[] GetSystemDatabases()
        {
            // A fixed list: GetDatabases excludes template databases, so only "postgres" from this
            // list can appear there.
            return new[] { "postgres", "template1", "template0" };
        }

        public override string[] GetDatabases()
        {
            Log.Debug("{0}. Begin.", nameof(GetDatabases));

            string[] res;

            try
            {
                using (PostgreSqlCliConnection connection = new PostgreSqlCliConnection(PostgreConnection))
                {
                    res = connection.ExecuteQuery<string>("select datname from pg_database where datistemplate = false", CancellationToken.None).Select(tuple => tuple.Item1).ToArray();
                }
            }
            catch (Net.Tortevik.DorneDex.Job.CliConnection.Exceptions.CliConnectionEmptyResponseError e)
            {
                // The error text can contain the password, so every occurrence is replaced with
                // "***" before it is logged or rethrown; an empty password is skipped because
                // Replace rejects an empty search string.
                string message = string.IsNullOrEmpty(PostgreConnection.Password) ? e.Message : e.Message.Replace(PostgreConnection.Password, "***");
                Log.Error("{0}. {1}", nameof(GetDatabases), message);
                throw new InvalidOperationException(message);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetDatabases), res);
            return res;
        }

        public Version GetVersion()
        {
            Log.Debug("{0}. Begin.", nameof(GetVersion));

            Version res;

            try
            {
                using (var connection = new PostgreSqlCliConnection(PostgreConnection))
                {
                    // The numeric server_version_num setting is converted by
                    // VersionHelper.CalcPgVersion. Any failure, including an empty result, is
                    // logged and yields null rather than an exception.
                    string data = connection.ExecuteQuery<string>("SELECT current_setting('server_version_num');", CancellationToken.None).FirstOrDefault().Item1;
                    res = VersionHelper.CalcPgVersion(data);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetVersion));
                res = null;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetVersion), res);
            return res;
        }

        public override XElement GetVersionInfo()
        {
            Log.Debug("{0}. Begin.", nameof(GetVersionInfo));

            // The element is named SqlServerVersionInfo and holds the full text returned by SELECT
            // version().
            var xeVersion = new XElement("SqlServerVersionInfo", GetVersionString());

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetVersionInfo), xeVersion);

            return xeVersion;
        }

        private string GetVersionString()
        {
            string versionString;
            using (var connection = new PostgreSqlCliConnection(PostgreConnection))
            {
                versionString = connection.ExecuteQuery<string>(SelectVersionCommandText, CancellationToken.None).First().Item1;
            }

            return versionString;
        }

        protected override string DoGetShortVersionInfo()
        {
            return GetVersionString();
        }

        public override bool CheckConnection(out string errorMessage)
        {
            bool isConnected;
            using (var connection = new PostgreSqlCliConnection(PostgreConnection))
            {
                // Any returned row counts as connected; exceptions from the connection are not
                // caught here and reach the caller.
                isConnected = connection.ExecuteQuery<string>(SelectVersionCommandText, CancellationToken.None).Any();
                errorMessage = isConnected ? String.Empty : "The \"SELECT version();\" command returns an empty result.";
            }

            return isConnected;
        }

        /// <summary>
        /// Returns false without running anything when the name is already listed, and true after
        /// issuing CREATE DATABASE.
        /// </summary>
        public bool CreateDatabase(string dbname, bool checkExistance, CancellationToken cancellationToken)
        {
            bool result;
            if (GetDatabases().Contains(dbname) == false)
            {
                result = true;
                using (var connection = new PostgreSqlCliConnection(PostgreConnection))
                {
                    // The name is double-quoted as an identifier, with each embedded quote
                    // doubled, and every quote written as \" in the query text. For example, my"db
                    // becomes \"my\"\"db\".
                    connection.ExecuteQueryUnformatted("CREATE DATABASE \\\"" + dbname.Replace("\"", "\\\"\\\"") + "\\\";", CancellationToken.None);
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        public void DropDatabase(string dbName, bool ifExists, bool revokeConnections, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\"; IfExists: \"{2}\"; RevokeConnections: \"{3}\".", nameof(DropDatabase), dbName, ifExists, revokeConnections);

            string script;
            if (revokeConnections)
            {
                // The revoke query comes from a factory chosen by the server version, so
                // GetVersion opens one extra connection first; the query runs against
                // CurrentDatabase.
                script = PostgreSqlCommandLineFactory.GetInstance(GetVersion()).GetRevokeConnectionQuery(dbName);
                ExecuteScript(script, null, CancellationToken.None);
            }

            // With ifExists the text reads drop database if exists \"name\"; and the name is
            // quoted the same way as in CreateDatabase.
            script = "drop database " + (ifExists ? "if exists" : string.Empty) + " \\\"" + dbName.Replace("\"", "\\\"\\\"") + "\\\";";
            ExecuteScript(script, null, CancellationToken.None);

            Log.Debug("{0}. Return.", nameof(DropDatabase));
        }

        public void ExecuteScript(string dbName, string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken, EventHandler<(bool, string)> onReciveMessage = null)
        {
            // Opens the connection on the given database rather than CurrentDatabase. The tool's
            // message is passed to the handler once, after the script finishes, with the flag
            // false.
            using (var connection = new PostgreSqlCliConnection(PostgreConnection, dbName))
            {
                var message = connection.ExecuteQueryUnformatted(script, cancellationToken);
                onReciveMessage?.Invoke(this, (false, message));
            }
        }

        public override void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken, EventHandler<(bool, string)> onReciveMessage = null, TimeSpan? timeout = null)
        {
            ExecuteScript(CurrentDatabase, script, preDefinedVariables, cancellationToken);
        }

        protected override DatabaseBackupMediaInfo DoBackupDatabase(IJobInfo jobInfo, string databaseName, string outFileName, ObjectType objectType, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DatabaseName: \"{1}\"; outFileName: \"{2}\"; ObjectType: \"{3}\"; JobInfo: \"{4}\".", nameof(DoBackupDatabase), databaseName, outFileName, objectType, jobInfo);

            DatabaseBackupMediaInfo backup;

            try
            {
                // GetVersion opens its own connection, so the server version is only queried when
                // trace logging is on.
                if (Log.IsTraceEnabled)
                {
                    Log.Debug("{0}. Version: \"{1}\".", nameof(DoBackupDatabase), GetVersion());
                }

                // The shared options object is modified, so its File keeps pointing at the last
                // output file.
                // A local server's job (LocalPostgreSqlBackupOptions) dumps with the defaults and its custom arguments.
                var options = jobInfo.DatabaseBackupInfo.BackupOptions as PostgreSqlBackupOptions
                              ?? new PostgreSqlBackupOptions { CustomArguments = (jobInfo.DatabaseBackupInfo.BackupOptions as Local.LocalPostgreSqlBackupOptions)?.CustomArguments };
                // Sets the dump's output path on the options object before it is passed to
                // PgDumpHelper.Dump.
                options.File = outFileName;
                using (new PostgreSqlCliConnection(PostgreConnection))
                {
                    // The pg_dump version passed here may be null if it could not be read.
                    PgDumpHelper.Dump(PostgreConnection, databaseName, options, PgToolsHelper.GetPgDumpVersion(PostgreConnection), cancellationToken);
                }

                var mediaInfo = new RequestBackupMediaInfo
                {
                    Path = outFileName,
                    DatabaseName = databaseName,
                };
                // The base-class lookup must find media info for the written file; otherwise the
                // backup counts as failed and goes to the cleanup below.
                if (!GetBackupMedia(mediaInfo, null, out backup))
                {
                    throw new InvalidOperationException("Backup media not found: \"" + outFileName + "\".");
                }
            }
            catch
            {
                // Removes a partial or unusable dump file. A failed delete is only logged, so it
                // never replaces the original exception, which "throw;" rethrows with its stack
                // trace.
                try
                {
                    if (File.Exists(outFileName))
                    {
                        Log.Debug("{0}. Delete the backup file. File: \"{1}\".", nameof(DoBackupDatabase), outFileName);
                        File.Delete(outFileName);
                    }
                    else
                    {
                        Log.Debug("{0}. Backup file does not exist. File: \"{1}\".", nameof(DoBackupDatabase), outFileName);
                    }
                }
                catch (Exception e)
                {
                    Log.Warn(e, "{0}. Can't delete backup file. File: \"{1}\".", nameof(DoBackupDatabase), outFileName);
                }
                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(DoBackupDatabase), backup);
            return backup;
        }

        #region IDatabaseOperations

        public override void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
        {
            // The dictionary has no backup times, so each entry is stamped with the current UTC
            // time. The projection is lazy, so each enumeration below builds new RestorePointInfo
            // objects.
            var list = restorePoint.Keys.Select(p => new RestorePointInfo
            {
                BackupFile = p,
                BackupAt = DateTime.UtcNow,
                ObjectType = restorePoint[p]
            });
            RestoreDatabase(dbName, list, restoreOptions, cancellationToken);
        }

        public override void RestoreDatabase(string targetDatabaseName, IEnumerable<IRestorePointInfo> backups, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. TargetDatabaseName: \"{1}\".", nameof(RestoreDatabase), targetDatabaseName);

            // Exactly one backup is accepted: none throws InvalidOperationException, and more than
            // one throws NotImplementedException.
            if (backups.Count() == 0)
                throw new InvalidOperationException("Backups not specified.");
            if (backups.Count() > 1)
                throw new NotImplementedException("Restoring from multiple backups is not supported.");

            FileInfo backup = backups.Select(p => p.BackupFile).First();
            // The format is read before RecreateDatabase, so an exception here leaves an existing
            // target database untouched.
            PgDumpFileFormat backupDumpFormat = PgDumpHelper.GetBackupDumpFormat(backup);

            // Drops the target with its connections revoked, then creates it empty, so the restore
            // always starts from a fresh database.
            RecreateDatabase(targetDatabaseName, true, cancellationToken);

            using (PostgreSqlCliConnection connection = new PostgreSqlCliConnection(PostgreConnection))
            {
                switch (backupDumpFormat)
                {
                    // Plain-format dumps go through RestorePlain; every other detected format goes
                    // through Restore.
                    case PgDumpFileFormat.Plain:
                        connection.RestorePlain(targetDatabaseName, backup.FullName, cancellationToken);
                        break;

                    default:
                        connection.Restore(targetDatabaseName, backup.FullName, cancellationToken);
                        break;
                }
            }
            
            Log.Debug("{0}. Return.", nameof(RestoreDatabase));
        }

        public override void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions backupOptions, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("Not supported.");
        }

        #endregion

        #region Backup Utils
        
        public override (string, string) GetBackupToolsInfo()
        {
            return PgToolsHelper.GetBackupToolsInfo(PostgreConnection);
        }

        #endregion
        
        #region Restore Utils

        private void RecreateDatabase(string dbName, bool disconnectAllApps, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\"; DisconnectAllApps: \"{2}\".", nameof(RecreateDatabase), dbName, disconnectAllApps);

            // DropDatabase is called only when the name is listed, with ifExists also set.
            // CreateDatabase then lists the databases again and creates the target only if it is
            // now absent.
            if (GetDatabases().Contains(dbName))
            {
                Log.Debug("{0}. Drop the database.", nameof(RecreateDatabase));
                DropDatabase(dbName, true, disconnectAllApps, cancellationToken);
            }
            else
            {
                Log.Debug("{0}. Database does not exist. DbName: \"{1}\".", nameof(RecreateDatabase), dbName);
            }

            Log.Debug("{0}. Create database. DbName: \"{1}\".", nameof(RecreateDatabase), dbName);
            CreateDatabase(dbName, true, cancellationToken);

            Log.Debug("{0}. Return.", nameof(RecreateDatabase));
        }

        #endregion

        #region Not Implemented Methods

        public override void RenameDb(string oldName, string newName)
        {
            throw new NotImplementedException();
        }

        public override void DeleteDb(string dbname)
        {
            throw new NotImplementedException();
        }

        protected override void DoTestConnection()
        {
            // A test connection means being able to list databases; any exception from
            // GetDatabases propagates as the failure.
            GetDatabases();
        }

        protected override IEnumerable<object[]> ExecuteParametersQuery(string script, Dictionary<string, object> preDefinedVariables, Type[] cols)
        {
            throw new NotImplementedException();
        }
        #endregion

        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
