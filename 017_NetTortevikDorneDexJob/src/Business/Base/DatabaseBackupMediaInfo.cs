/*
 * Holds a read-only description of one database backup medium: the server type, the current and
 * original database names, where the backup lives, a copy flag, an XML detail document, a hash and
 * the last bin log. Each value is set once by a protected constructor and exposed through a
 * get-only property. The two constructors differ only in how the location is given: a single path
 * or an array of files. Whichever of the two is not given stays null.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using System.Xml;

namespace Net.Tortevik.DorneDex.Job.Business.Base
{
    public abstract class DatabaseBackupMediaInfo
    {
        #region Constructors

        /// <summary>
        /// Sets BackupPath and leaves BackupFiles null. Readers must check which of the two is
        /// present.
        /// </summary>
        protected DatabaseBackupMediaInfo(
            IDbServerType serverType,
            string databaseName, 
            string originalDatabseName,
            string backupPath,
            bool isBackupFilesCopy,
            XmlDocument detailInfo,
            string databaseHash,
            string lastBinLog)
        {
            ServerType = serverType;
            DatabaseName = databaseName;
            OriginalDatabaseName = originalDatabseName;
            BackupPath = backupPath;
            IsBackupFilesCopy = isBackupFilesCopy;
            _detailInfo = detailInfo;
            DatabaseHash = databaseHash;
            LastBinLog = lastBinLog;
        }

        /// <summary>
        /// Sets BackupFiles and leaves BackupPath null. ToString then prints an empty BackupPath
        /// between the quotes, because string.Format writes a null argument as an empty string.
        /// </summary>
        protected DatabaseBackupMediaInfo(
            IDbServerType serverType,
            string databaseName,
            string originalDatabseName,
            string[] backupFiles,
            bool isBackupFilesCopy,
            XmlDocument detailInfo,
            string databaseHash,
            string lastBinLog)
        {
            ServerType = serverType;
            DatabaseName = databaseName;
            OriginalDatabaseName = originalDatabseName;
            BackupFiles = backupFiles;
            IsBackupFilesCopy = isBackupFilesCopy;
            _detailInfo = detailInfo;
            DatabaseHash = databaseHash;
            LastBinLog = lastBinLog;
        }

        #endregion

        #region Public properties

        public IDbServerType ServerType { get; }

        public string DatabaseName { get; }

        public string OriginalDatabaseName { get; }

        public string BackupPath { get; }

        public string[] BackupFiles { get; }

        public bool IsBackupFilesCopy { get; }

        /// <summary>
        /// The field keeps the same XmlDocument reference that the constructor received. Changes
        /// made to that document through DetailInfo or by the caller are therefore seen by both.
        /// </summary>
        private readonly XmlDocument _detailInfo;
        public XmlDocument DetailInfo
        {
            get { return _detailInfo; }
        }

        public string DatabaseHash { get; }

        public string LastBinLog { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Reports only server type, name and path, for example ServerType: "a"; DatabaseName: "b";
        /// BackupPath: "c". The files, hash, bin log and flags are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: \"{1}\"; {2}: \"{3}\"; {4}: \"{5}\""
                , "ServerType", this.ServerType
                , "DatabaseName", this.DatabaseName
                , "BackupPath", this.BackupPath);
        }

        #endregion
    }
}
