/*
 * Holds the editable settings for a PostgreSQL server reached over the network, optionally through
 * an SSH tunnel, and exposes them as change-notifying properties for binding. Values are either
 * copied from a PostgreSqlCredentialsInfo or left unset. Unset fields fall back to defaults inside
 * the getters: port 5432, database "postgres", SSL Prefer, pass file, SSH port 22, mapped port
 * 5022 and public-key authentication. Each setter raises PropertyChanging before and
 * PropertyChanged after storing a changed value. Enum choices and item lists are created lazily
 * under SyncRoot, and the password-setter choice is kept in step with a list of selectable items
 * in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using NLog;
using Net.Tortevik.DorneDex.Tools;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection.Ext;
using DorneDex.App.Context.Model.Connection.SSH;
using DorneDex.App.Context.Model.Connection.SSH.Ext;
using DorneDex.App.Context.Model.Network;
using DorneDex.App.Context.Model.Network.Ext;

namespace DorneDex.App.Context.Model.Connection
{
    /// <summary>
    /// Implements ISSHTunnelSettings through the SSH properties below; their validity flags are
    /// computed by extension methods called on this instance.
    /// </summary>
    public class NetworkPostgreSqlServerConnectionModel : AbstractConnectionModel, ISSHTunnelSettings
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();
               
        private string _serverName;
        /// <summary>
        /// Null means never set; the Port getter then reports DefaultPort, so a stored 5432 and an
        /// unset port read the same.
        /// </summary>
        private ushort? _port;        
        public const ushort DefaultPort = 5432;
        public const ushort MinimumPort = 1;
        public const ushort MaximumPort = 65535;
        private string _userName;
        private SecureString _password;
        private string _defaultDatabaseName;
        /// <summary>
        /// Volatile, together with the lock in the getter, gives double-checked lazy
        /// initialization, so a thread that reads a non-null reference sees it fully assigned.
        /// </summary>
        private volatile EnumModel<SslMode> _sslMode;
        private volatile EnumModel<SslMode>[] _sslModes;
        private EnumModel<PasswordSetterType> _passwordSetterType;
        private volatile EnumSelectItemsModel<PasswordSetterType> _passwordSetterItems;
        private string _pathToBinFolder;
        private bool _useSSH;
        private string _sshHostName;
        private ushort? _sshPort;
        private ushort? _sshMappedPort;
        private string _sshUserName;
        private volatile EnumModel<AuthenticationMethod> _sshAuthenticationMethod;
        private SecureString _sshPassword;
        private SecureString _sshPrivateKey;
        private bool _isAdvancedSettingsVisible;
        private volatile RelayCommand _setDefaultDatabaseNameCommand;
        public NetworkPostgreSqlServerConnectionModel(ConnectionId id, string name, int version)
            : base(Tortevik.SqlServerMeta.ServerType.PostgreSql, id, name, version)
        {            
            // Computed once from the current values; with nothing set, each term compares a
            // getter's default with that same default, so the advanced section starts closed.
            _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
        }
        public NetworkPostgreSqlServerConnectionModel()
            : base(Tortevik.SqlServerMeta.ServerType.PostgreSql)
        {
            _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
        }
        public NetworkPostgreSqlServerConnectionModel(PostgreSqlCredentialsInfo info)
            : base(Tortevik.SqlServerMeta.ServerType.PostgreSql, info)
        {
            // Copies each stored setting from the credentials object; the enum values are cast and
            // converted into EnumModel wrappers on assignment.
            _serverName = info.ServerName;
            _port = info.Port;
            _userName = info.UserName;
            _password = info.Password.ToSecureString();
            _defaultDatabaseName = info.DefaultDatabaseName;
            _sslMode = (SslMode)info.SslMode;
            _passwordSetterType = (PasswordSetterType)info.PasswordSetterType;
            _pathToBinFolder = info.PathToBinFolder;
            _useSSH = info.UseSsh;
            _sshHostName = info.SshHostName;
            _sshPort = info.SshPort;
            _sshMappedPort = info.SshMappedPort;
            _sshUserName = info.SshUserName;
            _sshAuthenticationMethod = info.SshAuthenticationMethod.ToAppContext();
            _sshPassword = info.SshPassword.ToSecureString();
            _sshPrivateKey = info.SshPrivateKey.ToSecureString();
            // Must stay after the assignments above so the check sees the loaded values rather
            // than the defaults; for example, a loaded UseSsh of true opens the advanced section.
            _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
        }

        protected override string GetName()
        {
            // With ServerName "db1" and no port set this yields "db1:5432"; a null ServerName
            // gives ":5432".
            return $"{ServerName}:{Port}";
        }
        protected override IEnumerable<string> EnumeratePropertiesForName()
        {
            // Lists exactly the properties that GetName reads, ServerName and Port.
            yield return nameof(ServerName);
            yield return nameof(Port);
        }
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                if (_serverName != value)
                {
                    RaisePropertyChanging(nameof(ServerName));
                    _serverName = value;
                    RaisePropertyChanged(nameof(ServerName));
                }
            }
        }
        public ushort Port
        {
            get { return _port ?? DefaultPort; }
            set
            {
                // Compares the nullable field, so setting 5432 on an unset port counts as a
                // change: both events are raised and 5432 is stored explicitly, even though the
                // getter already returned it.
                if (_port != value)
                {
                    RaisePropertyChanging(nameof(Port));
                    _port = value;
                    RaisePropertyChanged(nameof(Port));
                }
            }
        }
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    RaisePropertyChanging(nameof(UserName));
                    _userName = value;
                    RaisePropertyChanged(nameof(UserName));
                }
            }
        }
        public SecureString Password
        {
            get { return _password; }
            set
            {
                // SecureString contents are not compared, so only a different instance counts as a
                // change; assigning a new instance with the same characters still raises both
                // events.
                if (!ReferenceEquals(_password, value))
                {
                    RaisePropertyChanging(nameof(Password));
                    _password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }
        public string DefaultDatabaseName
        {
            // A null or never-set field reads as "postgres", so assigning null restores the
            // default without a separate reset.
            get { return _defaultDatabaseName ?? "postgres"; }
            set
            {
                if (_defaultDatabaseName != value)
                {
                    RaisePropertyChanging(nameof(DefaultDatabaseName));
                    _defaultDatabaseName = value;
                    RaisePropertyChanged(nameof(DefaultDatabaseName));
                }
            }
        }
        public EnumModel<SslMode> SSLMode
        {
            get
            {
                // The outer test avoids taking the lock once a value exists; the inner test stops
                // two threads that both saw null from each assigning a default.
                if (_sslMode is null)
                {
                    lock (SyncRoot)
                    {
                        if (_sslMode is null)
                        {
                            // Prefer must match the comparison in
                            // EvaluateIsAdvancedSettingsVisible, or a fresh model would open the
                            // advanced section.
                            _sslMode = SslMode.Prefer;
                        }
                    }
                }
                return _sslMode;
            }
            set
            {
                // Null is rejected, so the getter's default only covers the never-set case.
                if (_sslMode != (value ?? throw new ArgumentNullException(nameof(SSLMode))))
                {
                    RaisePropertyChanging(nameof(SSLMode));
                    _sslMode = value;
                    RaisePropertyChanged(nameof(SSLMode));
                }
            }
        }
        public EnumModel<SslMode>[] SSLModes
        {
            get
            {
                if (_sslModes is null)
                {
                    lock (SyncRoot)
                    {
                        if (_sslModes is null)
                        {
                            // Built once from the SslMode values and then returned to every reader
                            // of this instance.
                            _sslModes = EnumModel<SslMode>.EnumerateModels().ToArray();
                        }
                    }
                }
                return _sslModes;
            }
        }
        public EnumModel<PasswordSetterType> PasswordSetterType
        {
            get
            {
                if (_passwordSetterType == null)
                {
                    lock (SyncRoot)
                    {
                        if (_passwordSetterType is  null)
                        {
                            // PassFile is also the value EvaluateIsAdvancedSettingsVisible treats
                            // as default, so the two must change together.
                            _passwordSetterType = DorneDex.App.Context.Model.Connection.PasswordSetterType.PassFile;
                        }
                    }
                }
                return _passwordSetterType;
            }
            set
            {
                if (_passwordSetterType != (value ?? throw new ArgumentNullException(nameof(PasswordSetterType))))
                {
                    RaisePropertyChanging(nameof(PasswordSetterType));
                    // Clears the old item first; the null check covers a setter call made before
                    // the getter ever assigned a default.
                    if (_passwordSetterType != null) { PasswordSetterItems[_passwordSetterType.Value] = false; }
                    // Stored before the new item is selected, so an IsSelected notification that
                    // comes back through the handler in CreatePasswordSetterItems finds this value
                    // already in place.
                    _passwordSetterType = value;
                    RaisePropertyChanged(nameof(PasswordSetterType));
                    // Marks the new choice in the item list, creating the list on demand if
                    // nothing has read it yet.
                    PasswordSetterItems[_passwordSetterType.Value] = true;
                }
            }
        }
        public EnumSelectItemsModel<PasswordSetterType> PasswordSetterItems
        {
            get
            {
                if (_passwordSetterItems == null)
                {
                    lock (SyncRoot)
                    {
                        if (_passwordSetterItems == null)
                        {
                            _passwordSetterItems = CreatePasswordSetterItems();
                        }
                    }
                }
                return _passwordSetterItems;
            }
        }
        /// <summary>
        /// Builds the selectable list with the current choice selected and wires selection back
        /// into PasswordSetterType, so the property and the items stay in step whichever side
        /// changes.
        /// </summary>
        private EnumSelectItemsModel<PasswordSetterType> CreatePasswordSetterItems()
        {
            // Reading PasswordSetterType here applies the PassFile default if no value was set, so
            // a new list starts with that item selected.
            EnumSelectItemsModel<PasswordSetterType> result = new EnumSelectItemsModel<PasswordSetterType>
            {
                [PasswordSetterType.Value] = true
            };
            // Only an item turning selected updates the property; deselection events, such as the
            // one the setter raises for the old item, are ignored.
            result.ItemPropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(EnumSelectModel<PasswordSetterType>.IsSelected))
                    {
                        EnumSelectModel<PasswordSetterType> item = s as EnumSelectModel<PasswordSetterType>;
                        if (item.IsSelected)
                        {
                            PasswordSetterType = item;
                        }
                    }
                };
            return result;
        }
        public string PathToBinFolder
        {
            get { return _pathToBinFolder; }
            set
            {
                if (_pathToBinFolder != value)
                {
                    RaisePropertyChanging(nameof(PathToBinFolder));
                    _pathToBinFolder = value;
                    RaisePropertyChanged(nameof(PathToBinFolder));
                }
            }
        }
        public bool UseSSH
        {
            get { return _useSSH; }
            set
            {
                if (_useSSH != value)
                {
                    RaisePropertyChanging(nameof(UseSSH));
                    _useSSH = value;
                    RaisePropertyChanged(nameof(UseSSH));
                }
            }
        }
        public string SSHHostName
        {
            get { return _sshHostName; }
            set
            {
                if (_sshHostName != value)
                {
                    RaisePropertyChanging(nameof(SSHHostName));
                    _sshHostName = value;
                    RaisePropertyChanged(nameof(SSHHostName));
                }
            }
        }
        /// <summary>
        /// Recomputed by an extension method on each read, not cached.
        /// </summary>
        public bool IsSSHHostNameValid => this.EvaluateIsSSHHostNameValid();        
        public ushort SSHPort
        {
            // An unset SSH port reads as 22.
            get { return _sshPort ?? 22; }
            set
            {
                if (_sshPort != value)
                {
                    RaisePropertyChanging(nameof(SSHPort));
                    _sshPort = value;
                    RaisePropertyChanged(nameof(SSHPort));
                }
            }
        }
        public ushort SSHMappedPort
        {
            // An unset local mapped port reads as 5022, independent of the server's Port.
            get { return _sshMappedPort ?? 5022; }
            set
            {
                if (_sshMappedPort != value)
                {
                    RaisePropertyChanging(nameof(SSHMappedPort));
                    _sshMappedPort = value;
                    RaisePropertyChanged(nameof(SSHMappedPort));
                }
            }
        }
        public string SSHUserName
        {
            get { return _sshUserName; }
            set
            {
                if (_sshUserName != value)
                {
                    RaisePropertyChanging(nameof(SSHUserName));
                    _sshUserName = value;
                    RaisePropertyChanged(nameof(SSHUserName));
                }
            }
        }
        public bool IsSSHUserNameValid => this.EvaluateIsSSHUserNameValid();
        public EnumModel<AuthenticationMethod> SSHAuthenticationMethod
        {
            get
            {
                if (_sshAuthenticationMethod is null)
                {
                    lock (SyncRoot)
                    {
                        if (_sshAuthenticationMethod is null)
                        {
                            // Public key is the default SSH authentication method when none was
                            // loaded or set.
                            _sshAuthenticationMethod = AuthenticationMethod.PublicKey;
                        }
                    }
                }
                return _sshAuthenticationMethod;
            }
            set
            {
                if (_sshAuthenticationMethod != (value ?? throw new ArgumentNullException(nameof(SSHAuthenticationMethod))))
                {
                    RaisePropertyChanging(nameof(SSHAuthenticationMethod));
                    _sshAuthenticationMethod = value;
                    RaisePropertyChanged(nameof(SSHAuthenticationMethod));
                }
            }
        }
        public SecureString SSHPassword
        {
            get { return _sshPassword; }
            set
            {
                if (!ReferenceEquals(_sshPassword, value))
                {
                    RaisePropertyChanging(nameof(SSHPassword));
                    _sshPassword = value;
                    RaisePropertyChanged(nameof(SSHPassword));
                }
            }
        }
        public SecureString SSHPrivateKey
        {
            get { return _sshPrivateKey; }
            set
            {
                if (!ReferenceEquals(_sshPrivateKey, value))
                {
                    RaisePropertyChanging(nameof(SSHPrivateKey));
                    _sshPrivateKey = value;
                    RaisePropertyChanged(nameof(SSHPrivateKey));
                }
            }
        }        
        public bool IsSSHPrivateKeyValid => this.EvaluateIsSSHPrivateKeyValue();
        /// <summary>
        /// Set by the constructors from EvaluateIsAdvancedSettingsVisible; after that only this
        /// setter changes it, so editing other settings neither shows nor hides the section.
        /// </summary>
        public bool IsAdvancedSettingsVisible
        {
            get { return _isAdvancedSettingsVisible; }
            set
            {
                if (_isAdvancedSettingsVisible != value)
                {
                    RaisePropertyChanging(nameof(IsAdvancedSettingsVisible));
                    _isAdvancedSettingsVisible = value;
                    RaisePropertyChanged(nameof(IsAdvancedSettingsVisible));
                }
            }
        }
        /// <summary>
        /// True when any setting differs from its default: a non-blank bin folder path, an SSL mode
        /// other than Prefer, a password setter other than PassFile, a database other than
        /// "postgres", or SSH turned on. For example, a PathToBinFolder of "C:\pg\bin" gives true,
        /// but whitespace alone gives false.
        /// </summary>
        private bool EvaluateIsAdvancedSettingsVisible()
        {
            return !string.IsNullOrWhiteSpace(PathToBinFolder)
                || SSLMode != SslMode.Prefer
                || PasswordSetterType != DorneDex.App.Context.Model.Connection.PasswordSetterType.PassFile
                || DefaultDatabaseName != "postgres"
                || UseSSH;
        }
        /// <summary>
        /// Cached on the first read and reused afterwards.
        /// </summary>
        public EnumModel<AuthenticationMethod>[] AllSSHAuthenticationMethods =>
            _allSSHAuthenticationMethods ?? (_allSSHAuthenticationMethods = EnumModel<AuthenticationMethod>.EnumerateModels().ToArray());

        private EnumModel<AuthenticationMethod>[] _allSSHAuthenticationMethods;

        public bool IsSSHValid => this.EvaluateIsSSHValid();
        /// <summary>
        /// Supplies per-property error text: ServerName and UserName use the shared ConnectionExt
        /// checks, and any other property defers to the base class.
        /// </summary>
        protected override string DoGetError(string propertyName)
        {
            string result;
            switch (propertyName)
            {
                case nameof(ServerName): result = ConnectionExt.ValidateHostName(ServerName); break;
                case nameof(UserName): result = ConnectionExt.ValidateUserName(UserName); break;
                default: result = base.DoGetError(propertyName); break;
            }
            return result;
        }        
        public RelayCommand SetDefaultDatabaseNameCommand
        {
            get
            {
                if (_setDefaultDatabaseNameCommand is null)
                {
                    // Created on first read; running it ignores its parameter and resets
                    // DefaultDatabaseName to "postgres" through the setter, so change events fire
                    // only if the value differed.
                    _setDefaultDatabaseNameCommand = new RelayCommand(
                        (object x) => { DefaultDatabaseName = "postgres"; });
                }
                return _setDefaultDatabaseNameCommand;
            }
        }        
    }
}
