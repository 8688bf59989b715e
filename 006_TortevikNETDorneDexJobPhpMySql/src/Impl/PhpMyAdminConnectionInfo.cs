/*
 * Holds the settings for reaching a phpMyAdmin endpoint: endpoint, login, password, instance name
 * and credentials id. Database work goes to a PhpMySqlDatabaseOperation that is built from this
 * object on first use. Each setter raises PropertyChanged only when the new value differs from the
 * stored one. CheckConnection and Restore both go through DatabaseOperations, which creates its
 * object once under SyncRoot. Server is an alias of MyAdminEndPoint, and IsDefined depends on it.
 * Asking for a connection string throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Tortevik.NET.DorneDex.Job.PhpMySql.Impl.Operations;
using Net.Tortevik.DorneDex.Log.Backup;
using Tortevik.SqlServerMeta;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
    public class PhpMyAdminConnectionInfo : IDatabaseConnectionInfo, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Lock object that guards the one-time creation of the operations object in
        /// DatabaseOperations.
        /// </summary>
        protected object SyncRoot = new object();
        /// <summary>
        /// Backing field for MyAdminEndPoint; Server and GetServerName read it too, so all three
        /// report the same value.
        /// </summary>
        private string _sqlServerHost;

        private string _login;
        private string _password;
        private string _mySqlInstanceName;
        /// <summary>
        /// Volatile, so the unlocked null check in DatabaseOperations sees a write made on another
        /// thread.
        /// </summary>
        private volatile IDatabaseOperations _databaseOperation;

        public long? JobCredentialsId { get; set; }

        [XmlAttribute(nameof(MyAdminEndPoint))]
        public string MyAdminEndPoint
        {
            get { return _sqlServerHost; }
            set
            {
                if (value != _sqlServerHost)
                {
                    _sqlServerHost = value;
                    RaisePropertyChanged(nameof(MyAdminEndPoint));
                }
            }
        }

        [XmlAttribute(nameof(Login))]
        public string Login
        {
            // A null login is read as an empty string. The setter compares against the raw field,
            // so assigning an empty string over null still raises a change.
            get { return _login?? string.Empty; }
            set
            {
                if (value != _login)
                {
                    _login = value;
                    RaisePropertyChanged(nameof(Login));
                }
            }
        }

        [XmlAttribute(nameof(Password))]
        [XmlEncryption(nameof(Password))]
        public string Password
        {
            get { return _password ?? string.Empty; }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        [XmlAttribute(nameof(MySqlInstanceName))]
        public string MySqlInstanceName
        {
            get { return _mySqlInstanceName; }
            set
            {
                if (value!=_mySqlInstanceName)
                {
                    _mySqlInstanceName= value;
                    RaisePropertyChanged(nameof(MySqlInstanceName));
                }
            }
        }

        public IDatabaseOperations DatabaseOperations
        {
            get
            {
                // Double-checked locking. The outer check skips the lock once the object exists.
                // The inner check stops two threads that both saw null from each building an
                // instance.
                if (_databaseOperation == null)
                {
                    lock (SyncRoot)
                    {
                        if (_databaseOperation == null)
                        {
                            _databaseOperation= new PhpMySqlDatabaseOperation(this);
                        }
                    }
                }
                return _databaseOperation;
            }
        }
        /// <summary>
        /// False when the endpoint is null or empty, so an endpoint of an empty string counts as
        /// undefined.
        /// </summary>
        public bool IsDefined => !string.IsNullOrEmpty(Server);
        public string Server
        {
            get { return MyAdminEndPoint; }
            set { MyAdminEndPoint = value; }
        }

        public string GetServerName()
        {
            return _sqlServerHost;
        }

        public ServerType ServerType
        {
            get { return ServerType.PhpMyAdminServer; }
        }

        public bool CheckConnection(out string errorMessage)
        {
            return DatabaseOperations.CheckConnection(out errorMessage);
        }

        /// <summary>
        /// The copy takes login, endpoint, password, MySqlInstanceName and JobCredentialsId; the
        /// cached operations object is not copied, so the clone builds its own operations
        /// on first use.
        /// </summary>
        public object Clone()
        {
            // Server and MyAdminEndPoint write the same field. The second write is equal, so it
            // raises nothing, and the new object has no subscribers yet anyway.
            return new PhpMyAdminConnectionInfo() { Login = Login, Server = Server, MyAdminEndPoint = MyAdminEndPoint, Password = Password, MySqlInstanceName = MySqlInstanceName, JobCredentialsId = JobCredentialsId };
        }

        public string[] GetBackupExt()
        {
            // A new one-element array is returned on each call, so a caller that changes it
            // affects no one else.
            return new[] { ".sql" };
        }

        public string GetBackupFolder(string subFolder)
        {
            return WorkingFolders.GetCommonBackupFolder(subFolder);
        }

        public string GetConnectionString( string initialDatabase, bool asynchronousProcessing = true)
        {
            // Always throws for any arguments, so code paths that need a connection string cannot
            // work with this server type.
            throw new InvalidOperationException("PhpMyAdmin doesn't support connection string.");
        }

        public string DefaultDatabaseName => string.Empty;


        public string GetDefaultBackupFolder()
        {
            return WorkingFolders.GetCommonBackupFolder(string.Empty);
        }

        public ServerType GetServerType()
        {
            return ServerType.PhpMyAdminServer;
        }

        #region Events
        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/ms743695(v=vs.90).aspx
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call skips the invoke when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public void Restore(string dbname, Dictionary<FileInfo, ObjectType> backupPoints, CancellationToken cancellationToken)
        {
            // Restores with a default CommonRestoreOptions and passes the cancellation token
            // through to the operations object.
            DatabaseOperations.RestoreDatabase(dbname, backupPoints, new CommonRestoreOptions(), cancellationToken);
        }
    }
}
