using System;
using System.Data.Common;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Marks one unit of work of a database handler on an open connection. The statements of the
	/// handlers run in SQLite's autocommit mode (several of them open and commit their own
	/// "begin transaction ... commit transaction" batch inside a unit), so the handler tracks the
	/// state of the unit: it is held from creation until Commit or Rollback; disposed while still
	/// held, or with its connection closed meanwhile, it is lost.
	/// </summary>
	public sealed class TransactionHandler : IDisposable
	{
		private static Logger Log => LogManager.GetCurrentClassLogger();

		internal TransactionHandler(DbConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			State = TransactionState.Created;
			State = TransactionState.Held;
		}

		/// <summary>
		/// A unit of work of <paramref name="handler"/> on <paramref name="connection"/> that opens
		/// no SQLite transaction, for statements that can't run inside one (vacuum); it is tracked
		/// as every unit is.
		/// </summary>
		public static TransactionHandler BeginFakeTransaction(DatabaseHandler handler, DbConnection connection)
		{
			if (handler == null) throw new ArgumentNullException(nameof(handler));
			return new TransactionHandler(connection);
		}

		public DbConnection Connection { get; }

		public TransactionState State { get; private set; }

		public void Commit()
		{
			Complete(TransactionState.Commited);
		}

		public void Rollback()
		{
			Complete(TransactionState.RolledBack);
		}

		private void Complete(TransactionState state)
		{
			if (State != TransactionState.Held)
			{
				throw new InvalidOperationException($"The transaction is {State}, not held.");
			}

			if (Connection.State != System.Data.ConnectionState.Open)
			{
				State = TransactionState.Lost;
				throw new InvalidOperationException("The connection of the transaction is closed.");
			}

			State = state;
		}

		public void Dispose()
		{
			if (State == TransactionState.Held)
			{
				Log.Trace("The transaction was disposed without commit or rollback.");
				State = TransactionState.Lost;
			}
		}
	}
}
