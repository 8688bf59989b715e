/*
 * Local SQL Server connection settings: integrated security or a user name and password, plus the
 * encryption and certificate-trust flags. An instance can start empty, from an id, name and
 * version, or from a LocalSqlCredentialsInfo whose values are copied into the fields. The
 * connection's name is its own Name property. Validation covers Name and UserName and defers
 * everything else to the base. The advanced-settings flag is derived from the two encryption flags
 * once in each constructor, and after that it changes only through its setter.
 */
using Net.Tortevik.BackupCore.XSerialization;
using System;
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
  public class LocalSqlServerConnectionModel : AbstractConnectionModel
  {
    /// <summary>
    /// Starts true in the two constructors that take no info; the info constructor copies it from
    /// the info.
    /// </summary>
    private bool _isIntegratedSecurity;
    private string _userName;
    private SecureString _password;
    private bool _encrypt;
    private bool _trustServerCertificate;
    private bool _isAdvancedSettingsVisible;
    private volatile RelayCommand _setMyWindowsAccountCommand;

    public LocalSqlServerConnectionModel() : base(global::Tortevik.SqlServerMeta.ServerType.LocalSqlServer, null, null, 0)
    {
      _isIntegratedSecurity = true;
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    public LocalSqlServerConnectionModel(ConnectionId id, string name, int version) :
      base(global::Tortevik.SqlServerMeta.ServerType.LocalSqlServer, id, name, version)
    {
      _isIntegratedSecurity = true;
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    /// <summary>
    /// Fields are assigned directly, so no change notifications fire during construction; the
    /// advanced flag is evaluated last because it reads Encrypt and TrustServerCertificate.
    /// </summary>
    public LocalSqlServerConnectionModel(LocalSqlCredentialsInfo info) : base(global::Tortevik.SqlServerMeta.ServerType.LocalSqlServer, info)
    {
      _encrypt = info.Encypt;
      _isIntegratedSecurity = info.IsIntegratedSecurity;
      _userName = info.GetFullUserName();
      _password = info.Password.ToSecureString();
      _trustServerCertificate = info.TrustServerCertificate;
      _isAdvancedSettingsVisible = EvaluateIsAdvancedSettingsVisible();
    }

    protected override string GetName()
    {
      return Name;
    }

    /// <summary>
    /// Names the property that GetName reads, kept in step with it.
    /// </summary>
    protected override IEnumerable<string> EnumeratePropertiesForName()
    {
      yield return "Name";
    }

    [DataMember(IsRequired = true, Order = 20)]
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

    [DataMember(IsRequired = false, Order = 21)]
    public string UserName
    {
      // A null field falls back to the current Windows domain and user joined by CombineUserName,
      // so reads show the current account, and assigning null restores that fallback. The setter
      // compares against the field, so assigning the fallback text to a null field still raises
      // notifications and stores it.
      get => _userName ?? LocalSqlCredentialsInfo.CombineUserName(Environment.UserDomainName, Environment.UserName);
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

    [DataMember(IsRequired = false, Order = 22)]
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

    [DataMember(IsRequired = false, Order = 23)]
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

    [DataMember(IsRequired = false, Order = 24)]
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

    /// <summary>
    /// Example: info with Encrypt true gives true; both flags false, as after the parameterless
    /// constructor, give false.
    /// </summary>
    private bool EvaluateIsAdvancedSettingsVisible()
    {
      return Encrypt || TrustServerCertificate;
    }

    protected override string DoGetError(string propertyName)
    {
      switch (propertyName)
      {
        case "Name": return ConnectionExt.ValidateConnectionName(ServerType, Name);
        // Validates the value the getter returns, so an unset field is checked as the current
        // account name.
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
              // Assigns through the UserName setter so the usual change notifications fire.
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
