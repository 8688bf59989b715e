/*
 * Fills in the missing half of a local/global identifier pair from the table, column names and
 * optional version column that the DoubleId describes. SyncToLocalDb runs up to three lookups in
 * order. A known local id fetches its global id. A known global id fetches its local id, with a
 * wider fallback query. A last pass queries by local id when no row has been read yet. Each lookup
 * uses the caller's connection and transaction when given, or otherwise a connection from the
 * handler, and writes what it finds back onto the DoubleId.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using System;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Net.Tortevik.DorneDex.Context.Context.Ext
{
    public static class DoubleIdExt
    {
        public static void SyncToLocalDb<T>(
              this DoubleId<T> doubleId
            , DatabaseHandler handler
            , DbConnection connection = null
            , TransactionHandler transaction = null 
            )
            where T : IComparable
            , IConvertible
        {
            // Looks up the global id of a local id. When a version column is named, rows are
            // sorted by it in descending order, so limit 1 picks the highest version. Without one,
            // any matching row may be returned.
            String BuildSql()
                => 
                (System.String.IsNullOrEmpty(doubleId.SqlVersionField)) ?
                $"select [{doubleId.SqlGlobalIdField}] from [{doubleId.SqlTableName}] where [{doubleId.SqlLocalIdField}] = @{doubleId.SqlLocalIdField} limit 1" 
                :
                $"select [{doubleId.SqlGlobalIdField}] from [{doubleId.SqlTableName}] where [{doubleId.SqlLocalIdField}] = @{doubleId.SqlLocalIdField} order by [{doubleId.SqlVersionField}] desc limit 1";

            // Reverse lookup that finds the local id for a global id, with the same version
            // ordering.
            String buildSqlByGlogalId()
                => 
                (System.String.IsNullOrEmpty(doubleId.SqlVersionField)) ?
                $"select [{doubleId.SqlLocalIdField}] from [{doubleId.SqlTableName}] where [{doubleId.SqlGlobalIdField}] = @{doubleId.SqlGlobalIdField} limit 1" 
                :
                $"select [{doubleId.SqlLocalIdField}] from [{doubleId.SqlTableName}] where [{doubleId.SqlGlobalIdField}] = @{doubleId.SqlGlobalIdField} order by [{doubleId.SqlVersionField}] desc limit 1";

            // Fallback query that reads both id columns of one row. Its parameter carries the
            // global id value but is matched against the local id column.
            String buildSqlById()
                => 
                (System.String.IsNullOrEmpty(doubleId.SqlVersionField)) ?
                $"select [{doubleId.SqlLocalIdField}], [{doubleId.SqlGlobalIdField}] from [{doubleId.SqlTableName}] where [{doubleId.SqlLocalIdField}] = @{doubleId.SqlGlobalIdField} limit 1" 
                :
                $"select [{doubleId.SqlLocalIdField}], [{doubleId.SqlGlobalIdField}] from [{doubleId.SqlTableName}] where [{doubleId.SqlLocalIdField}] = @{doubleId.SqlGlobalIdField} order by [{doubleId.SqlVersionField}] desc limit 1";
           
            var localId  = doubleId.LocalId;
            // Every branch below treats an id equal to default(T) as missing; for a numeric T that
            // means 0.
            var globalId = doubleId.GetRawGlobalId();
                
            // Set to true by whichever lookup reads a row. The later blocks check it, so they are
            // skipped once any row has been found.
            var searchedViaGlobal = false;
            if(localId.CompareTo(default(T)) != 0) 
            { // Ищем по локальному
                // Queries only when the global id is still missing. When both ids are already set,
                // none of the three lookups runs.
                if(globalId.CompareTo(default(T)) == 0)
                {
                    // With no connection passed, a new one is created and disposed at the end of
                    // this block. With a connection passed, conn is null, so the using leaves the
                    // caller's connection open.
                    using(var conn = connection == null ? handler.CreateDbConnection() : null)
                    using(var trans = handler.UseTransaction(connection ?? conn, transaction))
                    using(var cmd = (connection ?? conn).CreateCommand())
                    {
                        cmd.CommandText = BuildSql();
                        cmd.Parameters.Add(
                            new System.Data.SQLite.SQLiteParameter(
                                $"@{doubleId.SqlLocalIdField}"
                                )
                            {                              
                                Value = localId,
                            });
                        // Example: LocalId 5, table T, columns L and G, no version column. The
                        // query is select [G] from [T] where [L] = @L limit 1 with @L = 5. A row
                        // holding G = 42 sets globalId to 42 and the flag to true.
                        using(var reader = cmd.ExecuteReader())
                        {
                            if(searchedViaGlobal = reader.Read())
                                globalId = 
                                    DoubleId<T>.Convert(
                                        reader.GetValue(
                                            reader.GetOrdinal(doubleId.SqlGlobalIdField)
                                            )
                                        );
                        }
                        // Commit is skipped when UseTransaction returned null.
                        trans?.Commit();
                    }                    
                    // Written even when no row was read, in which case globalId still holds
                    // default.
                    doubleId.GlobalId = globalId;
                }
            }            
            // Runs only for a missing local id, so it never overlaps the first block.
            if(!searchedViaGlobal && localId.CompareTo(default(T)) == 0)
            { // Ищем по глобальному
                if(globalId.CompareTo(default(T)) != 0)
                {
                    using(var conn = connection == null ? handler.CreateDbConnection() : null)
                    using(var trans = handler.UseTransaction(connection ?? conn, transaction))
                    {
                        using(var cmd = (connection ?? conn).CreateCommand())
                        {
                            cmd.CommandText = buildSqlByGlogalId();
                            cmd.Parameters.Add(
                                new System.Data.SQLite.SQLiteParameter(
                                    $"@{doubleId.SqlGlobalIdField}"
                                    )
                                {                            
                                    Value = globalId,
                                });
                            using(var reader = cmd.ExecuteReader())
                            {
                                if(searchedViaGlobal = reader.Read())
                                    localId = 
                                        DoubleId<T>.Convert(
                                            reader.GetValue(
                                                reader.GetOrdinal(doubleId.SqlLocalIdField)
                                                )
                                            );                            
                            }
                        }

                        // When the reverse lookup found nothing, the fallback query runs on the
                        // same connection and transaction, before the single commit below.
                        if(!searchedViaGlobal && localId.CompareTo(default(T)) == 0)
                        { // Не нашли - добиваем пропуски
                            using(var cmd = (connection ?? conn).CreateCommand())
                            {
                                cmd.CommandText = buildSqlById();
                                cmd.Parameters.Add(
                                    new System.Data.SQLite.SQLiteParameter(
                                        $"@{doubleId.SqlGlobalIdField}"
                                        )
                                    {                           
                                        Value = globalId,
                                    });
                            
                                using(var reader = cmd.ExecuteReader())
                                {
                                    if(searchedViaGlobal = reader.Read())
                                    {
                                        localId = DoubleId<T>.Convert(
                                            reader.GetValue(
                                                reader.GetOrdinal(doubleId.SqlLocalIdField)
                                                )
                                            );

                                        // A NULL global column becomes default(T) instead of being
                                        // converted.
                                        globalId = 
                                            
                                                reader.IsDBNull(
                                                    reader.GetOrdinal(doubleId.SqlGlobalIdField)
                                                    )
                                                    ? default(T)
                                                    : DoubleId<T>.Convert(
                                                        reader.GetValue(
                                                            reader.GetOrdinal(doubleId.SqlGlobalIdField)
                                                            )
                                                        );
                                    }
                                }
                            }
                        }

                        trans?.Commit();                        
                    }
                    
                    // Both ids are written back, including defaults when neither query read a row.
                    doubleId.LocalId = localId;
                    doubleId.GlobalId = globalId;
                }
            }

            
            // Last pass, run only when no row has been read and the global id is still null or
            // default, for example LocalId 5 when the first lookup found nothing. It runs the same
            // by-local-id query. If the column is NULL, it leaves GlobalId unchanged.
            if(!searchedViaGlobal && (globalId == null || globalId.CompareTo(default(T)) == 0))
            { // Не нашли глобальный. Соберем его по локальному.
                using(var conn = connection == null ? handler.CreateDbConnection() : null)
                using(var trans = handler.UseTransaction(connection ?? conn, transaction))
                using(var cmd = (connection ?? conn).CreateCommand())
                {
                    cmd.CommandText = BuildSql();
                    cmd.Parameters.Add(
                        new System.Data.SQLite.SQLiteParameter(
                            $"@{doubleId.SqlLocalIdField}"
                            )
                        {                        
                            Value = localId,
                        });
                    using(var reader = cmd.ExecuteReader())
                    {
                        if(searchedViaGlobal = reader.Read())
                        {
                            var ordinal = reader.GetOrdinal(doubleId.SqlGlobalIdField);
                            if(!reader.IsDBNull(ordinal))
                                doubleId.GlobalId = DoubleId<T>.Convert(
                                    reader.GetValue(ordinal)
                                    );
                        }
                    }
                    trans?.Commit();
                }
            }
        }
    }
}
