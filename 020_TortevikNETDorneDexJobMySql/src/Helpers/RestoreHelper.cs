/*
 * Prepares a database for restore by first listing the existing databases. It then sends one batch
 * that drops the named database if it is present. Unless dropOnly is set, the batch also creates
 * the database and switches to it.
 */
using System;
using System.Linq;
using System.Threading;
using Tortevik.NET.DorneDex.Job.MySql.impl.Connection;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers
{
    public static class RestoreHelper
    {
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        public static void RecreateDb(MySqlCliConnectionHandler mySqlCliConnectionHandler, string dbName, bool dropOnly, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. DbName: \"{1}\"; DropOnly: \"{2}\".", nameof(RecreateDb), dbName, dropOnly);

            var query = mySqlCliConnectionHandler.ExecuteQuery<string>("SHOW DATABASES;", cancellationToken);
            // The match ignores case, so an existing database named Shop is dropped when shop is
            // restored.
            bool isDbExists = query.Select(tuple => tuple.Item1).Any(s => s.Equals(dbName, StringComparison.InvariantCultureIgnoreCase));
            // Backticks are doubled so the name stays a single quoted identifier, e.g. a`b becomes
            // `a``b`.
            string quotedDbName = dbName?.Replace("`", "``");
            string commands;

            if (isDbExists)
            {
                Log.Debug("{0}. Database exists.", nameof(RecreateDb));
                commands = $"drop database `{quotedDbName}`;";
            }
            else
            {
                commands = string.Empty;
            }

            if (!dropOnly)
            {
                Log.Debug("{0}. Add create schema statement.", nameof(dbName));
                commands += $" create schema `{quotedDbName}`; use `{quotedDbName}`;";
            }

            // The command text is empty only when the database is absent and dropOnly is true, and
            // then nothing is sent.
            if (!string.IsNullOrEmpty(commands))
            {
                mySqlCliConnectionHandler.ExecuteQueryUnformatted(commands, cancellationToken);
            }

            Log.Debug("{0}. Return.", nameof(RecreateDb));
        }
    }
}
