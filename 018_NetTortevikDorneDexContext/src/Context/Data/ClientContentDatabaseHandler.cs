/*
 * Stores and reads job credential records in a local SQLite database and links them to job rows.
 * Each public method opens a connection from the shared ContextDatabaseHandler, passes it to a
 * private overload of the same name, and disposes it afterwards. The private overloads take an
 * optional outer TransactionHandler so they can join a caller's transaction through
 * UseTransaction. Several methods first run SyncToLocalDb on the incoming id so that its LocalId
 * is the key used in SQL; they then query, map rows through JobCredentialsFactory or inline
 * readers, commit and log. Several server-type filters also accept rows stored as Undefined.
 */
namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Linq;
    using System.Xml;
    using global::Tortevik.SqlServerMeta;

    using NLog;

    using Net.Tortevik.Client.Common.SyncToGlobalDB;
    using Net.Tortevik.DorneDex.Client.Resources.Data;
    using Net.Tortevik.DorneDex.Context.Context.Data.Ext;
    using Net.Tortevik.DorneDex.Context.Context.Ext;
    using Net.Tortevik.DorneDex.Job.Core.Ext;
    using Net.Tortevik.DorneDex.Log.ClientContent;
    using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
    using Net.Tortevik.DorneDex.Log.Core;

    public partial class ClientContentDatabaseHandler
    {
        /// <summary>
        /// Every public method gets its connection from this handler, so it must be non-null; the
        /// constructor does not check it.
        /// </summary>
        public ClientContentDatabaseHandler(ContextDatabaseHandler databaseHandler)
        {
            this.DatabaseHandler = databaseHandler;
        }

        /// <summary>
        /// Source of connections and transactions for every method, and the handler passed to each
        /// SyncToLocalDb call.
        /// </summary>
        public ContextDatabaseHandler DatabaseHandler { get; }

        /// <summary>
        /// Builds a fragment that is appended after a where clause that already has a condition,
        /// which is why it starts with and. For LocalSqlServer it matches rows stored as Undefined
        /// as well as LocalSqlServer: and [ServerType] in (Undefined, LocalSqlServer), both written
        /// as their byte values. Any other type must match exactly. The enum bytes are written
        /// straight into the text, and fieldName is placed inside brackets as given, so callers
        /// pass a column name such as nameof(ServerType).
        /// </summary>
        private static string GetServerTypeCondition(ServerType serverType, string fieldName)
        {
            var result = serverType == ServerType.LocalSqlServer
                ? $@"and [{fieldName}] in ({(byte)ServerType.Undefined}, {(byte)serverType})"
                : $@"and [{fieldName}] = {(byte)serverType}";
            return result;
        }

        /// <summary>
        /// Opens a connection for the duration of the save; the private overload does the lookup,
        /// the insert or update, and returns the id carrying the row's local key.
        /// </summary>
        public JobCredentialsId SaveJobCredentials(JobCredentialsShortInfo info)
        {
            JobCredentialsId result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.SaveJobCredentials(info, connection);
            }
            return result;
        }

        /// <summary>
        /// Upserts one credentials row. It first looks for an existing row, by local id when
        /// info.Id is set and otherwise by Name, in both cases only among rows whose ServerType is
        /// the evaluated type or Undefined. A hit is updated and a miss is inserted. info.Id is
        /// then replaced with the stored local key and the previous global id. The passed info
        /// object is changed in place: Oid and Id may both differ afterwards.
        /// </summary>
        private JobCredentialsId SaveJobCredentials(
            JobCredentialsShortInfo info,
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            // The type to store is resolved through EvaluateServerType together with the name;
            // that resolved value is both the lookup filter and the value written.
            var serverType = info.ServerType.EvaluateServerType(info.Name);
            // A missing or empty Oid gets a fresh GUID string before saving, so every row written
            // here has a non-empty Oid, and the caller sees the new value through info.
            if (string.IsNullOrEmpty(info.Oid))
            {
                info.Oid = Guid.NewGuid().ToString();
            }

            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                // SyncToLocalDb runs on the caller's id inside the same transaction, before its
                // LocalId is used as a key. A null Id skips it, and the lookup goes by name
                // instead.
                var localCredsId = info.Id;
                localCredsId?.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                long? jobCredentialsId;

                // Load JobCredentialsId
                if (info.Id != null)
                {
                    // If the row with this id exists but is stored with a different, non-Undefined
                    // ServerType, this finds nothing, and the save then takes the insert branch
                    // and creates a new row.
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "select [JobCredentialsId] from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId and [ServerType] in (@ServerType, @UndefinedServerType)";
                        cmd.Parameters.Add(
                            new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int64) { Value = info.Id.LocalId });
                        cmd.Parameters.Add(
                            new SQLiteParameter($"@{nameof(ServerType)}", DbType.Byte) { Value = (byte)serverType });
                        cmd.Parameters.Add(
                            new SQLiteParameter("@UndefinedServerType", DbType.Byte)
                                { Value = (byte)ServerType.Undefined });
                        using (var reader = cmd.ExecuteReader())
                        {
                            // A null here means no matching row, and that decides between update
                            // and insert below.
                            jobCredentialsId = reader.Read()
                                ? reader.GetInt64(reader.GetOrdinal(nameof(JobCredentialsId)))
                                : default(long?);
                        }
                    }
                }
                else
                {
                    // Without an id, name plus server type identifies the row. A null Name is
                    // searched as the empty string, which is the same value the save writes for
                    // it, so repeated saves of a nameless record find the same row.
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "select [JobCredentialsId] from [JobCredentials] where [Name] = @Name and [ServerType] in (@ServerType, @UndefinedServerType)";
                        cmd.Parameters.Add(
                            new SQLiteParameter("@Name", DbType.String) { Value = info.Name ?? string.Empty });
                        cmd.Parameters.Add(
                            new SQLiteParameter($"@{nameof(ServerType)}", DbType.Byte) { Value = (byte)serverType });
                        cmd.Parameters.Add(
                            new SQLiteParameter("@UndefinedServerType", DbType.Byte)
                                { Value = (byte)ServerType.Undefined });
                        using (var reader = cmd.ExecuteReader())
                        {
                            // If several rows share the name, only the first one returned is used.
                            jobCredentialsId = reader.Read()
                                ? reader.GetInt64(reader.GetOrdinal(nameof(JobCredentialsId)))
                                : default(long?);
                        }
                    }
                }

                // Save JobCredentials
                using (var cmd = connection.CreateCommand())
                {
                    // Both statements end with a select whose first column is the row's key, and
                    // the reader below turns that key into the new Id. The update selects the key
                    // it just updated, and the insert returns last_insert_rowid(). The update
                    // rewrites every column, including JobCredentialsGlobalId, which comes from
                    // info.Id and is null when there is no Id.
                    cmd.CommandText = jobCredentialsId.HasValue
                        ? "update [JobCredentials] set [Name] = @Name, [Version] = @Version, [JobCredentials] = @JobCredentials, [SqlConnection] = @SqlConnection, [JobCredentialsGlobalId] = @JobCredentialsGlobalId, [ServerType] = @ServerType,  [Oid] = @Oid where [JobCredentialsId] = @JobCredentialsId;  select [JobCredentialsId] from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId"
                        : "begin transaction; insert into [JobCredentials] ([Name], [Version], [JobCredentials], [SqlConnection], [JobCredentialsGlobalId], [ServerType], [Oid]) values(@Name, @Version, @JobCredentials, @SqlConnection, @JobCredentialsGlobalId, @ServerType, @Oid); select last_insert_rowid() as [JobCredentialsId]; commit transaction;";

                    cmd.Parameters.Add(
                        new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int64)
                            { Value = info.Id?.LocalId });
                    cmd.Parameters.Add(
                        new SQLiteParameter("@JobCredentialsGlobalId", DbType.Int64)
                            { Value = info.Id?.GlobalId });
                    // Name is bound as the empty string when null, matching the name lookup above.
                    cmd.Parameters.Add(
                        new SQLiteParameter("@Name", DbType.String) { Value = info.Name ?? string.Empty });
                    cmd.Parameters.Add(
                        new SQLiteParameter("@JobCredentials", DbType.String) { Value = info.JobCredentials });
                    cmd.Parameters.Add(
                        new SQLiteParameter("@SqlConnection", DbType.String) { Value = info.SqlConnection });
                    // Version and the two text fields are written as given, with no range or null
                    // check here.
                    cmd.Parameters.Add(
                        new SQLiteParameter($"@{nameof(Version)}", DbType.Int32) { Value = info.Version });
                    cmd.Parameters.Add(
                        new SQLiteParameter($"@{nameof(ServerType)}", DbType.Byte) { Value = (byte)serverType });
                    cmd.Parameters.Add(
                        new SQLiteParameter("@Oid", DbType.String) { Value = info.Oid });

                    // The key value computed here depends on the lookup. After a successful lookup
                    // it is the caller's LocalId, or, when the row was found by name, the id that
                    // lookup returned. When nothing was found it is just the caller's LocalId,
                    // which may be null. Example: info.Id is null and the name match returns 7,
                    // which gives 7.
                    cmd.Parameters.Add(
                        new SQLiteParameter(
                            $"@{nameof(JobCredentialsId)}",
                            DbType.Int64)
                            {
                                Value = jobCredentialsId.HasValue
                                    ? info.Id?.LocalId ?? jobCredentialsId
                                    : info.Id?.LocalId
                            });

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The new Id takes its local key from the first column of the final
                            // select. It keeps the previous global id, or 0 when the caller had no
                            // Id. If no row comes back, info.Id is left as it was.
                            info.Id = new JobCredentialsId(
                                reader.GetInt32(0),
                                info.Id?.GlobalId ?? 0);
                        }
                    }
                }

                // The null-conditional call skips the commit when UseTransaction returned no
                // handler.
                transactionHandler?.Commit();

                // After the commit the resulting Id goes through SyncToLocalDb again, this time
                // with no connection or transaction, so that call runs outside the transaction
                // just completed.
                info.Id.SyncToLocalDb(this.DatabaseHandler, null, null);
            }

            return info.Id;
        }

        /// <summary>
        /// Opens a connection and removes one credentials row by its local key.
        /// </summary>
        public void DeleteJobCredentials(JobCredentialsId id)
        {
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                this.DeleteJobCredentials(id, connection);
            }
        }

        /// <summary>
        /// Syncs the id, deletes the row whose JobCredentialsId equals its LocalId, and commits. A
        /// key with no row deletes nothing and raises no error. This statement does not touch Job
        /// rows that reference the key.
        /// </summary>
        private void DeleteJobCredentials(JobCredentialsId id, DbConnection connection, TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug("{0}. Begin. DataSource: \"{1}\".", nameof(this.DeleteJobCredentials), connection.DataSource);

            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    id.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "delete from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId";
                        cmd.Parameters.Add(new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int64) { Value = id.LocalId });
                        cmd.ExecuteNonQuery();
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    // Logs under the method name and rethrows, so the caller still gets the
                    // original exception; the using block then disposes the transaction handler
                    // without having committed.
                    logger.Error(e, nameof(this.DeleteJobCredentials));
                    throw;
                }
            }

            logger.Debug($"{nameof(this.DeleteJobCredentials)}. Return.");
        }

        /// <summary>
        /// Opens a connection and returns the lightweight view of one credentials row, or null when
        /// it does not exist.
        /// </summary>
        public JobCredentialsShortInfo LoadJobCredentialsShort(JobCredentialsId id)
        {
            JobCredentialsShortInfo result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadJobCredentialsShort(id, connection);
            }

            return result;
        }

        /// <summary>
        /// Reads only Name, Version and ServerType, so the credential text, the connection text and
        /// Oid are not loaded. The returned Id is the instance passed in, after SyncToLocalDb has
        /// run on it.
        /// </summary>
        private JobCredentialsShortInfo LoadJobCredentialsShort(
            JobCredentialsId id,
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug($"{nameof(this.LoadJobCredentialsShort)}. Begin. DataSource: \"{connection.DataSource}\".");

            JobCredentialsShortInfo result;
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    id.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "select [Name], [Version], [ServerType] from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId";

                        cmd.Parameters.Add(
                            new SQLiteParameter(
                                $"@{nameof(JobCredentialsId)}",
                                DbType.Int64) { Value = id.LocalId });
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var nameOrdinal = reader.GetOrdinal("Name");
                                var versionOrdinal = reader.GetOrdinal(nameof(Version));
                                var serverTypeOrdinal = reader.GetOrdinal(nameof(ServerType));
                                // A null Name stays null and a null Version becomes 0, so neither
                                // case throws.
                                result = new JobCredentialsShortInfo
                                             {
                                                 Id = id,
                                                 Name = reader.IsDBNull(nameOrdinal) ? null : reader.GetString(nameOrdinal),
                                                 Version = reader.IsDBNull(versionOrdinal) ? 0 : reader.GetInt32(versionOrdinal)
                                             };
                                // A null ServerType column is read as Undefined and then resolved
                                // together with the name through EvaluateServerType, the same call
                                // the save path uses to pick the stored type.
                                var serverType = reader.IsDBNull(serverTypeOrdinal)
                                    ? (byte)ServerType.Undefined
                                    : reader.GetByte(serverTypeOrdinal);
                                result.ServerType =
                                    ((ServerType)serverType).EvaluateServerType(result.Name);
                            }
                            else
                            {
                                // A missing row gives null here, unlike the JobCredentialsId
                                // overload of LoadJobCredentialsInfo, which returns an empty
                                // object instead.
                                result = null;
                            }
                        }
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(this.LoadJobCredentialsShort));
                    throw;
                }
            }

            logger.Debug($"{nameof(this.LoadJobCredentialsShort)}. Return: \"{result}\".");
            return result;
        }

        /// <summary>
        /// Opens a connection and resolves a request to a full credentials record, or null when
        /// none matches.
        /// </summary>
        public JobCredentialsShortInfo LoadJobCredentialsInfo(JobCredentialsRequest request)
        {
            JobCredentialsShortInfo result;

            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadJobCredentialsInfo(request, connection);
            }

            return result;
        }

        /// <summary>
        /// Picks one lookup from the first usable request field, in this order: JobCredentialsId,
        /// then JobId (through the job's JobCredentialsId column), then Name together with
        /// ServerType. Example: a request with both JobId and Name set is resolved by JobId alone.
        /// A request with none of these, or with a Name but no ServerType, throws
        /// ArgumentException.
        /// </summary>
        private JobCredentialsShortInfo LoadJobCredentialsInfo(
            JobCredentialsRequest request,
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug(
                $"{nameof(this.LoadJobCredentialsInfo)}. Begin. DataSource: \"{connection.DataSource}\"; Request: \"{request}\".");

            JobCredentialsShortInfo result;

            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        if (request.JobCredentialsId != null)
                        {
                            // SyncToLocalDb runs on the chosen id before its LocalId is bound, and
                            // only in the branch that is actually used.
                            request.JobCredentialsId.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                            cmd.CommandText =
                                "select [JobCredentialsId], [Name], [Version], [JobCredentials], [SqlConnection], [ServerType], [Oid], [JobCredentialsGlobalId] from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId";
                            cmd.Parameters.Add(
                                new SQLiteParameter(
                                    $"@{nameof(JobCredentialsId)}",
                                    DbType.Int64)
                                    { Value = request.JobCredentialsId.LocalId });
                        }
                        else if (request.JobId != null)
                        {
                            request.JobId.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                            // Joins Job to JobCredentials so that a job id yields the credentials
                            // the job points at. A missing job, or a job whose key matches no
                            // credentials row, yields no row.
                            cmd.CommandText =
                                "select q2.[JobCredentialsId], q2.[Name], q2.[Version], q2.[JobCredentials], q2.[SqlConnection], q2.[ServerType], q2.[Oid], q2.[JobCredentialsGlobalId] from [Job] q1 inner join [JobCredentials] q2 on q2.[JobCredentialsId] = q1.[JobCredentialsId] where q1.[JobId] = @JobId";
                            cmd.Parameters.Add(
                                new SQLiteParameter($"@{nameof(JobId)}", DbType.Int32)
                                    { Value = request.JobId.LocalId });
                        }
                        else if (!string.IsNullOrEmpty(request.Name) && request.ServerType.HasValue)
                        {
                            // For LocalSqlServer this also matches rows stored as Undefined, while
                            // other types must match exactly. If several rows match, the first one
                            // returned is used.
                            var serverTypeCondition = GetServerTypeCondition(request.ServerType.Value, nameof(ServerType));

                            cmd.CommandText =
                                $"select [JobCredentialsId], [Name], [Version], [JobCredentials], [SqlConnection], [ServerType], [Oid], [JobCredentialsGlobalId] from [JobCredentials] where [Name] = @Name {serverTypeCondition}";
                            cmd.Parameters.Add(
                                new SQLiteParameter("@Name", DbType.String)
                                    { Value = request.Name });
                        }
                        else
                        {
                            // The message carries the request's type name and its ToString text.
                            throw new ArgumentException(
                                string.Format(
                                    Strings.Ws_RequestPropertiesNullError1,
                                    $"{request.GetType().Name}/ {request}"),
                                nameof(request));
                        }

                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The factory reads the current row, so it is built only after
                                // Read has returned true.
                                var jobCredentialsInfoFactory = new JobCredentialsFactory(reader);
                                result = jobCredentialsInfoFactory.Create();
                            }
                            else
                            {
                                logger.Debug($"{nameof(this.LoadJobCredentialsInfo)}. Credentials not found.");
                                result = null;
                            }
                        }
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(this.LoadJobCredentialsInfo));
                    throw;
                }
            }

            logger.Debug($"{nameof(this.LoadJobCredentialsInfo)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Opens a connection and extracts the credential fragments embedded in each job's stored
        /// XML.
        /// </summary>
        public List<Tuple<LocalSqlJobCredentialsInfo, int>> LoadCredentialsFromJob()
        {
            List<Tuple<LocalSqlJobCredentialsInfo, int>> result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadCredentialsFromJob(connection);
            }

            return result;
        }

        /// <summary>
        /// Scans every Job row, parses its JobInfo XML, and builds one unsaved
        /// LocalSqlJobCredentialsInfo per job, paired with that job's id. Nothing is written, and
        /// each entry has no Id and Version 0, so saving them is left to the caller. Jobs holding
        /// identical credentials still produce separate entries.
        /// </summary>
        private List<Tuple<LocalSqlJobCredentialsInfo, int>> LoadCredentialsFromJob(
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug(nameof(this.LoadCredentialsFromJob));

            List<Tuple<LocalSqlJobCredentialsInfo, int>> result = new List<Tuple<LocalSqlJobCredentialsInfo, int>>();
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "select [JobId], [JobInfo] from [Job]";
                        using (var reader = cmd.ExecuteReader())
                        {
                            // The ordinals are looked up once, before the loop, for the two
                            // selected columns.
                            var idOrdinal = reader.GetOrdinal(nameof(JobId));
                            var jobInfoOrdinal = reader.GetOrdinal("JobInfo");
                            while (reader.Read())
                            {
                                var jobInfo = reader.IsDBNull(jobInfoOrdinal) ? null : reader.GetString(jobInfoOrdinal);
                                // Jobs with a null or empty JobInfo are skipped and produce no
                                // entry.
                                if (string.IsNullOrEmpty(jobInfo))
                                {
                                    continue;
                                }

                                var xmlDocument = new XmlDocument();
                                // LoadXml throws on malformed XML, and that ends the whole scan
                                // through the catch below instead of skipping only that job.
                                xmlDocument.LoadXml(jobInfo);
                                // The credentials element and the backup connection element are
                                // kept as their full outer XML. A missing element becomes an empty
                                // string, while GenerateName still receives the node, which may be
                                // null.
                                var xmlJobCreds = xmlDocument.SelectSingleNode("/IJobInfo/JobCredentials");
                                var jobCredentialsText = xmlJobCreds?.OuterXml ?? string.Empty;
                                var xmlDatabaseCreds = xmlDocument.SelectSingleNode("/IJobInfo/DatabaseBackupInfo/ConnectionInfo");
                                var databaseCredentialsText = xmlDatabaseCreds?.OuterXml ?? string.Empty;

                                // The XML is parsed before this check, but a row with a null JobId
                                // contributes no entry.
                                if (!reader.IsDBNull(idOrdinal))
                                {
                                    var jobId = reader.GetInt32(idOrdinal);
                                    var localJobCreds = new LocalSqlJobCredentialsInfo
                                                            {
                                                                Id = null,
                                                                Name = LocalSqlJobCredentialsInfo.GenerateName(xmlJobCreds, xmlDatabaseCreds),
                                                                Version = 0,
                                                                JobCredentials = jobCredentialsText,
                                                                SqlConnection = databaseCredentialsText,
                                                                JobIds = new[] { jobId }
                                                            };
                                    // The job id appears twice, once in JobIds and once as the
                                    // tuple's second item.
                                    result.Add(new Tuple<LocalSqlJobCredentialsInfo, int>(localJobCreds, jobId));
                                }
                            }
                        }
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(this.LoadCredentialsFromJob));
                    throw;
                }
            }

            logger.Debug($"{nameof(this.LoadCredentialsFromJob)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Opens a connection and returns the raw SQL connection data for a request, or null when
        /// nothing matches.
        /// </summary>
        public SqlConnectionRaw LoadSqlConnection(JobCredentialsRequest request)
        {
            SqlConnectionRaw result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadSqlConnection(request, connection);
            }

            return result;
        }

        /// <summary>
        /// Uses the same request priority as LoadJobCredentialsInfo: JobCredentialsId, then JobId,
        /// then Name with ServerType, and ArgumentException otherwise. When no row matches, the
        /// result keeps its initial null.
        /// </summary>
        private SqlConnectionRaw LoadSqlConnection(JobCredentialsRequest request, DbConnection connection, TransactionHandler transaction = null)
        {
            SqlConnectionRaw result = null;
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        if (request.JobCredentialsId != null)
                        {
                            request.JobCredentialsId.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                            cmd.CommandText =
                                "select [JobCredentialsId], [SqlConnection], [ServerType], [Name] from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId";
                            cmd.Parameters.Add(
                                new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int64)
                                    { Value = request.JobCredentialsId.LocalId });
                        }
                        else if (request.JobId != null)
                        {
                            cmd.CommandText =
                                "select q2.[JobCredentialsId], q2.[SqlConnection], q2.[ServerType], q2.[Name] from [Job] q1 inner join [JobCredentials] q2 on q2.[JobCredentialsId] = q1.[JobCredentialsId] where q1.[JobId] = @JobId";
                            cmd.Parameters.Add(
                                new SQLiteParameter($"@{nameof(JobId)}", DbType.Int32)
                                    { Value = request.JobId.LocalId });
                        }
                        else if (!string.IsNullOrEmpty(request.Name) && request.ServerType.HasValue)
                        {
                            var serverTypeCondition = GetServerTypeCondition(
                                request.ServerType.Value,
                                nameof(ServerType));
                            cmd.CommandText =
                                $"select [Name], [JobCredentialsId], [SqlConnection], [ServerType] from [JobCredentials] where [Name] = @Name {serverTypeCondition}";
                            cmd.Parameters.Add(
                                new SQLiteParameter("@Name", DbType.String)
                                    { Value = request.Name });
                        }
                        else
                        {
                            throw new ArgumentException(
                                string.Format(
                                    Strings.Ws_RequestPropertiesNullError1,
                                    $"{request.GetType().Name}/ {request}"),
                                nameof(request));
                        }

                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var jobCredentialsInfoFactory = new JobCredentialsFactory(reader);
                                // CreateRaw builds the result from the row the reader is
                                // positioned on.
                                result = jobCredentialsInfoFactory.CreateRaw();
                            }
                        }
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    Log.Error(e, nameof(this.LoadSqlConnection));
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Opens a connection and returns only the JobCredentials text for a request.
        /// </summary>
        public string LoadJobCredentials(JobCredentialsRequest request)
        {
            string result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadJobCredentials(request, connection);
            }

            return result;
        }

        /// <summary>
        /// Returns the JobCredentials column of the matched row. The result is null both when no
        /// row matches and when the column is null, so a caller cannot tell those two cases apart
        /// from the return value. The lookup priority is the same as in the other request-based
        /// loaders.
        /// </summary>
        private string LoadJobCredentials(
            JobCredentialsRequest request,
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug($"{nameof(this.LoadJobCredentials)}. Request: \"{request}\"");

            string result;
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    // Only the JobCredentialsId is synced, once, before the branch is chosen.
                    request.JobCredentialsId?.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                    using (var cmd = connection.CreateCommand())
                    {
                        if (request.JobCredentialsId != null)
                        {
                            cmd.CommandText =
                                "select [JobCredentials] from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId";
                            cmd.Parameters.Add(
                                new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int64)
                                    { Value = request.JobCredentialsId.LocalId });
                        }
                        else if (request.JobId != null)
                        {
                            cmd.CommandText =
                                "select q2.[JobCredentials]from [Job] q1 inner join [JobCredentials] q2 on q2.[JobCredentialsId] = q1.[JobCredentialsId] where q1.[JobId] = @JobId";
                            cmd.Parameters.Add(
                                new SQLiteParameter($"@{nameof(JobId)}", DbType.Int32)
                                    { Value = request.JobId.LocalId });
                        }
                        else if (!string.IsNullOrEmpty(request.Name) && request.ServerType.HasValue)
                        {
                            var serverTypeCondition = GetServerTypeCondition(request.ServerType.Value, nameof(ServerType));
                            cmd.CommandText =
                                $"select [JobCredentials] from [JobCredentials] where [Name] = @Name {serverTypeCondition}";
                            cmd.Parameters.Add(
                                new SQLiteParameter("@Name", DbType.String)
                                    { Value = request.Name });
                        }
                        else
                        {
                            // This branch uses a different message resource from the other
                            // request-based loaders and includes only the request's type name.
                            throw new ArgumentException(
                                string.Format(Strings.Job_InvalidArgumentValueError1, request.GetType().Name),
                                nameof(request));
                        }

                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var ordinal = reader.GetOrdinal("JobCredentials");
                                result = reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(this.LoadJobCredentials));
                    throw;
                }
            }

            logger.Debug($"{nameof(this.LoadJobCredentials)}. Return: \"{result}\".");
            return result;
        }

        /// <summary>
        /// Opens a connection and lists the jobs that reference one credentials row.
        /// </summary>
        public JobShortInfo[] LoadLinkedJobsShort(JobCredentialsId jobCredentialsId)
        {
            JobShortInfo[] result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadLinkedJobsShort(jobCredentialsId, connection);
            }

            return result;
        }

        /// <summary>
        /// Returns each Job whose JobCredentialsId equals the synced local key, with its name,
        /// schedule flag, and both local and global job ids. No match gives an empty array, not
        /// null.
        /// </summary>
        private JobShortInfo[] LoadLinkedJobsShort(
            JobCredentialsId jobCredentialsId,
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug($"{nameof(this.LoadLinkedJobsShort)}. JobCredentialsId: \"{jobCredentialsId}\"");

            var result = new List<JobShortInfo>();
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    jobCredentialsId.SyncToLocalDb(this.DatabaseHandler, connection, transactionHandler);
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "select [JobId], [JobName], [IsScheduled], [JobGlobalId] from [Job] where [JobCredentialsId] = @JobCredentialsId";
                        cmd.Parameters.Add(
                            new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int64)
                                { Value = jobCredentialsId.LocalId });
                        using (var reader = cmd.ExecuteReader())
                        {
                            var jobIdOrdinal = reader.GetOrdinal(nameof(JobId));
                            var nameOrdinal = reader.GetOrdinal("JobName");
                            var isScheduledOrdinal = reader.GetOrdinal("IsScheduled");
                            var jobGlobalIdOrdinal = reader.GetOrdinal("JobGlobalId");
                            while (reader.Read())
                            {
                                // The JobId is built from the local and global ids, both read with
                                // GetInt32.
                                var jobInfo = new JobShortInfo
                                                  {
                                                      Id = new JobId(
                                                          reader.GetInt32(jobIdOrdinal),
                                                          reader.GetInt32(jobGlobalIdOrdinal)),
                                                      Name = reader.GetString(nameOrdinal),
                                                      IsScheduled = reader.GetBoolean(isScheduledOrdinal)
                                                  };
                                result.Add(jobInfo);
                            }
                        }
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(this.LoadLinkedJobsShort));
                    throw;
                }
            }

            var jobsArray = result.ToArray();
            logger.Debug($"{nameof(this.LoadLinkedJobsShort)}. Return: \"{jobsArray}\"");
            return jobsArray;
        }

        /// <summary>
        /// Opens a connection and loads a full record by id. Unlike the request overload, it
        /// returns an empty object instead of null when nothing matches.
        /// </summary>
        public JobCredentialsShortInfo LoadJobCredentialsInfo(JobCredentialsId jobCredentialsId)
        {
            JobCredentialsShortInfo result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadJobCredentialsInfo(jobCredentialsId, connection);
            }

            return result;
        }

        /// <summary>
        /// Binds the id's LocalId directly without calling SyncToLocalDb, so LocalId must already
        /// hold the row's local key for the lookup to find it.
        /// </summary>
        private JobCredentialsShortInfo LoadJobCredentialsInfo(
            JobCredentialsId jobCredentialsId,
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug(
                $"{nameof(this.LoadJobCredentialsInfo)}. Begin. DataSource: \"{connection.DataSource}\".");

            JobCredentialsShortInfo result;
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "select [JobCredentialsId], [Name], [Version], [JobCredentials], [SqlConnection], [ServerType], [Oid], [JobCredentialsGlobalId]from [JobCredentials] where [JobCredentialsId] = @JobCredentialsId";
                        cmd.Parameters.Add(
                            new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int32)
                                { Value = jobCredentialsId.LocalId });
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var jobCredentialsInfoFactory = new JobCredentialsFactory(reader);
                                result = jobCredentialsInfoFactory.Create();
                            }
                            else
                            {
                                // No row yields a new, empty LocalSqlJobCredentialsInfo, so
                                // callers have to inspect its contents rather than test for null.
                                result = new LocalSqlJobCredentialsInfo();
                            }
                        }
                    }

                    transactionHandler?.Commit();
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(this.LoadJobCredentialsInfo));
                    throw;
                }
            }

            logger.Debug(nameof(this.LoadJobCredentialsInfo) + ". Return: \"{0}\".", result);

            return result;
        }

        /// <summary>
        /// Opens a connection and passes usedOnly and serverTypes unchanged to the overload that
        /// takes a connection.
        /// </summary>
        public JobCredentialsShortInfo[] LoadAllJobCredentialsInfo(bool usedOnly, ServerType[] serverTypes)
        {
            JobCredentialsShortInfo[] result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadAllJobCredentialsInfo(usedOnly, serverTypes, connection);
            }
            return result;
        }

        /// <summary>
        /// Opens a connection and lists the short records for the given server types.
        /// </summary>
        public JobCredentialsShortInfo[] LoadAllJobCredentialsShortInfo(ServerType[] serverTypes)
        {
            JobCredentialsShortInfo[] result;
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                result = this.LoadAllJobCredentialsShortInfo(serverTypes, connection);
            }
            return result;
        }

        /// <summary>
        /// Builds an optional filter, runs one select, and maps each row through a single
        /// JobCredentialsFactory via CreateShort. It returns an array, which is empty when no row
        /// matches.
        /// </summary>
        private JobCredentialsShortInfo[] LoadAllJobCredentialsShortInfo(
            ServerType[] serverTypes,
            DbConnection connection,
            TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug($"{nameof(this.LoadAllJobCredentialsShortInfo)}. Begin. DataSource: \"{connection.DataSource}\".");

            // A null or empty serverTypes gives no where clause, so every row is returned.
            // Otherwise Undefined is added when absent, and the types are inlined as bytes.
            // Example: [LocalSqlServer] becomes where [ServerType] in (LocalSqlServer's
            // byte,Undefined's byte). A list that already contains Undefined is used as is,
            // duplicates included.
            var whereInServerTypeCondition = serverTypes == null || serverTypes.Length == 0
                ? string.Empty
                : "where [ServerType] in (" +
                    string.Join(
                        ",",
                        (serverTypes.Any(x => x == ServerType.Undefined)
                            ? serverTypes
                            : serverTypes.Concat(new[] { ServerType.Undefined })).Select(x => (byte)x)) + ")";

            var jobCredentialsList = new List<JobCredentialsShortInfo>();
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            $"select [JobCredentialsId], [Name], [Version], [ServerType], [JobCredentialsGlobalId] from [JobCredentials] {whereInServerTypeCondition}";
                        using (var reader = cmd.ExecuteReader())
                        {
                            // One factory is bound to the reader before the loop and reused; each
                            // CreateShort call reads the row the last Read moved to.
                            var jobCredentialsInfoFactory = new JobCredentialsFactory(reader);
                            while (reader.Read())
                            {
                                var jobCredentialsInfo = jobCredentialsInfoFactory.CreateShort();
                                jobCredentialsList.Add(jobCredentialsInfo);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, nameof(this.LoadAllJobCredentialsShortInfo));
                    throw;
                }

                // The commit sits after the try block, so it is reached only when reading
                // succeeded; an exception rethrown from the catch skips it.
                transactionHandler?.Commit();
            }

            var result = jobCredentialsList.ToArray();
            logger.Debug(nameof(this.LoadAllJobCredentialsShortInfo) + ". Return: \"{0}\".", result);

            return result;
        }

        /// <summary>
        /// Opens a connection and clears Oid in three tables.
        /// </summary>
        public void CleanAllOid()
        {
            using (var connection = this.DatabaseHandler.CreateDbConnection())
            {
                this.CleanAllOid(connection);
            }
        }

        /// <summary>
        /// Sets Oid to null on every row of job, jobCredentials and Destination in one batched
        /// command, where 1 == 1 matches all rows. SQLite table names are case-insensitive, so the
        /// lowercase names refer to the same tables used elsewhere. There is no try/catch here, so
        /// a failure propagates without being logged.
        /// </summary>
        private void CleanAllOid(DbConnection connection, TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug($"{nameof(this.CleanAllOid)}. Begin.");

            const string commandText = @"
            update [job] 
            set [Oid] = null
            where 1 == 1;

            update [jobCredentials]
            set [Oid] = null
            where 1 == 1;

            update [Destination]
            set [Oid] = null
            where 1 == 1;";

            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    cmd.ExecuteNonQuery();
                }

                transactionHandler?.Commit();
            }

            logger.Debug($"{nameof(this.CleanAllOid)}. Return.");
        }

        /// <summary>
        /// Gives every credentials row that already has an Oid a new GUID string, leaves rows with
        /// a null Oid untouched, and returns null. It takes the caller's connection and an optional
        /// transaction, so it can run inside a larger unit of work.
        /// </summary>
        internal string ResetJobCredentials(DbConnection connection, TransactionHandler transaction = null)
        {
            var logger = Log;
            logger.Debug($"{nameof(this.ResetJobCredentials)}. Begin.");
            using (var transactionHandler = this.DatabaseHandler.UseTransaction(connection, transaction))
            {
                using (var cmd1 = connection.CreateCommand())
                {
                    cmd1.CommandText =
                        "select [JobCredentialsId] from [JobCredentials] where [Oid] is not null";
                    // The update command and its two parameters are created once and reused; for
                    // each row only the parameter values change before the command runs.
                    using (var cmd2 = connection.CreateCommand())
                    {
                        cmd2.CommandText = "update [JobCredentials] set [Oid] = @Oid where [JobCredentialsId] = @JobCredentialsId";
                        var idParameter = new SQLiteParameter($"@{nameof(JobCredentialsId)}", DbType.Int32);
                        var oidParameter = new SQLiteParameter("@Oid", DbType.String);
                        cmd2.Parameters.Add(idParameter);
                        cmd2.Parameters.Add(oidParameter);
                        // The reader stays open while cmd2 runs its updates on the same
                        // connection, and each row read gets its own freshly generated GUID.
                        using (var reader1 = cmd1.ExecuteReader())
                        {
                            var idOrdinal = reader1.GetOrdinal(nameof(JobCredentialsId));
                            while (reader1.Read())
                            {
                                idParameter.Value = reader1.GetInt32(idOrdinal);
                                oidParameter.Value = Guid.NewGuid().ToString();
                                cmd2.ExecuteNonQuery();
                            }
                        }
                    }
                }

                transactionHandler?.Commit();
            }

            logger.Debug("{0}. Return: \"{1}\".", nameof(this.ResetJobCredentials), (object)null);
            return null;
        }

        /// <summary>
        /// Resolves the logger on each access. Most methods copy it into a local at the start and
        /// reuse that copy.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
