/*
 * Reads and writes rows of the destination table in a SQLite database, using the connection and
 * transaction helpers of a ContextDatabaseHandler. Each public method opens a connection, hands it
 * to a private or internal overload that wraps its SQL in UseTransaction, and disposes the
 * connection on return. A caller that already holds a connection and a TransactionHandler can pass
 * them in, so several steps share one transaction. Saving, updating access info and deleting
 * notify listeners through RaiseDestinationChanged once the database work is done, and deleting
 * also clears job-destination data. ResetDestinations gives each row that has an Oid a new GUID,
 * clears stored OAuth tokens, deletes per-object result rows and gathers warning text for OAuth
 * destinations linked to a job.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NLog;
using Net.Tortevik.PRINORA.Defs.Lic;
using Net.Tortevik.PRINORA.Defs.Lic.Ext;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data.Requests;
using Net.Tortevik.DorneDex.Context.Context.Data.Validation;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Messages.Data.Destination;
using Net.Tortevik.DorneDex.Messages.Data.Job;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    /// <summary>
    /// Data-access object for the destination table. Public members take plain arguments, create a
    /// connection via DatabaseHandler.CreateDbConnection and dispose it when they finish. The
    /// private and internal overloads take an existing connection and, in most cases, an optional
    /// TransactionHandler. Table and column names come from DestinationTable constants. Values are
    /// bound through named SQLite parameters, each named after its column with an @ prefix.
    /// </summary>
    public class DestinationDatabaseHandler 
    {
        /// <summary>
        /// Stores the given handler as is, with no null check, so a null handler fails only when a
        /// method first uses DatabaseHandler.
        /// </summary>
        public DestinationDatabaseHandler(ContextDatabaseHandler databaseHandler)
        {
            DatabaseHandler = databaseHandler;
        }

        /// <summary>
        /// Supplies connections and transactions, and exposes the Handler whose
        /// RaiseDestinationChanged notifies listeners after writes.
        /// </summary>
        public ContextDatabaseHandler DatabaseHandler { get; }

        /// <summary>
        /// Opens a short-lived connection for this one query and disposes it once the overload
        /// returns. The result is null when the destination table holds no rows.
        /// </summary>
        public DestinationId GetMaxDestinationId()
        {
            DestinationId result;
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                result = GetMaxDestinationId(dbc);
            }

            return result;
        }

        /// <summary>
        /// Sorts by local id in descending order and reads only the first row, so the result is the
        /// largest local id paired with that row's global id. Example: rows with local ids 3, 9 and
        /// 5 give the DestinationId built from 9 and its global id.
        /// </summary>
        DestinationId GetMaxDestinationId(DbConnection connection)
        {
            var log = Log;
            log.Debug("GetMaxDestinationId");

            DestinationId result;
            // No outer transaction is passed here, so UseTransaction works on this connection
            // alone. The null-conditional Commit below copes with UseTransaction returning no
            // handler.
            using (var trh = DatabaseHandler.UseTransaction(connection))
            {
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            $"select [{DestinationTable.DestinationIdFieldName}], [{DestinationTable.DestinationGlobalIdFieldName}] from [{DestinationTable.DestinationTableName}] order by [{DestinationTable.DestinationIdFieldName}] desc";

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Ordinals are looked up by column name, so the order of the
                                // select list does not matter when reading.
                                var idIndex = reader.GetOrdinal(DestinationTable.DestinationIdFieldName);
                                var idGlobalIndex = reader.GetOrdinal(DestinationTable.DestinationGlobalIdFieldName);

                                var destinationId   = reader.GetInt32(idIndex);
                                var globalId        = reader.GetInt32(idGlobalIndex);
                                result = new DestinationId(destinationId, globalId);
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }

                    trh?.Commit();
                }
                catch (Exception exception)
                {
                    log.Error(exception, nameof(GetDestinationShortInfo));

                    throw;
                }
            }
            log.Debug($"{nameof(GetMaxDestinationId)}. Return: \"{result}\"");

            return result;
        }

        /// <summary>
        /// Public entry for saving. The local id returned by the internal overload is discarded
        /// here, but on an insert that overload still writes the new id back into
        /// destinationData.DestinationId.
        /// </summary>
        public void SaveDestination(DestinationDataInfo destinationData)
        {
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                SaveDestination(destinationData,
                                dbc);
            }
        }

        /// <summary>
        /// With findOfGlobalid false the argument is matched against the local id column, and with
        /// true against the global id column. The result is null when nothing matches.
        /// </summary>
        public DestinationShortDataInfo GetDestinationShortInfo(int destinationId, bool findOfGlobalid = false)
        {
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                return GetDestinationShortInfo(destinationId, dbc, findOfGlobalid);
            }
        }

        DestinationShortDataInfo GetDestinationShortInfo(
            int destinationId
          , DbConnection connection
          , bool findOfGlobalid = false)
        {
            // The chosen column name is also the parameter name, so the where clause and the
            // SQLiteParameter below always agree. Example: findOfGlobalid true and destinationId
            // 42 compare the global id column with a parameter of the same name bound to 42.
            var finderkeyFieldName = findOfGlobalid
                                         ? DestinationTable.DestinationGlobalIdFieldName
                                         : DestinationTable.DestinationIdFieldName;
            var log = Log;
            log.Debug($"{nameof(GetDestinationShortInfo)}. DestinationId: \"{destinationId}\"");

            DestinationShortDataInfo result;
            using (var trh = DatabaseHandler.UseTransaction(connection))
            {
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            $"select [{DestinationTable.DestinationIdFieldName}], [{DestinationTable.DestinationNameFieldName}], [{DestinationTable.DestinationGlobalIdFieldName}] from [{DestinationTable.DestinationTableName}] where [{finderkeyFieldName}] = @{finderkeyFieldName}";

                        command.Parameters.Add(new SQLiteParameter("@" + finderkeyFieldName, DbType.Int32)
                                               {
                                                   Value = destinationId
                                               });

                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first matching row is read; any further rows with the same
                            // key are ignored.
                            if (reader.Read())
                            {
                                var idIndex       = reader.GetOrdinal(DestinationTable.DestinationIdFieldName);
                                var nameIndex     = reader.GetOrdinal(DestinationTable.DestinationNameFieldName);
                                var globalidIndex = reader.GetOrdinal(DestinationTable.DestinationGlobalIdFieldName);

                                var destinationid = reader.GetInt32(idIndex);
                                var name = reader.GetString(nameIndex);
                                var globalId = reader.GetInt32(globalidIndex);

                                // The result carries both ids as stored in the row, whichever one
                                // was searched by, plus the name. DestinationType is left unset
                                // here.
                                result = new DestinationShortDataInfo
                                         {
                                             DestinationId = new DestinationId(destinationid, globalId)
                                           , DestinationName = name
                                         };
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }

                    trh?.Commit();
                }
                catch (Exception exception)
                {
                    log.Error(exception, nameof(GetDestinationShortInfo));

                    throw;
                }
            }
            log.Debug($"{nameof(GetDestinationShortInfo)}. Return: \"{result}\"");

            return result;
        }

        /// <summary>
        /// Inserts or updates one destination row and returns its local id. A missing Oid is filled
        /// with a new GUID string on the caller's object before anything else happens, so that Oid
        /// is written and stays on info afterwards. The stored version, settings and access info
        /// decide whether any write happens. A change event follows only when a write happened.
        /// </summary>
        internal int SaveDestination(DestinationDataInfo info, DbConnection connection, TransactionHandler transaction = null)
        {
            if (string.IsNullOrEmpty(info.Oid))
            {
                info.Oid = Guid.NewGuid().ToString();
            }
            int result;
            bool raiseChange;

            // The caller's transaction, if any, is passed on, so reading the current record and
            // writing below share it.
            using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
            {
                // When no row exists, the result is the default tuple, and its null version
                // selects the insert path.
                var (destinationVersion, destinationSettings, accessInfo) = LoadDestinationRecord(info.DestinationId.LocalId, connection, trh);
                // A write happens only in these cases: there is no stored version, the stored
                // version is lower than the incoming one, or the versions are equal and the
                // settings or access info text differ. Example: stored 4 against incoming 4 with
                // identical strings skips the write. Stored 4 against incoming 3 is also skipped,
                // so an older version never replaces a newer one. String != compares by value.
                if (destinationVersion == null
                 || destinationVersion.Value < info.DestinationVersion
                 || (destinationVersion.Value == info.DestinationVersion && (destinationSettings != info.DestinationSettings || accessInfo != info.AccessInfo)))
                {
                    using (var command = connection.CreateCommand())
                    {
                        // The insert form ends with a select of last_insert_rowid, so
                        // ExecuteScalar below returns the id SQLite assigned. The update form
                        // matches rows on the local id from info.
                        command.CommandText = 
                            destinationVersion == null
                                ? $"begin transaction;insert into [{DestinationTable.DestinationTableName}] ([{DestinationTable.DestinationTypeFieldName}], [{DestinationTable.DestinationNameFieldName}], [{DestinationTable.DestinationSettingsFieldName}], [{DestinationTable.AccessInfoFieldName}], [{DestinationTable.DestinationVersionFieldName}], [{DestinationTable.DestinationGlobalIdFieldName}], [{DestinationTable.LastModifiedAtFieldName}], [{DestinationTable.DestinationOidFieldName}]) values(@{DestinationTable.DestinationTypeFieldName}, @{DestinationTable.DestinationNameFieldName}, @{DestinationTable.DestinationSettingsFieldName}, @{DestinationTable.AccessInfoFieldName}, @{DestinationTable.DestinationVersionFieldName}, @{DestinationTable.DestinationGlobalIdFieldName}, @{DestinationTable.LastModifiedAtFieldName}, @{DestinationTable.DestinationOidFieldName}); select last_insert_rowid(); commit transaction;"
                                : $"update [{DestinationTable.DestinationTableName}] set [{DestinationTable.DestinationTypeFieldName}] = @{DestinationTable.DestinationTypeFieldName}, [{DestinationTable.DestinationNameFieldName}] = @{DestinationTable.DestinationNameFieldName}, [{DestinationTable.DestinationSettingsFieldName}] = @{DestinationTable.DestinationSettingsFieldName}, [{DestinationTable.AccessInfoFieldName}] = @{DestinationTable.AccessInfoFieldName}, [{DestinationTable.DestinationVersionFieldName}] = @{DestinationTable.DestinationVersionFieldName}, [{DestinationTable.DestinationGlobalIdFieldName}] = @{DestinationTable.DestinationGlobalIdFieldName}, [{DestinationTable.LastModifiedAtFieldName}] = @{DestinationTable.LastModifiedAtFieldName}, [{DestinationTable.DestinationOidFieldName}] = @{DestinationTable.DestinationOidFieldName} where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                        // Both statements share one parameter set. LastModifiedAt is always
                        // stamped with the current UTC time, and
                        // LoadLastModifedDestinationDataInfo sorts on that column.
                        command.Parameters.AddRange(
                                                    new[]
                                                    {
                                                        new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) { Value = info.DestinationId.LocalId }
                                                        , new SQLiteParameter("@"+DestinationTable.DestinationTypeFieldName, DbType.Int16) {Value = info.DestinationType }
                                                        , new SQLiteParameter("@"+DestinationTable.DestinationNameFieldName, DbType.String) {Value = info.DestinationName }
                                                        , new SQLiteParameter("@"+DestinationTable.DestinationSettingsFieldName, DbType.String) { Value = info.DestinationSettings }
                                                        , new SQLiteParameter("@"+DestinationTable.AccessInfoFieldName, DbType.String) { Value = info.AccessInfo }
                                                        , new SQLiteParameter("@"+DestinationTable.DestinationVersionFieldName, DbType.Int32) { Value = info.DestinationVersion }
                                                        , new SQLiteParameter("@"+DestinationTable.DestinationGlobalIdFieldName, DbType.Int32) { Value = info.DestinationId.GlobalId }
                                                        , new SQLiteParameter("@"+DestinationTable.LastModifiedAtFieldName, DbType.DateTime) { Value = DateTime.UtcNow }
                                                        , new SQLiteParameter("@"+DestinationTable.DestinationOidFieldName, DbType.String) { Value = info.Oid }
                                                    });
                        if (destinationVersion == null)
                        {
                            // ExecuteScalar returns the selected row id. Convert.ToInt32 narrows
                            // it to the int used for local ids.
                            result = Convert.ToInt32(command.ExecuteScalar());
                            // The caller's info now points at the newly assigned local id and
                            // keeps the global id it came with, so the change event below reports
                            // the real row.
                            info.DestinationId = new DestinationId(result, info.DestinationId.GlobalId);
                        }
                        else
                        {
                            command.ExecuteNonQuery();
                            // An update leaves the local id unchanged, so the one from info is
                            // returned.
                            result = info.DestinationId.LocalId;
                        }
                    }

                    raiseChange = true;
                }
                else
                {
                    raiseChange = false;
                    // Nothing was written. The caller still gets back the local id it passed in,
                    // and no event is raised.
                    result = info.DestinationId.LocalId;
                }
                trh?.Commit();
            }

            // The event is raised after the transaction block has been left. It uses
            // EntityAction.Updated for both an insert and an update, and carries id, type and
            // name.
            if (raiseChange)
            {
                DatabaseHandler.Handler?.RaiseDestinationChanged(new ConfigurationShortInfo
                                                                 {
                                                                     Id = info.DestinationId
                                                                   , DestinationType = info.DestinationType
                                                                   , Name = info.DestinationName
                                                                 }
                                                               , EntityAction.Updated);
            }

            return result;
        }

        (int? destinationVersion, string destinationSettings, string accessInfo) LoadDestinationRecord(int destinationId, DbConnection connection, TransactionHandler transaction = null)
        {
            (int? destinationVersion, string destinationSettings, string accessInfo) result = default;
            // Reads the version, settings and access info for one local id, mapping each NULL
            // column to null. When no row matches, all three tuple members stay null, and
            // SaveDestination treats that as a new destination. Columns are read by positions 0 to
            // 2, so these reads depend on the order of the select list.
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    $"select [{DestinationTable.DestinationVersionFieldName}], [{DestinationTable.DestinationSettingsFieldName}], [{DestinationTable.AccessInfoFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) {Value = destinationId });

                // The command is created before the transaction handler is requested. The
                // transaction handed in by SaveDestination is passed straight through to
                // UseTransaction.
                using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result.destinationVersion = reader.IsDBNull(0) ? (int?)null : reader.GetInt32(0);
                            result.destinationSettings = reader.IsDBNull(1) ? null : reader.GetString(1);
                            result.accessInfo = reader.IsDBNull(2) ? null : reader.GetString(2);
                        }
                    }
                    trh?.Commit();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the raw access info text of one destination by local id, or null, on a fresh
        /// connection.
        /// </summary>
        public string LoadDestinationAccessInfo(int destinationId)
        {
            string result;
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                result = LoadDestinationAccessInfo(destinationId, dbc);
            }

            return result;
        }

        /// <summary>
        /// A missing row and a NULL access info column both give null, so the result alone cannot
        /// tell the two apart.
        /// </summary>
        string LoadDestinationAccessInfo(int destinationId, DbConnection connection,
                                         TransactionHandler transaction = null)
        {
            string result;
            using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        $"select [{DestinationTable.AccessInfoFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                    command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) {Value = destinationId});

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var accessInfoIndex = reader.GetOrdinal(DestinationTable.AccessInfoFieldName);
                            result = reader.IsDBNull(accessInfoIndex) ? null : reader.GetString(accessInfoIndex);
                        }
                        else
                        {
                            result = null;
                        }
                    }
                }

                trh?.Commit();
            }

            return result;
        }

        /// <summary>
        /// Replaces only the access info column of the row with this local id, then notifies
        /// listeners.
        /// </summary>
        public void SaveDestinationAccessInfo(int destinationId, string accessInfo)
        {
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                SaveDestinationAccessInfo(destinationId, accessInfo, dbc);
            }
        }

        /// <summary>
        /// The update touches no other column, not even LastModifiedAt. An id with no row updates
        /// nothing and raises no error, yet the change event below is still raised.
        /// </summary>
        void SaveDestinationAccessInfo(int destinationId, string accessInfo, DbConnection connection, TransactionHandler transaction = null)
        {
            var log = Log;

            log.Debug($"{nameof(SaveDestinationAccessInfo)}. DestinationId: \"{destinationId}\"");

            try
            {
                using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            $"update [{DestinationTable.DestinationTableName}] set [{DestinationTable.AccessInfoFieldName}] = @{DestinationTable.AccessInfoFieldName} where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                        command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) {Value = destinationId});
                        command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.AccessInfoFieldName, DbType.String)
                                               {Value = accessInfo});

                        command.ExecuteNonQuery();
                    }

                    trh?.Commit();
                }
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(SaveDestinationAccessInfo));

                throw;
            }

            log.Debug($"{nameof(SaveDestinationAccessInfo)}. Raising OnDestinationChanged event handlers... DestinationId: \"{destinationId}\"");

            // The notification goes out after the transaction block has been left. It carries only
            // a DestinationId built from the local id, with no type or name.
            DatabaseHandler.Handler?.RaiseDestinationChanged(new ConfigurationShortInfo
                                                             {
                                                                 Id = new DestinationId(destinationId)
                                                             }, EntityAction.Updated);

            log.Debug($"{nameof(SaveDestinationAccessInfo)}. Return");
        }

        /// <summary>
        /// Returns the stored type code for a local id, or null when no such row exists.
        /// </summary>
        public short? LoadDestinationType(int destinationId)
        {
            short? result;
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                result = LoadDestinationType(destinationId, dbc);
            }

            return result;
        }

        short? LoadDestinationType(int destinationId, DbConnection connection, TransactionHandler transaction = null)
        {
            var log = Log;

            log.Debug($"{nameof(LoadDestinationType)}. DestinationId: \"{destinationId}\"");

            short? result;
            try
            {
                using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            $"select [{DestinationTable.DestinationTypeFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                        command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) {Value = destinationId});

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var destinationTypeIndex = reader.GetOrdinal(DestinationTable.DestinationTypeFieldName);
                                // A present row with a NULL type column gives 0 rather than null,
                                // so null always means the row is missing.
                                result = reader.IsDBNull(destinationTypeIndex)
                                             ? (short)0
                                             : reader.GetInt16(destinationTypeIndex);
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }
                    trh?.Commit();
                }
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(LoadDestinationType));

                throw;
            }

            log.Debug($"{nameof(LoadDestinationType)}. Return: \"{result}\"");

            return result;
        }

        /// <summary>
        /// Deletes by local id on a fresh connection.
        /// </summary>
        public void DeleteDestination(int destinationId)
        {
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                DeleteDestination(destinationId, dbc);
            }
        }

        /// <summary>
        /// Deletes the row. If the row existed and a context handler is present, it then removes
        /// the job-destination data for the same local id and raises a Deleted event. Exceptions
        /// are logged and rethrown.
        /// </summary>
        void DeleteDestination(int destinationId, DbConnection connection, TransactionHandler transaction = null)
        {
            var log = Log;

            log.Debug($"{nameof(DeleteDestination)}. DestinationId: \"{destinationId}\"");

            try
            {
                IConfigurationShortInfo destinationConfigurationShortInfo;
                ContextHandler contextHandler;
                
                using (var command = connection.CreateCommand())
                {
                    // The delete command is built here but runs only inside the transaction below.
                    command.CommandText = $"delete from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                    command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName) {Value = destinationId});

                    using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
                    {
                        try
                        {
                            // Type and name are read before the delete, in the same transaction,
                            // because the row is gone afterwards and the Deleted event needs them.
                            // A null here means there was no row to delete.
                            destinationConfigurationShortInfo = LoadConfigurationShortInfo(destinationId, connection, trh);
                            command.ExecuteNonQuery();

                            trh?.Commit();
                        }
                        catch (Exception exception)
                        {
                            log.Error(exception, nameof(DeleteDestination));

                            throw;
                        }
                    }
                }


                 // The handler is read once into a local, so the null check and the event call use
                 // the same instance.
                 contextHandler = DatabaseHandler.Handler;

                log.Debug($"{nameof(DeleteDestination)}. Raising OnDestinationChanged event handlers... DestinationId: \"{destinationId}\"");

                // Without a handler, or when no row existed, neither the job-destination cleanup
                // nor the event takes place.
                if (contextHandler != null && destinationConfigurationShortInfo != null)
                {
                    // The cleanup runs through a separate RoutinesDatabaseHandler after the
                    // delete's transaction block has been left, and that handler is disposed right
                    // after the request.
                    using (var dbHandler = new RoutinesDatabaseHandler(DatabaseHandler.Handler))
                    {
                        dbHandler.DeleteJobDestinationData(new DeleteJobDestinationDataRequest
                                                           {
                                                               LocalDestinationId = destinationId
                                                           });
                    }

                    contextHandler.RaiseDestinationChanged(destinationConfigurationShortInfo, EntityAction.Deleted);
                }
            }
            catch (Exception exception)
            {
                log.Error(exception, nameof(DeleteDestination));
                throw;
            }

            log.Debug($"{nameof(DeleteDestination)}. Return");
        }

        /// <summary>
        /// Builds the type and name summary used for change events, with an id that holds only the
        /// local id. Returns null when no row matches.
        /// </summary>
        IConfigurationShortInfo LoadConfigurationShortInfo(int destinationId, DbConnection connection, TransactionHandler transaction)
        {
            var log = Log;
            log.Debug($"{nameof(LoadConfigurationShortInfo)}. DestinationId: \"{destinationId}\"");

            IConfigurationShortInfo result;
            using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            $"select [{DestinationTable.DestinationTypeFieldName}], [{DestinationTable.DestinationNameFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                        command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) { Value = destinationId });

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var destinationTypeIndex = reader.GetOrdinal(DestinationTable.DestinationTypeFieldName);
                                var destinationNameIndex = reader.GetOrdinal(DestinationTable.DestinationNameFieldName);

                                var destinationType = reader.GetInt16(destinationTypeIndex);
                                var destinationName = reader.GetString(destinationNameIndex);

                                result = new ConfigurationShortInfo
                                         {
                                             Id = new DestinationId(destinationId), DestinationType = destinationType, Name = destinationName
                                         };
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }
                    trh?.Commit();
                }
                catch (Exception exception)
                {
                    log.Error(exception, nameof(LoadConfigurationShortInfo));
                    throw;
                }
            }
            log.Debug($"{nameof(LoadConfigurationShortInfo)}. Return: \"{result}\"");

            return result;
        }

        /// <summary>
        /// Loads a destination's ids, type, name and tag on a fresh connection, or null when it is
        /// not found.
        /// </summary>
        public DestinationShortDataInfo LoadDestinationShortDataInfo(DestinationId destinationId)
        {
            DestinationShortDataInfo result;
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                result = LoadDestinationShortDataInfo(destinationId, dbc);
            }

            return result;
        }

        /// <summary>
        /// The DestinationId goes through SyncToLocalDb before the select, and the select then
        /// matches on its LocalId.
        /// </summary>
        DestinationShortDataInfo LoadDestinationShortDataInfo(
            DestinationId destinationId
          , DbConnection connection
          , TransactionHandler transaction = null)
        {
            var log = Log;
            log.Debug($"{nameof(LoadDestinationShortDataInfo)}. Begin. DestintionId: \"{destinationId}\".");
            DestinationShortDataInfo result;

            using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    // This call shares the connection and transaction with the select below and
                    // runs before it.
                    destinationId.SyncToLocalDb(DatabaseHandler, connection, trh);

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            $"select [{DestinationTable.DestinationIdFieldName}], [{DestinationTable.DestinationGlobalIdFieldName}], [{DestinationTable.DestinationTypeFieldName}], [{DestinationTable.DestinationNameFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                        command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) {Value = destinationId.LocalId});

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var destinationNameIndex = reader.GetOrdinal(DestinationTable.DestinationNameFieldName);
                                // The id in the result is rebuilt from the argument's local and
                                // global ids, not read from the row. A NULL name becomes an empty
                                // string.
                                result = new DestinationShortDataInfo
                                         {
                                             DestinationId   = new DestinationId(destinationId.LocalId, destinationId.GlobalId)
                                           , DestinationType = reader.GetInt16(reader.GetOrdinal(DestinationTable.DestinationTypeFieldName))
                                           , DestinationName = reader.IsDBNull(destinationNameIndex)
                                                                   ? string.Empty
                                                                   : reader.GetString(reader.GetOrdinal(DestinationTable.DestinationNameFieldName))
                                         };
                                // The tag comes from a second query on the same connection and
                                // transaction. The short code is cast through ushort to the
                                // DestinationType enum. Through that overload only SFTP
                                // destinations can yield a non-null tag.
                                result.Tag = LoadTag(result.DestinationId, (DestinationType)(ushort)result.DestinationType, connection, trh);
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }
                    trh?.Commit();
                }
                catch (Exception exception)
                {
                    log.Error(exception, nameof(LoadDestinationShortDataInfo));

                    throw;
                }
            }

            log.Debug($"{nameof(LoadDestinationShortDataInfo)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// For any type other than SFTP this returns null without touching the database. For SFTP
        /// it reads the settings column again by local id; a missing row or empty settings also
        /// give null.
        /// </summary>
        string LoadTag(
            DestinationId destinationId
          , DestinationType destinationType
          , DbConnection connection
          , TransactionHandler transaction = null)
        {
            string result;
            if (destinationType == DestinationType.SftpServer)
            {
                using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText =
                            $"select [{DestinationTable.DestinationSettingsFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                        command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) {Value = destinationId.LocalId});

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var settingsIndex = reader.GetOrdinal(DestinationTable.DestinationSettingsFieldName);
                                var destinationSettings =  reader.IsDBNull(settingsIndex)
                                                 ? null
                                                 : reader.GetString(
                                                                    settingsIndex);

                                // Empty settings are never parsed. Non-empty text goes to the XML
                                // overload, which reads the PresetType attribute for SFTP.
                                result = string.IsNullOrEmpty(destinationSettings)
                                             ? null
                                             : LoadTag(destinationSettings, destinationType);
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }
                }
            }
            else
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Parses the settings as XML and returns one attribute of the root element: Protocol for
        /// FTP, PresetType for SFTP. It returns null for any other type or when the attribute is
        /// absent. Example: SFTP settings whose root element carries PresetType="X" give "X".
        /// </summary>
        string LoadTag(string destinationSettings, DestinationType destinationType) =>
            destinationType switch
            {
                DestinationType.FtpServer => XDocument.Parse(destinationSettings).Root.Attribute("Protocol")?.Value,
                DestinationType.SftpServer =>  XDocument.Parse(destinationSettings).Root.Attribute("PresetType")?.Value,
                _ => null,
            };

        /// <summary>
        /// Loads the full record of a destination on a fresh connection; the result is null when it
        /// is not found.
        /// </summary>
        public DestinationDataInfo LoadDestinationDataInfo(DestinationId destinationId)
        {
            DestinationDataInfo result;
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                result = LoadDestinationDataInfo(destinationId, dbc);
            }

            return result;
        }

        /// <summary>
        /// Unlike the short variant, NULL columns map to defaults: 0 for type and version, empty
        /// strings for name, settings, access info and Oid. The record is also validated, and the
        /// tag is derived from the loaded settings without another query.
        /// </summary>
        DestinationDataInfo LoadDestinationDataInfo(
            DestinationId destinationId
          , DbConnection connection
          , TransactionHandler transaction = null)
        {
            var log = Log;
            log.Debug($"{nameof(LoadDestinationDataInfo)}. Begin. DestinationId: \"{destinationId}\".");
            DestinationDataInfo result;

            using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
            {
                destinationId.SyncToLocalDb(DatabaseHandler, connection, trh);

                using (var command = connection.CreateCommand())
                {
                    // Should the id match several rows, the descending sort on version with limit
                    // 1 picks the one with the highest version.
                    command.CommandText =
                        $"select [{DestinationTable.DestinationIdFieldName}], [{DestinationTable.DestinationTypeFieldName}], [{DestinationTable.DestinationNameFieldName}], [{DestinationTable.DestinationSettingsFieldName}], [{DestinationTable.AccessInfoFieldName}], [{DestinationTable.DestinationVersionFieldName}], [{DestinationTable.DestinationGlobalIdFieldName}], [{DestinationTable.DestinationOidFieldName}]\r\nfrom [{DestinationTable.DestinationTableName}]\r\nwhere [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}\r\norder by [{DestinationTable.DestinationVersionFieldName}] desc\r\nlimit 1";

                    command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32) {Value = destinationId.LocalId});

                    using (var reader = command.ExecuteReader())
                    {
                        // Both ids come from the row here, not from the argument.
                        result = !reader.Read()
                                     ? null
                                     : new DestinationDataInfo
                                       {
                                           DestinationId =
                                               new DestinationId(reader.GetInt32(reader.GetOrdinal(DestinationTable.DestinationIdFieldName)), reader.GetInt32(reader.GetOrdinal(DestinationTable.DestinationGlobalIdFieldName)))
                                         , DestinationType = reader.IsDBNull(reader.GetOrdinal(DestinationTable.DestinationTypeFieldName))
                                                                 ? (short)0
                                                                 : reader.GetInt16(reader.GetOrdinal(DestinationTable.DestinationTypeFieldName))
                                         , DestinationName = reader.IsDBNull(reader.GetOrdinal(DestinationTable.DestinationNameFieldName))
                                                                 ? string.Empty
                                                                 : reader.GetString(reader.GetOrdinal(DestinationTable.DestinationNameFieldName))
                                         , DestinationSettings = reader.IsDBNull(reader.GetOrdinal(DestinationTable.DestinationSettingsFieldName))
                                                                     ? string.Empty
                                                                     : reader.GetString(
                                                                                        reader.GetOrdinal(DestinationTable.DestinationSettingsFieldName))
                                         , AccessInfo = reader.IsDBNull(reader.GetOrdinal(DestinationTable.AccessInfoFieldName))
                                                            ? string.Empty
                                                            : reader.GetString(
                                                                               reader.GetOrdinal(DestinationTable.AccessInfoFieldName))
                                         , DestinationVersion = reader.IsDBNull(reader.GetOrdinal(DestinationTable.DestinationVersionFieldName))
                                                                    ? 0
                                                                    : reader.GetInt32(reader.GetOrdinal(DestinationTable.DestinationVersionFieldName))
                                         , Oid = reader.IsDBNull(reader.GetOrdinal(DestinationTable.DestinationOidFieldName))
                                                            ? string.Empty
                                                            : reader.GetString(
                                                                               reader.GetOrdinal(DestinationTable.DestinationOidFieldName))
                                       };
                    }
                    if (result != null)
                    {
                        // Validation runs only for a found record and before the tag is derived.
                        // Anything Validate throws leaves the transaction block before Commit is
                        // reached.
                        DestinationValidator.Validate(result);
                    }

                    if(result != null){
                        // Because the XML overload is called directly with the type, FTP settings
                        // also yield a tag here (the Protocol attribute), unlike in
                        // LoadDestinationShortDataInfo.
                        result.Tag = LoadTag(result.DestinationSettings, (DestinationType)(ushort)result.DestinationType);
                    }
                }

                trh?.Commit();
            }

            log.Debug($"{nameof(LoadDestinationDataInfo)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Finds the most recently modified destination of one type, optionally filtered by a LIKE
        /// pattern on its settings, together with the job it was last linked to.
        /// </summary>
        public JobShortDestinationDataInfo LoadLastModifedDestinationDataInfo(
            short destinationType
          , string settingsLikeText = null)
        {
            JobShortDestinationDataInfo result;
            using (var dbc = DatabaseHandler.CreateDbConnection())
            {
                result = LoadLastModifedDestinationDataInfo(destinationType, settingsLikeText, dbc);
            }

            return result;
        }

        JobShortDestinationDataInfo LoadLastModifedDestinationDataInfo(
            short destinationType
          , string settingsLikeText
          , DbConnection connection
          , TransactionHandler transaction = null)
        {
            var log = Log;
            log.Debug($"{nameof(LoadLastModifedDestinationDataInfo)}. Begin. DestinationType: \"{destinationType}\".");
            JobShortDestinationDataInfo result;

            using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
            {
                try
                {
                    // The pattern goes to LIKE exactly as given, so callers supply their own
                    // wildcards; for example "%abc%" matches settings that contain abc. Null or
                    // empty means no filter and no extra parameter.
                    var settingsFilter = string.IsNullOrEmpty(settingsLikeText) ? string.Empty : $"and [{DestinationTable.DestinationSettingsFieldName}] like @{DestinationTable.DestinationSettingsFieldName}";
                    using (var command = connection.CreateCommand())
                    {
                        // Rows are ordered by LastModifiedAt, which SaveDestination stamps on each
                        // write, and then by local id, so ties resolve to the higher id. Limit 1
                        // keeps only the newest row.
                        command.CommandText =
                            $"select [{DestinationTable.DestinationIdFieldName}], [{DestinationTable.DestinationTypeFieldName}], [{DestinationTable.DestinationNameFieldName}], [{DestinationTable.DestinationSettingsFieldName}], [{DestinationTable.AccessInfoFieldName}], [{DestinationTable.DestinationVersionFieldName}], [{DestinationTable.DestinationGlobalIdFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationTypeFieldName}] = @{DestinationTable.DestinationTypeFieldName} {settingsFilter} order by [{DestinationTable.LastModifiedAtFieldName}] desc, [{DestinationTable.DestinationIdFieldName}] desc limit 1";

                        command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationTypeFieldName, DbType.SByte) {Value = destinationType});
                        if (!string.IsNullOrEmpty(settingsFilter))
                        {
                            command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationSettingsFieldName, DbType.String) {Value = settingsLikeText});
                        }

                        // SingleRow tells the provider only one row is wanted, matching the limit
                        // 1 in the query.
                        using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // Only the columns in the select list are filled in; Oid and Tag stay
                            // unset on this record.
                            result = !reader.Read()
                                         ? null
                                         : new JobShortDestinationDataInfo
                                           {
                                               DestinationData = new DestinationDataInfo
                                                                 {
                                                                     DestinationId           = new DestinationId(reader.GetInt32(reader.GetOrdinal(DestinationTable.DestinationIdFieldName)),reader.GetInt32(reader.GetOrdinal(DestinationTable.DestinationGlobalIdFieldName)))
                                                                   , DestinationType         = reader.GetInt16(reader.GetOrdinal(DestinationTable.DestinationTypeFieldName))
                                                                   , DestinationName         = reader.GetString(reader.GetOrdinal(DestinationTable.DestinationNameFieldName))
                                                                   , DestinationSettings     = reader.GetString(reader.GetOrdinal(DestinationTable.DestinationSettingsFieldName))
                                                                   , AccessInfo              = reader.GetString(reader.GetOrdinal(DestinationTable.AccessInfoFieldName))
                                                                   , DestinationVersion      = reader.GetInt32(reader.GetOrdinal(DestinationTable.DestinationVersionFieldName))
                                                                 }
                                             };
                        }
                    }
                    // The second query runs only when a destination was found. It picks the job
                    // link with the latest LastModifiedAt for that local id. JobId stays null when
                    // the destination has no job link.
                    if (result != null)
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText =
                                $"select [{JobDestinationTable.JobIdFieldName}] from [Jobdestinations] where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName} order by [{JobDestinationTable.LastModifiedAtFieldName}] desc, [{DestinationTable.DestinationIdFieldName}] desc limit 1";

                            command.Parameters.Add(new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32)
                                                   {
                                                       Value = result.DestinationData.DestinationId.LocalId
                                                   });
                            using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                            {
                                result.JobId = reader.Read() ? new JobId(reader.GetInt32(reader.GetOrdinal(JobTable.JobIdFieldName))) : null;
                            }
                        }
                    }
                    trh?.Commit();
                }
                catch (Exception exception)
                {
                    log.Error(exception, nameof(LoadDestinationDataInfo));

                    throw;
                }
            }

            log.Debug($"{nameof(LoadDestinationDataInfo)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Resets every destination row that has a non-null Oid. Each gets a new GUID Oid, OAuth
        /// types have their stored tokens blanked, and the row's entries in the object destination
        /// result table are deleted. Returns the warnings for OAuth destinations linked to a job,
        /// separated by new lines, or null when there are none. All of it runs in one transaction
        /// on the caller's connection.
        /// </summary>
        internal string ResetDestinations(DbConnection connection, TransactionHandler transaction = null)
        {
            var log = Log;
            log.Debug($"{nameof(ResetDestinations)}. Begin.");

            StringBuilder warnings = null;
            string result;

            using (var trh = DatabaseHandler.UseTransaction(connection, transaction))
            {
                using (var command1 = connection.CreateCommand())
                {
                    // Only rows whose Oid is not null are visited; rows without an Oid keep their
                    // data and their result rows.
                    command1.CommandText =
                        $"select [{DestinationTable.DestinationIdFieldName}], [{DestinationTable.AccessInfoFieldName}], [{DestinationTable.DestinationTypeFieldName}] from [{DestinationTable.DestinationTableName}] where [{DestinationTable.DestinationOidFieldName}] is not null";

                    using (var command2 = connection.CreateCommand())
                    {
                        command2.CommandText =
                            $"update [{DestinationTable.DestinationTableName}] set [{DestinationTable.DestinationOidFieldName}] = @{DestinationTable.DestinationOidFieldName} where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                        // One parameter object for the destination id is shared by commands 2 to
                        // 5. Setting its Value once per row points all four statements at the same
                        // destination.
                        var command2DestinationIdParam = new SQLiteParameter("@"+DestinationTable.DestinationIdFieldName, DbType.Int32);
                        var command2OidParam           = new SQLiteParameter("@"+DestinationTable.DestinationOidFieldName, DbType.String);
                        command2.Parameters.Add(command2DestinationIdParam);
                        command2.Parameters.Add(command2OidParam);

                        using (var command3 = connection.CreateCommand())
                        {
                            command3.CommandText =
                                $"update [{DestinationTable.DestinationTableName}] set [{DestinationTable.AccessInfoFieldName}] = @{DestinationTable.AccessInfoFieldName} where [{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                            var command3AcessInfoParam     = new SQLiteParameter("@"+DestinationTable.AccessInfoFieldName, DbType.String);
                            command3.Parameters.Add(command3AcessInfoParam);
                            command3.Parameters.Add(command2DestinationIdParam);

                            using (var command4 = connection.CreateCommand())
                            {
                                command4.CommandText =
                                    $"delete from [{ObjectDestinationResultTable.ObjectDestinationResultTableName}] where [{ObjectDestinationResultTable.DestinationIdFieldName}] = @{ObjectDestinationResultTable.DestinationIdFieldName}";

                                command4.Parameters.Add(command2DestinationIdParam);

                                using (var command5 = connection.CreateCommand())
                                {
                                    // Joins the destination with its job links and jobs to find
                                    // the name of a job that uses it; only the first row found is
                                    // used below.
                                    command5.CommandText =
                                        $"select [q1].[{DestinationTable.DestinationTypeFieldName}], [q1].[{DestinationTable.DestinationNameFieldName}], [q3].[{JobTable.JobNameFieldName}] from [{DestinationTable.DestinationTableName}] [q1] inner join [{JobDestinationTable.JobDestinationsTableName}] [q2] on [q1].[{DestinationTable.DestinationIdFieldName}] = [q2].[{DestinationTable.DestinationIdFieldName}] inner join [{JobTable.JobTableName}] [q3] on [q3].[{JobTable.JobIdFieldName}] = [q2].[{JobTable.JobIdFieldName}] where [q1].[{DestinationTable.DestinationIdFieldName}] = @{DestinationTable.DestinationIdFieldName}";

                                    command5.Parameters.Add(command2DestinationIdParam);

                                    using (var reader = command1.ExecuteReader())
                                    {
                                        var destinationIdIndex       = reader.GetOrdinal(DestinationTable.DestinationIdFieldName);
                                        var destinationTypeIndex     = reader.GetOrdinal(DestinationTable.DestinationTypeFieldName);
                                        var destinationAccessIndex   = reader.GetOrdinal(DestinationTable.AccessInfoFieldName);
                                        // The per-row updates, selects and deletes run on the same
                                        // connection while this reader is still iterating.
                                        while (reader.Read())
                                        {
                                            command2DestinationIdParam.Value = reader.GetInt32(destinationIdIndex);
                                            // Each visited row gets its own new GUID.
                                            command2OidParam.Value = Guid.NewGuid().ToString();
                                            command2.ExecuteNonQuery();

                                            // The type column is read as Int32 and narrowed
                                            // through ushort to the enum.
                                            var destinationType = (DestinationType)(ushort)reader.GetInt32(destinationTypeIndex);

                                            // Only types for which IsOauth returns true have their
                                            // access info reset and can add a warning.
                                            if (destinationType.IsOauth())
                                            {
                                                var accessInfo = reader.IsDBNull(destinationAccessIndex) ? null : reader.GetString(destinationAccessIndex);

                                                // ResetAccessInfo blanks the token attributes. Null
                                                // or whitespace text is written back unchanged.
                                                command3AcessInfoParam.Value = ResetAccessInfo(accessInfo);
                                                command3.ExecuteNonQuery();
                                                // Example: an OAuth destination linked to two jobs
                                                // adds a single warning naming its type, its name
                                                // and the first job name returned. One with no job
                                                // link adds nothing.
                                                using (var reader5 = command5.ExecuteReader())
                                                {
                                                    var destinationTypeIndex5 = reader5.GetOrdinal(DestinationTable.DestinationTypeFieldName);
                                                    var destinationNameIndex5 = reader5.GetOrdinal(DestinationTable.DestinationNameFieldName);
                                                    var jobNameIndex          = reader5.GetOrdinal(JobTable.JobNameFieldName);
                                                    if (reader5.Read())
                                                    {
                                                        // The builder is created only when the first warning
                                                        // appears, which is why the method returns null
                                                        // rather than an empty string when there are none.
                                                        if (warnings == null)
                                                        {
                                                            warnings = new StringBuilder();
                                                        }

                                                        var destinationType5 = (DestinationType)(ushort)reader5.GetInt32(destinationTypeIndex5);
                                                        var destinationName5 = reader5.IsDBNull(destinationNameIndex5) ? null : reader5.GetString(destinationNameIndex5);
                                                        var jobName5         = reader5.IsDBNull(jobNameIndex) ? null : reader5.GetString(jobNameIndex);
                                                        // A newline goes only between entries, never before
                                                        // the first or after the last.
                                                        if (warnings.Length > 0)
                                                        {
                                                            warnings.Append(Environment.NewLine);
                                                        }
                                                        // The resource format string receives the GetName
                                                        // result for the type, the destination name and the
                                                        // job name. Either of the names may be null.
                                                        warnings.AppendFormat(Strings.Dst_NeedAuthrizeMessage3, destinationType5.GetName(), destinationName5, jobName5);
                                                    }
                                                }
                                            }

                                            // Result rows are deleted for every visited
                                            // destination, OAuth or not.
                                            command4.ExecuteNonQuery();
                                        }

                                        // Commit is reached only after every row has been
                                        // processed; an exception on any row leaves the loop
                                        // before it.
                                        trh?.Commit();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Null when no warning was appended.
            result = warnings?.ToString();

            log.Debug($"{nameof(ResetDestinations)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// Loads the access info as XML and blanks six attributes of the TokenInfo element under
        /// the root: AccessToken, ExpiresAt, CreatedAt, RefreshToken, Uid and DisplayName. The
        /// attributes stay on the element, any other content is kept, and the whole document is
        /// returned as OuterXml.
        /// </summary>
        static string ResetAccessInfo(string accessInfo)
        {
            // An attribute the XPath does not find comes back as null and is skipped here.
            void ResetNodeValue(XmlNode node)
            {
                if (node != null)
                {
                    node.Value = null;
                }
            }

            string result;

            // Null, empty or whitespace input is returned as is, with no XML parsing.
            if (string.IsNullOrWhiteSpace(accessInfo))
            {
                result = accessInfo;
            }
            else
            {
                var xdoc = new XmlDocument();
                xdoc.LoadXml(accessInfo);

                // Each path selects an attribute on a TokenInfo child of the root, whatever the
                // root is named. SelectSingleNode touches only the first match.
                ResetNodeValue(xdoc.SelectSingleNode("/*/TokenInfo/@AccessToken"));
                ResetNodeValue(xdoc.SelectSingleNode("/*/TokenInfo/@ExpiresAt"));
                ResetNodeValue(xdoc.SelectSingleNode("/*/TokenInfo/@CreatedAt"));
                ResetNodeValue(xdoc.SelectSingleNode("/*/TokenInfo/@RefreshToken"));
                ResetNodeValue(xdoc.SelectSingleNode("/*/TokenInfo/@Uid"));
                ResetNodeValue(xdoc.SelectSingleNode("/*/TokenInfo/@DisplayName"));

                result = xdoc.OuterXml;
            }
            return result;
        }

        /// <summary>
        /// A logger is fetched from LogManager on every access, which is why the methods copy it
        /// into a local once at their start.
        /// </summary>
        static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
