/*
 * Runs administrative work against Microsoft SQL Server for the job: it lists databases, drops,
 * renames and restores them, switches them between read-only and read-write, and reads version
 * information. Most operations build a T-SQL string and send it through ExecuteScript.
 * ExecuteScript splits the text into batches on GO lines and runs each batch on one shared
 * connection. Branches on DatabaseConnectionInfo.ServerType choose between plain T-SQL for a local
 * server and the msdb/rdsadmin stored procedures for Amazon RDS. Restores are mapped to
 * BackupPoint arrays and handed to SqlServerHelper. Snapshot creation is left to subclasses
 * through DoCreateSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Common;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Tools;
using NLog;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.SqlServerMeta;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    /// <summary>
    /// Holds no state of its own beyond the connection info passed to the base constructor, so
    /// every call opens and disposes its own SqlConnection.
    /// </summary>
    public abstract class BaseMsSqlDatabaseOperations : BaseDatabaseOperations
    {
        public abstract override void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken);

        public override string[] GetSystemDatabases()
        {
            // The list depends only on the server type, so this call needs no open connection.
            return SqlEnvironment.GetSystemDatabases(this.DatabaseConnectionInfo.ServerType).ToArray();
        }

        public override string[] GetDatabases()
        {
            // GetDatabases yields key/value pairs, and only the keys (the database names) are
            // returned.
            return SqlEnvironment
                   .GetDatabases(this.DatabaseConnectionInfo)
                   .Select(x => x.Key)
                   .ToArray();
        }

        public override void DeleteDb(string dbName)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(this.DeleteDb), dbName);

            // Each closing bracket in the name is doubled before it is formatted in, so a name
            // such as a]b becomes [a]]b] and stays a single bracketed identifier.
            string sqlScriptFormat;
            switch (this.DatabaseConnectionInfo.ServerType)
            {
                case ServerType.LocalSqlServer:
                    // SINGLE_USER WITH ROLLBACK IMMEDIATE cuts off other sessions and rolls back
                    // their work, so that DROP DATABASE does not fail because the database is in
                    // use.
                    sqlScriptFormat = "ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE [{0}]";
                    break;
                case ServerType.AmazonRdsSqlServer:
                    sqlScriptFormat = "EXEC [msdb].[dbo].[rds_drop_database] @db_name = [{0}]";
                    break;
                default:
                    // Server types other than the two handled above cannot be dropped, and the
                    // method stops here before running any SQL.
                    throw new InvalidOperationException("Can't delete \"" + dbName + "\"." + $" Server type is not supported: \"{this.DatabaseConnectionInfo.ServerType}\". Class: {typeof(BaseMsSqlDatabaseOperations)}.");
            }

            // Runs without a cancellation token, so once the drop starts it cannot be cancelled.
            this.ExecuteScript(string.Format(sqlScriptFormat, dbName?.Replace("]", "]]")), null, CancellationToken.None);

            Log.Debug($"{nameof(this.DeleteDb)}. Return.");
        }

        public override void RenameDb(string oldName, string newName)
        {
            Log.Debug("{0}. Begin. OldName: \"{1}\"; NewName: \"{2}\".", nameof(this.RenameDb), oldName, newName);
            string sql;
            string oldValue;
            string newValue;
            // The RDS procedure takes the names as string literals, so single quotes are doubled;
            // the local ALTER DATABASE form takes bracketed identifiers, so closing brackets are
            // doubled instead.
            if (this.DatabaseConnectionInfo.ServerType == ServerType.AmazonRdsSqlServer)
            {
                sql = " EXEC [rdsadmin].[dbo].[rds_modify_db_name] @old_db_name = '{0}', @new_db_name = '{1}'";
                oldValue = oldName?.Replace("'", "''");
                newValue = newName?.Replace("'", "''");
            }
            else
            {
                sql = "ALTER DATABASE [{0}] MODIFY NAME=[{1}]";
                oldValue = oldName?.Replace("]", "]]");
                newValue = newName?.Replace("]", "]]");
            }

            this.ExecuteScript(string.Format(sql, oldValue, newValue), null, CancellationToken.None);
            Log.Debug("{0}. Return.", nameof(this.RenameDb));
        }

        public override XElement GetVersionInfo()
        {
            // Connects to the configured default database, unlike the script methods, which pass
            // an empty database name.
            using (var connection = SqlServerHelper.CreateSqlConnection(this.DatabaseConnectionInfo, this.DatabaseConnectionInfo.DefaultDatabaseName))
            {
                connection.Open();
                return new XElement("SqlServerVersionInfo", SqlServerHelper.GetSqlServerVersion(connection));
            }
        }

        protected override string DoGetShortVersionInfo()
        {
            using (var connection = SqlServerHelper.CreateSqlConnection(this.DatabaseConnectionInfo, this.DatabaseConnectionInfo.DefaultDatabaseName))
            {
                connection.Open();
                return SqlServerHelper.GetSqlServerVersionString(connection);
            }
        }

        /// <summary>
        /// Reachability is judged by whether listing the databases throws. The result of that call
        /// is discarded.
        /// </summary>
        public override bool CheckConnection(out string errorMessage)
        {
            try
            {
                SqlEnvironment.GetDatabases(this.DatabaseConnectionInfo);
                errorMessage = String.Empty;
                return true;
            }
            catch (Exception e)
            {
                // The error text comes from GetFullMessage on the caught exception, and the
                // exception itself is not rethrown.
                errorMessage = e.GetFullMessage();
                return false;
            }
        }

        /// <summary>
        /// Because this is an iterator, the connection opens only when the caller starts
        /// enumerating. The final log line runs only if enumeration reaches the end, and disposing
        /// the enumerator early closes the reader and connection.
        /// </summary>
        protected override IEnumerable<object[]> ExecuteParametersQuery(string script, Dictionary<string, object> preDefinedVariables, Type[] cols)
        {
            Log.Debug("{0}.Begin. Script: \"{1}\".", nameof(this.ExecuteParametersQuery), script);

            using (var connection = SqlServerHelper.CreateSqlConnection(this.DatabaseConnectionInfo, string.Empty))
            {
                connection.Open();

                using (var cmd = SqlServerHelper.CreateCommand(connection, script))
                {
                    if (preDefinedVariables != null)
                    {
                        foreach (var pair in preDefinedVariables)
                        {
                            // The SQL type of each parameter comes from the runtime type of its
                            // value through GetDbTypeByDotnetType.
                            cmd.Parameters.Add(new SqlParameter(pair.Key, GetDbTypeByDotnetType(pair.Value.GetType())) { Value = pair.Value });
                        }
                    }
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Columns are read by position, so the i-th entry of cols
                                // describes the i-th column of the result. A DBNull value becomes
                                // null in the row.
                                var row = new object[cols.Length];
                                for (var i = 0; i < cols.Length; i++)
                                {
                                    if (reader.IsDBNull(i))
                                    {
                                        row[i] = null;
                                    }
                                    else if (cols[i] == typeof(string))
                                    {
                                        // String columns take the value's ToString(), so a value
                                        // of any SQL type can be read as text.
                                        row[i] = reader.GetValue(i).ToString();
                                    }
                                    else if (cols[i] == typeof(int))
                                    {
                                        row[i] = reader.GetInt32(i);
                                    }
                                    else if (cols[i] == typeof(bool))
                                    {
                                        row[i] = reader.GetBoolean(i);
                                    }
                                    else if (cols[i] == typeof(DateTime))
                                    {
                                        row[i] = reader.GetDateTime(i);
                                    }
                                }

                                yield return row;
                            }
                        }
                    }
                }
            }

            Log.Debug("{0}. Return.", nameof(this.ExecuteParametersQuery));
        }

        public override void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken, EventHandler<(bool isError, string message)> onReciveMessage = null, TimeSpan? timeout = null)
        {
            Log.Debug($"{nameof(this.ExecuteScript)}. Begin. Script:\r\n-\r\n{script}\r\n-\r\nTimeout: \"{timeout}\".");

            int? seconds;
            if (timeout == null)
            {
                seconds = null;
            }
            else
            {
                // A negative timeout is rejected. Any other timeout is rounded up to whole
                // seconds, so 1.2 s becomes 2 and 0.5 s becomes 1.
                if (timeout.Value.TotalSeconds < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(timeout));
                }

                seconds = (int)Math.Ceiling(timeout.Value.TotalSeconds);
            }

            // A line holding only GO (in any case, with surrounding whitespace) separates batches.
            // Split also returns the captured line-break groups, and the \S+ filter drops those
            // along with empty pieces. For example, "SELECT 1\r\nGO\r\nSELECT 2" leaves the
            // batches "SELECT 1" and "SELECT 2".
            var sqlScripts = Regex
                             .Split(script, @"(^|\r|\n)\s*GO(\s*)($|\r|\n)", RegexOptions.IgnoreCase | RegexOptions.Multiline)
                             .Where(p => Regex.Match(p, @"\S+", RegexOptions.Multiline).Success)
                             .ToArray();
            // A script that is empty or whitespace-only opens no connection at all.
            if (sqlScripts.Any())
            {
                using (var connection = SqlServerHelper.CreateSqlConnection(this.DatabaseConnectionInfo, string.Empty))
                {
                    // All batches share this one connection, so session settings made by an
                    // earlier batch stay in effect for later ones.
                    connection.OpenAsync(cancellationToken).GetAwaiter().GetResult();

                    foreach (var sql in sqlScripts)
                    {
                        // Cancellation is checked between batches and is also passed to the open
                        // and execute calls.
                        cancellationToken.ThrowIfCancellationRequested();

                        Log.Trace($"{nameof(this.ExecuteScript)}. Executing script entry: \n\"{sql}\".");
                        using (var cmd = SqlServerHelper.CreateCommand(connection, sql, seconds))
                        {
                            // Each batch gets a new command, so the same parameters are added
                            // again to every batch.
                            if (preDefinedVariables != null)
                            {
                                foreach (var pair in preDefinedVariables)
                                {
                                    cmd.Parameters.Add(new SqlParameter(pair.Key, GetDbTypeByDotnetType(pair.Value.GetType())) { Value = pair.Value });
                                }
                            }

                            cmd.ExecuteNonQueryAsync(cancellationToken).GetAwaiter().GetResult();
                        }
                    }
                }
            }

            Log.Debug($"{nameof(this.ExecuteScript)}. Return.");
        }

        public override void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
        {
             // Each file/type pair becomes a BackupPoint whose backup type is built from the
             // ObjectType value cast to a byte. This overload sets no BackupAt.
             var bps = restorePoint.Select(p=> new BackupPoint() { BackupFile = p.Key, BackupType = new DbSqlBackupType((byte)p.Value, false) }).ToArray();
            SqlServerHelper.RestoreDatabase(this.DatabaseConnectionInfo, dbName, restoreOptions, bps, cancellationToken);
        }

        public override void RestoreDatabase(string targetDatabaseName, IEnumerable<IRestorePointInfo> backups, IRestoreOptions restoreOptions, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. TargetDatabaseName: \"{1}\".", nameof(this.RestoreDatabase), targetDatabaseName);
            // Unlike the dictionary overload, this one carries BackupAt from each restore point
            // into the BackupPoint.
            var bps = backups.Select(p => new BackupPoint() { BackupAt = p.BackupAt ,BackupFile = p.BackupFile, BackupType = new DbSqlBackupType((byte)p.ObjectType, false) }).ToArray();
            SqlServerHelper.RestoreDatabase(this.DatabaseConnectionInfo, targetDatabaseName, restoreOptions, bps, cancellationToken);
            Log.Debug("{0}. Return.", nameof(this.RestoreDatabase));
        }

        public override (string, string) GetBackupToolsInfo()
        {
            return ("", "");
        }

       public void SetReadOnlyMode(string dbName, CancellationToken cancellationToken)
       {
            Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(this.SetReadOnlyMode), dbName);
           // ROLLBACK AFTER 30 lets other sessions run for 30 seconds before their open
           // transactions are rolled back and the mode change goes through.
           this.ExecuteScript($"ALTER DATABASE [{dbName?.Replace("]", "]]")}] SET READ_ONLY WITH ROLLBACK AFTER 30", null, cancellationToken);
            Log.Debug("{0}. Return.", nameof(this.SetReadOnlyMode));
       }

        public void SetReadWriteMode(string dbName, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\".", nameof(this.SetReadWriteMode), dbName);
            // Uses the same 30-second rollback as SetReadOnlyMode.
            this.ExecuteScript($"ALTER DATABASE [{dbName?.Replace("]", "]]")}] SET READ_WRITE WITH ROLLBACK AFTER 30", null, cancellationToken);
            Log.Debug("{0}. Return.", nameof(this.SetReadWriteMode));
        }

        public string CreateSnapshot(string databaseName, string snapshotName, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DatabaseName: \"{1}\"; SnapshotName: \"{2}\".", nameof(this.CreateSnapshot), databaseName, snapshotName);
            // Logging wraps the subclass hook. The snapshot name that is returned is whatever
            // DoCreateSnapshot reports.
            var result = this.DoCreateSnapshot(databaseName, snapshotName, cancellationToken);
            Log.Debug("{0}. Return: \"{1}\".", nameof(this.CreateSnapshot), result);
            return result;
        }

        protected virtual string DoCreateSnapshot(string databaseName, string snapshotName, CancellationToken cancellationToken)
        {
            // Subclasses that support snapshots override this method; without an override,
            // CreateSnapshot throws.
            throw new NotSupportedException($"Not supported for the class: {this.GetType()}");
        }

        /// <summary>
        /// Only string, int and bool can be used as parameters. Strings are sent as NVarChar.
        /// </summary>
        private SqlDbType GetDbTypeByDotnetType(Type type)
        {
            // Types are matched exactly, so values such as long, DateTime or a boxed enum throw
            // InvalidOperationException.
            if (type == typeof(string))
            {
                return SqlDbType.NVarChar;
            }
            else if (type == typeof(int))
            {
                return SqlDbType.Int;
            }
            else if (type == typeof(bool))
            {
                return SqlDbType.Bit;
            }
            throw new InvalidOperationException($"Unsupported type {type}.");
        }

        protected BaseMsSqlDatabaseOperations(IDatabaseConnectionInfo databaseConnectionInfo) : base(databaseConnectionInfo)
        {
        }

        /// <summary>
        /// The logger is fetched from LogManager on every access instead of being cached in a
        /// field.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
