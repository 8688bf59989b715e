/*
 * Tests a connection through ConnectionController and reports failure by throwing. The model holds
 * a stored connection and a test purpose, both data members. A command parameter that is itself a
 * connection takes precedence over the stored one, both for the test and for the can-execute
 * check.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DorneDex.App.Context.Controller;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.Connection
{
  [DataContract(IsReference = true, Namespace = NamespaceConstants.Default)]
  public class ConnectionTestModel : AbstractTestModel
  {
    private AbstractConnectionModel _connection;
    private EnumModel<ConnectionTestPurpose> _purpose;

    public ConnectionTestModel()
    {
    }

    public ConnectionTestModel(AbstractConnectionModel connection, EnumModel<ConnectionTestPurpose> purpose)
    {
      _connection = connection;
      _purpose = purpose;
    }

    [DataMember(IsRequired = true, Order = 1)]
    public AbstractConnectionModel Connection
    {
      get => _connection;
      set
      {
        if (_connection != value)
        {
          RaisePropertyChanging("Connection");
          _connection = value;
          RaisePropertyChanged("Connection");
        }
      }
    }

    [DataMember(IsRequired = true, Order = 2)]
    public EnumModel<ConnectionTestPurpose> Purpose
    {
      get => _purpose;
      set
      {
        if (_purpose != value)
        {
          RaisePropertyChanging("Purpose");
          _purpose = value;
          RaisePropertyChanged("Purpose");
        }
      }
    }

    protected override async Task OnExecuteCommand(object parameter, CancellationToken ct)
    {
      // A null or empty message counts as success; any other text is raised as an
      // InvalidOperationException carrying that message.
      string errorMessage =
        await ConnectionController.TestConnectionAsync(parameter as AbstractConnectionModel ?? Connection, ct);

      if (!string.IsNullOrEmpty(errorMessage))
      {
        throw new InvalidOperationException(errorMessage);
      }
    }

    protected override bool OnCanExecuteCommand(object parameter)
    {
      // With no connection parameter and no stored connection, the comparison with true yields
      // false, so the command is disabled.
      return parameter is AbstractConnectionModel connection ? connection.IsValid : Connection?.IsValid == true;
    }
  }
}
