/*
 * Manages the context SQLite database (its file name, create, clear and per-version update
 * scripts) and hands out six sub-handlers, each created lazily on first access and built with this
 * instance. The base DatabaseHandler gets the scripts, version number and recreate flag through
 * the overridden methods. OnBeforeDatabaseUpdate returns the starting version and the extra update
 * instructions for the upgrade. A separate ProcessVersion value in the DbVersion table is read and
 * written on request, each time over a new connection. After the base clears the database, the
 * owning ContextHandler raises its AfterClearSettings event; Dispose drops that handler, which
 * stops the forwarding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Data.Common;
using System.Data.SQLite;
using Net.Tortevik.DorneDex.Context.Properties;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Tools.Files;
using NLog;
using NLog.Fluent;

namespace Net.Tortevik.DorneDex.Context.Context.Data
{
    /// <summary>
    /// Реализует общую логику работы с базой контекста.
    /// </summary>
    public class ContextDatabaseHandler : DatabaseHandler, IDisposable
    {
        /// <summary>
        /// The six sub-handler fields are volatile so that the unlocked null check in each property
        /// sees an instance only once another thread has fully published it under _syncRoot.
        /// </summary>
        private volatile ClientContentDatabaseHandler _clientContent;
        private volatile DestinationDatabaseHandler _destinations;
        private volatile JobDatabaseHandler _jobs;
        private volatile ProfileDatabaseHandler _profile;
        private volatile PlanDataBaseHandler _plan;
        private volatile ObjectBackupHandler _objectBackup;
        /// <summary>
        /// Passed to the base constructor and also returned by AllowedRecreating, so both places
        /// report the same false value.
        /// </summary>
        private const bool AllowedRecreate = false;
        public const string ContextDatabaseFileName = "context.db";
        private const int DatabaseVersion = 38; // 37: the JobDestinationConfiguration table (made by the create script, which runs again after an update); 38: ObjectBackup's LocalBackupId (the run of the result).

        /// <summary>
        /// One lock is shared by all six lazy properties; it guards only the creation of a
        /// sub-handler, not its later use.
        /// </summary>
        private readonly object _syncRoot = new object();

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ContextDatabaseHandler(ContextHandler handler) : base(AllowedRecreate)
        {
            Handler = handler;
            // The subscribed handler is static and gets Handler from the event's sender, cast to
            // this type.
            AfterClearDatabase += OnAfterClearDatabase;
        }

        public ContextHandler Handler { get; private set; }

        public ClientContentDatabaseHandler ClientContent
        {
            get {
                // Double-checked creation: the outer check skips the lock once the handler exists,
                // and the inner check stops two threads that both saw null from building two
                // instances. The five properties below repeat this pattern with their own fields.
                if (_clientContent == null) {
                    lock (_syncRoot) {
                        if (_clientContent == null) {
                            _clientContent = new ClientContentDatabaseHandler(this);
                        }
                    }
                }

                return _clientContent;
            }
        }

        public DestinationDatabaseHandler Destinations {
            get {
                if (_destinations == null) {
                    lock (_syncRoot) {
                        if (_destinations == null) {
                            _destinations = new DestinationDatabaseHandler(this);
                        }
                    }
                }

                return _destinations;
            }
        }

        public JobDatabaseHandler Jobs {
            get {
                if (_jobs == null) {
                    lock (_syncRoot) {
                        if (_jobs == null) {
                            _jobs = new JobDatabaseHandler(this);
                        }
                    }
                }

                return _jobs;
            }
        }

        public ProfileDatabaseHandler Profile {
            get {
                if (_profile == null) {
                    lock (_syncRoot) {
                        if (_profile == null) {
                            _profile = new ProfileDatabaseHandler(this);
                        }
                    }
                }

                return _profile;
            }
        }

        public PlanDataBaseHandler Plan {
            get {
                if (_plan == null) {
                    lock (_syncRoot) {
                        if (_plan == null) {
                            _plan = new PlanDataBaseHandler(this);
                        }
                    }
                }

                return _plan;
            }
        }

        public ObjectBackupHandler ObjectBackup {
            get {
                if (_objectBackup == null) {
                    lock (_syncRoot) {
                        if (_objectBackup == null) {
                            _objectBackup = new ObjectBackupHandler(this);
                        }
                    }
                }

                return _objectBackup;
            }
        }

        protected override string DoGetCreateDatabaseCommandText()
        {
            return Resources.ContextDatabase;
        }

        protected override string GetClearDatabaseCommandText()
        {
            return Resources.ClearContextDatabase;
        }

        protected override string DoGetDatabaseFileName()
        {
            return ContextDatabaseFileName;
        }

        protected override bool AllowedRecreating()
        {
            return AllowedRecreate;
        }

        protected override IEnumerable<KeyValuePair<int, string>> DoGetVersionUpdateScripts()
        {
            // Yields one pair per version from 1 to DatabaseVersion, in ascending order. For
            // example, version 7 looks up the resource named ContextDatabaseToV7.
            for (int version = 1; version <= DatabaseVersion; version++) {
                string script;

                switch (version) {
                    // Version 13 shares the empty script with the two versions below.
                    case 13:
                    case 34:
                    case 35: // Версии 34, 35 пустые. 
                        script = string.Empty;
                        break;
                    default:
                        // ResourceManager.GetString returns null when no resource has that name,
                        // so a missing script comes through as a null value and not as an
                        // exception.
                        script = Resources.ResourceManager.GetString($"ContextDatabaseToV{version}");
                        break;
                }

                yield return new KeyValuePair<int, string>(version, script);
            }
        }

        protected override int DoGetDatabaseVersion()
        {
            return DatabaseVersion;
        }

        // Для совместимости (работы через сервис) c версией БД 12 должны обновить базу данных с 0 до 12 включительно.
        protected override Tuple<int, DatabaseUpdateInstruction[]> OnBeforeDatabaseUpdate(int currentVersion,
            DbConnection connection)
        {
            // The version is set to 0 inside the caller's connection before returning. The tuple
            // then starts the update at 0 with 13 instructions (versions 0 through 12), all with
            // StopOnError false, so a failing step does not stop the replay.
            if (currentVersion == 12) {
                WriteDatabaseVersion(0, connection);

                var instructions = new List<DatabaseUpdateInstruction>(13);

                for (int version = 0; version <= 12; version++) {
                    instructions.Add(new DatabaseUpdateInstruction {
                        Version = version,
                        StopOnError = false
                    });
                }

                return new Tuple<int, DatabaseUpdateInstruction[]>(0, instructions.ToArray());
            }

            // Any other version is left as it is; version 38's column goes on without an ObjectBackup
            // table to add it to (a database older than that table), which the create script then makes whole.
            return new Tuple<int, DatabaseUpdateInstruction[]>(currentVersion, new[] { new DatabaseUpdateInstruction { Version = 38, StopOnError = false } });
        }

        /// <summary>
        /// Opens its own connection and disposes it when the read ends; the private overload runs
        /// the query.
        /// </summary>
        public int LoadProcessVersion()
        {
            using (DbConnection connection = CreateDbConnection()) {
                return LoadProcessVersion(connection);
            }
        }

        private int LoadProcessVersion(DbConnection connection, TransactionHandler transaction = null)
        {
            using (TransactionHandler transactionHandler = UseTransaction(connection, transaction)) {
                int version;

                using (DbCommand cmd = connection.CreateCommand()) {
                    cmd.CommandText = "select [ProcessVersion] from [DbVersion] where [Id] = @Id";
                    cmd.Parameters.Add(new SQLiteParameter("Id", System.Data.DbType.Int32) {
                        Value = DoGetDatabaseVersionFiledIdValue()
                    });

                    using (DbDataReader r = cmd.ExecuteReader()) {
                        // When DbVersion has no row with this Id, the result is 0 and not an
                        // exception.
                        version = r.Read() ? r.GetInt32(r.GetOrdinal("ProcessVersion")) : 0;
                    }
                }

                // Commit runs only when UseTransaction returned a handler.
                transactionHandler?.Commit();

                return version;
            }
        }

        public void SaveProcessVersion(int version)
        {
            using (DbConnection connection = CreateDbConnection()) {
                SaveProcessVersion(version, connection);
            }
        }

        private void SaveProcessVersion(int version, DbConnection connection, TransactionHandler transaction = null)
        {
            using (TransactionHandler transactionHandler = UseTransaction(connection, transaction)) {
                using (DbCommand cmd = connection.CreateCommand()) {
                    // This only updates an existing row. If DbVersion has no row with this Id,
                    // nothing is written and no error is raised.
                    cmd.CommandText = "update [DbVersion] set [ProcessVersion] = @ProcessVersion where [Id] = @Id";

                    cmd.Parameters.Add(new SQLiteParameter("Id", System.Data.DbType.Int32) {
                        Value = DoGetDatabaseVersionFiledIdValue()
                    });

                    cmd.Parameters.Add(new SQLiteParameter("ProcessVersion", System.Data.DbType.Int32) {
                        Value = version
                    });

                    cmd.ExecuteNonQuery();
                }

                transactionHandler?.Commit();
            }
        }

        public override string ResetEntities()
        {
            using (DbConnection dbConnection = CreateDbConnection()) {
                // All three resets share one connection and run in array order: destinations, job
                // credentials, then jobs. Null results are dropped and the rest are joined with
                // newlines. If only Jobs returns "x", the result is "x"; if all three return null,
                // the result is an empty string.
                return string.Join(Environment.NewLine, new[] {
                    Destinations.ResetDestinations(dbConnection),
                    ClientContent.ResetJobCredentials(dbConnection),
                    Jobs.ResetJobs(dbConnection)
                }.Where(x => x != null));
            }
        }

        /// <summary>
        /// Once Dispose has set Handler to null, the null-conditional call raises nothing.
        /// </summary>
        private static void OnAfterClearDatabase(object sender, EventArgs e)
        {
            (sender as ContextDatabaseHandler).Handler?.RaiseAfterClearSettings();
        }

        public void Dispose()
        {
            // Only the ContextHandler reference is dropped. The cached sub-handlers keep their
            // references to this instance.
            Handler = null;
        }
    }

}
