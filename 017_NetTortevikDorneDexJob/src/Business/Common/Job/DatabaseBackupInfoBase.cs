/*
 * Holds a job's database backup settings (connection, selected and excluded databases, timeout and
 * options) and fills in the missing parts lazily. ConnectionInfo, Databases, ExcludeDatabases and
 * BackupOptions each build their value on first read, under one shared lock, using double-checked
 * locking. Their volatile fields let the unlocked first check see a value that was written under
 * the lock. Subclasses supply the connection through DoLoadConnectionInfo, the default options
 * through GetDefaultBackupOptions, and the database list through GetDatabasesForBackup.
 * SimpleLoadConnection is a helper that fetches a job's stored SQL connection over a local client
 * channel. JobInfo must be set before ConnectionInfo is first read, and the field-backed setters
 * raise PropertyChanged only on a real change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml.Serialization;
using NLog;
using Tortevik.SqlServerMeta;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Destination;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Strings = Net.Tortevik.DorneDex.Client.Resources.Data.Strings;
using System.ComponentModel;
using Net.Tortevik.DorneDex.Destination.Annotations;
using DorneDex.Destination.Provider.Data;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Job
{
    public abstract class DatabaseBackupInfoBase : IDatabaseBackupInfo, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The same lock guards the lazy creation in all four lazy getters, while the setters write
        /// their fields without taking it.
        /// </summary>
        private readonly object _syncRoot = new object();

        private volatile IDatabaseConnectionInfo _connectionInfo;

        private bool _allNonSystemDatabases;
        private volatile ICollection<string> _databases;
        private volatile ICollection<string> _excludeDatabases;
        private int _dbTimeout;

        private volatile IDatabaseBackupOptions _backupOptions;

        #endregion

        #region Methods

        /// <summary>
        /// Called only from LoadConnectionInfo, while _syncRoot is held and with a non-null
        /// JobInfo; the result is read without a null check, so it must not be null.
        /// </summary>
        protected abstract IDatabaseConnectionInfo DoLoadConnectionInfo(IJobInfo jobInfo);

        #endregion

        #region IDatabaseBackupInfo Members

        public IDatabaseConnectionInfo ConnectionInfo
        {
            get
            {
                // A reload happens both when nothing is held and when the held info has no
                // JobCredentialsId, so an info assigned through the setter without an id is
                // replaced on the next read. The second check inside the lock stops two racing
                // threads from loading twice.
                if (_connectionInfo == null || !_connectionInfo.JobCredentialsId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (_connectionInfo == null || !_connectionInfo.JobCredentialsId.HasValue)
                        {
                            _connectionInfo = LoadConnectionInfo();
                        }
                    }
                }

                return _connectionInfo;
            }
            set
            {
                // Compares references, so assigning a distinct but equal object still raises the
                // event.
                if (!ReferenceEquals(_connectionInfo, value))
                {
                    _connectionInfo = value;
                    RaisePropertyChanged("ConnectionInfo");
                }
            }
        }

        private IDatabaseConnectionInfo LoadConnectionInfo()
        {
            // Reading ConnectionInfo before JobInfo is set ends here with an
            // InvalidOperationException that names the property and the concrete type.
            var jobInfo = this.JobInfo ??
                          throw new InvalidOperationException(string.Format(Strings.Wc_PropertyIsNullError2, nameof(JobInfo),
                              GetType().Name));

            var connectionInfo = DoLoadConnectionInfo(jobInfo);

            // Setting -1 makes HasValue true, so the getter's check passes and later reads stop
            // reloading; an id that came from the stored record is kept as is.
            if (!connectionInfo.JobCredentialsId.HasValue)
            {
                connectionInfo.JobCredentialsId = -1L;
            }

            return connectionInfo;
        }

        public abstract IDatabaseBackupConditions DatabaseBackupConditions { get; set; }

        protected abstract IDatabaseBackupConditions GetDefaultDatabaseConditions();

        public IJobInfo JobInfo { get; set; }

        [XmlElement("AllNonSystemDatabases")]
        public bool AllNonSystemDatabases
        {
            get { return _allNonSystemDatabases; }
            set
            {
                if (_allNonSystemDatabases != value)
                {
                    _allNonSystemDatabases = value;
                    RaisePropertyChanged("AllNonSystemDatabases");
                }
            }
        }

        [XmlArray("Databases"), XmlArrayItem("Database")]
        [XmlDataType(typeof(ObservableCollection<string>))]
        public ICollection<string> Databases
        {
            get
            {
                // A null assigned through the setter gives way to a new empty ObservableCollection
                // on the next read.
                if (_databases == null)
                {
                    lock (_syncRoot)
                    {
                        if (_databases == null)
                        {
                            _databases = new ObservableCollection<string>();
                        }
                    }
                }

                return _databases;
            }
            set
            {
                // The event reports a swap of the whole collection; adding or removing items
                // raises nothing here.
                if (!ReferenceEquals(_databases, value))
                {
                    _databases = value;
                    RaisePropertyChanged("Databases");
                }
            }
        }

        [XmlArray("ExcludeDatabases"), XmlArrayItem("Database")]
        [XmlDataType(typeof(ObservableCollection<string>))]
        public ICollection<string> ExcludeDatabases
        {
            get
            {
                if (_excludeDatabases == null)
                {
                    lock (_syncRoot)
                    {
                        // Same lazy rule as Databases: a null field is replaced by a new empty
                        // collection on read.
                        if (_excludeDatabases == null)
                        {
                            _excludeDatabases = new ObservableCollection<string>();
                        }
                    }
                }

                return _excludeDatabases;
            }
            set
            {
                if (!ReferenceEquals(_excludeDatabases, value))
                {
                    _excludeDatabases = value;
                    RaisePropertyChanged("ExcludeDatabases");
                }
            }
        }

        [XmlElement("DbTimeout")]
        public int DbTimeout
        {
            get { return _dbTimeout; }
            set
            {
                // No range check; any int, including zero or a negative number, is stored and
                // announced.
                if (_dbTimeout != value)
                {
                    _dbTimeout = value;
                    RaisePropertyChanged("DbTimeout");
                }
            }
        }

        [XmlElement("BackupOptions")]
        public virtual IDatabaseBackupOptions BackupOptions
        {
            get
            {
                if (_backupOptions == null)
                {
                    lock (_syncRoot)
                    {
                        if (_backupOptions == null)
                        {
                            // The default is built while _syncRoot is held; if
                            // GetDefaultBackupOptions returns null the field stays null and the
                            // next read calls it again.
                            _backupOptions = GetDefaultBackupOptions();
                        }
                    }
                }

                return _backupOptions;
            }
            set
            {
                if (!ReferenceEquals(_backupOptions, value))
                {
                    _backupOptions = value;
                    RaisePropertyChanged("BackupOptions");
                }
            }
        }

        public abstract string[] GetDatabasesForBackup();

        protected abstract IDatabaseBackupOptions GetDefaultBackupOptions();

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Событие Property Changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Оповестить об изменении свойства.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional invoke reads the delegate once, so a handler list that empties
            // between the check and the call does not throw.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Log

        /// <summary>
        /// Asks NLog for a logger named after this class on every access; SimpleLoadConnection
        /// reads it once into a local.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        #endregion

        /// <summary>
        /// Gives createDefault() when the job has no Id or no stored raw connection; otherwise it
        /// builds T from the stored connection text and stamps it with the record's
        /// JobCredentialsId. Whether the optional create factory is passed decides which of the two
        /// build paths is taken.
        /// </summary>
        protected static T SimpleLoadConnection<T>(IJobInfo jobInfo, Func<T> createDefault, Func<SqlConnectionRaw, T> create = null)
            where T : IDatabaseConnectionInfo
        {
            var logger = Log;

            logger.Debug("{0}. JobInfo: \"{1}\"", nameof(SimpleLoadConnection), jobInfo);

            T connection;
            // ReSharper disable once InvertIf
            try
            {
                // Without an Id there is nothing to look up, so the default comes back without
                // touching the channel.
                if (jobInfo.Id == null)
                {
                    logger.Debug("{0}. Id is null. Create empty connection.", nameof(SimpleLoadConnection));
                    connection = createDefault();
                }
                else
                {
                    logger.Debug("{0}. Load raw SQL connection. JobId: \"{1}\"", nameof(SimpleLoadConnection),
                        jobInfo.Id);

                    var sqlConnectionRaw =
                        LocalChannels.CreateClientContentChannelFactory().UsingF(client => client.GetSqlConnectionRaw(
                            new JobCredentialsRequest
                            {
                                JobId = jobInfo.Id
                            }), true, 3, 1000);

                    // A missing record is not an error: the caller still gets a default instance.
                    if (sqlConnectionRaw == null)
                    {
                        logger.Debug("{0}. Raw SQL connection not found. Create empty connection.",
                            nameof(SimpleLoadConnection));

                        connection = createDefault();
                    }
                    else
                    {
                        #region Preconditions

                        // A record that exists but has empty connection text is treated as an
                        // error and throws with the job's name.
                        if (string.IsNullOrEmpty(sqlConnectionRaw.SqlConnection))
                        {
                            throw new InvalidOperationException(string.Format(
                                Strings.Job_SqlConnectionNotFoundError1, jobInfo.Name));
                        }

                        #endregion

                        logger.Debug("{0}. Create an instance of SQL connection.", nameof(SimpleLoadConnection));

                        // With no factory, XDataSerializer.LoadInstance<T> builds the instance
                        // from the SqlConnection text; a factory instead receives the whole raw
                        // record.
                        connection = create == null
                            ? XDataSerializer.LoadInstance<T>(sqlConnectionRaw.SqlConnection, true)
                            : create(sqlConnectionRaw);

                        // The record's id overwrites whatever the serializer or factory set, so
                        // the stored JobCredentialsId always wins on this path.
                        connection.JobCredentialsId = sqlConnectionRaw.JobCredentialsId;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from createDefault, the channel call or deserialization are all logged,
                // then rethrown with throw; so the original stack trace survives.
                logger.Error(ex, nameof(SimpleLoadConnection));
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\"", nameof(SimpleLoadConnection), connection);

            return connection;
        }
    }
}
