/*
 * Bindable SSH tunnel settings whose setters raise PropertyChanging and PropertyChanged only on a
 * real change. The Is...Valid properties recompute from current values through the
 * SSHTunnelSettingsExt helpers. DoGetError draws per-property messages from the same ConnectionExt
 * validators, so an error message and a false validity flag come from one rule. Ports are stored
 * as nullable so unset values read as the defaults, and the authentication method and method list
 * are created lazily under SyncRoot with double-checked locking on volatile fields.
 */
using System;
using System.Linq;
using System.Security;
using Net.Tortevik.DorneDex.Tools;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection.Ext;
using DorneDex.App.Context.Model.Connection.SSH.Ext;
using DorneDex.App.Context.Model.Network;
using DorneDex.App.Context.Resources;

namespace DorneDex.App.Context.Model.Connection.SSH
{
    public class SSHTunnelSettingsModel: DataModel, ISSHTunnelSettings
    {
        #region Fields
        private bool _useSSH; 
        private string _sshHostName;
        /// <summary>
        /// Null means the port was never set; the getters then return DefaultSSHPort or
        /// DefaultSSHMappedPort.
        /// </summary>
        private ushort? _sshPort;
        private ushort? _sshMappedPort;
        private string _sshUserName;
        private volatile EnumModel<AuthenticationMethod> _sshAuthenticationMethod;
        private SecureString _sshPassword;
        private SecureString _sshPrivateKey;

        /// <summary>
        /// Built on first read and then returned as the same array instance.
        /// </summary>
        private volatile EnumModel<AuthenticationMethod>[] _allSSHAuthenticationMethods;
        #endregion

        #region Static fields
        /// <summary>
        /// The bounds span 1 to 65535, which is the whole ushort range except 0.
        /// </summary>
        public const ushort DefaultSSHPort = 22;
        public const ushort MinimumSSHPort = 1;
        public const ushort MaximumSSHPort = 65535;
        public const ushort DefaultSSHMappedPort = 5022;
        public const ushort MinimumSSHMappedPort = 1;
        public const ushort MaximumSSHMappedPort = 65535;
        #endregion

        #region Constructor
        public SSHTunnelSettingsModel()
        {
            // Do nothing
        }

        /// <summary>
        /// Copies a settings source directly into fields, so no change events are raised. The
        /// authentication method reference is shared, while both secure strings are duplicated.
        /// Ports read through the interface are stored as explicit values, so they no longer fall
        /// back to the defaults.
        /// </summary>
        public SSHTunnelSettingsModel(ISSHTunnelSettings settings)
        {
            _useSSH = settings.UseSSH;
            _sshHostName = settings.SSHHostName;
            _sshPort = settings.SSHPort;
            _sshMappedPort = settings.SSHMappedPort;
            _sshUserName = settings.SSHUserName;
            _sshAuthenticationMethod = settings.SSHAuthenticationMethod;
            _sshPassword = settings.SSHPassword?.Copy();
            _sshPrivateKey = settings.SSHPrivateKey?.Copy();
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Returns a message for an invalid property or defers to the base class. The private key
        /// is checked only under public-key authentication, so with password authentication an
        /// empty key reports no error.
        /// </summary>
        protected override string DoGetError(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(SSHHostName):
                    return ConnectionExt.ValidateHostName(_sshHostName);
                
                case nameof(SSHUserName):
                    return ConnectionExt.ValidateUserName(_sshUserName);

                case nameof(SSHPrivateKey):
                    if (SSHAuthenticationMethod == AuthenticationMethod.PublicKey)
                    {
                        return _sshPrivateKey.IsNullOrEmpty()
                            ? Resource.SSHPrivateKeyEmpty_Error : null;
                    }
                    return base.DoGetError(propertyName);

                default:
                    return base.DoGetError(propertyName);
            }
        }
        #endregion
        
        #region ISSHTunnelSettings implementation
        public bool UseSSH
        {
            get => _useSSH;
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
            get => _sshHostName;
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

        [ClearProperty]
        public bool IsSSHHostNameValid => this.EvaluateIsSSHHostNameValid();

        public ushort SSHPort
        {
            // Before any set, reading returns DefaultSSHPort (22). Setting 22 then still raises
            // change events, because the stored null differs from 22, and stores the value
            // explicitly.
            get => _sshPort ?? DefaultSSHPort;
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
            get => _sshMappedPort ?? DefaultSSHMappedPort;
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
            get => _sshUserName;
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

        [ClearProperty]
        public bool IsSSHUserNameValid => this.EvaluateIsSSHUserNameValid();
        
        public EnumModel<AuthenticationMethod> SSHAuthenticationMethod
        {
            get
            {
                if (_sshAuthenticationMethod == null)
                {
                    lock (SyncRoot)
                    {
                        if (_sshAuthenticationMethod == null)
                        {
                            // The first read without a prior set defaults to password
                            // authentication. The second null check inside the lock keeps
                            // concurrent first reads from creating two instances.
                            _sshAuthenticationMethod = AuthenticationMethod.Password;
                        }
                    }
                }
                return _sshAuthenticationMethod;
            }
            set
            {
                // Null is rejected with ArgumentNullException instead of resetting the field to
                // the lazy default.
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
            get => _sshPassword;
            set
            {
                // SecureString is compared by reference, so assigning a new instance with the same
                // content still raises change events.
                if (_sshPassword != value)
                {
                    RaisePropertyChanging(nameof(SSHPassword));
                    _sshPassword = value;
                    RaisePropertyChanged(nameof(SSHPassword));
                }
            }
        }

        public SecureString SSHPrivateKey
        {
            get => _sshPrivateKey;
            set
            {
                // Unlike SSHPassword, the key is compared by content through
                // SecureStringTools.Equals. An equal key in a new instance therefore raises no
                // events, and the old instance is kept.
                if (!Net.Tortevik.DorneDex.Tools.SecureStringTools.Equals(value, _sshPrivateKey, StringComparison.CurrentCulture))
                {
                    RaisePropertyChanging(nameof(SSHPrivateKey));
                    _sshPrivateKey = value;
                    RaisePropertyChanged(nameof(SSHPrivateKey));
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from SSHAuthenticationMethod and SSHPrivateKey.
        /// </summary>
        [ClearProperty]
        public bool IsSSHPrivateKeyValid => this.EvaluateIsSSHPrivateKeyValue();
        
        /// <summary>
        /// Combines the other checks; it is false only when UseSSH is on and one of them fails.
        /// </summary>
        [ClearProperty]
        public bool IsSSHValid => this.EvaluateIsSSHValid();
        #endregion
        
        #region Public properties
        public EnumModel<AuthenticationMethod>[] AllSSHAuthenticationMethods
        {
            get
            {
                if (_allSSHAuthenticationMethods == null)
                {
                    lock (SyncRoot)
                    {
                        if (_allSSHAuthenticationMethods == null)
                        {
                            // Materialized into an array so that later reads return the same model
                            // instances.
                            _allSSHAuthenticationMethods = EnumModel<AuthenticationMethod>.EnumerateModels().ToArray();
                        }
                    }
                }
                return _allSSHAuthenticationMethods;
            }
        }
        #endregion
    }
}
