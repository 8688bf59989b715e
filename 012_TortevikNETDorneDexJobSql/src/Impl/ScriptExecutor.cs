/*
 * Runs a command script against SQL Server on one connection. CanExecute accepts a script with at
 * least one non-blank line. DoRunSqlScript builds the DORNEDEX variable declarations and splits
 * the script into GO-delimited batches through SplitSqlStatements. Each batch then runs
 * asynchronously while the calling thread polls every 250 ms for a process close code. Server
 * messages go to NLog and the job logger, split by severity, and CreateContextDocument supplies
 * the XML list of databases.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NLog;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using System;
using System.Globalization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    /// <summary>
    /// Runs an administrator-supplied script one GO batch at a time on a single connection,
    /// prefixing each batch with the DORNEDEX variable declarations.
    /// </summary>
    public class ScriptExecutor : ScriptExecutorBase
    {
        /// <summary>
        /// Expression-bodied, so the logger is resolved on each access; DoRunSqlScript reads it
        /// once into a local that its callbacks capture.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        protected override bool CanExecute(ICommandScript commandScript)
        {
            // A null script or null Text gives false, and so does a script whose lines are all
            // empty or whitespace, e.g. {"", "  "}.
            return commandScript?.Text != null && commandScript.Text.Any(x => !string.IsNullOrWhiteSpace(x));
        }

        protected override void DoRunSqlScript(ScriptRunInfo scriptRunInfo)
        {
            Logger log = Log;

            IDatabaseConnectionInfo databaseConnectionInfo = scriptRunInfo.Job.JobInfo.DatabaseBackupInfo.ConnectionInfo;

            // These lines are prepended to every batch because T-SQL variables declared before a
            // GO are not visible in later batches.
            List<string> declarationLines = new List<string>()
            {
                $"DECLARE @DORNEDEX_BACKUP_TYPE VARCHAR(16); SET @DORNEDEX_BACKUP_TYPE = '{scriptRunInfo.JobRunInfo.BackupType.VarName}';",
                $"DECLARE @DORNEDEX_CONTEXT XML = '{CreateContextDocument( scriptRunInfo ).ToString().Replace( "'", "''" )};'"
            };
            // @DORNEDEX_JOB_SUCCESS is only declared after the backup, so a before-backup script
            // that reads it fails to compile.
            if (scriptRunInfo.ExecutionStep == ScriptExecutionStep.AfterBackup)
            {
                // Convert.ToByte maps true to 1 and false to 0, and invariant formatting keeps the
                // literal a plain digit.
                declarationLines.Add($"DECLARE @DORNEDEX_JOB_SUCCESS BIT; SET @DORNEDEX_JOB_SUCCESS = {Convert.ToByte( scriptRunInfo.IsBackupSuccess ).ToString( CultureInfo.InvariantCulture )};");
            }

            // The iterator is lazy, so each batch is split off only when the foreach below asks
            // for it.
            IEnumerable<string[]> scriptLines = SplitSqlStatements( scriptRunInfo.ScriptEntry.CommandScript.Text );

            // Messages of severity class 10 and above are logged as errors; class 9 and below,
            // such as PRINT output at class 0, are logged as info.
            SqlInfoMessageEventHandler infoMessageHandler = (sender, e) =>
            {
                foreach (SqlError error in e.Errors)
                {
                    if (error.Class > 9)
                    {
                        log.Error( "{0}. InfoMessage: \"{1}\"", "DoRunSqlScript", error.Message );
                        scriptRunInfo.JobRunInfo.Logger.LogError( "Job_SqlScriptOut2", "_entry-type", "sql", "Text", error.Message );
                    }
                    else
                    {
                        log.Debug( "{0}.InfoMessage: \"{1}\"", "DoRunSqlScript", error.Message );
                        scriptRunInfo.JobRunInfo.Logger.LogInfo( "Job_SqlScriptOut2", "_entry-type", "sql", "Text", error.Message );
                    }
                }
            };

            using (SqlConnection cnn = SqlServerHelper.CreateSqlConnection( databaseConnectionInfo, string.Empty, true ))
            {
                cnn.Open();
                cnn.InfoMessage += infoMessageHandler;
                // Paired with EndForcedSection in the finally block, so the section closes even
                // when a batch fails or is cancelled.
                scriptRunInfo.JobRunInfo.Logger.BeginForcedSection();
                try
                {
                    // Written on the completion thread before the event is set, and read on this
                    // thread only after the wait returns.
                    Exception sqlScriptException = null;
                    foreach (string[] commandLines in scriptLines)
                    {
                        // For example, three declaration lines plus a three-line batch give a
                        // six-line command joined with Environment.NewLine.
                        IEnumerable<string> joinedLines = declarationLines.Concat( commandLines );
                        using (SqlCommand command = SqlServerHelper.CreateCommand( cnn, string.Join( Environment.NewLine, joinedLines ), 43200 ))
                        {
                            try
                            {
                                using (ManualResetEvent finished = new ManualResetEvent( false ))
                                {
                                    // The callback runs on another thread when the batch
                                    // completes; the command is passed as state and recovered
                                    // through AsyncState.
                                    command.BeginExecuteNonQuery( cb =>
                                    {
                                        SqlCommand cmd = cb.AsyncState as SqlCommand;
                                        try
                                        {
                                            log.Debug( "{0}. Waiting for completion of executing SQL Command...", "DoRunSqlScript" );
                                            // EndExecuteNonQuery raises the batch's server error
                                            // here, so it is stored for the waiting thread to
                                            // rethrow.
                                            cmd.EndExecuteNonQuery( cb );
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error( ex, "{0}. ExecuteNonQuery exception", "DoRunSqlScript" );
                                            sqlScriptException = ex;
                                        }
                                        finally
                                        {
                                            try
                                            {
                                                // The waiting thread may already have disposed the
                                                // event after a cancellation; the check and the
                                                // catch keep a late callback from failing on a
                                                // closed handle.
                                                if (!finished.SafeWaitHandle.IsClosed)
                                                {
                                                    log.Debug( "{0}. Settings ManualResetEvent...", "DoRunSqlScript" );
                                                    finished.Set();
                                                }
                                                else
                                                {
                                                    log.Debug( "{0}. ManualResetEvent is closed", "DoRunSqlScript" );
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Error( ex, "{0}. ManualResetEvent Exception", "DoRunSqlScript" );
                                            }
                                        }
                                    }, command );

                                    // A close code is noticed within about 250 ms, and the
                                    // OperationCanceledException reaches the catch below, which
                                    // cancels the command.
                                    while (finished.WaitOne( 250 ) == false)
                                    {
                                        if (scriptRunInfo.JobRunInfo.ProcessCloseCode.HasValue)
                                            throw new OperationCanceledException();
                                    }

                                    // Rethrowing on this thread stops the loop, so no later batch
                                    // runs after a failed one.
                                    if (sqlScriptException != null)
                                        throw sqlScriptException;

                                    log.Debug( "{0}. SQL script command has finished", "DoRunSqlScript" );
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error( ex, "{0}. SQL script exception", "DoRunSqlScript" );
                                log.Debug( "{0}. Cancelling the command...", "DoRunSqlScript" );
                                // SqlCommand.Cancel asks the server to stop a batch that is still
                                // running; the rethrow then ends the whole script.
                                command.Cancel();
                                throw;
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on success, failure and cancellation alike, so the handler never
                    // outlives this run.
                    cnn.InfoMessage -= infoMessageHandler;
                    scriptRunInfo.JobRunInfo.Logger.EndForcedSection();

                    cnn.Close();
                }
            }
        }

        /// <summary>
        /// A line that trims to exactly "GO" ends the current batch and is dropped; the match is
        /// case-sensitive, so "go" stays in the batch. For example, {"A","GO","B"} yields {"A"}
        /// then {"B"}. Two GO lines in a row yield an empty batch, and empty input yields nothing.
        /// </summary>
        private static IEnumerable<string[]> SplitSqlStatements( IEnumerable<string> lines )
        {
            List<string> resLines = new List<string>();
            foreach (string line in lines)
            {
                if (!string.IsNullOrEmpty( line ))
                {
                    if ("GO".Equals( line.Trim() ))
                    {
                        // The array is copied before Clear so the list can be reused without
                        // changing the batch already yielded.
                        string[] res = resLines.ToArray();
                        yield return res;
                        resLines.Clear();
                        continue;
                    }
                }
                resLines.Add( line );
            }

            if (resLines.Count > 0)
            {
                string[] res = resLines.ToArray();
                yield return res;
            }
        }

        /// <summary>
        /// Produces &lt;Context&gt;&lt;Databases&gt;&lt;Database
        /// Name="..."/&gt;&lt;/Databases&gt;&lt;/Context&gt; with one Database element per
        /// database, or an empty Databases element when there are none.
        /// </summary>
        private static XDocument CreateContextDocument( ScriptRunInfo scriptRunInfo )
        {
            XDocument res = new XDocument();
            XElement root = new XElement( "Context" );
            res.Add(root);

            XElement databases = new XElement( "Databases" );
            root.Add(databases);

            foreach (string databaseName in scriptRunInfo.Job.JobInfo.DatabaseBackupInfo.GetDatabasesForBackup())
            {
                XElement database = new XElement( "Database" );
                database.SetAttributeValue( "Name", databaseName );
                databases.Add(database);
            }

            return res;
        }

        /// <summary>
        /// Left empty because cancellation is handled by the polling loop in DoRunSqlScript.
        /// </summary>
        protected override void DoCancelSqlScript( ScriptRunInfo scriptRunInfo )
        {
        }
    }
}
