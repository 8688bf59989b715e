/*
 * Gives each row in the JobCredentials, Destination and Job tables whose Oid is null or empty a
 * new GUID string. It does this over one connection, and within one transaction when
 * UseTransaction returns a handler. That transaction is committed only after all three tables are
 * done. For each table the ids are first read fully into an array. A single parameterized update
 * command is then reused for every id by changing its parameter values. Failures are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Data.SQLite;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    public static class ContextDatabaseUpdater
    {
        /// <summary>
        /// Each read of this property asks LogManager for the logger again, so the method fetches
        /// it once into a local.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public static void UpdateContextDatabaseProcessVersion34(ContextHandler handler)
        {
            var log = Log;
            var methodName = "UpdateContextDatabaseProcessVersion34";

            log.Debug("{0}. Begin.", methodName);
            try
            {
                using (var databaseHandler = new ContextDatabaseHandler(handler))
                using (var connection = databaseHandler.CreateDbConnection())
                using (var transaction = databaseHandler.UseTransaction(connection, null))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "select [JobCredentialsId] from [JobCredentials] where [Oid] is null or [Oid] = ''";
                        // The ids are fully read and the reader closed before any update runs on
                        // the same connection. With no matching rows the array is empty and
                        // SetOids executes nothing.
                        var ids = ExecuteAndEnumerateIds(command, "JobCredentialsId");
                        using (var commandSetOid = connection.CreateCommand())
                        {
                            commandSetOid.CommandText = "update [JobCredentials] set [Oid] = @Oid where [JobCredentialsId] = @JobCredentialsId";
                            // The parameters are created once and kept in variables, so SetOids
                            // can change their values for each row without rebuilding the command.
                            var parameterJobCredentialsId = AddParameter(commandSetOid, new SQLiteParameter("@JobCredentialsId", DbType.Int64));
                            var parameterOid = AddParameter(commandSetOid, new SQLiteParameter("@Oid", DbType.String));
                            SetOids(commandSetOid, parameterJobCredentialsId, parameterOid, ids);
                        }
                    }
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "select [DestinationId] from [Destination] where [Oid] is null or [Oid] = ''";
                        var ids = ExecuteAndEnumerateIds(command, "DestinationId");
                        using (var commandSetOid = connection.CreateCommand())
                        {
                            commandSetOid.CommandText = "update [Destination] set [Oid] = @Oid where [DestinationId] = @DestinationId";
                            var parameterDestinationId = AddParameter(commandSetOid, new SQLiteParameter("@DestinationId", DbType.Int64));
                            var parameterOid = AddParameter(commandSetOid, new SQLiteParameter("@Oid", DbType.String));
                            SetOids(commandSetOid, parameterDestinationId, parameterOid, ids);
                        }
                    }
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "select [JobId] from [Job] where [Oid] is null or [Oid] = ''";
                        var ids = ExecuteAndEnumerateIds(command, "JobId");
                        using (var commandSetOid = connection.CreateCommand())
                        {
                            commandSetOid.CommandText = "update [Job] set [Oid] = @Oid where [JobId] = @JobId";
                            var parameterJobId = AddParameter(commandSetOid, new SQLiteParameter("@JobId", DbType.Int64));
                            var parameterOid = AddParameter(commandSetOid, new SQLiteParameter("@Oid", DbType.String));
                            SetOids(commandSetOid, parameterJobId, parameterOid, ids);
                        }
                    }
                    // This is reached only when all three tables were updated without an
                    // exception, and the commit is skipped when UseTransaction returned null.
                    transaction?.Commit();
                }
            }
            catch (Exception exception)
            {
                // The exception is logged with the method name and rethrown unchanged, so the
                // Return message is written only on success.
                log.Error(exception, methodName);
                throw;
            }
            log.Debug("{0}. Return.", methodName);
        }

        private static SQLiteParameter AddParameter(DbCommand command, SQLiteParameter parameter)
        {
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Runs the prepared update once per id and gives each row its own new GUID; for ids 5 and
        /// 9 the command executes twice with two different Oid values.
        /// </summary>
        private static void SetOids(DbCommand command, SQLiteParameter idParameter, SQLiteParameter oidParameter, IEnumerable<long> ids)
        {
            foreach (var id in ids)
            {
                idParameter.Value = id;
                oidParameter.Value = Guid.NewGuid().ToString();
                command.ExecuteNonQuery();
            }
        }

        private static long[] ExecuteAndEnumerateIds(DbCommand command, string idField)
        {
            using (var reader = command.ExecuteReader())
            {
                // EnumerateIds is lazy, so ToArray must run inside the using block to finish
                // reading before the reader is disposed.
                return EnumerateIds(reader, idField).ToArray();
            }
        }

        private static IEnumerable<long> EnumerateIds(DbDataReader reader, string idField)
        {
            // The column position is looked up by name once, before the loop, and a missing column
            // makes GetOrdinal throw before any row is read.
            var idFieldIndex = reader.GetOrdinal(idField);

            while (reader.Read())
            {
                yield return reader.GetInt64(idFieldIndex);
            }
        }
    }
}
