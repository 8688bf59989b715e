/*
 * Runs a caller's action or function inside a transaction, making one through the supplied factory
 * when none is passed in. Only a transaction made here is committed on success or rolled back on
 * an exception; a passed-in one is left for its owner to finish. Exceptions are rethrown in both
 * cases.
 */
namespace Net.Tortevik.DorneDex.Context.Context.Data.Ext {
    using System;
    using System.Data.Common;

    using DorneDex.Context.Context.Data;

    public static class ContextDatabaseHandlerExt {
        public static void ExecAtomic(this ContextDatabaseHandler context, DbConnection connection,
			TransactionHandler transaction,
            Func<ContextDatabaseHandler, DbConnection, TransactionHandler> createTransaction,
            Action<ContextDatabaseHandler, DbConnection> action) {

			// A null transaction makes this call the owner of the one created here.
			var tran = (transaction == null) ? createTransaction(context, connection) : transaction;

            try {
                action(context, connection);

                if (transaction == null) {
                    tran.Commit();
                }
            } catch (Exception) {
				if (transaction == null) {
					tran.Rollback();
				}

                throw;
            }
        }

        public static T ExecAtomic<T>(this ContextDatabaseHandler context, DbConnection connection,
			TransactionHandler transaction,
            Func<ContextDatabaseHandler, DbConnection, TransactionHandler> createTransaction, 
            Func<ContextDatabaseHandler, DbConnection, T> func) {

			// Same ownership rule as the void overload; the result is returned only after any
			// commit succeeds.
			var tran = (transaction == null) ? createTransaction(context, connection) : transaction;

            try {
                T result = func(context, connection);

				if (transaction == null) {
					tran.Commit();
				}
                
				return result;
            } catch (Exception) {
				if (transaction == null) {
					tran.Rollback();
				}

                throw;
            }
        }
    }
}
