using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Transactions;
using Net.Tortevik.DorneDex.Provider.Context;
using NLog;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
	/// <summary>
	/// Base of the handlers of the service's own SQLite databases. The first connection to a
	/// database file creates it from the handler's create script, or brings an older file up to the
	/// handler's version by running the update scripts one version after another; the DbVersion
	/// table holds the version of the schema and the version of the data of the process.
	/// </summary>
	public abstract class DatabaseHandler : IDisposable
	{
		public const string DbVersionTableName = "DbVersion";

		private static readonly ConcurrentDictionary<string, object> PrepareLocks =
			new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		private static readonly ConcurrentDictionary<string, bool> Prepared =
			new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

		private static volatile string _databaseFolder;

		private readonly bool _allowedRecreate;

		protected DatabaseHandler(bool allowedRecreate)
		{
			_allowedRecreate = allowedRecreate;
		}

		/// <summary>
		/// Folder of the database files; null falls back to the product's settings folder.
		/// </summary>
		public static string DatabaseFolder
		{
			get { return _databaseFolder ?? ProductInfo.ProductProvider.EnvironmentInfo.GetSettingsPath(); }
			set { _databaseFolder = value; }
		}

		public string DatabaseFilePath => Path.Combine(DatabaseFolder, DoGetDatabaseFileName());

		/// <summary>
		/// The schema version this handler brings its file to (the service compares it with the
		/// process version it stored).
		/// </summary>
		public int DatabseVersion => DoGetDatabaseVersion();

		public event EventHandler AfterClearDatabase;

		public event EventHandler<DatabaseUpdateVersionEventArgs> DatabaseVersionUpdated;

		#region Abstract and virtual members

		protected abstract string DoGetCreateDatabaseCommandText();

		protected abstract string GetClearDatabaseCommandText();

		protected abstract string DoGetDatabaseFileName();

		protected abstract bool AllowedRecreating();

		protected abstract IEnumerable<KeyValuePair<int, string>> DoGetVersionUpdateScripts();

		protected abstract int DoGetDatabaseVersion();

		/// <summary>
		/// Id of the row of the DbVersion table that belongs to this database.
		/// </summary>
		protected virtual int DoGetDatabaseVersionFiledIdValue()
		{
			return 1;
		}

		/// <summary>
		/// Called before an older database is updated; returns the version the update starts from
		/// and the instructions for single versions.
		/// </summary>
		protected virtual Tuple<int, DatabaseUpdateInstruction[]> OnBeforeDatabaseUpdate(int currentVersion, DbConnection connection)
		{
			return new Tuple<int, DatabaseUpdateInstruction[]>(currentVersion, new DatabaseUpdateInstruction[0]);
		}

		/// <summary>
		/// Gives the stored entities new identities; returns a report or null.
		/// </summary>
		public virtual string ResetEntities()
		{
			return null;
		}

		#endregion

		#region Connections and transactions

		/// <summary>
		/// Runs a command text on the database, as the service's support command asks: the rows it
		/// reads, one line each with the column names first and the values tab-separated, or the
		/// number of records it changed when it reads none.
		/// </summary>
		public string ExecuteCommandText(string commandText)
		{
			if (string.IsNullOrWhiteSpace(commandText)) throw new ArgumentException("The command text is empty.", nameof(commandText));
			using (var connection = CreateDbConnection())
			using (var command = connection.CreateCommand())
			{
				command.CommandText = commandText;
				using (var reader = command.ExecuteReader())
				{
					if (reader.FieldCount == 0)
						return reader.RecordsAffected.ToString(System.Globalization.CultureInfo.InvariantCulture);
					var text = new System.Text.StringBuilder();
					text.AppendLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
					while (reader.Read())
						text.AppendLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount)
							.Select(i => reader.IsDBNull(i) ? "NULL" : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
					return text.ToString();
				}
			}
		}

		/// <summary>
		/// Handlers that hold nothing open have nothing to release; those that do implement
		/// IDisposable again with their own Dispose.
		/// </summary>
		void IDisposable.Dispose()
		{
		}

		public DbConnection CreateDbConnection()
		{
			var path = DatabaseFilePath;
			if (!Prepared.ContainsKey(path))
			{
				lock (PrepareLocks.GetOrAdd(path, _ => new object()))
				{
					if (!Prepared.ContainsKey(path))
					{
						PrepareDatabase(path);
						Prepared[path] = true;
					}
				}
			}

			return OpenConnection(path);
		}

		/// <summary>
		/// Starts a unit of work on the connection, unless the caller already holds one: then null
		/// is returned and the caller's unit goes on.
		/// </summary>
		public TransactionHandler UseTransaction(DbConnection connection, TransactionHandler transaction = null)
		{
			if (connection == null) throw new ArgumentNullException(nameof(connection));

			return transaction == null ? new TransactionHandler(connection) : null;
		}

		private static DbConnection OpenConnection(string path)
		{
			var builder = new SQLiteConnectionStringBuilder
			{
				DataSource = path,
				Version = 3,
				FailIfMissing = false,
				DefaultTimeout = 60,
				ForeignKeys = false,
				// The handlers keep their own units of work: an ambient System.Transactions
				// transaction of the caller is not joined.
				Enlist = false
			};
			var connection = new SQLiteConnection(builder.ConnectionString);
			try
			{
				// Opening looks at the ambient transaction even when it is not joined; a scope of
				// the caller's thread (even a completed one) stays out of the way.
				using (new TransactionScope(TransactionScopeOption.Suppress))
				{
					connection.Open();
				}
			}
			catch
			{
				connection.Dispose();
				throw;
			}

			return connection;
		}

		#endregion

		#region Creating and updating

		private void PrepareDatabase(string path)
		{
			var log = Log;
			var directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}

			using (var connection = OpenConnection(path))
			{
				var version = ReadDatabaseVersion(connection);
				var targetVersion = DoGetDatabaseVersion();

				if (version == null)
				{
					log.Info("Creating the database \"{0}\" at version {1}.", path, targetVersion);
					CreateDatabase(connection, targetVersion);
				}
				else if (version.Value < targetVersion)
				{
					UpdateDatabase(connection, version.Value, targetVersion);
				}
				else if (version.Value > targetVersion)
				{
					if (!_allowedRecreate || !AllowedRecreating())
					{
						throw new InvalidOperationException(
							$"The database \"{path}\" has version {version.Value}, newer than {targetVersion} that this program knows.");
					}

					log.Warn("Recreating the database \"{0}\": its version {1} is newer than {2}.", path, version.Value, targetVersion);
					connection.Close();
					SQLiteConnection.ClearAllPools();
					File.Delete(path);
					using (var created = OpenConnection(path))
					{
						CreateDatabase(created, targetVersion);
					}
				}
			}
		}

		private void CreateDatabase(DbConnection connection, int version)
		{
			using (var transaction = connection.BeginTransaction())
			{
				ExecuteScript(connection, transaction, DoGetCreateDatabaseCommandText());
				EnsureVersionTable(connection, transaction);
				// A new database holds nothing for the service's process updates to carry forward
				// (ServiceContext.UpdateContextDatabaseProcessVersion): it starts at its own version.
				WriteDatabaseVersion(version, connection, transaction, version);
				transaction.Commit();
			}
		}

		private void UpdateDatabase(DbConnection connection, int currentVersion, int targetVersion)
		{
			var log = Log;
			var (startVersion, instructions) = OnBeforeDatabaseUpdate(currentVersion, connection);
			var stopOnError = (instructions ?? new DatabaseUpdateInstruction[0])
				.ToDictionary(x => x.Version, x => x.StopOnError);

			foreach (var pair in DoGetVersionUpdateScripts().Where(x => x.Key > startVersion && x.Key <= targetVersion).OrderBy(x => x.Key))
			{
				log.Info("Updating the database \"{0}\" to version {1}.", DatabaseFilePath, pair.Key);
				using (var transaction = connection.BeginTransaction())
				{
					try
					{
						ExecuteScript(connection, transaction, pair.Value);
						WriteDatabaseVersion(pair.Key, connection, transaction);
						transaction.Commit();
					}
					catch (Exception exception)
					{
						transaction.Rollback();
						if (!stopOnError.TryGetValue(pair.Key, out var stop) || stop)
						{
							throw;
						}

						log.Warn(exception, "The update of the database to version {0} failed; going on.", pair.Key);
						WriteDatabaseVersion(pair.Key, connection);
					}
				}

				DatabaseVersionUpdated?.Invoke(this, new DatabaseUpdateVersionEventArgs(pair.Key));
			}

			// The create script only adds what is missing, so it completes a schema whose update
			// scripts are not shipped.
			using (var transaction = connection.BeginTransaction())
			{
				ExecuteScript(connection, transaction, DoGetCreateDatabaseCommandText());
				WriteDatabaseVersion(targetVersion, connection, transaction);
				transaction.Commit();
			}
		}

		private static void ExecuteScript(DbConnection connection, DbTransaction transaction, string script)
		{
			if (string.IsNullOrWhiteSpace(script))
			{
				return;
			}

			using (var command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandText = script;
				command.ExecuteNonQuery();
			}
		}

		private static void EnsureVersionTable(DbConnection connection, DbTransaction transaction = null)
		{
			ExecuteScript(connection, transaction,
				$"create table if not exists [{DbVersionTableName}] ([Id] integer not null primary key, [Version] integer not null, [ProcessVersion] integer not null default 0)");
		}

		/// <summary>
		/// The schema version of the database, or null when it has no version table or row yet.
		/// </summary>
		public int? ReadDatabaseVersion(DbConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "select count(*) from [sqlite_master] where [type] = 'table' and [name] = @Name";
				command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = DbVersionTableName });
				if (Convert.ToInt64(command.ExecuteScalar()) == 0)
				{
					return null;
				}
			}

			using (var command = connection.CreateCommand())
			{
				command.CommandText = $"select [Version] from [{DbVersionTableName}] where [Id] = @Id";
				command.Parameters.Add(new SQLiteParameter("@Id", DbType.Int32) { Value = DoGetDatabaseVersionFiledIdValue() });
				var value = command.ExecuteScalar();
				return value == null || value is DBNull ? (int?)null : Convert.ToInt32(value);
			}
		}

		protected void WriteDatabaseVersion(int version, DbConnection connection)
		{
			WriteDatabaseVersion(version, connection, null);
		}

		private void WriteDatabaseVersion(int version, DbConnection connection, DbTransaction transaction, int processVersion = 0)
		{
			EnsureVersionTable(connection, transaction);
			using (var command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				command.CommandText =
					$"insert or ignore into [{DbVersionTableName}] ([Id], [Version], [ProcessVersion]) values (@Id, @Version, @ProcessVersion); " +
					$"update [{DbVersionTableName}] set [Version] = @Version where [Id] = @Id";
				command.Parameters.Add(new SQLiteParameter("@Id", DbType.Int32) { Value = DoGetDatabaseVersionFiledIdValue() });
				command.Parameters.Add(new SQLiteParameter("@Version", DbType.Int32) { Value = version });
				command.Parameters.Add(new SQLiteParameter("@ProcessVersion", DbType.Int32) { Value = processVersion });
				command.ExecuteNonQuery();
			}
		}

		#endregion

		/// <summary>
		/// Deletes the stored entities with the handler's clear script and tells the subscribers.
		/// </summary>
		public void ClearDatabase()
		{
			using (var connection = CreateDbConnection())
			using (var transaction = connection.BeginTransaction())
			{
				ExecuteScript(connection, transaction, GetClearDatabaseCommandText());
				transaction.Commit();
			}

			AfterClearDatabase?.Invoke(this, EventArgs.Empty);
		}

		private static Logger Log => LogManager.GetCurrentClassLogger();
	}
}
