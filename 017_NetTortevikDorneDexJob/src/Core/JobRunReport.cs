/*
 * Implements the run report. AddLogRecord counts errors and warnings by severity, the two sizes
 * can only be set from inside this assembly, and backed-up object records go into a list that is
 * created lazily under a lock. BackupResult is created once in the constructor and is never
 * replaced.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobRunReport : IJobRunReport 
    {
        #region Fields

        /// <summary>
        /// Volatile so that the unlocked null check in BackupObjectsList sees a list published by
        /// another thread.
        /// </summary>
        private volatile List<BackupObjectRec> _backupObjectsList;
        private readonly object _syncRoot;

        #endregion Fields

        #region Constructors

        public JobRunReport()
        {
            _syncRoot = new object();
            BackupResult = new JobBackupResult();
        }

        #endregion Constructors

        #region Public methods

        public void AddLogRecord(ILogRecord record)
        {
            // Only Error and Warning severities are counted; records of any other severity change
            // nothing.
            if (record.Severity == Severity.Error)
            {
                ErrorCount++;
            }
            else
            {
                if (record.Severity == Severity.Warning)
                {
                    WarningCount++;
                }
            }
        }

        #endregion Public methods

        #region Properties

        public int ErrorCount { get; private set; }

        public int WarningCount { get; private set; }

        public BackupStatus? Status { get; set; }

        public long Size { get; internal set; }

        public long ArchiveSize { get; internal set; }

        public IJobBackupResult BackupResult { get; private set; }

        public void AddBackupObjectRec(BackupObjectRec record)
        {
            // Goes through BackupObjectsList, so the first added record also creates the list.
            BackupObjectsList.Add(record);
        }

        public ReadOnlyCollection<BackupObjectRec> BackupObjects
        {
            // AsReadOnly wraps the live list instead of copying it, so the returned view also
            // shows records added later.
            get { return BackupObjectsList.AsReadOnly(); }
        }

        protected List<BackupObjectRec> BackupObjectsList
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the list exists, and
                // the inner check stops two threads that both saw null from each creating a list.
                if (_backupObjectsList == null)
                {
                    // Ensure lazy initialization is performed once.
                    lock (_syncRoot)
                    {
                        if (_backupObjectsList == null)
                        {
                            _backupObjectsList = new List<BackupObjectRec>();
                        }
                    }
                }
                return _backupObjectsList;
            }
        }
        #endregion Properties
    }
}
