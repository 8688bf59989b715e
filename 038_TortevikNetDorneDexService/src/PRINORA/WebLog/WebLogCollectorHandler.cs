/*
 * Finds finished backups whose web log still has to be sent, then either marks each one forbidden
 * or sends its web log one backup at a time. GetBackupsForSendWebLogAsync reads the Backup table
 * and picks rows that have an EndTime and a WebLogState from WebLogHandler.WebLogStatesForSend. A
 * row in the Failed state is also picked only while its failed-send count is below the retry cap.
 * ExecuteAsync checks WebLogHandler.IsAllowed once for the whole batch, and when sending it waits
 * a random pause between backups. Execute is the synchronous entry point: it blocks on
 * ExecuteAsync and logs any error before rethrowing it.
 */
namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
    using System;
    using NLog;
    using System.Collections.Generic;
    using global::Net.Tortevik.DorneDex.Context.Context.Data;
    using global::Net.Tortevik.DorneDex.Tools;
    using global::Net.Tortevik.DorneDex.Tools.Data;
    using System.Data.Common;
    using System.Threading;
    using System.Linq;
    using global::Net.Tortevik.DorneDex.Log.Prinora;
    using System.Threading.Tasks;
    using Context;


    public class WebLogCollectorHandler
    {
        /// <summary>
        /// A Failed backup is picked up again only while WebLogSendFailedCount is below 3, so at a
        /// count of 3 the query skips it.
        /// </summary>
        private const byte WebLogSendFailedMaxRetries = 3;

        protected readonly ServiceContext _serviceContext;

        public WebLogCollectorHandler(ServiceContext context)
        {
            _serviceContext = context ?? throw new ArgumentNullException(nameof(context));
        }

        private async Task<IEnumerable<long>> GetBackupsForSendWebLogAsync(CancellationToken cancellationToken)
        {
            try
            {
                using (var databaseHandler = new RoutinesDatabaseHandler(_serviceContext.Handler))
                {
                    using (System.Data.Common.DbConnection dbConnection = databaseHandler.CreateDbConnection())
                    {
                        using (DbCommand command = dbConnection.CreateCommand())
                        {
                            // The enum values are written into the SQL as integer literals through
                            // the "d" format, and WebLogStatesForSend is joined with commas for
                            // the IN list. ORDER BY 1 sorts by Id, so the lowest Id is handled
                            // first.
                            command.CommandText =
                                $"SELECT [Id] \r\n" +
                                $"FROM [Backup] \r\n" +
                                $"WHERE [EndTime] IS NOT NULL\r\n" +
                                $"    AND [WebLogState] IN ({string.Join(", ", WebLogHandler.WebLogStatesForSend.Select(p => $"{p:d}"))})\r\n" +
                                $"    AND (([WebLogState] <> {(global::Net.Tortevik.DorneDex.Log.Prinora.WebLogState.Failed):d}) \r\n" +
                                $"        OR ([WebLogSendFailedCount] < {WebLogSendFailedMaxRetries:d})\r\n" +
                                $"    )\r\n" +
                                $"ORDER BY 1";

                            return await command.SqlQueryAsync<long>(cancellationToken);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation passes through unwrapped, so callers can tell it apart from a query
                // failure; every other error is wrapped in WebLogException.
                throw;
            }
            catch (Exception ex)
            {
                throw new WebLogException("Failed to get backups for sent web log.", ex);
            }
        }

        private async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            ILogger log = Log;

            log.Trace($"{nameof(ExecuteAsync)}. Begin.");

            try
            {
                // The query runs before the permission check, so the same set of backups is found
                // whether they are then marked forbidden or sent.
                var backups = await GetBackupsForSendWebLogAsync(cancellationToken);

                if (!WebLogHandler.IsAllowed(_serviceContext))
                {
                    using (var databaseHandler = new RoutinesDatabaseHandler(_serviceContext.Handler))
                    {
                        foreach (var backupId in backups)
                        {
                            databaseHandler.SetBackupWebLogForbiddenState(backupId);
                            // Cancellation is checked after each update, so a cancel stops the
                            // loop after the current backup, and backups already marked stay
                            // marked.
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                }
                else
                {
                    var random = new Random();
                    // It starts as null, so the first backup is sent without waiting.
                    TimeSpan? minDelay = null;

                    foreach (var backupId in backups)
                    {
                        if (minDelay != null)
                        {
                            // Task.Delay observes the token, and its cancellation exception leaves
                            // the loop through the outer catch.
                            await Task.Delay(minDelay.Value, cancellationToken);
                        }

                        try
                        {
                            // Any failure of a single send other than cancellation is swallowed by
                            // the empty catch, so the remaining backups still get their turn.
                            WebLogHandler.SendWebLog(cancellationToken, _serviceContext, backupId, false);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch
                        {
                        }

                        // The pause is set after every attempt, whether it succeeded or failed.
                        // Random.Next excludes its upper bound, so the wait is 2000 to 4999 ms.
                        minDelay = TimeSpan.FromMilliseconds(random.Next(2000, 5000));
                    }
                }

                log.Trace($"{nameof(ExecuteAsync)}. Return.");
            }
            catch (Exception ex)
            {
                // When TryFlatten succeeds, its output exception is thrown in place of the
                // AggregateException. Otherwise the bare throw rethrows the original exception and
                // keeps its stack trace.
                if (ex is AggregateException innerEx && innerEx.TryFlatten(out Exception flattenedInnerEx))
                    throw flattenedInnerEx;
                else
                    throw;
            }
        }

        public void Execute(CancellationToken cancellationToken)
        {
            ILogger log = Log;

            log.Debug($"{nameof(Execute)}. Begin.");

            try
            {
                // GetAwaiter().GetResult() blocks the caller until the work finishes and rethrows
                // the task's exception without wrapping it in an AggregateException.
                ExecuteAsync(cancellationToken).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(Execute));
                // The exception is rethrown after logging, so cancellation still reaches the
                // caller as an OperationCanceledException.
                throw;
            }

            log.Debug($"{nameof(Execute)}. Return.");
        }

        private static ILogger Log
        {
            get
            {
                // The logger is looked up on every access rather than cached in a field.
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
