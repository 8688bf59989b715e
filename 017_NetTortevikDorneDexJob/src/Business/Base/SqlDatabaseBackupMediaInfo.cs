/*
 * Builds backup media descriptions for SQL servers through four constructors that pass every value
 * to the base class. They differ on two points. The location is given either as one path or as an
 * array of files. The original database name is either given or taken to be the current name.
 * Nothing is added beyond what the base class stores.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using System.Xml;

namespace Net.Tortevik.DorneDex.Job.Business.Base
{
    public class SqlDatabaseBackupMediaInfo : DatabaseBackupMediaInfo
    {
        /// <summary>
        /// Takes a single path with an explicit original name. BackupFiles is left null.
        /// </summary>
        public SqlDatabaseBackupMediaInfo(
            IDbServerType serverType, 
            string databaseName, 
            string originalDatabaseName,
            string pathToBackup,
            bool isBackupFilesCopy,
            XmlDocument detailInfo,
            string databaseHash,
            string lastBinLog):
            base(serverType, databaseName, originalDatabaseName, pathToBackup, isBackupFilesCopy, detailInfo, databaseHash, lastBinLog)
        {}

        /// <summary>
        /// Passes databaseName as both the current and the original name. For example, "db1" yields
        /// DatabaseName and OriginalDatabaseName both set to "db1".
        /// </summary>
        public SqlDatabaseBackupMediaInfo(
             IDbServerType serverType,
            string databaseName,
            string pathToBackup,
            bool isBackupFilesCopy,
            XmlDocument detailInfo,
            string databaseHash,
            string lastBinLog) :
            base(serverType, databaseName, databaseName, pathToBackup, isBackupFilesCopy, detailInfo, databaseHash, lastBinLog)
        { }

        /// <summary>
        /// Takes a file array with an explicit original name. BackupPath is left null.
        /// </summary>
        public SqlDatabaseBackupMediaInfo(
            IDbServerType serverType,
            string databaseName,
            string originalDatabaseName,
            string[] backupFiles,
            bool isBackupFilesCopy,
            XmlDocument detailInfo,
            string databaseHash,
            string lastBinLog) :
            base(serverType, databaseName, originalDatabaseName, backupFiles, isBackupFilesCopy, detailInfo, databaseHash, lastBinLog)
        { }

        /// <summary>
        /// Takes a file array and uses databaseName as the original name as well. BackupPath is
        /// left null.
        /// </summary>
        public SqlDatabaseBackupMediaInfo(
            IDbServerType serverType,
            string databaseName,
            string[] backupFiles,
            bool isBackupFilesCopy,
            XmlDocument detailInfo,
            string databaseHash,
            string lastBinLog) :
            base(serverType, databaseName, databaseName, backupFiles, isBackupFilesCopy, detailInfo, databaseHash, lastBinLog)
        { }
    }
}
