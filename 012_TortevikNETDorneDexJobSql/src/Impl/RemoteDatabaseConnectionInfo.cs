/*
 * Holds the connection settings for a remote SQL Server, stored as XML attributes. Each setter
 * raises PropertyChanged only when its value actually changes. Connection strings, server registry
 * lookups, connection checks and restores are all handed to helpers that receive this instance.
 * Those helpers read its current settings. The database operations object is created lazily, once
 * per instance, and also holds a reference back to this instance. The backup folder comes from the
 * agent profile of the local configuration service; if the profile gives no working directory, a
 * common folder is used instead.
 */
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Business;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Ext;
using Tortevik.NET.DorneDex.Job.Sql.Impl.Operations;
using Tortevik.SqlServerMeta;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    public class RemoteDatabaseConnectionInfo : IDatabaseConnectionInfo, INotifyPropertyChanged, ICloneable, IWithCredentials
    {
        #region Fields

        private bool _integratedSecurity;
        private string _userName;
        private string _password;
        /// <summary>
        /// Null means the timeout was never set, and the Timeout getter then returns
        /// ConnectionDefs.LocalSqlShortTimeout.
        /// </summary>
        private int? _timeout;
        private bool _encrypt;
        private bool _trustServerCertificate;
        /// <summary>
        /// Volatile because DatabaseOperations reads this field outside the lock. Without it,
        /// another thread could see an incompletely published instance.
        /// </summary>
        private volatile IDatabaseOperations _databaseOperation;
        private string _server;

        /// <summary>
        /// Lock object for creating the operations lazily. It is set in the constructor, so any
        /// added constructor must also set it, because locking on null throws.
        /// </summary>
        protected object SyncRoot;

        #endregion

        #region Constructors

        public RemoteDatabaseConnectionInfo()
        {
            SyncRoot = new object();
        }

        #endregion

        #region	Properties

        public long? JobCredentialsId { get; set; }

        [XmlAttribute("IntegratedSecurity")]
        public bool IntegratedSecurity
        {
            get
            {
                return _integratedSecurity;
            }
            set
            {
                if (_integratedSecurity != value)
                {
                    _integratedSecurity = value;
                    RaisePropertyChanged("IntegratedSecurity");
                }
            }
        }

        [XmlAttribute("UserName")]
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        [XmlAttribute("Password")]
        [XmlEncryption("Password")]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        [XmlAttribute("Timeout")]
        [XmlDefaultValue("LocalSqlShortTimeout", SourceType = typeof(ConnectionDefs))]
        public int Timeout
        {
            get
            {
                // Example: never set, the getter returns LocalSqlShortTimeout; set to 30, it
                // returns 30.
                return _timeout ?? ConnectionDefs.LocalSqlShortTimeout;
            }
            set
            {
                // The int? to int comparison is always true while _timeout is null. So the first
                // assignment is always stored and raises the event, even when it equals the
                // default.
                if (_timeout != value)
                {
                    _timeout = value;
                    RaisePropertyChanged("Timeout");
                }
            }
        }

        [XmlAttribute("Encrypt")]
        [XmlDefaultValue(false)]
        public bool Encrypt
        {
            get
            {
                return _encrypt;
            }
            set
            {
                if (_encrypt != value)
                {
                    _encrypt = value;
                    RaisePropertyChanged("Encrypt");
                }
            }
        }

        [XmlAttribute("TrustServerCertificate")]
        [XmlDefaultValue(false)]
        public bool TrustServerCertificate
        {
            get
            {
                return _trustServerCertificate;
            }
            set
            {
                if (_trustServerCertificate != value)
                {
                    _trustServerCertificate = value;
                    RaisePropertyChanged("TrustServerCertificate");
                }
            }
        }


        public IDatabaseOperations DatabaseOperations
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the object exists.
                // The inner check makes sure two racing threads still create only one
                // RemoteDatabaseOperations.
                if (_databaseOperation == null)
                {
                    lock (SyncRoot)
                    {
                        if (_databaseOperation == null)
                            _databaseOperation = new RemoteDatabaseOperations(this);
                    }
                }

                return _databaseOperation;
            }
        }

        public bool IsDefined
        {
            get
            {
                // Only Server decides whether the connection is defined; credentials are not
                // checked. Null or empty means undefined, but whitespace counts as defined.
                return !string.IsNullOrEmpty(Server);
            }
        }

        #endregion

        #region IDBInfo

        public string GetConnectionString(string initialDatabase, bool asynchronousProcessing = true)
        {
            // Builds the string from this instance's settings at the moment of the call, so later
            // property changes are not reflected in strings already built.
            return DatabaseConnectionInfoExt.CreateConnectionString(this, initialDatabase, asynchronousProcessing);
        }

        public string DefaultDatabaseName
        {
            get
            {
                // Used as the initial database when no specific database is targeted.
                return "master";
            }
        }

        public string GetDefaultBackupFolder()
        {
            var log = this.Log;
            log.Debug("{0}. Begin.", "GetDefaultBackupFolder");

            // Reads the BackupDirectory value from the server's registry through a helper that
            // connects with these settings. The result is returned unchanged.
            var result = SqlServerHelper.GetServerRegValue(this, "BackupDirectory");

            log.Debug("{0}. Return: \"{1}\".", "GetDefaultBackupFolder", result);

            return result;
        }

        public string GetBackupFolder(string subFolder)
        {
            var log = this.Log;
            log.Debug("{0}. Begin. SubFolder: \"{1}\".", "GetBackupFolder", subFolder);

            string backBaseDir;

            // Asks the local configuration service for the agent profile. The result may be null,
            // which the null-conditional check below handles.
            var result = WcfExtensions.UsingF(LocalChannels.CreateConfigurationServiceFactory(), f => f.GetAgentProfile(), true);

            // A missing profile, or a working directory that is null, empty or whitespace, falls
            // back to the common backup folder for subFolder.
            if (string.IsNullOrWhiteSpace(result?.WorkingDir))
            {
                log.Debug("{0}. Getting the default backup folder...", "GetBackupFolder");

                backBaseDir = global::Net.Tortevik.DorneDex.Job.Business.Common.Job.WorkingFolders.GetCommonBackupFolder(subFolder);
            }
            else
            {
                var productInfoProxy = ProductInfo.ProductProvider.ProductInfo;
                log.Debug("{0}. Combining the backup folder... WorkingDir: \"{1}\"; ProducerName: \"{2}\"; ProductName: \"{3}\".", "GetBackupFolder", result.WorkingDir, productInfoProxy.ProducerName, productInfoProxy.ProductName);
                // Example: WorkingDir "D:\Work", producer "P", product "Q" gives
                // "D:\Work\P\Q\backup".
                backBaseDir = Path.Combine(result.WorkingDir, productInfoProxy.ProducerName, productInfoProxy.ProductName, "backup");
            }

            log.Debug("{0}. Return: \"{1}\".", "GetBackupFolder", backBaseDir);

            return backBaseDir;
        }

        public bool CheckConnection(out string errorMessage)
        {
            return SqlServerHelper.CheckConnection(this, out errorMessage);
        }

        #endregion

        #region Properties

        [XmlAttribute("Server")]
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                if (_server != value)
                {
                    _server = value;
                    RaisePropertyChanged("Server");
                }
            }
        }


        public string GetServerName()
        {
            // Returns the same field as the Server getter.
            return _server;
        }

        public ServerType ServerType
        {
            get
            {
                // Fixed for this class, whatever the server name is.
                return ServerType.RemoteSqlServer;
            }
        }

        public ServerType GetServerType()
        {
            return this.ServerType;
        }

        public string[] GetBackupExt()
        {
            // Backup files for this connection type use the .sql extension.
            return new[] { ".sql" };
        }

        public void Restore(string dbname, Dictionary<FileInfo, ObjectType> backupPoints, CancellationToken cancellationToken)
        {
            // Goes through the lazily created operations object and uses default
            // CommonRestoreOptions.
            DatabaseOperations.RestoreDatabase(dbname, backupPoints, new CommonRestoreOptions(), cancellationToken);
        }

        #endregion

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional invoke reads the delegate once, so the call is safe with no
            // subscribers and does not race with one unsubscribing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Clone()
        {
            // Assigns fields directly, so the copy raises no PropertyChanged. It gets its own
            // SyncRoot and builds its own operations later. JobCredentialsId and subscribers are
            // not copied. An unset timeout becomes an explicit value because the Timeout getter
            // already applied the default.
            return new RemoteDatabaseConnectionInfo()
            {
                _server = this.Server,
                _encrypt = this.Encrypt,
                _trustServerCertificate = this.TrustServerCertificate,
                _timeout = this.Timeout,
                _userName = this.UserName,
                _password = this.Password,
                _integratedSecurity = this.IntegratedSecurity,
            };
        }
        #endregion

        #region Pr

        private Logger Log
        {
            get
            {
                // Resolves the logger on every access; the methods above store it in a local once
                // per call.
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion Pr
    }
}
