/*
 * Same as PostgreSqlCommandLineArgument92 except for the query that ends other sessions on a
 * database, which uses the procpid column of pg_stat_activity.
 */
using System;
using NLog;

namespace DorneDex.Job.PostgreSql.Helper.CliArgs
{
    public class PostgreSqlCommandLineArgument91 : PostgreSqlCommandLineArgument92
    {
        /// <summary>
        /// Doubling quotes keeps the name one SQL literal, and pg_backend_pid() keeps this session
        /// from being ended.
        /// </summary>
        internal override string GetRevokeConnectionQuery(string dbName) => "select pg_terminate_backend(pg_stat_activity.procpid) from pg_stat_activity where datname = '" + dbName?.Replace("'", "''") + "' and procpid <> pg_backend_pid(); ";
        private static Logger Log {get {return LogManager.GetCurrentClassLogger();}}

        public PostgreSqlCommandLineArgument91(Version version) : base(version) { }

    }
}
