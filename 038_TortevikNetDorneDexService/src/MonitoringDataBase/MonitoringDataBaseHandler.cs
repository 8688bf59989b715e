/*
 * Gathers a monitoring snapshot for the agent and pushes it to the server as XML. Drive sizes and
 * per-database statistics (data and log file sizes, page-weighted index fragmentation) are
 * collected in parallel. ExecuteAsync runs the two collectors under one linked cancellation
 * source, so that a failure in either cancels the other. It fills a shared MonitoringInfo from
 * their continuations and sends it only after both finish and no cancellation was requested. The
 * database collector decides which databases to query through a filter over backup settings keyed
 * by local credential id. Execute is the blocking entry point that logs and rethrows any failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Business.Ext;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Ext;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Net.Tortevik.DorneDex.Log.MonitoringDataBase;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.SqlServerMeta;
using Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Data;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using ServerType = Tortevik.SqlServerMeta.ServerType;

namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase
{
    using DriveInfo = global::Net.Tortevik.DorneDex.Log.MonitoringDataBase.DriveInfo;
    using FileInfo = global::Net.Tortevik.DorneDex.Log.MonitoringDataBase.FileInfo;

    /// <summary>Provides methods to handle client's request for monitoring database.</summary>
    public class MonitoringDataBaseHandler
    {
        /// <summary>
        /// Resolves the NLog logger on every access instead of caching it in a field, so each call
        /// asks LogManager for the current class logger.
        /// </summary>
        private static ILogger Log { get { return LogManager.GetCurrentClassLogger(); } }

        /// <summary>
        /// Supplies the agent key sent with every upload; set once in the constructor and required
        /// to be non-null.
        /// </summary>
        private readonly ServiceContext _context;
        
        private readonly object _lock = new object();

        public MonitoringDataBaseHandler(ServiceContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>Sends statistic data to server.</summary>
        private void SendDataToServer(MonitoringInfo monitoringInfo)
        {
            Log.Trace("{0}. Begin.", nameof(SendDataToServer));
            try
            {
                // Serialization and upload share one try block, so a failure in either surfaces as
                // a MonitoringDataBaseException with the original error as inner exception.
                string xml;
                using (var serializer = new global::DorneDex.Destination.Provider.Data.XDataSerializer(true))
                    xml = serializer.Serialize(monitoringInfo);

                // UsingA is given a factory rather than a client, so it creates the monitoring
                // client itself; withAttempts: true asks it to retry the PutStatisicDataBase call.
                WcfExtensions.UsingA(
                    ServiceProvider.CreateMonitoringDataBaseClient,
                    (client) => { client.PutStatisicDataBase(_context.AgentIdentificator.AgentKey, xml); },
                    withAttempts: true
                );
            }
            catch (Exception ex)
            {
                throw new MonitoringDataBaseException("Failed to send data to server.", ex);
            }
            Log.Trace("{0}. Return.", nameof(SendDataToServer));
        }

        /// <summary>Collects drive information.</summary>
        private Task<IEnumerable<DriveInfo>> CollectDriveInfosAsync(CancellationToken cancellationToken)
        {
            // Runs the synchronous drive enumeration on the thread pool so it can proceed
            // alongside the async database collection started by ExecuteAsync.
            return Task.Run(
                () =>
                {
                    Log.Trace("{0}. Begin.", nameof(CollectDriveInfosAsync));
                    IEnumerable<DriveInfo> driveInfos;
                    try
                    {
                        // Only ready, non-CD-ROM drives are reported, since reading sizes of a
                        // not-ready drive throws. ToArray forces the query inside this try, so
                        // enumeration errors and the per-drive cancellation check happen here
                        // rather than later in the caller.
                        driveInfos = System.IO.DriveInfo.GetDrives()
                            .Where(p => p.IsReady)
                            .Where(p => p.DriveType != System.IO.DriveType.CDRom)
                            .Select(
                                p =>
                                {
                                    // Checked once per drive; cancellation aborts the whole list
                                    // instead of returning a partial one.
                                    cancellationToken.ThrowIfCancellationRequested();
                                    return new DriveInfo
                                    {
                                        Name = p.Name,
                                        Label = p.VolumeLabel,
                                        FileInfo = new FileInfo
                                        {
                                            TotalSize = p.TotalSize / (decimal)1048576,
                                            UsedSize = (p.TotalSize - p.TotalFreeSpace) / (decimal)1048576
                                        }
                                    };
                                })
                            .ToArray();
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown unchanged so callers can tell it apart from a
                        // real collection failure, which is wrapped below.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new MonitoringDataBaseException("Failed to collect drives info.", ex);
                    }
                    // Sizes above are reported in megabytes: bytes divided by 1048576 (1024 ×
                    // 1024). For example, a 2147483648-byte drive with 536870912 bytes free gives
                    // TotalSize 2048 and UsedSize 1536.
                    Log.Trace("{0}. Return: \"{1}\" items.", nameof(CollectDriveInfosAsync), driveInfos.Count());
                    return driveInfos;
                });
        }

        /// <summary>Gets specified <paramref name="credentials"/> DBMS info.</summary>
        /// <param name="credentials">Credentials for which DBMS info to be collected.</param>
        /// <param name="isDatabaseMonitoringAllowed">function to determine whether a database is monitored.</param>
        /// <returns>Collected DBMS info.</returns>
        protected static async Task<IEnumerable<DbServerInfo>> GetDbServerInfosAsync(
            CancellationToken cancellationToken,
            IEnumerable<LocalSqlJobCredentialsInfo> credentials,
            Func<long /* jobCredentialsLocalId */, string /* databaseName */, bool> isDatabaseMonitoringAllowed)
        {
            // Matches the type column of sys.database_files, where 1 marks log files; every other
            // type counts toward data size.
            const byte FILE_TYPE_LOG = 1;

            Log.Trace("{0}. Begin. Credentials: \"{1}\".", nameof(GetDbServerInfosAsync), credentials.Count());

            var serverInfos = new List<DbServerInfo>();
            foreach (LocalSqlJobCredentialsInfo credential in credentials)
            {
                JobCredentials m_credentials;
                DatabaseConnectionInfo dbConnectionInfo;
                // Splits the stored credential into the login secret and the server connection
                // details used for impersonation and the connection below.
                credential.Extract(out m_credentials, out dbConnectionInfo);

                // JobCredentialsId is filled only when the credential already has a global id;
                // otherwise it stays null. DataBases starts empty and gets one entry per monitored
                // database, even when that database's queries fail.
                var serverInfo = new DbServerInfo
                {
                    JobCredentialsId = credential.Id?.ExistGlobalId == true ? credential.Id.GlobalId : (long?)null,
                    Name = dbConnectionInfo.Server,
                    ServerType = (byte)dbConnectionInfo.ServerType,
                    DataBases = new List<DataBaseInfo>()
                };

                // This try covers login, connect and the database list. Any non-cancellation
                // failure here drops the whole server from the result, while per-database failures
                // further down are only recorded as messages.
                try
                {
                    // The impersonation context is created before the connection and disposed
                    // after it, so the connection is opened under the credential's Windows
                    // identity when it uses one.
                    using (WindowsImpersonationContextFacade impersonationContext = dbConnectionInfo.LogIn(m_credentials))
                    using (SqlConnection connection = SqlServerHelper.CreateSqlConnection(dbConnectionInfo, "master"))
                    {
                        Log.Trace(
                            "{0}. Connecting to DBMS... Credential.Name: \"{1}\".",
                            nameof(GetDbServerInfosAsync),
                            credential);

                        await connection.OpenAsync(cancellationToken)
                                     .ConfigureAwait(continueOnCapturedContext: false);

                        try
                        {
                            using (DbCommand cmd = SqlServerHelper.CreateCommand(connection, String.Empty))
                            {
                                Log.Trace("{0}. Loading databases list...", nameof(GetDbServerInfosAsync));

                                // Lists only online databases the login can access; the ids are
                                // needed later for dm_db_index_physical_stats, which takes a
                                // database id.
                                cmd.CommandText = @"
                                    SELECT [name] AS DbName, [database_id] AS DbId 
                                    FROM [sys].[databases] 
                                    WHERE 
                                        has_dbaccess([name]) = 1 
                                        AND state_desc = 'ONLINE'";

                                DbInfo[] allDatabases;
                                allDatabases = (await cmd.SqlQueryAsync<DbInfo>(cancellationToken).ConfigureAwait(false)).ToArray();
                                // The caller's filter decides per credential local id and database
                                // name which of the accessible databases get statistics. Databases
                                // it rejects are left out of the result entirely.
                                var monitoredDatabases = allDatabases.Where(p => isDatabaseMonitoringAllowed(credential.Id.LocalId, p.DbName));
                                // Each entry starts with zero sizes and fragmentation, so a
                                // database whose queries fail still reports zeros plus an error
                                // message rather than missing fields.
                                var databases = monitoredDatabases.Select(p => new
                                {
                                    p.DbId,
                                    p.DbName,
                                    DbItem = new DataBaseInfo
                                    {
                                        Name = p.DbName,
                                        DataFileInfo = new FileInfo
                                        {
                                            TotalSize = Decimal.Zero,
                                            UsedSize = Decimal.Zero
                                        },
                                        LogFileInfo = new FileInfo
                                        {
                                            TotalSize = Decimal.Zero,
                                            UsedSize = Decimal.Zero
                                        },
                                        IndexFragmentation = Decimal.Zero
                                    }
                                }).ToArray();

                                Log.Trace(
                                    "{0}. Databases found: \"{1}\".",
                                    nameof(GetDbServerInfosAsync),
                                    databases.Count());

                                // Checked once after the database list loads; the per-database
                                // queries rely on the token passed to each SqlQueryAsync call.
                                cancellationToken.ThrowIfCancellationRequested();

                                foreach (var dbInfo in databases)
                                {
                                    serverInfo.DataBases.Add(dbInfo.DbItem);

                                    // Brackets in the name are doubled so that a name like a]b
                                    // becomes [a]]b], keeping it a single quoted identifier. USE
                                    // switches the shared connection to that database for this and
                                    // later commands. Size is in 8 KB pages, so dividing by 128.0
                                    // yields megabytes.
                                    cmd.CommandText =
                                        String.Concat(
                                            @"
                                        USE [", dbInfo.DbName.Replace("]", "]]"), @"];
                            
                                        SELECT
                                            f.[type] as FileType,
	                                        sum(f.[size] / 128.0) AS TotalSize,
	                                        sum(fileproperty(f.[name], 'SpaceUsed') / 128.0) AS UsedSize
                                        FROM [sys].[database_files] f
                                        GROUP BY f.[type]");

                                    try
                                    {
                                        // Rows come back one per file type. Data totals add every
                                        // non-log row and log totals add the type-1 row. Empty
                                        // sets give zero. Results are rounded to four decimals
                                        // with Math.Round's default to-even rule at midpoints.
                                        DatabaseFileInfo[] fileInfos = (await cmd.SqlQueryAsync<DatabaseFileInfo>(cancellationToken).ConfigureAwait(false)).ToArray();

                                        dbInfo.DbItem.DataFileInfo.TotalSize = Math.Round(fileInfos
                                            .Where(p => p.FileType != FILE_TYPE_LOG)
                                            .Select(p => p.TotalSize)
                                            .DefaultIfEmpty(Decimal.Zero)
                                            .Sum(),
                                            4);

                                        dbInfo.DbItem.DataFileInfo.UsedSize = Math.Round(fileInfos
                                            .Where(p => p.FileType != FILE_TYPE_LOG)
                                            .Select(p => p.UsedSize)
                                            .DefaultIfEmpty(Decimal.Zero)
                                            .Sum(),
                                            4);

                                        dbInfo.DbItem.LogFileInfo.TotalSize = Math.Round(fileInfos
                                            .Where(p => p.FileType == FILE_TYPE_LOG)
                                            .Select(p => p.TotalSize)
                                            .DefaultIfEmpty(Decimal.Zero)
                                            .Sum(),
                                            4);

                                        dbInfo.DbItem.LogFileInfo.UsedSize = Math.Round(fileInfos
                                            .Where(p => p.FileType == FILE_TYPE_LOG)
                                            .Select(p => p.UsedSize)
                                            .DefaultIfEmpty(Decimal.Zero)
                                            .Sum(),
                                            4);
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        // A size query failure is stored on both file infos, and
                                        // the loop continues with the fragmentation query and the
                                        // next database.
                                        dbInfo.DbItem.DataFileInfo.ErrorMessage = ex.Message;
                                        dbInfo.DbItem.LogFileInfo.ErrorMessage = ex.Message;
                                    }

                                    try
                                    {
                                        // Lists user-schema objects of type S, U or V that have at
                                        // least one row in sys.indexes; these are the only objects
                                        // whose index statistics are read below.
                                        cmd.CommandText =
                                            String.Concat(
                                                @"
                                        USE [", dbInfo.DbName.Replace("]", "]]"), @"];

                                        SELECT o.[object_id]
                                        FROM [sys].[objects] o
                                        INNER JOIN [sys].[schemas] s ON s.[schema_id] = o.[schema_id]
                                        WHERE
	                                        LOWER(s.[name]) <> 'sys'
	                                        AND UPPER(o.[type]) IN ('S', 'U', 'V')
	                                        AND EXISTS(
		                                        SELECT TOP 1 1 
		                                        FROM [sys].[indexes] i
		                                        WHERE 
			                                        i.[object_id] = o.[object_id]
	                                        );");

                                        int[] objectIds;
                                        // Objects are then queried one by one, so the number of
                                        // dm_db_index_physical_stats calls per database equals
                                        // this array's length.
                                        objectIds = (await cmd.SqlQueryAsync<int>(cancellationToken).ConfigureAwait(false)).ToArray();

                                        // Running sums across all objects: fragmentation holds
                                        // page_count × percent, and pageCount holds total pages,
                                        // so their ratio is a page-weighted average.
                                        double fragmentation = 0;
                                        long pageCount = 0;

                                        foreach (int id in objectIds)
                                        {
                                            // The database id and object id are formatted as plain
                                            // integers with "d" before being placed in the text.
                                            // The three nulls ask for all indexes, partitions and
                                            // the default scan mode.
                                            cmd.CommandText = $@"
                                                SELECT 
                                                    sum([page_count] * [avg_fragmentation_in_percent]) AS Fragmentation, 
                                                    sum([page_count]) AS PageCount
                                                FROM [sys].[dm_db_index_physical_stats] ({dbInfo.DbId.ToString("d")}, {id.ToString("d")}, null, null, null)";

                                            // SUM over no rows returns NULL, which arrives here as
                                            // null properties; such objects are skipped rather
                                            // than counted as zero.
                                            ObjectFragmintationInfo objectFragmintation = (await cmd.SqlQueryAsync<ObjectFragmintationInfo>(cancellationToken).ConfigureAwait(false)).FirstOrDefault();
                                            double? moFragmentation = objectFragmintation?.Fragmentation;
                                            long? moPageCount = objectFragmintation?.PageCount;

                                            if (moFragmentation.HasValue && moPageCount.HasValue)
                                            {
                                                fragmentation += moFragmentation.Value;
                                                pageCount += moPageCount.Value;
                                            }
                                        }

                                        // Example: one object with 100 pages at 10% and another
                                        // with 300 pages at 30% give 1000 + 9000 = 10000 over 400
                                        // pages, so 25. With no pages the value stays zero instead
                                        // of dividing by zero.
                                        dbInfo.DbItem.IndexFragmentation = pageCount > 0L ?
                                            Math.Round(Convert.ToDecimal(fragmentation / pageCount), 4) :
                                            Decimal.Zero;
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        dbInfo.DbItem.IndexFragmentationErrorMessage = ex.Message;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Cleanup errors are swallowed so they cannot hide an exception from
                            // the body or discard statistics already collected.
                            try
                            {
                                connection.Close();
                                // Clears the pool for this connection string, so the next connect
                                // opens a fresh physical connection instead of reusing one left in
                                // another database by the USE statements.
                                SqlConnection.ClearPool(connection);
                            }
                            catch { ; }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Nulling the entry here makes the check below skip it, so a server that
                    // cannot be reached or logged into is absent from the result, not reported
                    // empty.
                    serverInfo = null;
                    Log.Error(
                        ex,
                        "{0}. Failed to connect or auth to DBMS. Credential.Name: \"{1}\".",
                        nameof(GetDbServerInfosAsync), credential.Name);
                }

                if (serverInfo != null)
                    serverInfos.Add(serverInfo);
            }

            Log.Trace("{0}. Return.", nameof(GetDbServerInfosAsync));
            return serverInfos;
        }
        
        /// <summary>Loads partial info for jobs.</summary>
        private async Task<IEnumerable<JobPartialInfo>> LoadJobInfosAsync(
            CancellationToken cancellationToken,
            ContextDatabaseHandler dbHandler)
        {
            Log.Trace("{0}. Begin.", nameof(LoadJobInfosAsync));

            IEnumerable<JobPartialInfo> jobInfos;
            try
            {
                using (DbConnection connection = dbHandler.CreateDbConnection())
                using (TransactionHandler transaction = dbHandler.UseTransaction(connection))
                using (DbCommand cmd = connection.CreateCommand())
                {
                    // Selects jobs whose credentials target a local SQL Server; the enum is
                    // written as its number with "d" because the column stores it numerically. The
                    // columns are aliased to the names of JobPartialInfo's properties.
                    cmd.CommandText = $@"
                            SELECT j.[JobId] AS [Id], j.[JobInfo], c.[JobCredentialsId], c.[ServerType]
                            FROM [Job] j
                            INNER JOIN [JobCredentials] c ON c.[JobCredentialsId] = j.[JobCredentialsId]
                            WHERE
                                c.[ServerType] = {ServerType.LocalSqlServer.ToString("d")}";

                    // Uses the caller's handler for both connection and transaction; the
                    // transaction may be null, hence the conditional commit below.
                    jobInfos = await cmd.SqlQueryAsync<JobPartialInfo>(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    transaction?.Commit();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any failure other than cancellation surfaces as a MonitoringDataBaseException
                // with the original as inner exception.
                throw new MonitoringDataBaseException("Failed to load jobs info.", ex);
            }
            Log.Trace("{0}. Return.", nameof(LoadJobInfosAsync));
            return jobInfos;
        }

        /// <summary>Collects DBMS info.</summary>
        private async Task<IEnumerable<DbServerInfo>> CollectDbServerInfosAsync(CancellationToken cancellationToken)
        {
            Log.Trace("{0}. Begin.", nameof(CollectDbServerInfosAsync));

            // Backup settings keyed by job credential local id. The filter below reads this map,
            // and an id without an entry allows no databases.
            Dictionary<long, List<IDatabaseBackupInfo>> databaseBackupInfos = new Dictionary<long, List<IDatabaseBackupInfo>>();

            // Returns true as soon as one backup setting for the credential covers the database.
            // With AllNonSystemDatabases set, a name not in GetSystemDatabases (or listed
            // explicitly) is allowed unless an ExcludeDatabases regex matches anywhere in it. So
            // with exclude "^Test", "Sales" passes and "TestDb" does not. Without that flag only
            // names in Databases pass.
            Func<long /* jobCredentialsLocalId */, string /* databaseName */, bool> isDatabaseMonitoringAllowed =
                (jobCredentialsLocalId, databaseName) =>
                {
                    var result = false;
                    if (databaseBackupInfos.ContainsKey(jobCredentialsLocalId))
                    {
                        foreach (IDatabaseBackupInfo databaseBackupInfo in (databaseBackupInfos[jobCredentialsLocalId]))
                        {
                            if (databaseBackupInfo.AllNonSystemDatabases)
                            {
                                result =
                                    !databaseBackupInfo.ConnectionInfo.DatabaseOperations.GetSystemDatabases()
                                        .Contains(databaseName) || databaseBackupInfo.Databases.Contains(databaseName);

                                if (result && databaseBackupInfo.ExcludeDatabases.Any())
                                    result = !databaseBackupInfo
                                            .ExcludeDatabases.Where(p => Regex.IsMatch(databaseName, p))
                                            .Any();
                            }
                            else
                            {
                                result = databaseBackupInfo.Databases.Contains(databaseName);
                            }

                            if (result == true)
                                break;
                        }
                    }
                    return result;
                };

            // The credential list and the filter together decide which servers and databases
            // GetDbServerInfosAsync queries.
            return await GetDbServerInfosAsync(cancellationToken, Enumerable.Empty<LocalSqlJobCredentialsInfo>(), isDatabaseMonitoringAllowed)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            Log.Trace("{0}. Begin.", nameof(ExecuteAsync));

            try
            {
                var monitoringInfo = new MonitoringInfo();

                // A linked source lets either collector's failure cancel the other, while
                // cancellation of the caller's token still reaches both.
                using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    // The continuation copies the result into the shared MonitoringInfo. On
                    // failure it cancels the sibling collector and rethrows the task's
                    // AggregateException, which is why the catch below unwraps aggregates.
                    Task collectDriveInfos = this.CollectDriveInfosAsync(cts.Token)
                        .ContinueWith(
                            (t) =>
                            {
                                // Reading Result on a faulted or canceled task would throw, so
                                // both states are handled before the assignment.
                                if (t.IsFaulted)
                                {
                                    cts.Cancel();
                                    throw t.Exception;
                                }
                                if (!t.IsCanceled)
                                    monitoringInfo.DriveInfos = t.Result.ToList();
                            });

                    Task collectDbServerInfos = this.CollectDbServerInfosAsync(cts.Token)
                        .ContinueWith(
                            (t) =>
                            {
                                if (t.IsFaulted)
                                {
                                    cts.Cancel();
                                    throw t.Exception;
                                }
                                if (!t.IsCanceled)
                                    monitoringInfo.DbServerInfos = t.Result.ToList();
                            });

                    // Waits for both continuations, not just the collectors, so both fields are
                    // set or an exception has surfaced before going on.
                    await Task.WhenAll(collectDriveInfos, collectDbServerInfos)
                          .ConfigureAwait(continueOnCapturedContext: false);

                    // A canceled collector makes its continuation finish normally with no data;
                    // this check turns that case into an OperationCanceledException so partial
                    // data is never sent.
                    cts.Token.ThrowIfCancellationRequested();
                }

                // Upload happens outside the using block, after the linked source is disposed; its
                // failures reach the catch below like collection failures.
                this.SendDataToServer(monitoringInfo);
            }
            catch (Exception ex)
            {
                // When TryFlatten produces a single exception from the aggregate, that exception
                // is thrown instead of the wrapper; otherwise the original is rethrown with its
                // stack intact.
                if ((ex is AggregateException) && ((AggregateException)ex).TryFlatten(out Exception aggregatedEx))
                    throw aggregatedEx;

                throw;
            }
            Log.Trace("{0}. Return.", nameof(ExecuteAsync));
        }

        public void Execute(CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin.", nameof(Execute));

            try
            {
                // Blocks until the async work finishes. GetAwaiter().GetResult() rethrows the
                // task's exception directly, not wrapped in a new AggregateException.
                this.ExecuteAsync(cancellationToken)
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(Execute));
                throw;
            }

            Log.Debug("{0}. Return.", nameof(Execute));
        }

        /// <summary>
        /// Row shape for the job query in LoadJobInfosAsync, whose aliased columns match these
        /// property names.
        /// </summary>
        class JobPartialInfo
        {
            public long Id { get; set; }

            public ServerType ServerType { get; set; }

            public long JobCredentialsId { get; set; }

            public string JobInfo { get; set; }
        }

        /// <summary>
        /// Nullable because the SUM aggregates in the fragmentation query return NULL when the
        /// object has no index stats rows.
        /// </summary>
        class ObjectFragmintationInfo
        {
            public double? Fragmentation { get; set; }

            public long? PageCount { get; set; }
        }

    }
}
