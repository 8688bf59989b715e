/*
 * Stores one PlanInfo in the Plan table as an encrypted serialized string and reads it back.
 * Loading reads DataInfo from the first returned row, then decrypts and deserializes it. Saving
 * serializes and encrypts first, then overwrites the stored value, or inserts it when the table is
 * empty. The public methods open their own connection and call private overloads that also accept
 * an outer transaction, which they pass on to UseTransaction.
 */
using System.Data;
using Net.Tortevik.DorneDex.Log.Plan;
using Net.Tortevik.DorneDex.Tools.Encryption;
using DorneDex.Destination.Provider.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    public class PlanDataBaseHandler
    {
        private readonly ContextDatabaseHandler _databaseHandler;
        public PlanDataBaseHandler(ContextDatabaseHandler databaseHandler)
        {
            this._databaseHandler = databaseHandler;
        }

        public PlanInfo LoadPlan()
        {
            using (var connection = _databaseHandler.CreateDbConnection())
            {
                return LoadPlan(connection);
            }
        }
        private PlanInfo LoadPlan(DbConnection connection, TransactionHandler transaction = null)
        {
            string content;
            using (var handler = _databaseHandler.UseTransaction(connection, transaction))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "select [DataInfo] from [Plan]";

                    using (var reader = command.ExecuteReader())
                    {
                        var fieldIndex = reader.GetOrdinal("DataInfo");
                        if (reader.Read())
                        {
                            content = reader.IsDBNull(fieldIndex) ? null : reader.GetString(fieldIndex);
                        }
                        else
                        {
                            content = null;
                        }
                    }
                }

                // The commit happens only when UseTransaction returned a handler; decryption and
                // deserialization run afterwards, outside the transaction.
                handler?.Commit();
            }

            // Null or empty content, from an empty table or a NULL or empty column, yields null
            // instead of a decrypt attempt.
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            using (var dataSerializer = new XDataSerializer(true))
            {
                var decryptedContent = content.DecryptString(true);
                return dataSerializer.Load<PlanInfo>(decryptedContent);
            }
        }

        public void SavePlan(PlanInfo dataInfo)
        {
            using (var connection = _databaseHandler.CreateDbConnection())
            {
                SavePlan(dataInfo, connection);
                // The change event fires only after the save returned without an exception, and
                // always with EntityAction.Updated, even when the row was newly inserted.
                _databaseHandler.Handler.RaisePlanChanged(dataInfo, EntityAction.Updated);
            }
        }
        private void SavePlan(PlanInfo dataInfo, DbConnection connection, TransactionHandler transaction = null)
        {
            string encryptedContent;
            // Serializing and encrypting before the transaction opens means a failure there leaves
            // the database untouched.
            using (var dataSerializer = new XDataSerializer(true))
            {
                var content = dataSerializer.Serialize(dataInfo);
                encryptedContent = content.EncryptString(true);
            }
            using (var handler = _databaseHandler.UseTransaction(connection, transaction))
            {
                int rowsAffected;
                using (var command = connection.CreateCommand())
                {
                    // Without a where clause this overwrites DataInfo in every row, so the table
                    // is treated as holding a single plan.
                    command.CommandText = "update [Plan] set [DataInfo] = @DataInfo";
                    command.Parameters.Add(new SQLiteParameter("@DataInfo", DbType.String) { Value = encryptedContent });
                    rowsAffected = command.ExecuteNonQuery();
                }
                // Zero affected rows means the table had no rows, and the delete and insert then
                // leave exactly one row holding the new value.
                if (rowsAffected == 0)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "delete from [Plan]; insert into [Plan] ([DataInfo]) values (@DataInfo)";
                        command.Parameters.Add(new SQLiteParameter("@DataInfo", DbType.String) { Value = encryptedContent });
                        command.ExecuteNonQuery();
                    }
                }

                handler?.Commit();
            }
        }
    }
}
