/*
 * MySQL server connection settings for a network host, optionally reached through an SSH tunnel
 * whose settings are exposed through ISSHTunnelSettings. Nullable backing fields let the getters
 * supply defaults: MySQL port 3306, timeout 30, SSH port 22, mapped port 5022 and password
 * authentication. The info constructor copies a LocalMySqlCredentialsInfo field by field, turning
 * secrets into SecureString and converting the SSH method with ToAppContext. SSH validity is
 * computed on every read by SSHTunnelSettingsExt from this instance. The connection's name is host
 * and port joined by a colon, and validation covers HostName and UserName before deferring to the
 * base.
 */
using PRINORA.Channel.Contract.DataContract;
using Net.Tortevik.BackupCore.XSerialization;
using System;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Tools;
using System.Runtime.Serialization;
using System.Security;
using PRINORA.Channel.Contract.DataContract.Credentials;
using Tortevik.SqlServerMeta;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection.Ext;
using DorneDex.App.Context.Model.Connection.SSH;
using DorneDex.App.Context.Model.Connection.SSH.Ext;
using DorneDex.App.Context.Model.Network;
using DorneDex.App.Context.Model.Network.Ext;

namespace DorneDex.App.Context.Model.Connection
{
  [DataContract(IsReference = true, Namespace = NamespaceConstants.Default)]
  public class NetworkMySqlServerConnectionModel : AbstractConnectionModel, ISSHTunnelSettings
  {
    private string _hostName;
    /// <summary>
    /// Null means unset; MySqlPort then reports DefaultMySqlPort.
    /// </summary>
    private ushort? _mySqlPort;
    public const ushort DefaultMySqlPort = 3306;
    public const ushort MinimumMySqlPort = 1;
    public const ushort MaximumMySqlPort = 65535;
    private string _userName;
    private SecureString _password;
    /// <summary>
    /// Null means unset; Timeout then reports DefaultTimeout.
    /// </summary>
    private int? _timeout;
    public const int DefaultTimeout = 30;
    public const int MinimumTimeout = 3;
    public const int MaximumTimeout = 300;
    private bool _useSSH;
    private string _sshHostName;
    private ushort? _sshPort;
    private ushort? _sshMappedPort;
    private string _sshUserName;
    /// <summary>
    /// Volatile for the default that SSHAuthenticationMethod's getter assigns lazily under the
    /// lock.
    /// </summary>
    private volatile EnumModel<AuthenticationMethod> _sshAuthenticationMethod;
    private SecureString _sshPassword;
    private SecureString _sshPrivateKey;

    private string _pathToBinFolder;
    private bool _isAdvancedSettingsVisible;

