/*
 * Fills a MachineModel with registration data, and renames the machine through the local
 * configuration and account-content services. The agent overload copies the agent's id and name,
 * or resets them when there is no agent, and then takes the status from AppRegistrationController.
 * The exception overload changes only the status. SetMachineNameAsync makes its service calls only
 * when the trimmed name differs from the current one. It reads the identificator, sends new
 * settings to the account service, and then writes the identificator back.
 */
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Tools.Wcf;
using NLog;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Registration;
using System;
using System.Threading;
using System.Threading.Tasks;
using AgentInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentInfo;

namespace DorneDex.App.Context.Controller
{
  /// <summary>
  /// Machine controller.
  /// </summary>
  internal static class MachineController
  {
    /// <summary>
    /// Load machine registration information.
    /// </summary>
    /// <param name="machine">Machine.</param>
    /// <param name="agent">Configuration agent information, null if not registered.</param>
    internal static void Load(this MachineModel machine, AgentInfo agent)
    {
      Log.Debug("{0}. Begin. Machine: \"{1}\"; Agent: \"{2}\".", nameof(Load), machine, agent);
      // A null agent means not registered: the id goes back to 0 and the name to null.
      if (agent == null)
      {
        machine.MachineId = 0;
        machine.MachineName = null;
      }
      else
      {
        machine.MachineId = agent.AgentId;
        machine.MachineName = agent.AgentName;
      }
      // The status is set after the id and name, and it is worked out from the same agent.
      machine.RegistrationStatus = AppRegistrationController.GetRegistrationStatus(agent);
      Log.Debug("{0}. Return.", nameof(Load));
    }

    /// <summary>
    /// Load machine registration information.
    /// </summary>
    /// <param name="machine">Machine.</param>
    /// <param name="exception">Exception on loading machine name.</param>
    internal static void Load(this MachineModel machine, Exception exception)
    {
      Log.Debug("{0}. Begin. Machine: \"{1}\"; Exception: \"{2}\".", nameof(Load), machine, exception);
      if (exception == null)
        throw new ArgumentNullException(nameof(exception));
      // The MachineId and MachineName from an earlier load stay as they are. Only the status
      // becomes Error.
      machine.RegistrationStatus = RegistrationStatus.Error;
      Log.Debug("{0}. Return.", nameof(Load));
    }

    /// <summary>
    /// Set machine name identificator.
    /// </summary>
    /// <param name="machine">Machine.</param>
    /// <param name="machineName">Machine name.</param>
    /// <param name="ct">Cancellation token.</param>
    internal static async Task SetMachineNameAsync(this MachineModel machine, string machineName, CancellationToken ct = default(CancellationToken))
    {
      Log.Debug("{0}. Machine: \"{1}\"; MachineName: \"{2}\"", nameof(SetMachineNameAsync), machine, machineName);
      // Trimming makes " pc1 " compare equal to "pc1". A null name stays null, so null against
      // null skips every service call.
      machineName = machineName?.Trim();
      if (machine.MachineName != machineName)
      {
        // A fresh identificator provides the AgentId and the AgentKey that the next two calls use.
        AgentIdentificator id = await LocalChannels
          .CreateConfigurationServiceFactory()
          .UsingAsync(x => x.GetAgentIdentificator(), ct);
        id.AgentName = machineName;

        AgentSettings agentSettings = new AgentSettings
        {
          AgentId = id.AgentId,
          AgentName = id.AgentName
        };
        // If this call throws, the identificator is not written back, the model keeps its old
        // name, and MachineNameEdit is not cleared.
        await LocalChannels
          .CreateAccountContentServiceFactory()
          .UsingAsync(x => x.UpdateAgentSettings(id.AgentKey, agentSettings), ct);

        await LocalChannels
          .CreateConfigurationServiceFactory()
          .UsingAsync(x => x.WriteAgentIdentificator(id, true, true, false), ct);
        machine.MachineName = machineName;
      }
      // This also runs when the name was unchanged.
      AppModel.Instance.InvokeInDispatcher(() => machine.MachineNameEdit = null);
      Log.Debug("{0}. Return.", nameof(SetMachineNameAsync));
    }

    /// <summary>
    /// Logger.
    /// </summary>
    private static Logger Log
    {
      get { return LogManager.GetCurrentClassLogger(); }
    }
  }
}
