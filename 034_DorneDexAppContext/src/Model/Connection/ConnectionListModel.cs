/*
 * Keeps the observable list of connection items together with the edit and delete commands that a
 * list view binds to. Both commands share one availability rule, read from AppConfiguration each
 * time it is evaluated. They are enabled when no machine model is found, or when the machine is
 * registered and has no pending MachineNameEdit. Delete passes this list and the item's local id
 * to ConnectionController. The list and both commands are created lazily under the base's
 * SyncRoot.
 */
using Net.Tortevik.BackupCore.XSerialization;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.Common;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Registration;

namespace DorneDex.App.Context.Model.Connection
{
  [DataContract(IsReference = true, Namespace = NamespaceConstants.Default)]
  public class ConnectionListModel : DataModel
  {
    private volatile ObservableCollection<ConnectionItemModel> _items;
    private volatile RelayCommand _connectionItemEditCommand;
    private volatile AsyncRelayCommand _connectionItemDeleteCommand;

    public ConnectionListModel()
    {
    }

    /// <summary>
    /// AppConfiguration is not a data member, so a list built with the parameterless constructor
    /// has none until the internal setter assigns one; until then both commands report that they
    /// can run.
    /// </summary>
    public ConnectionListModel(AppConfigurationModel appConfiguration)
    {
      AppConfiguration = appConfiguration;
    }

    [XmlNotSerialized] public AppConfigurationModel AppConfiguration { get; internal set; }

    [DataMember(IsRequired = true, Order = 1)]
    public ObservableCollection<ConnectionItemModel> Items
    {
      get
      {
        if (_items == null)
        {
          lock (SyncRoot)
          {
            if (_items == null)
            {
              _items = new ObservableCollection<ConnectionItemModel>();
            }
          }
        }

        return _items;
      }
      set
      {
        // Null is rejected; assigning a different collection replaces it wholesale with change
        // notifications, while edits inside the collection are reported by the collection itself.
        if (_items != (value ?? throw new ArgumentNullException("Items")))
        {
          RaisePropertyChanging("Items");
          _items = value;
          RaisePropertyChanged("Items");
        }
      }
    }

    [XmlNotSerialized]
    public RelayCommand ConnectionItemEditCommand
    {
      get
      {
        if (_connectionItemEditCommand == null)
        {
          lock (SyncRoot)
          {
            if (_connectionItemEditCommand == null)
            {
              _connectionItemEditCommand = new RelayCommand(_ =>
                {
                },
                x =>
                {
                  // Example: a registered machine whose MachineNameEdit is non-null disables the
                  // command, and so does an unregistered machine, whatever its name edit.
                  MachineModel machine = AppConfiguration?.App.Machine;
                  return machine == null ||
                         machine.RegistrationStatus.Value == RegistrationStatus.Registered &&
                         machine.MachineNameEdit == null;
                });
            }
          }
        }

        return _connectionItemEditCommand;
      }
    }

    [XmlNotSerialized]
    public AsyncRelayCommand ConnectionItemDeleteCommand
    {
      get
      {
        if (_connectionItemDeleteCommand == null)
        {
          lock (SyncRoot)
          {
            if (_connectionItemDeleteCommand == null)
            {
              _connectionItemDeleteCommand = new AsyncRelayCommand((x, ct) =>
                {
                  // The item comes from the command parameter; its local id, not the global one,
                  // identifies the connection to delete, and the cancellation token is passed
                  // through.
                  return ConnectionController.DeleteConnectionAsync(this, (x as ConnectionItemModel).Id.LocalId.Value, ct);
                },
                x =>
                {
                  MachineModel machine = AppConfiguration?.App.Machine;
                  return machine == null ||
                         machine.RegistrationStatus.Value == RegistrationStatus.Registered &&
                         machine.MachineNameEdit == null;
                });
            }
          }
        }

        return _connectionItemDeleteCommand;
      }
    }
  }
}