    /// <summary>
    /// With every field unset, the advanced-settings flag evaluates to false: Timeout reads 30,
    /// there is no bin folder and SSH is off.
    /// </summary>
    public NetworkMySqlServerConnectionModel() : base(global::Tortevik.SqlServerMeta.ServerType.MySqlServer, null, null, 0)
    {
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    public NetworkMySqlServerConnectionModel(ConnectionId id, string name, int version) :
      base(global::Tortevik.SqlServerMeta.ServerType.MySqlServer, id, name, version)
    {
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    public NetworkMySqlServerConnectionModel(LocalMySqlCredentialsInfo info) : base(global::Tortevik.SqlServerMeta.ServerType.MySqlServer, info)
    {
      _hostName = info.HostName;
      _mySqlPort = (ushort)info.MySqlPort;
      _userName = info.UserName;
      _password = info.Password.ToSecureString();
      _timeout = info.Timeout;

      _useSSH = info.UseSsh;
      _sshHostName = info.SshHostName;
      _sshPort = (ushort)info.SshPort;
      _sshMappedPort = (ushort)info.SshMappedPort;
      _sshUserName = info.SshUserName;
      _sshAuthenticationMethod = info.SshAuthenticationMethod.ToAppContext();
      _sshPassword = info.SshPassword.ToSecureString();
      _sshPrivateKey = info.SshPrivateKey.ToSecureString();

      _pathToBinFolder = info.PathToBinFolder;
      // Evaluated last because it reads Timeout, PathToBinFolder and UseSSH, which the lines above
      // have just set.
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    protected override string GetName()
    {
      // Example: HostName "db" with no port set gives "db:3306"; a null HostName is formatted as
      // empty, giving ":3306".
      return string.Format("{0}:{1}", HostName, MySqlPort);
    }

    protected override IEnumerable<string> EnumeratePropertiesForName()
    {
      // Names the two properties that GetName reads.
      yield return "HostName";
      yield return "MySqlPort";
    }

    [DataMember(IsRequired = false, Order = 20)]
    public string HostName
    {
      get => _hostName;
      set
      {
        if (_hostName != value)
        {
          RaisePropertyChanging("HostName");
          _hostName = value;
          RaisePropertyChanged("HostName");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 21)]
    public ushort MySqlPort
    {
      // A null field reads as the default, so callers always see a concrete port.
      get => _mySqlPort ?? DefaultMySqlPort;

      set
      {
        // Compares the nullable field with the new value: when the field is unset and 3306 is
        // assigned, null differs from 3306, so notifications fire and the default becomes an
        // explicit value.
        if (_mySqlPort != value)
        {
          RaisePropertyChanging("MySqlPort");
          _mySqlPort = value;
          RaisePropertyChanged("MySqlPort");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 22)]
    public string UserName
    {
      get => _userName;
      set
      {
        if (_userName != value)
        {
          RaisePropertyChanging("UserName");
          _userName = value;
          RaisePropertyChanged("UserName");
        }
      }
    }

    /// <summary>
    /// Not a data member, nor are the SSH password and private key, so these secrets stay out of
    /// the data contract.
    /// </summary>
    [XmlNotSerialized]
    public SecureString Password
    {
      get => _password;
      set
      {
        if (_password != value)
        {
          RaisePropertyChanging("Password");
          _password = value;
          RaisePropertyChanged("Password");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 23)]
    public int Timeout
    {
      // Example: a fresh model reads 30; after Timeout is set to 60 it reads 60.
      get => _timeout ?? DefaultTimeout;

      set
      {
        if (_timeout != value)
        {
          RaisePropertyChanging("Timeout");
          _timeout = value;
          RaisePropertyChanged("Timeout");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 24)]
    public bool UseSSH
    {
      get => _useSSH;
      set
      {
        if (_useSSH != value)
        {
          RaisePropertyChanging("UseSSH");
          _useSSH = value;
          RaisePropertyChanged("UseSSH");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 25)]
    public string SSHHostName
    {
      get => _sshHostName;
      set
      {
        if (_sshHostName != value)
        {
          RaisePropertyChanging("SSHHostName");
          _sshHostName = value;
          RaisePropertyChanged("SSHHostName");
        }
      }
    }

    [XmlNotSerialized]
    public bool IsSSHHostNameValid => SSHTunnelSettingsExt.EvaluateIsSSHHostNameValid(this);

    [DataMember(IsRequired = false, Order = 26)]
    public ushort SSHPort
    {
      // An unset SSH port reads as 22, and an unset mapped port reads as 5022.
      get => _sshPort ?? 22;

      set
      {
        if (_sshPort != value)
        {
          RaisePropertyChanging("SSHPort");
          _sshPort = value;
          RaisePropertyChanged("SSHPort");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 27)]
    public ushort SSHMappedPort
    {
      get => _sshMappedPort ?? 5022;

      set
      {
        if (_sshMappedPort != value)
        {
          RaisePropertyChanging("SSHMappedPort");
          _sshMappedPort = value;
          RaisePropertyChanged("SSHMappedPort");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 28)]
    public string SSHUserName
    {
      get => _sshUserName;
      set
      {
        if (_sshUserName != value)
        {
          RaisePropertyChanging("SSHUserName");
          _sshUserName = value;
          RaisePropertyChanged("SSHUserName");
        }
      }
    }

    [XmlNotSerialized]
    public bool IsSSHUserNameValid => SSHTunnelSettingsExt.EvaluateIsSSHUserNameValid(this);

    [DataMember(IsRequired = false, Order = 29)]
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
              // Password authentication becomes the default when nothing has been assigned.
              _sshAuthenticationMethod = AuthenticationMethod.Password;
            }
          }
        }

        return _sshAuthenticationMethod;
      }
      set
      {
        // Null is rejected, so the property never yields null once read or set.
        if (_sshAuthenticationMethod != (value ?? throw new ArgumentNullException("SSHAuthenticationMethod")))
        {
          RaisePropertyChanging("SSHAuthenticationMethod");
          _sshAuthenticationMethod = value;
          RaisePropertyChanged("SSHAuthenticationMethod");
        }
      }
    }

    [XmlNotSerialized]
    public SecureString SSHPassword
    {
      get => _sshPassword;
      set
      {
        if (_sshPassword != value)
        {
          RaisePropertyChanging("SSHPassword");
          _sshPassword = value;
          RaisePropertyChanged("SSHPassword");
        }
      }
    }

    [XmlNotSerialized]
    public SecureString SSHPrivateKey
    {
      get => _sshPrivateKey;
      set
      {
        if (_sshPrivateKey != value)
        {
          RaisePropertyChanging("SSHPrivateKey");
          _sshPrivateKey = value;
          RaisePropertyChanged("SSHPrivateKey");
        }
      }
    }

    [XmlNotSerialized]
    public bool IsSSHPrivateKeyValid => SSHTunnelSettingsExt.EvaluateIsSSHPrivateKeyValue(this);

    [DataMember(IsRequired = false, Order = 30)]
    public string PathToBinFolder
    {
      get => _pathToBinFolder;
      set
      {
        if (_pathToBinFolder != value)
        {
          RaisePropertyChanging("PathToBinFolder");
          _pathToBinFolder = value;
          RaisePropertyChanged("PathToBinFolder");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 31)]
    public bool IsAdvancedSettingsVisible
    {
      get => _isAdvancedSettingsVisible;
      set
      {
        if (_isAdvancedSettingsVisible != value)
        {
          RaisePropertyChanging("IsAdvancedSettingsVisible");
          _isAdvancedSettingsVisible = value;
          RaisePropertyChanged("IsAdvancedSettingsVisible");
        }
      }
    }

    private bool EvaluateIsAdvancedSettingsVisible()
    {
      // Example: a timeout of 60, a non-blank bin folder or UseSSH set to true each give true; a
      // path of only whitespace counts as blank.
      return Timeout != DefaultTimeout || !string.IsNullOrWhiteSpace(PathToBinFolder) || UseSSH;
    }

    [XmlNotSerialized]
    public EnumModel<AuthenticationMethod>[] AllSSHAuthenticationMethods =>
      _allSSHAuthenticationMethods ?? (_allSSHAuthenticationMethods = System.Linq.Enumerable.ToArray(EnumModel<AuthenticationMethod>.EnumerateModels()));

    private EnumModel<AuthenticationMethod>[] _allSSHAuthenticationMethods;

    /// <summary>
    /// Overall SSH validity, evaluated by SSHTunnelSettingsExt against this instance on each read.
    /// </summary>
    [XmlNotSerialized] public bool IsSSHValid => SSHTunnelSettingsExt.EvaluateIsSSHValid(this);

    protected override string DoGetError(string propertyName)
    {
      switch (propertyName)
      {
        // HostName is checked with ValidateHostName, whereas the SQL Server models check their
        // name property with ValidateConnectionName.
        case "HostName": return ConnectionExt.ValidateHostName(HostName);
        case "UserName": return ConnectionExt.ValidateUserName(UserName);
        default: return base.DoGetError(propertyName);
      }
    }
  }
}
