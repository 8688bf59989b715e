/*
 * Job settings of a local PostgreSQL job that own its DatabaseBackupInfo. The backup info is
 * created on first read under the base SyncRoot lock. Its JobInfo back-reference is kept pointing
 * at this object: the setter detaches the old instance, attaches the new one and raises a change
 * notification.
 */
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace DorneDex.Job.PostgreSql.Impl.Local
{
    public class LocalPostgreSqlJobInfo : JobInfoBase
    {
        #region Private properties

        /// <summary>
        /// Volatile so that the unlocked null check in the getter sees a fully published reference.
        /// </summary>
        private volatile IDatabaseBackupInfo _databaseConnectionInfo;
        #endregion Private properties

        #region Properties
        [XmlElement("DatabaseBackupInfo")]
        [XmlDataType(typeof(LocalPostgreSqlDatabaseBackupInfo))]
        public override IDatabaseBackupInfo DatabaseBackupInfo
        {
            get
            {
                if (_databaseConnectionInfo == null)
                {
                    lock (SyncRoot)
                    {
                        if (_databaseConnectionInfo == null)
                        {
                            var info = new LocalPostgreSqlDatabaseBackupInfo();
                            // The back-link is set before the field is written, so a thread taking
                            // the unlocked path never gets an instance whose JobInfo is still
                            // unset.
                            SetDatabaseBackupInfo(info);
                            _databaseConnectionInfo = info;
                        }
                    }
                }

                return _databaseConnectionInfo;
            }
            set
            {
                // Reference comparison; assigning the current instance again does nothing. The
                // setter does not take SyncRoot.
                if (_databaseConnectionInfo != value)
                {
                    if (_databaseConnectionInfo != null)
                    {
                        // Detaches the replaced instance so it no longer points at this job info.
                        DropDatabaseBackupInfo(_databaseConnectionInfo);
                    }

                    _databaseConnectionInfo = value;

                    // Null is accepted; the next read then creates a new default instance.
                    if (_databaseConnectionInfo != null)
                    {
                        SetDatabaseBackupInfo(_databaseConnectionInfo);
                    }

                    RaisePropertyChanged(nameof(DatabaseBackupInfo));
                }
            }
        }
        #endregion Properties

        #region Private methods

        private void SetDatabaseBackupInfo(IDatabaseBackupInfo info)
        {
            // Only the local PostgreSQL type gets the back-link; other IDatabaseBackupInfo
            // implementations are left unchanged.
            if (info is LocalPostgreSqlDatabaseBackupInfo localPostgreSqlDatabaseBackupInfo)
            {
                localPostgreSqlDatabaseBackupInfo.JobInfo = this;
            }
        }

        private void DropDatabaseBackupInfo(IDatabaseBackupInfo info)
        {
            if (info is LocalPostgreSqlDatabaseBackupInfo localPostgreSqlDatabaseBackupInfo)
            {
                localPostgreSqlDatabaseBackupInfo.JobInfo = null;
            }
        }
        #endregion Private methods
    }
}
