/*
 * Holds a PhpMyAdmin job's settings and keeps its DatabaseBackupInfo linked back to it. When a
 * PhpMyAdminDatabaseBackupInfo becomes the current value, its JobInfo is pointed at this object,
 * and the replaced one has that link cleared. Reading the property while it is null lazily creates
 * a default instance with double-checked locking on SyncRoot. The XML attributes make
 * serialization use that concrete type for the element.
 */
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl.Connection;
using System.Xml.Serialization;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
    public class PhpMyAdminJobInfo : JobInfoBase
    {
        /// <summary>
        /// Volatile so the getter's unlocked null check sees a fully published reference written by
        /// another thread.
        /// </summary>
        private volatile IDatabaseBackupInfo _databaseConnectionInfo;

        [XmlElement("DatabaseBackupInfo"), XmlDataType(typeof(PhpMyAdminDatabaseBackupInfo))]
        public override IDatabaseBackupInfo DatabaseBackupInfo
        {
            get
            {
                if (null == _databaseConnectionInfo)
                {
                    lock (SyncRoot)
                    {
                        // Rechecked under the lock so two threads passing the first check together
                        // create only one instance.
                        if (null == _databaseConnectionInfo)
                        {
                            // Instantiate the attribute's type:
                            var info = new PhpMyAdminDatabaseBackupInfo();
                            // The back-link is set before the field is published, so other threads
                            // never see an instance without its JobInfo.
                            SetDatabaseBackupInfo(info);
                            _databaseConnectionInfo = info;
                        }
                    }
                }
                return _databaseConnectionInfo;
            }
            set
            {
                // Assigning the same reference does nothing and raises no change. Assigning null
                // clears the old link, and the next read then creates a fresh default. The setter
                // takes no lock.
                if (_databaseConnectionInfo != value)
                {
                    if (_databaseConnectionInfo != null) DropDatabaseBackupInfo(_databaseConnectionInfo);
                    _databaseConnectionInfo = value;
                    if (_databaseConnectionInfo != null) SetDatabaseBackupInfo(_databaseConnectionInfo);
                    RaisePropertyChanged("DatabaseBackupInfo");
                }
            }
        }

        private void SetDatabaseBackupInfo(IDatabaseBackupInfo info)
        {
            // Only the PhpMyAdmin type gets a back-link; other IDatabaseBackupInfo implementations
            // are stored untouched.
            if (info is PhpMyAdminDatabaseBackupInfo phpInfo)
            {
                phpInfo.JobInfo = this;
            }
        }

        private void DropDatabaseBackupInfo(IDatabaseBackupInfo info)
        {
            if (info is PhpMyAdminDatabaseBackupInfo phpInfo)
            {
                phpInfo.JobInfo = null;
            }
        }
    }
}
