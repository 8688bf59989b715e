/*
 * Handles environment and configuration messages sent to the agent service. Each public handler
 * has the same signature: it decodes `message.Data` into a typed info object with
 * `CreateInstance`, then does the work in a try block and returns a result object. Inside that
 * block, an exception is not rethrown. It is caught and written onto the result by
 * `SetErrorResult`, so the caller gets a failed result rather than an exception. Local storage is
 * reached through a database handler created and disposed within one call. Account data on the
 * server is reached through short-lived clients from `ServiceProvider.CreateAccountContentClient`,
 * and the agent's identity and activity flags come from the shared `ServiceContext`.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Context.Commands;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Context.Context.Ext;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Defs.Service;
using Net.Tortevik.DorneDex.Job.Business;
using Net.Tortevik.DorneDex.Job.Business.Ext;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Messages.Core;
using Net.Tortevik.DorneDex.Messages.Data.Common;
using Net.Tortevik.DorneDex.Messages.Data.Environment;
using Net.Tortevik.DorneDex.Provider.Business.Ext;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Tools.Services;
using Net.Tortevik.DorneDex.Web.Client.AccountContent;
using Net.Tortevik.DorneDex.Web.Client.Model;
using NLog;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using Tortevik.Net.DorneDex.Service.Account.Content.Ext;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Tortevik.Net.DorneDex.Service.Shell;
using Tortevik.SqlServerMeta;
using AgentSettings = Net.Tortevik.DorneDex.Defs.AccountContent.AgentSettings;
using FeatureInfo = Net.Tortevik.DorneDex.Defs.Model.FeatureInfo;
using SqlDatabaseInfo = Tortevik.NET.DorneDex.Job.Sql.Business.DatabaseInfo;
using WinEventLogEntryType = Net.Tortevik.DorneDex.Defs.Model.WinEventLogEntryType;
using DatabaseHandler = Net.Tortevik.DorneDex.Context.Context.Data.DatabaseHandler;
using ServerType = Tortevik.SqlServerMeta.ServerType;
using UpdateMode = Tortevik.Net.DorneDex.Service.Context.UpdateMode;

namespace Tortevik.Net.DorneDex.Service.Handling
{
    internal static class EnvironmentActions
    {
        /// <summary>
        /// Builds the environment response for a job credentials id and, when requested, lists the
        /// databases reachable with those credentials, keyed by the credentials name. The result is
        /// passed to `SetErrorResult`, which takes a `DataActionResult`, so
        /// `ResponseEnvironmentDataInfo` is one of those.
        /// </summary>
        public static object RequestEnvironment(IMessage message, ServiceContext context)
        {
            var requestEnvironmentDataInfo = RequestEnvironmentDataInfo.CreateInstance(message.Data);

            var logger = Logger;
            logger.Debug($"{nameof(RequestEnvironment)}. JobCredentialsId: \"{requestEnvironmentDataInfo.JobCredentialsId}\".");

            var resultInfo = new ResponseEnvironmentDataInfo();

            try
            {
                // With `IncludeDatabases` false nothing below runs, and the response has no server
                // data yet is still marked successful.
                if (requestEnvironmentDataInfo.IncludeDatabases)
                {
                    JobCredentialsShortInfo credentialsInfo;

                    // The context handler is only needed to read the stored credentials and is
                    // disposed before any connection to the target server is made.
                    using (var contextHandler = new ContextDatabaseHandler(context.Handler))
                    {
                        var clientContentHandler = contextHandler.ClientContent;

                        // A missing id in the request is sent as a null `JobCredentialsId`, so the
                        // lookup decides what an absent id returns; a null result is turned into
                        // the error below.
                        credentialsInfo = clientContentHandler
                            .LoadJobCredentialsInfo(
                                new JobCredentialsRequest
                                {
                                    JobCredentialsId = requestEnvironmentDataInfo.JobCredentialsId.HasValue
                                        ? new JobCredentialsId(0, requestEnvironmentDataInfo.JobCredentialsId.Value)
                                        : null
                                });
                    }

                    if (credentialsInfo == null)
                        throw new InvalidOperationException(string.Format(Strings.Job_JobCredentialsNotFoundError1, requestEnvironmentDataInfo.JobCredentialsId));

                    // Splits the stored record into the credentials and the connection
                    // description; the connection part is required for every server type.
                    credentialsInfo.ExtractExt(out var credentials, out var connectionInfo);

                    if (connectionInfo == null)
                        throw new InvalidOperationException(Strings.Cli_SqlConnectionNotFoundError);

                    // Filled only when databases are requested, so callers see a null map
                    // otherwise.
                    resultInfo.SqlServersInfo = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DatabaseInfo>>();

                    // Connections that implement `IWithCredentials` log in with the stored
                    // credentials for the duration of the database queries; for others the
                    // conditional yields null, which `using` accepts without disposing anything.
                    using (var impersonationContext = (connectionInfo as IWithCredentials)?.LogIn(credentials))
                    {
                        switch (credentialsInfo.ServerType)
                        {
                            // Each branch adds exactly one entry under the credentials name, so
                            // `Dictionary.Add` cannot meet a duplicate key within one call.
                            case ServerType.LocalSqlServer:
                                {
                                    // `GetDatabases` is asked for the "Status" property, and the
                                    // first property value of each database becomes its status.
                                    // For example, a database "Sales" whose Status is "ONLINE"
                                    // becomes `DatabaseInfo("Sales", "ONLINE")`. An empty property
                                    // collection would make `First` throw, which ends as an error
                                    // result.
                                    var databases = connectionInfo.DatabaseOperations.GetDatabases(new[] { "Status" })
                                        .Select(p => new DatabaseInfo(p.Key, p.Value.First().Value)).ToList();

                                    resultInfo.SqlServersInfo.Add(credentialsInfo.Name, databases);

                                    // The names just read are passed on, so the detailed
                                    // information covers the same databases as the plain list.
                                    var localSqlServerInfo = GetListLocalSqlServerDatabasesInfo(connectionInfo, databases.Select(x => x.Name).ToArray());
                                    resultInfo.LocalSqlServerInfos = new System.Collections.Generic.Dictionary<string, ResponseEnvironmentDataInfo.LocalSqlServerInfo>
                                    {
                                        {
                                            credentialsInfo.Name,
                                            localSqlServerInfo
                                        }
                                    };
                                    break;
                                }

                            case ServerType.MySqlServer:
                                {
                                    var databases = connectionInfo.DatabaseOperations.GetDatabases(new[] { "Status" })
                                        .Select(p => new DatabaseInfo(p.Key, p.Value.First().Value)).ToList();
                                    resultInfo.SqlServersInfo.Add(credentialsInfo.Name, databases);

                                    break;
                                }
                            default:
                                {
                                    // Other server types are listed by name only and carry a null
                                    // status.
                                    var databases = connectionInfo.DatabaseOperations.GetDatabases().Select(p => new DatabaseInfo(p, null)).ToList();
                                    resultInfo.SqlServersInfo.Add(credentialsInfo.Name, databases);
                                    break;
                                }
                        }
                    }

                }

                // Success is derived from whether an error has been set on the result, instead of
                // being set to true unconditionally.
                resultInfo.IsSuccess = resultInfo.Error == null;
            }
            catch (Exception error)
            {
                logger.Error(error, nameof(RequestEnvironment));
                SetErrorResult(resultInfo, error);
            }


            logger.Debug($"{nameof(RequestEnvironment)}. Return: \"{resultInfo}\".");
            return resultInfo;
        }

        /// <summary>
        /// Returns detailed information only when the connection is the concrete
        /// `DatabaseConnectionInfo` type; for any other implementation it returns null, and the
        /// caller stores that null under the server name.
        /// </summary>
        private static ResponseEnvironmentDataInfo.LocalSqlServerInfo GetListLocalSqlServerDatabasesInfo(IDatabaseConnectionInfo connectionInfo, params string[] databases)
        {
            if (connectionInfo is DatabaseConnectionInfo databaseConnectionInfo)
            {
                return new ResponseEnvironmentDataInfo.LocalSqlServerInfo
                {
                    Databases = SqlDatabaseInfo.GetSqlDatabasesInfo(databaseConnectionInfo, databases),
                };
            }

            return null;
        }

        /// <summary>
        /// Renames the agent locally. An empty or null name leaves the identity untouched and still
        /// reports success.
        /// </summary>
        [Obsolete]
        public static object ChangeAgentConfiguration(IMessage message, ServiceContext context)
        {
            var agentInfo = AgentConfigurationDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                if (!string.IsNullOrEmpty(agentInfo.AgentName))
                {
                    context.AgentIdentificator.AgentName = agentInfo.AgentName;
                    // The name is persisted immediately with `Save`, so it survives a restart even
                    // though the server is not told here.
                    context.AgentIdentificator.Save();
                }
                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Merges the received profile into the profile stored locally and saves it. Loading first
        /// lets `ToLocalData` build the new profile from the existing one rather than from the
        /// message alone.
        /// </summary>
        [Obsolete]
        public static object UpdateProfile(IMessage message, ServiceContext context)
        {
            var profile = ProfileDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                using (var contextHandler = new ContextDatabaseHandler(context.Handler))
                {
                    var localProfile = contextHandler.Profile.LoadAgentProfile();
                    var newLocalProfile = profile.ToLocalData(localProfile);

                    contextHandler.Profile.SaveAgentProfile(newLocalProfile, true);
                }

                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Checks that a working directory can be used, either by the service itself or by the
        /// account given in the message, and reports the outcome in the result.
        /// </summary>
        public static object TestWorkingDirectory(IMessage message, ServiceContext context)
        {
            var pathInfo = WorkingDirTestDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                if (string.IsNullOrEmpty(pathInfo.Path))
                    throw new InvalidOperationException(Strings.Ws_WorkingDirectoryIsEmptyError);

                // Environment variables are expanded only when a '%' appears. For example,
                // "%ProgramData%\Work" becomes a rooted path under the ProgramData folder, which
                // then passes the rooted check below.
                if (pathInfo.Path.Contains("%"))
                {
                    pathInfo.Path = Environment.ExpandEnvironmentVariables(pathInfo.Path);
                }
                // Relative paths such as "data\work" are rejected here, because they would resolve
                // against the service's current directory.
                if (!Path.IsPathRooted(pathInfo.Path))
                    throw new InvalidOperationException(Strings.Ws_WorkingDirectoryIsNotRootedError);

                // `GetFullPath` normalises the rooted path, so segments like "..\" are resolved
                // before the test runs.
                var fullPathStr = Path.GetFullPath(pathInfo.Path);
                // Without a user name the directory is tested under the service's own identity; a
                // failure there surfaces as an exception and becomes the error result.
                if (string.IsNullOrEmpty(pathInfo.UserName))
                {
                    TestAgentEnvironment.TestWorkingDir(fullPathStr);
                    result.IsSuccess = true;
                }
                else
                {
                    // With a user name the test runs with credentials built from the message. A
                    // false return carries its reason in `failMessage`, which is copied to both
                    // `Error` and `Message` so the result looks like any other failure.
                    result.IsSuccess = AppLauncher.TestWorkingDirectory(context, new JobCredentials(pathInfo), fullPathStr,
                        out var failMessage);
                    if (!result.IsSuccess)
                    {
                        result.Error = new InvalidOperationException(failMessage);
                        result.Message = failMessage;
                    }
                }
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Runs a manual update check with the wait options from the message, then reports the
        /// product version read afterwards from the local configuration service.
        /// `AgentVersionDataInfo` is passed to `SetErrorResult`, so it is a `DataActionResult`.
        /// </summary>
        public static object CheckForUpdate(IMessage message, ServiceContext context)
        {
            var updateInfo = CheckForUpdateDataInfo.CreateInstance(message.Data);

            var result = new AgentVersionDataInfo();
            try
            {
                context.CheckForUpdate(true, updateInfo.WaitForSilentMode, updateInfo.WaitForConfigurationClient,
                    updateInfo.WaitForJobs, UpdateMode.Manually);
                // The version is read after the check returns, through a channel factory that
                // `UsingF` opens for this single call.
                var productVersion = LocalChannels.CreateConfigurationServiceFactory()
                    .UsingF(f => f.GetProductVersion());
                result.MajorVersion = productVersion.MajorVersion;
                result.MinorVersion = productVersion.MinorVersion;
                result.PatchVersion = productVersion.PatchVersion;
                result.RevisionVersion = productVersion.RevisionVersion;

                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Restarts or stops the product's Windows service by writing a command script and running
        /// it later in the background; the result is returned before that script runs.
        /// </summary>
        public static object ControlService(IMessage message, ServiceContext context)
        {
            var logger = Logger;
            logger.Trace($"{nameof(ControlService)}. Begin. Message: \"{message}\".");

            var serviceControlInfo = ServiceControlDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                string commandText;

                // The main service and its watchdog are both named from the product provider's
                // environment information, so each action addresses the same pair of services.
                var serviceName = ProductInfo.ProductProvider.EnvironmentInfo.NtServiceName;
                var watchdogServiceName = ProviderExt.GetWatchdogNtServiceName(ProductInfo.ProductProvider
                    .EnvironmentInfo);

                switch (serviceControlInfo.Action)
                {
                    case ServiceControlAction.Restart:
                        {
                            // Before a restart the watchdog must be running. A stopped watchdog is
                            // started, a paused one is resumed, and one that is stopping is given
                            // up to 60 seconds to stop and is then started.
                            try
                            {
                                using (var controller = new ServiceController(watchdogServiceName))
                                {
                                    var status = controller.Status;
                                    logger.Debug($"{nameof(ControlService)}. \"{watchdogServiceName}\" service status: \"{status}\".");
                                    // Running and pending start or resume states need no action
                                    // here and fall through to the wait below.
                                    switch (status)
                                    {
                                        case ServiceControllerStatus.Stopped:
                                            controller.Start();
                                            break;
                                        case ServiceControllerStatus.Paused:
                                            controller.Continue();
                                            break;
                                        case ServiceControllerStatus.StopPending:
                                            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                                            controller.Start();
                                            break;
                                    }

                                    // Waits up to 60 seconds for the Running state; a timeout or a
                                    // controller error throws, and the catch below turns it into a
                                    // "Failed to start" error that ends the restart before any
                                    // command is built.
                                    controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                                }
                            }
                            catch (Exception exc)
                            {
                                throw new Exception("Failed to start \"" + watchdogServiceName + "\".", exc);
                            }

                            // The restart script stops the main service, waits, and starts it
                            // again. The pause is the message's `Timeout` or 60 when absent; a
                            // `Timeout` of 30 produces the line "timeout 30".
                            commandText = new StringBuilder()
                                .AppendFormat("net stop \"{0}\" /Y", serviceName).AppendLine()
                                .AppendFormat("timeout {0}", serviceControlInfo.Timeout ?? 60).AppendLine()
                                .AppendFormat("net start \"{0}\" /Y", serviceName)
                                .ToString();
                        }
                        break;
                    // Stop shuts down the watchdog before the main service.
                    case ServiceControlAction.Stop:
                        commandText = new StringBuilder()
                            .AppendFormat("net stop \"{0}\" /Y", watchdogServiceName).AppendLine()
                            .AppendFormat("net stop \"{0}\" /Y", serviceName)
                            .ToString();
                        break;
                    // An unknown action builds no command and only logs a warning; the method
                    // still reports success.
                    default:
                        commandText = null;
                        logger.Warn($"{nameof(ControlService)}. Unknown Action \"{serviceControlInfo.Action}\".");
                        break;
                }

                if (!string.IsNullOrWhiteSpace(commandText))
                {
                    // The script is saved and run only after a 10-second delay, on a task that is
                    // not awaited, so this method returns its result before the services are
                    // touched.
                    Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith(_ =>
                    {
                        CommandProvider.SaveExternalCommand(commandText);
                        CommandProvider.RunExternalCommand();
                    }).ContinueWith(t =>
                    {
                        // This continuation runs only when saving or running the command faults.
                        // It logs the exception and writes it to the Windows event log, since no
                        // caller is waiting for the outcome.
                        Logger.Error(t.Exception, "{0}. Failed to handle the service", nameof(ControlService));
                        t.Exception.WriteErrorToEventLog(1, string.Empty, ExceptionInfo.GetEmpty());
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }

                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                logger.Error(error, nameof(ControlService));
                SetErrorResult(result, error);
            }

            logger.Trace($"{nameof(ControlService)}. Return: \"{result}\".");
            return result;
        }

        /// <summary>
        /// Applies an activation status to the configuration service. When the message marks the
        /// agent as deleted, an unregistered identity is written in place of the current one.
        /// </summary>
        [Obsolete]
        public static object SetServiceStatus(IMessage message, ServiceContext context)
        {
            var serviceStatus = ServiceStatusDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                // The active flag is set before the identity is written, and the same `IsActive`
                // value is passed to the write call.
                context.Service.ConfigurationService.IsActive = serviceStatus.IsActive;
                var identifier = serviceStatus.IsDeleted
                    ? AgentIdentificator.CreateUnregistered()
                    : context.AgentIdentificator;
                context.Service.ConfigurationService.WriteAgentIdentificator(
                    identifier,
                    serviceStatus.IsActive,
                    true);

                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Replaces the stored set of event log entry types to be posted. A null list in the
        /// message reaches `SavePostedLogEntryTypes` as null rather than as an empty array.
        /// </summary>
        public static object UpdatePostedEventLogEntries(IMessage message, ServiceContext context)
        {
            var info = EventLogEntriesDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                var newEvents = info.LogEntryTypes?.Select(x => x.ToLocalData()).ToArray();

                using (var contextHandler = new ContextDatabaseHandler(context.Handler))
                {
                    contextHandler.Profile.SavePostedLogEntryTypes(newEvents);
                }

                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Replaces the locally stored features. Depending on `FetchMethod`, they are taken from
        /// the message itself or fetched from the server for this agent's key.
        /// </summary>
        public static object UpdateFeatures(IMessage message, ServiceContext context)
        {
            var info = AgentFeaturesDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                FeatureInfo[] features;
                switch (info.FetchMethod)
                {
                    case DataFetchMethod.FromMessage:
                        features = info.Features?.Select(x => x.ToLocalData()).ToArray();
                        break;
                    case DataFetchMethod.FromServer:
                        // The account content client is created for this call only; a null feature
                        // list from the server stays null instead of causing an error.
                        features = WcfExtensions.UsingF(
                                ServiceProvider.CreateAccountContentClient,
                                client => client.GetFeatures(context.AgentIdentificator.AgentKey))
                            ?.Select(x => x.ToLocalData()).ToArray();
                        break;
                    // Any other fetch method saves null features and still reports success.
                    default:
                        features = null;
                        break;
                }

                using (var contextHandler = new ContextDatabaseHandler(context.Handler))
                {
                    contextHandler.Profile.SaveFeatures(features);
                }
                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Synchronises the agent with its account on the server. A deleted account unregisters the
        /// agent; otherwise the full account is copied into the local profile and plan.
        /// </summary>
        public static object AgentConfigurationChanged(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult
            {
                MessageType = message.MessageType,
                Message = string.Empty
            };

            try
            {
                var account = WcfExtensions.UsingF(
                    ServiceProvider.CreateAccountContentClient,
                    client => client.GetShort(context.AgentIdentificator.AgentKey, context.AgentIdentificator.AgentId));
                // A deleted account replaces the identity with an unregistered, inactive one, and
                // the profile and plan are left as they are.
                if (account.IsDeleted)
                {
                    context.Service.ConfigurationService.WriteAgentIdentificator(
                        AgentIdentificator.CreateUnregistered(), false, true);
                    result.Message = "Agent deleted";
                }
                else
                {
                    var fullAccount = WcfExtensions.UsingF(
                        ServiceProvider.CreateAccountContentClient,
                        client => client.Get(context.AgentIdentificator.AgentKey));
                    // A null full account skips the local update but still lets the activity check
                    // below run.
                    if (fullAccount != null)
                    {
                        using (var contextHandler = new ContextDatabaseHandler(context.Handler))
                        {
                            var localProfile = contextHandler.Profile.LoadAgentProfile();
                            var profileInfo = fullAccount.Profile;

                            // Connection monitoring counts as enabled when the plan's
                            // `CheckTimeout` holds any value other than its type's default.
                            var isActiveMonitoringConnection = profileInfo.Plan.CheckTimeout != default;

                            localProfile.IsActive = fullAccount.IsActive;
                            localProfile.IsActiveMonitoring = profileInfo.Plan.AllowMonitoring;
                            localProfile.IsActiveMonitoringConnection = isActiveMonitoringConnection;
                            localProfile.WorkingDir = profileInfo.WorkingDir;
                            localProfile.Version = profileInfo.Version;
                            // A missing server value is stored as false.
                            localProfile.CollectDataOnlyForDatabasesFromBackupJobs =
                                profileInfo.CollectDataOnlyForDatabasesFromBackupJobs ?? false;
                            localProfile.Features = profileInfo.Features?.Select(p => new FeatureInfo
                            {
                                AlgorithmId = p.AlgorithmId,
                                FeatureId = p.FeatureId
                            }).ToArray() ?? new FeatureInfo[] { };
                            // Server values are cast to the local enum, and any value the enum
                            // does not define is dropped. A null list from the server becomes an
                            // empty array, as it does for features above.
                            localProfile.LogEntryTypes = profileInfo.EventLogEntryTypes?
                                .Select(p => (WinEventLogEntryType)p)
                                .Where(p => Enum.IsDefined(typeof(WinEventLogEntryType), p)).ToArray()
                                                        ?? new WinEventLogEntryType[] { };

                            contextHandler.Profile.SaveAgentProfile(localProfile, true);

                            var localPlan = profileInfo.Plan.ToLocalData();

                            // The converted plan is set on the running context and also saved to
                            // the database, so the in-memory and stored plans match.
                            context.Plan.PlanInfo = localPlan;
                            contextHandler.Plan.SavePlan(localPlan);
                        }
                    }

                    // The configuration service is updated only when the account's active flag
                    // differs from the identity's.
                    if (account.IsActive != context.AgentIdentificator.IsActive)
                    {
                        context.Service.ConfigurationService.IsActive = account.IsActive;
                    }
                }

                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }

            return result;
        }

        /// <summary>
        /// Renames the agent locally and on the server. The local change is saved first and
        /// reverted if the server update fails.
        /// </summary>
        public static object SetAgentName(IMessage message, ServiceContext context)
        {
            var result = new DataActionResult
            {
                MessageType = message.MessageType,
                Message = string.Empty
            };

            try
            {
                var agentNameInfo = SetAgentNameMessageInfo.CreateInstance(message.Data);
                var newName = agentNameInfo.Name;
                var agentIdentificator = context.AgentIdentificator;
                var oldName = agentIdentificator.AgentName;
                // An unchanged name is not saved again, but it is still sent to the server below.
                if (newName != oldName)
                {
                    agentIdentificator.AgentName = newName;
                    agentIdentificator.Save();
                }

                try
                {
                    var agentKey = agentIdentificator.AgentKey;

                    // The settings sent carry the name now held by the identity, which equals the
                    // requested name.
                    var agentSettings = new AgentSettings
                    {
                        AgentId = agentIdentificator.AgentId,
                        AgentName = agentIdentificator.AgentName
                    };

                    WcfExtensions.UsingA(
                        ServiceProvider.CreateAccountContentClient,
                        client => client.UpdateAgentSettings(agentKey, agentSettings.ToWebData()));
                }
                catch
                {
                    // Restores and saves the previous name, then rethrows so the outer catch
                    // reports the server failure. This happens even when the name did not change,
                    // which rewrites the same value.
                    agentIdentificator.AgentName = oldName;
                    agentIdentificator.Save();

                    throw;
                }

                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Applies the start type from the message to the product's Windows service through
        /// `WinServiceUtils`.
        /// </summary>
        public static object ConfigureWindowsService(IMessage message, ServiceContext context)
        {
            var info = ServiceSettingsDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                WinServiceUtils.ConfigureDorneDexService(ProductInfo.ProductProvider.EnvironmentInfo.NtServiceName, info.StartType);
                result.IsSuccess = true;
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Runs command text from the message against a local database chosen by its destination
        /// name and returns the command's output as the result message.
        /// </summary>
        public static object UpdateConfigurationData(IMessage message, ServiceContext context)
        {
            ConfigurationUpdateDataInfo info = ConfigurationUpdateDataInfo.CreateInstance(message.Data);

#pragma warning disable 618
            var result = new DataActionResult
            {
                MessageType = message.MessageType
            };
#pragma warning restore 618

            try
            {
                // Only "db:context" and "db:routines" are recognised, compared without regard to
                // case; any other name yields null and no handler.
                DatabaseHandler GetDbHandler(string destinationName) =>
                    "db:context".Equals(destinationName, StringComparison.InvariantCultureIgnoreCase)
                        ? (DatabaseHandler)new ContextDatabaseHandler(context.Handler)
                        : "db:routines".Equals(destinationName, StringComparison.InvariantCultureIgnoreCase)
                            ? new RoutinesDatabaseHandler(context.Handler)
                            : null;

                // `using` accepts the null handler, so the unknown-destination exception is thrown
                // inside the block with nothing to dispose.
                using (var dbHandler = GetDbHandler(info.DestinationName))
                {
                    if (dbHandler != null)
                    {
                        // Whatever `ExecuteCommandText` returns is placed in `Message`, so the
                        // caller receives the command's output as text.
                        result.Message = dbHandler.ExecuteCommandText(info.CommandText);
                        result.IsSuccess = true;
                    }
                    else
                    {
                        throw new InvalidOperationException($"Command destination not found. DestinationName: \"{info.DestinationName}\".");
                    }
                }
            }
            catch (Exception error)
            {
                SetErrorResult(result, error);
            }
            return result;
        }

        /// <summary>
        /// Marks a result as failed and keeps the exception itself alongside a text message built
        /// by `GetFullMessage` with the arguments 128 and " &gt; ".
        /// </summary>
        private static void SetErrorResult(DataActionResult info, Exception error)
        {
            info.IsSuccess = false;
            info.Message = error.GetFullMessage(128, " > ");
            info.Error = error;
        }

        /// <summary>
        /// Calls NLog's `GetCurrentClassLogger` on every access, which returns the logger named
        /// after this class. Methods that log several times copy it into a local variable first.
        /// </summary>
        private static Logger Logger
        {
            get
            {
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
