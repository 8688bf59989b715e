/*
 * Backup job settings for MySQL. The connection is loaded as a MySqlConnectionInfo, and the
 * conditions and options default to their MySQL types. GetDatabasesForBackup resolves the job's
 * database list in one of two ways. It returns either the explicit selection, or, in all-databases
 * mode, the server's list merged with the selected system databases and filtered by the exclusion
 * patterns.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using NLog;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Connection
{
    public class MySqlDatabaseBackupInfo : DatabaseBackupInfoBase
    {

        protected override IDatabaseConnectionInfo DoLoadConnectionInfo(IJobInfo jobInfo)
        {
            return SimpleLoadConnection(jobInfo, () => new MySqlConnectionInfo());
        }

        /// <summary>
        /// Database backup conditions depend on Server Type.
        /// </summary>
        [XmlElement("DatabaseBackupConditions"), XmlDataType(typeof(MySqlDatabaseBackupConditions))]
        public override IDatabaseBackupConditions DatabaseBackupConditions { get; set; }

        protected override IDatabaseBackupConditions GetDefaultDatabaseConditions() {
            return new MySqlDatabaseBackupConditions();
        }

        /// <summary>
        /// Example: the server lists shop and test_shop, Databases holds mysql, the system list
        /// contains mysql, and ExcludeDatabases holds ^test. The union gives shop, test_shop and
        /// mysql, and the filter leaves shop and mysql.
        /// </summary>
        public override string[] GetDatabasesForBackup() {
            var log = Log;
            var allNonSystemDbs = AllNonSystemDatabases;
            log.Debug("{0}. Begin. AllNonSystemDbs: \"{1}\".", nameof(GetDatabasesForBackup), allNonSystemDbs);
            String[] dbNames;
            if (allNonSystemDbs) {
                var connectionInfo = ConnectionInfo;
                var systemDb = connectionInfo.DatabaseOperations.GetSystemDatabases();
                dbNames = connectionInfo.DatabaseOperations.GetDatabases()
                        .Union(Databases.Where(s => systemDb.Contains(s))).ToArray();
                if (ExcludeDatabases.Any())
                {
                    // Each pattern is an unanchored regular expression and a name is dropped if
                    // any pattern matches, so test also removes mytest_db.
                    dbNames = dbNames.Where(x => !ExcludeDatabases.Any(x1 => Regex.IsMatch(x, x1))).ToArray();
                }
            } else {
                // The explicit selection is returned as is, without exclusion filtering.
                dbNames = Databases.ToArray();
            }
            log.Debug("{0}. Return {1} databases.", nameof(GetDatabasesForBackup), dbNames.Length);
            return dbNames;
        }

        protected override IDatabaseBackupOptions GetDefaultBackupOptions()
        {
            return new MySqlBackupOptions();
        }

        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();
    }
}
