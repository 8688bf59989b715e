/*
 * Holds one saved connection as a bindable data-contract model: server type, id and name are data
 * members, while display name, the editing and deleting flags and version are not. Each setter
 * here raises a changing notification, stores the value and raises a changed notification, and
 * does so only when the value differs. The display name is derived from the whole item by
 * ConnectionController and refreshed from the constructor and the Name setter, so changing the
 * server type or id alone leaves it as it was. Lazily created members use a double-checked lock on
 * the base's SyncRoot with volatile fields, so concurrent first reads share one instance.
 * OpenCreateJobUriCommand hands its parameter to JobController to open a backup job page for that
 * connection.
 */
using Net.Tortevik.BackupCore.XSerialization;
using System;
using Net.Tortevik.DorneDex.Log.ClientContent;
using System.Runtime.Serialization;
using Tortevik.SqlServerMeta;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Job;

namespace DorneDex.App.Context.Model.Connection
{
  [DataContract(IsReference = true, Namespace = NamespaceConstants.Default)]
  public partial class ConnectionItemModel : DataModel
  {
    /// <summary>
    /// Volatile so that the instance published inside the lock in ServerType is seen fully by
    /// readers that skip the lock.
    /// </summary>
    private volatile EnumModel<ServerType> _serverType;
    private ConnectionId _id;
    private string _name;
    [XmlNotSerialized] private string _displayName;
    [XmlNotSerialized] private bool _isEditing;
    [XmlNotSerialized] private bool _isDeleting;

    private int _version;

    private volatile AsyncRelayCommand _openCreateJobUriCommand;

    public ConnectionItemModel()
    {
    }

    /// <summary>
    /// The display name is computed after server type, id and name are stored, because the
    /// controller reads them from this instance; the version is assigned afterwards.
    /// </summary>
    public ConnectionItemModel(ServerType serverType, ConnectionId id, string name, int version)
    {
      _serverType = serverType;
      _id = id;
      _name = name;
      _displayName = ConnectionController.GetConnectionDisplayName(this);
      _version = version;
    }

    /// <summary>
    /// Maps the short job-credential info onto the main constructor, wrapping its raw Id in a new
    /// ConnectionId.
    /// </summary>
    public ConnectionItemModel(JobCredentialsShortInfo jobCredentialsShort)
      : this(jobCredentialsShort.ServerType, new ConnectionId(jobCredentialsShort.Id), jobCredentialsShort.Name,
        jobCredentialsShort.Version)
    {
    }

    [DataMember(IsRequired = true, Order = 1)]
    public EnumModel<ServerType> ServerType
    {
      // Never returns null: an item built by the parameterless constructor gets a default
      // EnumModel on first read.
      get
      {
        if (_serverType == null)
        {
          lock (SyncRoot)
          {
            if (_serverType == null)
            {
              _serverType = new EnumModel<ServerType>();
            }
          }
        }

        return _serverType;
      }
      set
      {
        // Null is rejected with ArgumentNullException before the comparison runs.
        if (_serverType != (value ?? throw new ArgumentNullException("ServerType")))
        {
          RaisePropertyChanging("ServerType");
          _serverType = value;
          RaisePropertyChanged("ServerType");
        }
      }
    }

    [DataMember(IsRequired = true, Order = 2)]
    public ConnectionId Id
    {
      get => _id;
      set
      {
        if (_id != value)
        {
          RaisePropertyChanging("Id");
          _id = value;
          RaisePropertyChanged("Id");
        }
      }
    }

    [DataMember(IsRequired = true, Order = 3)]
    public string Name
    {
      get => _name;
      set
      {
        if (_name != value)
        {
          RaisePropertyChanging("Name");
          _name = value;
          RaisePropertyChanged("Name");
          // Recomputed after Name has changed and been announced, so the controller reads the new
          // name.
          DisplayName = ConnectionController.GetConnectionDisplayName(this);
        }
      }
    }

    [XmlNotSerialized]
    public string DisplayName
    {
      get => _displayName;

      private set
      {
        if (_displayName != value)
        {
          RaisePropertyChanging("DisplayName");
          _displayName = value;
          RaisePropertyChanged("DisplayName");
        }
      }
    }

    [XmlNotSerialized]
    public bool IsEditing
    {
      get => _isEditing;

      // Internal setter: only code in this assembly can mark an item as being edited.
      internal set
      {
        if (_isEditing != value)
        {
          RaisePropertyChanging("IsEditing");
          _isEditing = value;
          RaisePropertyChanged("IsEditing");
        }
      }
    }

    [XmlNotSerialized]
    public bool IsDeleting
    {
      get => _isDeleting;

      internal set
      {
        if (_isDeleting != value)
        {
          RaisePropertyChanging("IsDeleting");
          _isDeleting = value;
          RaisePropertyChanged("IsDeleting");
        }
      }
    }

    /// <summary>
    /// Without a DataMember attribute, the version is left out of the data contract.
    /// </summary>
    [XmlNotSerialized]
    public int Version
    {
      get => _version;

      set
      {
        if (_version != value)
        {
          RaisePropertyChanging("Version");
          _version = value;
          RaisePropertyChanged("Version");
        }
      }
    }

    [XmlNotSerialized]
    public AsyncRelayCommand OpenCreateJobUriCommand
    {
      get
      {
        if (_openCreateJobUriCommand == null)
        {
          lock (SyncRoot)
          {
            if (_openCreateJobUriCommand == null)
            {
              // The command's parameter, not this instance, is passed on as the connection, and
              // AppModel.Instance.Machine is read each time the command runs.
              _openCreateJobUriCommand =
                new AsyncRelayCommand(async (x, ct) =>
                  await JobController.OpenCreateJobUri(AppModel.Instance.Machine, x as ConnectionItemModel,
                    JobType.Backup, ct), CanExecuteOpenCreateJobUri);
            }
          }
        }

        return _openCreateJobUriCommand;
      }
    }

    /// <summary>
    /// The job page needs the connection's global id and a registered machine.
    /// </summary>
    private static bool CanExecuteOpenCreateJobUri(object parameter)
    {
      // A null Id fails through the null-conditional, as does a parameter of any other type.
      return parameter is ConnectionItemModel item && item.Id?.GlobalId != null
        && AppModel.Instance.Machine.RegistrationStatus == DorneDex.App.Context.Model.Registration.RegistrationStatus.Registered;
    }
  }
}
