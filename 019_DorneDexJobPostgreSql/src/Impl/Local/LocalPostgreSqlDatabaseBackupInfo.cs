/*
 * Holds the backup settings of a local PostgreSQL job: the backup conditions, the default backup
 * options and the choice of databases to back up. Conditions are created on first read under a
 * lock, and the setter replaces them and raises a change notification. GetDatabasesForBackup
 * either returns the configured list as it is, or asks the server through ConnectionInfo and then
 * drops names matched by the exclusion patterns.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.ClientContent;

namespace DorneDex.Job.PostgreSql.Impl.Local
{
    public class LocalPostgreSqlDatabaseBackupInfo : DatabaseBackupInfoBase
    {
        /// <summary>
        /// Guards only the first-time creation of the conditions in the getter; the setter does not
        /// take this lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Volatile so that the unlocked first check sees a reference that another thread has fully
        /// assigned.
        /// </summary>
        private volatile IDatabaseBackupConditions _databaseBackupConditions;

        #region Constructors

        public LocalPostgreSqlDatabaseBackupInfo()
        {
        }

        #endregion Constructors
        
        protected override IDatabaseConnectionInfo DoLoadConnectionInfo(IJobInfo jobInfo)
        {
            // The factory gives the base loader the local PostgreSQL connection type to create.
            return SimpleLoadConnection(jobInfo, () => new LocalPostgreSqlConnectionInfo());
        }

        
        #region Database backup specific
        [XmlElement("DatabaseBackupConditions")]
        [XmlDataType(typeof(LocalPostgreSqlDatabaseBackupConditions))]
        public override IDatabaseBackupConditions DatabaseBackupConditions
        {
            get
            {
                if (_databaseBackupConditions == null)
                {
                    lock (_syncRoot)
                    {
                        // Checked again inside the lock so that two threads racing past the first
                        // check do not both create defaults.
                        if (_databaseBackupConditions == null)
                        {
                            _databaseBackupConditions = GetDefaultDatabaseConditions();
                        }
                    }
                }

                return _databaseBackupConditions;
            }
            set
            {
                // This is a reference comparison, so assigning the same instance raises no event.
                // Assigning null makes the next read create fresh defaults.
                if (_databaseBackupConditions != value)
                {
                    _databaseBackupConditions = value;
                    RaisePropertyChanged(nameof(DatabaseBackupConditions));
                }
            }
        }

        protected override IDatabaseBackupConditions GetDefaultDatabaseConditions()
        {
            return new LocalPostgreSqlDatabaseBackupConditions();
        }

        public override string[] GetDatabasesForBackup()
        {
            string[] result;

            if (AllNonSystemDatabases)
            {
                var connectionInfo = ConnectionInfo;
                var systemDbs = connectionInfo.DatabaseOperations.GetSystemDatabases();
                // Takes the server's database list and adds only those configured names that are
                // system databases; Union drops duplicates. Example: server {app, sales}, system
                // {postgres}, Databases {postgres, old} gives {app, sales, postgres}, and "old" is
                // left out.
                result = connectionInfo.DatabaseOperations.GetDatabases().Union(Databases.Where(s => systemDbs.Contains(s))).ToArray();

                if (ExcludeDatabases.Any())
                {
                    // Each exclusion is an unanchored regular expression, so "test" also removes
                    // "mytest_db". An invalid pattern makes Regex.IsMatch throw.
                    result = result.Where(x => !ExcludeDatabases.Any(x1 => Regex.IsMatch(x, x1))).ToArray();
                }
            }
            else
            {
                // In explicit mode there is no server query and no exclusion filtering.
                result = Databases.ToArray();
            }

            return result;
        }

        protected override IDatabaseBackupOptions GetDefaultBackupOptions()
        {
            return new LocalPostgreSqlBackupOptions();
        }
        #endregion Database backup specific
        
        
    }
}
