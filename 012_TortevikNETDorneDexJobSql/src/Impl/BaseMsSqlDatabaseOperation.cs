/*
 * Implements the SQL Server side of the shared database operation base class, using the connection
 * details held in DatabaseConnectionInfo. Database listing and the connection check go through
 * SqlEnvironment, while version info, scripts, queries and restores go through SqlServerHelper.
 * Each query or script opens its own connection and binds every predefined variable as a typed
 * SqlParameter chosen by GetDbTypeByDotnetType. Query rows are produced lazily and cast into
 * tuples by the ExecuteQuery overloads. Backup verification is left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Tools;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    public abstract class BaseMsSqlDatabaseOperation : global::Net.Tortevik.DorneDex.Job.Business.Common.BaseDatabaseOperation
    {
        protected BaseMsSqlDatabaseOperation(IDatabaseConnectionInfo databaseConnectionInfo) : base(databaseConnectionInfo)
        {
        }

        public override string[] GetSystemDatabases()
        {
            return SqlEnvironment.GetSystemDatabases().ToArray();
        }

        /// <summary>
        /// Only the Key of each entry that SqlEnvironment returns is kept, in the order it is
        /// enumerated.
        /// </summary>
        public override string[] GetDatabases() => SqlEnvironment.GetDatabases(DatabaseConnectionInfo).Select(x => x.Key).ToArray();


        public override XElement GetVersionInfo()
        {
            // Connects to the configured default database rather than to whatever database the
            // connection info would otherwise select.
            using (var connection = SqlServerHelper.CreateSqlConnection(DatabaseConnectionInfo, DatabaseConnectionInfo.DefaultDatabaseName))
            {
                connection.Open();
                return new XElement("SqlServerVersionInfo", SqlServerHelper.GetSqlServerVersion(connection));
            }
        }

        protected override string DoGetShortVersionInfo()
        {
            using (var connection = SqlServerHelper.CreateSqlConnection(DatabaseConnectionInfo, DatabaseConnectionInfo.DefaultDatabaseName))
            {
                connection.Open();
                return SqlServerHelper.GetSqlServerVersionString(connection);
            }
        }

        /// <summary>
        /// Any database listing that succeeds counts as a working connection. On failure the
        /// exception is turned into errorMessage by GetFullMessage and nothing is thrown to the
        /// caller.
        /// </summary>
        public override bool CheckConnection(out string errorMessage)
        {
            try
            {
                SqlEnvironment.GetDatabases(DatabaseConnectionInfo);
                errorMessage = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.GetFullMessage((byte)128, " > ");
                return false;
            }
        }

        /// <summary>
        /// Tuple positions match result columns by ordinal, so the first type argument reads column
        /// 0. A SQL NULL becomes null, and casting that to a value type such as int throws
        /// NullReferenceException during enumeration.
        /// </summary>
        public IEnumerable<(T, T1, T2)> ExecuteQuery<T, T1, T2>(string script, Dictionary<string, object> preDefinedVariables)
        {
            return ExecuteParametersQuery(script, preDefinedVariables, typeof(T), typeof(T1), typeof(T2)).Select(objects => ((T)objects[0], (T1)objects[1], (T2)objects[2]));
        }
        public IEnumerable<(T, T1)> ExecuteQuery<T, T1>(string script, Dictionary<string, object> preDefinedVariables)
        {
            return ExecuteParametersQuery(script, preDefinedVariables, typeof(T), typeof(T1)).Select(objects => ((T)objects[0], (T1)objects[1]));
        }

        public IEnumerable<T> ExecuteQuery<T>(string script, Dictionary<string, object> preDefinedVariables)
        {
            return ExecuteParametersQuery(script, preDefinedVariables, typeof(T)).Select(objects => (T)objects[0]);
        }

        /// <summary>
        /// This is an iterator, so no connection is opened until the caller starts enumerating. The
        /// connection and reader stay open until enumeration ends or the enumerator is disposed.
        /// The closing debug line is written only if every row is read.
        /// </summary>
        private IEnumerable<object[]> ExecuteParametersQuery(string script, Dictionary<string, object> preDefinedVariables, params Type[] cols)
        {
            var log = Log;
            log.Debug("{0}. Script: \"{1}\"", nameof(ExecuteParametersQuery), script);

            using (var connection = SqlServerHelper.CreateSqlConnection(DatabaseConnectionInfo))
            {
                connection.Open();

                using (var command = SqlServerHelper.CreateCommand(connection, script))
                {
                    foreach (var pair in preDefinedVariables)
                    {
                        // Each dictionary value's runtime type picks the SqlDbType. A null value
                        // throws on GetType, and a type other than string, int or bool throws
                        // InvalidOperationException before the command runs.
                        command.Parameters.Add(new SqlParameter(pair.Key, GetDbTypeByDotnetType(pair.Value.GetType())) { Value = pair.Value });
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A fresh array is made for each row, so rows the caller has already
                            // received are never overwritten by later reads.
                            var objs = new object[cols.Length];

                            // Only the first cols.Length columns are read. A requested type other
                            // than string, int or bool leaves its slot null. For example, with
                            // cols (string, int) and the row ('a', NULL), the result is ["a",
                            // null].
                            for (var i = 0; i < cols.Length; i++)
                            {
                                if (reader.IsDBNull(i))
                                {
                                    objs[i] = null;
                                }
                                else if (cols[i] == typeof(string))
                                {
                                    objs[i] = reader.GetString(i);
                                }
                                else if (cols[i] == typeof(int))
                                {
                                    objs[i] = reader.GetInt32(i);
                                }
                                else if (cols[i] == typeof(bool))
                                {
                                    objs[i] = reader.GetBoolean(i);
                                }
                            }

                            yield return objs;
                        }
                    }
                }
            }

            log.Debug("{0}. Return", nameof(ExecuteParametersQuery));
        }

        public override void ExecuteScript(string script, Dictionary<string, object> preDefinedVariables, CancellationToken cancellationToken, EventHandler<(bool isError, string message)> onReciveMessage = null)
        {
            var log = Log;
            log.Debug("{0}. Script: \"{1}\"", nameof(ExecuteScript), script);

            using (var connection = SqlServerHelper.CreateSqlConnection(DatabaseConnectionInfo))
            {
                connection.Open();

                using (var command = SqlServerHelper.CreateCommand(connection, script))
                {
                    foreach (var pair in preDefinedVariables)
                    {
                        command.Parameters.Add(new SqlParameter(pair.Key, GetDbTypeByDotnetType(pair.Value.GetType())) { Value = pair.Value });
                    }

                    // The affected row count is discarded, and any result sets the script produces
                    // are not read.
                    command.ExecuteNonQuery();
                }
            }

            log.Debug("{0}. Return", nameof(ExecuteScript));
        }

        public override void RestoreDatabase(string dbName, Dictionary<FileInfo, ObjectType> restorePoint, bool disconnectAllApp, CancellationToken cancellationToken)
        {
            // The disconnectAllApp flag is passed on to the helper. Each
            // backup file's ObjectType is narrowed to a byte to build the backup type, so its
            // value must fit in 0 to 255.
            SqlServerHelper.RestoreDatabase(DatabaseConnectionInfo, dbName, disconnectAllApp, restorePoint.Select(types => new BackupPoint(){BackupFile = types.Key, BackupType = new DbSqlBackupType((byte)types.Value)}).ToArray(), cancellationToken);
        }

        /// <summary>
        /// Returns a pair of empty strings.
        /// </summary>
        public override (string, string) GetBackupToolsInfo()
        {
            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Covers exactly the three types that ExecuteParametersQuery can read back, so a parameter
        /// type and a result column type map the same way.
        /// </summary>
        private SqlDbType GetDbTypeByDotnetType(Type type)
        {
            if (type == typeof(string))
            {
                // Strings go as NVarChar, so characters outside the server
                // code page survive.
                return SqlDbType.NVarChar;
            }

            if (type == typeof(int))
            {
                return SqlDbType.Int;
            }

            if (type == typeof(bool))
            {
                return SqlDbType.Bit;
            }

            throw new InvalidOperationException($"Unsupported type {type}.");
        }

        /// <summary>
        /// Resolves the logger on every access, so each method copies it into a local once rather
        /// than looking it up again.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public abstract override void VerifyBackupFile(string pathToBackup, out string[] warningList, out string[] errorList, IDatabaseBackupOptions databaseBackupOptions, CancellationToken cancellationToken);
    }
}
