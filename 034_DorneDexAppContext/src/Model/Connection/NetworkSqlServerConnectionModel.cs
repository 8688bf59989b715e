/*
 * Remote SQL Server connection settings: server name, integrated security or a user name and
 * password, encryption, certificate trust and a timeout. An instance can start empty, from an id,
 * name and version, or from a RemoteSqlCredentialsInfo copied field by field. The server name
 * doubles as the connection's name and is validated with ValidateConnectionName for the remote
 * server type. Integrated security starts false here unless the info sets it, and the user name
 * has no fallback. The advanced-settings flag is derived once in each constructor from the timeout
 * and the encryption flags.
 */
using Net.Tortevik.BackupCore.XSerialization;
using System.Collections.Generic;
using Net.Tortevik.DorneDex.Tools;
using System.Runtime.Serialization;
using System.Security;
using PRINORA.Channel.Contract.DataContract;
using Tortevik.SqlServerMeta;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Connection.Ext;

namespace DorneDex.App.Context.Model.Connection
{
  [DataContract(IsReference = true, Namespace = NamespaceConstants.Default)]
  public class NetworkSqlServerConnectionModel : AbstractConnectionModel
  {
    private string _serverName;
    private bool _encrypt;
    private bool _trustServerCertificate;
    private bool _isIntegratedSecurity;
    private string _userName;
    private SecureString _password;
    /// <summary>
    /// Null means unset; Timeout then reports DefaultTimeout, which is 180.
    /// </summary>
    private int? _timeout;

    public const int DefaultTimeout = 180;
    public const int MinimumTimeout = 3;
    public const int MaximumTimeout = 300;
    private bool _isAdvancedSettingsVisible;
    private volatile RelayCommand _setMyWindowsAccountCommand;

    /// <summary>
    /// A fresh model reads a timeout of 180 with both encryption flags false, so the advanced
    /// settings start hidden.
    /// </summary>
    public NetworkSqlServerConnectionModel() : base(global::Tortevik.SqlServerMeta.ServerType.RemoteSqlServer, null, null, 0)
    {
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    public NetworkSqlServerConnectionModel(ConnectionId id, string name, int version) :
      base(global::Tortevik.SqlServerMeta.ServerType.RemoteSqlServer, id, name, version)
    {
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    /// <summary>
    /// Fields are set directly without notifications; the advanced flag is evaluated last because
    /// it reads Timeout, Encrypt and TrustServerCertificate.
    /// </summary>
    public NetworkSqlServerConnectionModel(RemoteSqlCredentialsInfo info) : base(global::Tortevik.SqlServerMeta.ServerType.RemoteSqlServer, info)
    {
      _serverName = info.ServerName;
      _encrypt = info.Encypt;
      _trustServerCertificate = info.TrustServerCertificate;
      _isIntegratedSecurity = info.IsIntegratedSecurity;
      _userName = info.GetFullUserName();
      _password = info.Password.ToSecureString();
      _timeout = info.Timeout;
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    protected override string GetName()
    {
      // The server name serves as the connection's name, and EnumeratePropertiesForName lists the
      // same property.
      return ServerName;
    }

    protected override IEnumerable<string> EnumeratePropertiesForName()
    {
      yield return "ServerName";
    }

    [DataMember(IsRequired = true, Order = 20)]
    public string ServerName
    {
      get => _serverName;
      set
      {
        if (_serverName != value)
        {
          RaisePropertyChanging("ServerName");
          _serverName = value;
          RaisePropertyChanged("ServerName");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 21)]
    public bool Encrypt
    {
      get => _encrypt;
      set
      {
        if (_encrypt != value)
        {
          RaisePropertyChanging("Encrypt");
          _encrypt = value;
          RaisePropertyChanged("Encrypt");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 22)]
    public bool TrustServerCertificate
    {
      get => _trustServerCertificate;
      set
      {
        if (_trustServerCertificate != value)
        {
          RaisePropertyChanging("TrustServerCertificate");
          _trustServerCertificate = value;
          RaisePropertyChanged("TrustServerCertificate");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 23)]
    public bool IsIntegratedSecurity
    {
      get => _isIntegratedSecurity;
      set
      {
        if (_isIntegratedSecurity != value)
        {
          RaisePropertyChanging("IsIntegratedSecurity");
          _isIntegratedSecurity = value;
          RaisePropertyChanged("IsIntegratedSecurity");
        }
      }
    }

    [DataMember(IsRequired = false, Order = 24)]
    public string UserName
    {
      // Unlike the local SQL Server model, a null user name stays null rather than falling back to
      // the current account.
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

    [DataMember(IsRequired = false, Order = 25)]
    public int Timeout
    {
      // Example: an unset timeout reads 180; assigning 180 to an unset field still raises
      // notifications, because null differs from 180, and stores it explicitly.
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

    [DataMember(IsRequired = false, Order = 26)]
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
      // Example: a timeout of 60 with no encryption flags gives true, a timeout of 180 with
      // Encrypt set also gives true, and a timeout of 180 with neither flag gives false.
      return Timeout != DefaultTimeout || Encrypt || TrustServerCertificate;
    }

    protected override string DoGetError(string propertyName)
    {
      switch (propertyName)
      {
        // ServerName is checked as a connection name for ServerType, which all three constructors
        // set to RemoteSqlServer.
        case "ServerName": return ConnectionExt.ValidateConnectionName(ServerType, ServerName);
        case "UserName": return ConnectionExt.ValidateUserName(UserName);
        default: return base.DoGetError(propertyName);
      }
    }

    [XmlNotSerialized]
    public RelayCommand SetMyWindowsAccountCommand
    {
      get
      {
        if (_setMyWindowsAccountCommand == null)
        {
          lock (SyncRoot)
          {
            if (_setMyWindowsAccountCommand == null)
            {
              // Goes through the UserName setter, so bindings are told about the filled-in
              // account.
              _setMyWindowsAccountCommand =
                new RelayCommand(_ => { UserName = ConnectionController.GetCurrentWindowsAccountName(); });
            }
          }
        }

        return _setMyWindowsAccountCommand;
      }
    }
  }
}
