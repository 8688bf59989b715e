/*
 * Scripts a SQL Server database into one UTF-8 T-SQL file through SMO, optionally reading from a
 * temporary database snapshot. ScriptDatabase runs the work on a separate task. The task deletes
 * any old file, then appends an optional header, a USE batch and the Transfer output to the same
 * file, and finally drops the snapshot. A continuation deletes the partial file when that task
 * faults, and the captured exception is rethrown on the caller's thread after both tasks finish.
 * Cancellation arrives two ways: the job's OnCancelled event cancels the token the caller waits
 * on, and SMO progress events call ThrowIfCancelled, which throws from inside the transfer's
 * callbacks.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.CustomException;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Operations;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using NLog;

using AppException = Net.Tortevik.DorneDex.Defs.Messages.DorneDexException;
using ScriptingBackupOptions = Tortevik.NET.DorneDex.Job.Sql.Impl.Scripting.ScriptingBackupOption;
using JobRunInfo = Net.Tortevik.DorneDex.Job.Business.Common.Job.JobRunInfo;
using JobCancelledException = Net.Tortevik.DorneDex.Job.Core.JobCancelledException;

namespace Tortevik.NET.DorneDex.Job.Sql.Business.Scripting
{
    public static class DatabaseScripter
    {
        /// <summary>
        /// Resolved on each access; ScriptDatabase reads it once into a local that both tasks
        /// capture.
        /// </summary>
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Scripts the provided database and saves it in the specified file, if options are not specified uses default <see cref="ScriptingBackupOptions"/>
        /// </summary>
        /// <param name="connectionInfo">Connection info for database.</param>
        /// <param name="databaseName">Database name.</param>
        /// <param name="filePath">Destination stripting sql file path.</param>
        /// <param name="options">Scripting options.</param>
        /// <param name="runInfo">Job run info.</param>
        /// <exception cref="JobCancelledException">When job has been canceled.</exception>
        public static void ScriptDatabase(RemoteDatabaseConnectionInfo connectionInfo, string databaseName, string filePath, JobRunInfo runInfo, ScriptingBackupOptions options = null)
        {
            var log = Log;
            log.Debug("{0}. Begin. ConnectionInfo: \"{1}\"; DatabaseName: \"{2}\"; FilePath: \"{3}\".", nameof(ScriptDatabase), connectionInfo, databaseName, filePath);
            // A null argument means the defaults of a new ScriptingBackupOptions; every later
            // option read relies on it being set here.
            if (options == null)
            {
                options = new ScriptingBackupOptions();
            }

            // Used only to create and drop the snapshot, so it is dereferenced only when
            // options.CreateSnapshot is true.
            var remoteDbOperations = connectionInfo.DatabaseOperations as RemoteDatabaseOperations;
            // Written by the continuation and read after the wait, so a fault in the scripting
            // task surfaces on the calling thread.
            Exception error = null;
            using (var cancelationTokenSource = runInfo.CreateCancelationTokenSource())
            {
                // Runs on the thread that raises OnCancelled, not on the scripting task. It only
                // cancels the token, which ends the wait below.
                void cancelCancelationTokenSource(object sender, EventArgs args)
                {
                    cancelationTokenSource.Cancel();
                }

                // Created unstarted so the continuation can be attached before it runs; Start is
                // called after ContinueWith.
                var backupTask = new Task(() =>
                {
                    // The using disposes the SqlConnection only after the finally below has
                    // disconnected the ServerConnection built on it.
                    using (var sqlConnection = new SqlConnection(connectionInfo.GetConnectionString(databaseName, true)))
                    {
                        var serverConnection = new ServerConnection(sqlConnection)
                        {
                            TrustServerCertificate = connectionInfo.TrustServerCertificate,
                        };

                        // For an AppName of "App" and database "Sales" the snapshot is named
                        // "App_Sales_SNAPSHOT"; null means no snapshot is created or dropped.
                        var backupSnapshotName = options.CreateSnapshot
                            ? ProductInfo.ProductProvider.EnvironmentInfo.AppName + "_" + databaseName + "_SNAPSHOT"
                            : null;
                        // Subscribed only while scripting runs and removed in the finally; a
                        // cancellation before this point is still caught by the ThrowIfCancelled
                        // call before the transfer.
                        runInfo.OnCancelled += cancelCancelationTokenSource;
                        try
                        {
                            var server = new Server(serverConnection);
                            var sourceDb = server.Databases[databaseName];
                            
                            // Starts as the source database and is switched to the snapshot below;
                            // the header keeps using sourceDb while Transfer reads this variable.
                            Database database = sourceDb;

                            if (database == null)
                            {
                                log.Error("{0}. Database does not exist. Database: \"{1}\".", nameof(ScriptDatabase), databaseName);
                                var msg = string.Format(Strings.Sql_DatabaseNotfoundError1, databaseName);
                                // The task faults here, and the continuation then deletes any file
                                // at filePath.
                                throw new AppException(new ExceptionInfo("DBMS", 11001, 0), msg);
                            }

                            var destFile = new FileInfo(filePath);
                            // Every later write appends (header, USE batch, Transfer with
                            // AppendToFile), so an existing file must go first or the new script
                            // would follow the old one.
                            if (destFile.Exists)
                            {
                                log.Debug("{0}. Delete the destination backup file. File: \"{1}\".", nameof(ScriptDatabase), destFile.FullName);
                                destFile.Delete();
                            }

                            if (backupSnapshotName != null)
                            {
                                // Create snapshot
                                remoteDbOperations.CreateSnapshot(databaseName, backupSnapshotName, cancelationTokenSource.Token);

                                // Reference snapshot
                                database = server.Databases[backupSnapshotName];
                            }

                            if (options.ScriptDatabaseHeader)
                            {
                                SqlServerScripter.ScriptDatabaseHeader(server, sourceDb, destFile, new Scripter(server) { PrefetchObjects = false }, null, options);
                            }
                            
                            // FileMode.Append creates the file if the header step did not; the
                            // writer is disposed before Transfer opens the same file.
                            using (var fileStream = destFile.Open(FileMode.Append, FileAccess.Write, FileShare.Read))
                            using (var streamWriter = new StreamWriter(fileStream))
                            {
                                // Uses the original name even when reading from the snapshot,
                                // matching DestinationDatabase below.
                                streamWriter.WriteLine("USE [" + databaseName + "]" + Environment.NewLine + "GO");
                            }

                            log.Debug("{0}. Initializing transfer...", nameof(ScriptDatabase));
                            // Transfer only writes scripts here (ToFileOnly with AppendToFile).
                            // One option can drive several settings: ScriptFullTextCatalogs covers
                            // catalogs, indexes, stop lists and root path; ScriptSchemas also
                            // covers user-defined types and table types;
                            // ScriptUserDefinedFunctionsAndProcedures also covers partition
                            // functions. Users and roles are never copied as whole sets.
                            var transferTask = new Transfer(database)
                            {
                                Options =
                                {
                                    TargetDatabaseEngineType = SqlServerScripter.EvaluteEngineType(server, options),
                                    TargetServerVersion = SqlServerScripter.EvaluteTargetServerVersion(server, options).ToSmo(),
                                    AnsiPadding = false,

                                    IncludeIfNotExists = options.IncludeIfNotExists,
                                    ContinueScriptingOnError = options.ContinueScriptingOnError,
                                    WithDependencies = true,
                                    IncludeHeaders = true,
                                    ScriptDrops = false,
                                    ScriptForCreateDrop = true,
                                    ScriptData = options.ScriptData,
                                    Triggers = true,
                                    Indexes = options.ScriptIndexes,
                                    Permissions = options.ScriptRolesAndUsers,
                                    ScriptBatchTerminator = true,
                                    DriAll = true,

                                    IncludeDatabaseContext = true,

                                    FullTextIndexes = options.ScriptFullTextCatalogs,
                                    FullTextCatalogs = options.ScriptFullTextCatalogs,
                                    FullTextStopLists = options.ScriptFullTextCatalogs,
                                    IncludeFullTextCatalogRootPath = options.ScriptFullTextCatalogs,
                                    BatchSize = 16,
                                    FileName = destFile.FullName,
                                    ToFileOnly = true,
                                    AppendToFile = true,
                                    Encoding = Encoding.UTF8,
                                },
                                DestinationDatabase = databaseName,
                                BatchSize = 16,
                                CopyAllObjects = false,
                                CopyData = options.ScriptData,
                                CopyAllDatabaseTriggers = options.ScriptTriggers,
                                CopyAllUserDefinedAggregates = options.ScriptUserDefinedAggregates,
                                CopyAllSchemas = options.ScriptSchemas,
                                CopyAllUsers = false,
                                CopyAllRoles = false,
                                CopyAllUserDefinedTypes = options.ScriptSchemas,
                                CopyAllUserDefinedTableTypes = options.ScriptSchemas,
                                CopyAllSqlAssemblies = options.ScriptAssemblies,
                                CopyAllUserDefinedFunctions = options.ScriptUserDefinedFunctionsAndProcedures,
                                CopyAllPartitionFunctions = options.ScriptUserDefinedFunctionsAndProcedures,
                                CopyAllStoredProcedures = options.ScriptUserDefinedFunctionsAndProcedures,
                                CopyAllFullTextCatalogs = options.ScriptFullTextCatalogs,
                                CopyAllUserDefinedDataTypes = options.ScriptUserDefinedTypes,
                                CopyAllTables = options.ScriptTabes,
                                CopyAllViews = options.ScriptViews,
                                CopyAllXmlSchemaCollections = options.ScriptXmlSchemeCollection,
                                CopyAllFullTextStopLists = options.ScriptFullTextCatalogs,
                                BulkCopyTimeout = connectionInfo.Timeout,
                                SourceTranslateChar = true
                            };

                            // When errors are to be skipped, each scripting error is reported to
                            // the job log as a warning carrying the inner exception's full
                            // message.
                            if (options.ContinueScriptingOnError)
                            {
                                transferTask.ScriptingError += (sender, args) =>
                                {
                                    runInfo.Logger.LogWarning(nameof(LogStrings.Sql_ScriptingWarning1), "Error", args.InnerException.GetFullMessage());
                                };
                            }

                            // Each progress callback checks the job's close code; a
                            // JobCancelledException thrown from inside EnumScriptTransfer faults
                            // the task, so the continuation removes the partial file.
                            transferTask.DiscoveryProgress += (sender, args) => ThrowIfCancelled(runInfo);
                            transferTask.ScriptingProgress += (sender, args) => ThrowIfCancelled(runInfo);
                            transferTask.DataTransferEvent += (sender, args) => ThrowIfCancelled(runInfo);
                            // One check before the long-running call, for a cancellation raised
                            // before the handler was attached.
                            ThrowIfCancelled(runInfo);

                            log.Debug("{0}. Scripting database... Urn: \"{1}\".", nameof(ScriptDatabase), database.Urn);
                            // Enumerates the objects and their dependencies and appends their
                            // scripts to destFile.
                            transferTask.EnumScriptTransfer();
                            log.Debug("{0}. The database scripting finished. Urn: \"{1}\".", nameof(ScriptDatabase), database.Urn);
                        }
                        finally
                        {
                            // Unsubscribed first, so a late cancellation no longer touches the
                            // token source, which is disposed after the wait.
                            runInfo.OnCancelled -= cancelCancelationTokenSource;
                            try
                            {
                                if (backupSnapshotName != null)
                                {
                                    // CancellationToken.None lets the snapshot be dropped even
                                    // after the job was cancelled.
                                    remoteDbOperations.DropDatabase(backupSnapshotName, CancellationToken.None);
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error(e, "{0}. Failed to drop the database snapshot. SnapshotName: \"{1}\".", nameof(ScriptDatabase), backupSnapshotName);
                                // An exception thrown from this finally replaces any exception
                                // already leaving the try block.
                                throw;
                            }
                            finally
                            {
                                // Runs whether or not the drop succeeded.
                                serverConnection.Disconnect();
                            }
                        }
                    }
                }, cancelationTokenSource.Token);

                // Without options this runs after any outcome but acts only on faults. t.Exception
                // is an AggregateException wrapping the thrown one; a task cancelled through its
                // token has no Exception and leaves error null.
                var continuationTask = backupTask.ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        log.Error("{0}. Database scripting error.", nameof(ScriptDatabase));
                        error = t.Exception;
                        try
                        {
                            // Delete result backup file.
                            if (File.Exists(filePath))
                            {
                                log.Debug("{0}. Delete the backup file. File: \"{1}\".", nameof(ScriptDatabase), filePath);
                                // A failure to delete is only logged, so the original scripting
                                // error is still the one reported.
                                File.Delete(filePath);
                            }
                            else
                            {
                                log.Debug("{0}. The backup file does not exist. File: \"{1}\".", nameof(ScriptDatabase), filePath);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error(e, "{0}. Failed to delete the backup file. File: \"{1}\".", nameof(ScriptDatabase), filePath);
                        }
                    }
                });

                backupTask.Start();
                // If the token is cancelled first, WaitAll throws OperationCanceledException and
                // this method leaves without reading error; the scripting task is not awaited
                // further in that case.
                Task.WaitAll(new[] { backupTask, continuationTask }, int.MaxValue, cancelationTokenSource.Token);
            }

            if (error != null)
            {
                log.Error(error, nameof(ScriptDatabase));
                // Rethrows the AggregateException captured by the continuation.
                throw error;
            }

            log.Debug("{0}. Return.", nameof(ScriptDatabase));
        }

        /// <summary>
        /// A close code means the job process is being closed; the code is passed on in the
        /// exception.
        /// </summary>
        internal static void ThrowIfCancelled(JobRunInfo runInfo)
        {
            if (runInfo.ProcessCloseCode.HasValue)
            {
                throw new JobCancelledException(runInfo.ProcessCloseCode.Value);
            }
        }
    }
}
