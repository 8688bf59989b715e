/*
 * Holds the settings for reaching a MySQL server, either directly or through an SSH tunnel, as
 * XML-attributed properties. Every property setter compares the new value with the old one, stores
 * it and raises PropertyChanged only on a real change. The database operations object and a string
 * dictionary are created lazily under SyncRoot, once per instance. Interface methods such as
 * CheckConnection and Restore forward to those operations. OpenMySqlConnection opens the tunnel
 * when needed and wraps it with a CLI connection handler. The tunnel's local port matches the
 * localhost endpoint that MySqlCliArgsHelper uses when UseSsh is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using NLog;
using Net.Tortevik.BackupCore.XSerialization;
using global::Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Annotations;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Interface.Restore;
using Tortevik.NET.DorneDex.Job.MySql.Business;
using Tortevik.NET.DorneDex.Job.MySql.impl.Operations;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Network.SSH;
using Tortevik.SqlServerMeta;
using Net.Tortevik.DorneDex.Tools;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Connection
{
    /// <summary>
    /// Clone returns a new instance with its own lock and its own lazily created operations, so the
    /// copy shares no cached state with the source.
    /// </summary>
    public class MySqlConnectionInfo : IDatabaseConnectionInfo, System.ComponentModel.INotifyPropertyChanged, ICloneable
    {
        public const uint ConnectionTifmeout = 30;

        public long? JobCredentialsId { get; set; }

        /// <summary>
        /// Volatile because both are published by double-checked locking; a reader that skips the
        /// lock still sees a fully constructed object.
        /// </summary>
        private volatile IDatabaseOperations             _databaseOperation;
        private volatile Dictionary<string, string>      _databaseHashItems;

        /// <summary>
        /// SyncRoot must be set here because the lazy getters lock on it. Clone's object
        /// initializer also runs this constructor, so copies get their own lock.
        /// </summary>
        public MySqlConnectionInfo() {
            SyncRoot = new object();
        }

        #region Server & Authentication

        private string _serverHost;
        private ushort _serverPort;
        private string _username;
        private string _password;

        #endregion

        #region SSH tunnel/proxy

        private bool            _useSsh;
        private string          _sshHost;
        private ushort          _sshPort;
        private ushort          _sshMappedPort;
        private string          _sshUsername;
        private string          _sshPassword;
        private global::Net.Tortevik.DorneDex.Defs.Communication.SshAuthenticationMethod? _sshAuthenticationMethod;
        /// <summary>
        /// Fallback used when no method was set: the SshAuthenticationMethod getter returns it, and
        /// XmlDefaultValue names it.
        /// </summary>
        private const global::Net.Tortevik.DorneDex.Defs.Communication.SshAuthenticationMethod DefaultSshAuthenticationMethod = global::Net.Tortevik.DorneDex.Defs.Communication.SshAuthenticationMethod.ByPassword;
        private string          _sshPrivateKey;

        #endregion

        private string _pathToBinFolder;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region INotifyPropertyChanged

        [NotifyPropertyChangedInvocator]
        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Copies server, credentials, bin folder and SSH settings through the getters straight
        /// into the new object's fields, so no PropertyChanged fires. Because the authentication
        /// method is read through its getter, an unset value becomes an explicit ByPassword in the
        /// copy.
        /// </summary>
        public object Clone() {
            return new MySqlConnectionInfo
            {
                _serverHost = ServerHost,
                _serverPort = ServerPort,
                _username = Username,
                _password = Password,

                _pathToBinFolder = PathToBinFolder,

                _useSsh = UseSsh,
                _sshHost = SshHost,
                _sshPort = SshPort,
                _sshMappedPort = SshMappedPort,
                _sshUsername = SshUsername,
                _sshPassword = SshPassword,
                _sshAuthenticationMethod = SshAuthenticationMethod,
                _sshPrivateKey = SshPrivateKey
            };
        }

        #region Timeouts

        /// <summary>
        /// Null means the timeout was never set, and the getter then reports DefaultTimeout (30).
        /// Setting 30 while the field is null still stores the value and raises the event, because
        /// null differs from 30.
        /// </summary>
        private int? _timeout = null;
        public const int DefaultTimeout = 30;

        [XmlAttribute("Timeout")]
        [XmlDefaultValue(DefaultTimeout)]
        public int Timeout
        {
            get => _timeout ?? DefaultTimeout;
            set
            {
                if (_timeout != value)
                {
                    _timeout = value;
                    RaisePropertyChanged("Timeout");
                }
            }
        }

        #endregion

        #region IDatabaseConnectionInfo

        /// <summary>
        /// Created once per instance on first access, using double-checked locking. The property is
        /// virtual so a subclass can supply other operations; the object receives this instance as
        /// its connection settings.
        /// </summary>
        public virtual IDatabaseOperations DatabaseOperations {
            get {
                if (_databaseOperation == null) {
                    lock (SyncRoot) {
                        if (_databaseOperation == null) {
                            _databaseOperation = new MySqlDatabaseOperations(this);
                        }
                    }
                }
                return _databaseOperation;
            }
        }

        /// <summary>
        /// Uses the same double-checked pattern, so every caller gets the single dictionary of this
        /// instance.
        /// </summary>
        internal Dictionary<string, string> DatabaseHashItems {
            get {
                if (_databaseHashItems == null) {
                    lock (SyncRoot) {
                        if (_databaseHashItems == null) {
                            _databaseHashItems = new Dictionary<string, string>();
                        }
                    }
                }
                return _databaseHashItems;
            }
        }

        /// <summary>
        /// True when ServerHost, read through the Server alias, is non-empty.
        /// </summary>
        public bool IsDefined => !string.IsNullOrEmpty(Server);

        /// <summary>
        /// The tunnel is opened only when UseSsh and openSshIfNeeded are both true; passing false
        /// skips it even with UseSsh set. The tunnel maps local SshMappedPort to
        /// ServerHost:ServerPort as reached from the SSH host. The default dbName matches
        /// DefaultDatabaseName.
        /// </summary>
        public PrinoraMySqlConnection OpenMySqlConnection(string dbName = "mysql", bool passwordInEnv = false, bool openSshIfNeeded = true) {
            var log = Log;
            log.Debug("{0}. Begin. ServerHost: \"{1}\"; ServerPort: \"{2}\"; Username: \"{3}\".", nameof(OpenMySqlConnection),
                ServerHost, ServerPort, Username);
            PrinoraMySqlConnection conn = null;
            MySqlCliConnectionHandler mySql = null;
            ISshTunnelConnection ssh = null;
            try {
                if (UseSsh && openSshIfNeeded) {
                    // SshPassword is turned into a SecureString and SshPrivateKey into bytes. The
                    // remote host goes through the same ReplaceBlockComment step as the --host
                    // argument in MySqlCliArgsHelper.
                    SshTunnelSettings sshTunnelSettings = new SshTunnelSettings() {
                        SshHost = SshHost,
                        SshPort = SshPort,
                        UserName = SshUsername,
                        AuthenticationMethod = SshAuthenticationMethod,
                        LocalMappedPort = SshMappedPort,
                        Password = SecureStringTools.ToSecureString(SshPassword),
                        PrivateKey = global::Net.Tortevik.DorneDex.Network.SSH.Key.SshKeyTools.ToByteArray(SshPrivateKey),
                        RemoteHostName = StringTools.ReplaceBlockComment(ServerHost),
                        RemoteMappedPort = ServerPort
                    };
                    ssh = SshTunnelFactory.GetInstanse(sshTunnelSettings);
                }
                mySql = new MySqlCliConnectionHandler(this, dbName, passwordInEnv);
                conn = new PrinoraMySqlConnection(mySql, ssh);
            } catch (Exception e) {
                log.Error(e, nameof(OpenMySqlConnection));
                mySql?.Dispose();
                ((IDisposable)ssh)?.Dispose();
                throw;
            }
            log.Debug("{0}. Return: \"{1}\".", nameof(OpenMySqlConnection), conn);
            return conn;
        }

        public string DefaultDatabaseName => "mysql";

        public string GetDefaultBackupFolder()
        {
            return WorkingFolders.GetCommonBackupFolder(null);
        }

        public string GetBackupFolder(string subFolder)
        {
            return WorkingFolders.GetCommonBackupFolder(subFolder);
        }

        public bool CheckConnection(out string errorMessage)
        {
            return DatabaseOperations.CheckConnection(out errorMessage);
        }

        public string Server
        {
            get => ServerHost;
            set => ServerHost = value;
        }

        /// <summary>
        /// Reads the field directly, so it returns the same value as Server and ServerHost without
        /// going through the property.
        /// </summary>
        public string GetServerName()
        {
            return _serverHost;
        }

        public ServerType ServerType => GetServerType();

        public ServerType GetServerType()
        {
            return ServerType.MySqlServer;

        }

        public string[] GetBackupExt()
        {
            return new[] { ".sql" };
        }

        /// <summary>
        /// Always restores with a fresh CommonRestoreOptions; other options need a direct call to
        /// DatabaseOperations.RestoreDatabase.
        /// </summary>
        public void Restore(string dbname, Dictionary<FileInfo, ObjectType> backupPoints, CancellationToken cancellationToken)
        {
            DatabaseOperations.RestoreDatabase(dbname, backupPoints, new CommonRestoreOptions(), cancellationToken);
        }
        #endregion

        #region Obsolete Interface for old CLI

        [Obsolete("Use GetCliConnectionString.")]
        public string GetConnectionString(string initialDatabase, bool asynchronousProcessing = true) {
            // Always throws, because the MySQL path works through command-line arguments rather
            // than a connection string.
            throw new InvalidOperationException("MySql doesn't support connection string.");
        }

        #endregion

        /// <summary>
        /// The logger is looked up on every access rather than cached in a static field.
        /// </summary>
        private static NLog.Logger Log => LogManager.GetCurrentClassLogger();

        #region IDatabaseConnectionInfo Fields

        /// <summary>
        /// The XML attribute names differ from the property names and are what stored settings
        /// contain. Renaming the property keeps existing data loadable; changing the attribute name
        /// does not.
        /// </summary>
        [XmlAttribute("SqlServerHost")]
        public string ServerHost
        {
            get => _serverHost;
            set
            {
                if (value != _serverHost)
                {
                    _serverHost = value;
                    RaisePropertyChanged(nameof(ServerHost));
                }
            }
        }

        [XmlAttribute("MySqlPort")]
        public ushort ServerPort
        {
            get => _serverPort;
            set
            {
                if (value != _serverPort)
                {
                    _serverPort = value;
                    RaisePropertyChanged(nameof(ServerPort));
                }
            }
        }

        [XmlAttribute("UserName")]
        public string Username
        {
            get => _username;
            set
            {
                if (_username != value)
                {
                    _username = value;
                    RaisePropertyChanged(nameof(Username));
                }
            }
        }

        [XmlAttribute("Password"), XmlEncryption("Password")]
        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        [XmlAttribute("UseSsh")]
        public bool UseSsh
        {
            get => _useSsh;
            set
            {
                if (_useSsh != value)
                {
                    _useSsh = value;
                    RaisePropertyChanged(nameof(UseSsh));
                }
            }
        }

        [XmlAttribute("SshHostname")]
        public string SshHost
        {
            get => _sshHost;
            set
            {
                if (value != _sshHost)
                {
                    _sshHost = value;
                    RaisePropertyChanged(nameof(SshHost));
                }
            }
        }

        [XmlAttribute("SshPort")]
        public ushort SshPort
        {
            get => _sshPort;
            set
            {
                if (value != _sshPort)
                {
                    _sshPort = value;
                    RaisePropertyChanged(nameof(SshPort));
                }
            }
        }

        /// <summary>
        /// Local end of the tunnel. OpenMySqlConnection binds it as LocalMappedPort, and
        /// MySqlCliArgsHelper points the client at localhost on this port when UseSsh is set.
        /// </summary>
        [XmlAttribute("SshMappedPort")]
        public ushort SshMappedPort
        {
            get => _sshMappedPort;
            set
            {
                if (value != _sshMappedPort)
                {
                    _sshMappedPort = value;
                    RaisePropertyChanged(nameof(SshMappedPort));
                }
            }
        }

        [XmlAttribute("SshUserName")]
        public string SshUsername
        {
            get => _sshUsername;
            set
            {
                if (value != _sshUsername)
                {
                    _sshUsername = value;
                    RaisePropertyChanged(nameof(SshUsername));
                }
            }
        }

        [XmlAttribute("SshPassword"), XmlEncryption("SshPassword")]
        public string SshPassword
        {
            get => _sshPassword;
            set
            {
                if (value != _sshPassword)
                {
                    _sshPassword = value;
                    RaisePropertyChanged(nameof(SshPassword));
                }
            }
        }

        [XmlAttribute("SshAuthenticationMethod"), XmlDefaultValue(DefaultSshAuthenticationMethod)]
        public global::Net.Tortevik.DorneDex.Defs.Communication.SshAuthenticationMethod SshAuthenticationMethod
        {
            // An unset method reads as DefaultSshAuthenticationMethod.
            get => _sshAuthenticationMethod ?? DefaultSshAuthenticationMethod;
            set
            {
                if (_sshAuthenticationMethod != value)
                {
                    _sshAuthenticationMethod = value;
                    RaisePropertyChanged(nameof(SshAuthenticationMethod));
                }
            }
        }

        [XmlAttribute("SshPrivateKey"), XmlEncryption("SshPrivateKey")]
        public string SshPrivateKey
        {
            get => _sshPrivateKey;
            set
            {
                if (_sshPrivateKey != value)
                {
                    _sshPrivateKey = value;
                    RaisePropertyChanged(nameof(SshPrivateKey));
                }
            }
        }

        [XmlAttribute("PathToBinFolder")]
        public string PathToBinFolder
        {
            get => _pathToBinFolder;
            set
            {
                if (_pathToBinFolder != value)
                {
                    _pathToBinFolder = value;
                    RaisePropertyChanged(nameof(PathToBinFolder));
                }
            }
        }

        #endregion

        #region Internal

        internal bool UseDefaultBinFolderOnly { get; set; }

        #endregion

        /// <summary>
        /// The lock shared by both lazy getters. It is protected so a subclass overriding
        /// DatabaseOperations can use the same lock.
        /// </summary>
        protected readonly object SyncRoot;
    }
}
