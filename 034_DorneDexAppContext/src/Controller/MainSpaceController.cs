/*
 * Fills the model shown in the main area from agent information and chooses the loader by the
 * model's runtime type. Registration needs only the machine name. Configuration builds the account
 * model and then loads the connection list through ConnectionController.
 */
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;
using DorneDex.App.Context.Model.App;
using DorneDex.App.Context.Model.Connection;
using DorneDex.App.Context.Model.Job;
using DorneDex.App.Context.Model.Machine;
using DorneDex.App.Context.Model.Registration;
using DorneDex.App.Context.Resources;
using NLog;
using Tortevik.SqlServerMeta;
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Defs.AccountContent;

namespace DorneDex.App.Context.Controller
{
    internal static class MainSpaceController
    {
        internal async static Task LoadAsync(this IMainSpace mainSpace, AgentInfo agent, CancellationToken ct = default(CancellationToken))
        {
            // Any IMainSpace other than these two model types throws ArgumentOutOfRangeException.
            switch (mainSpace)
            {
                case AppRegistrationModel appRegistration:
                    Load(appRegistration, agent);
                    break;
                case AppConfigurationModel appConfiguration:
                    // Overload resolution picks the AppConfigurationModel overload here because
                    // its parameter type is more specific, so this call does not loop back into
                    // the switch.
                    await LoadAsync(appConfiguration, agent, ct);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mainSpace), mainSpace, @"Unsupported main space type. Class: ""MainSpaceController"".");
            }
        }
        internal static void Load(this AppRegistrationModel appRegistration, AgentInfo agent)
        {
            // A null agent leaves the machine name null instead of throwing.
            appRegistration.MachineName = agent?.AgentName;
            
        }
        internal async static Task LoadAsync(this AppConfigurationModel appConfiguration, AgentInfo agent, CancellationToken ct = default(CancellationToken))
        {
            // The account model is created before the connection list loads, so it stays set even
            // if that load fails.
            appConfiguration.Account = new AccountModel(agent);
            
            await ConnectionController.LoadAsync(appConfiguration.ConnectionList, ct);
        }
    }
}
