/*
 * Runs calls against a service client on behalf of the agent described by a ServiceContext,
 * registering the agent first when its identificator is unregistered. PrinoraAccountApiInvoke only
 * supplies the account client factory to PrinoraApiInvoke. PrinoraApiInvoke calls
 * RegisterAndCheckPrinoraClient when registration is needed, stores and saves any returned
 * identificator, then hands the client factory to WcfExtensions.UsingF. The caller's delegate
 * receives the client and the context's identificator. Both methods log any exception and rethrow
 * it.
 */
using System;
using System.ServiceModel;
using Net.Tortevik.DorneDex.Defs.AccountContent;
using Net.Tortevik.DorneDex.Defs.Model;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using Net.Tortevik.DorneDex.Web.Client.Model.Ext;
using Net.Tortevik.DorneDex.Web.Client.PRINORAAccount;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.Data;
using AgentInfo = Net.Tortevik.DorneDex.Defs.Model.AgentInfo;
using AgentRegistrationInfo = Net.Tortevik.DorneDex.Defs.AccountContent.AgentRegistrationInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.AgentIdentificator
{
    /// <summary>
    /// Handler for PRINORA Agent Key operations
    /// </summary>
    public static class PrinoraAgentKeyHandler
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Calls the account service through PrinoraApiInvoke, creating the client with
        /// ServiceProvider.CreatePrinoraAccountClient.
        /// </summary>
        internal static T PrinoraAccountApiInvoke<T>(this ServiceContext serviceContext, Func<PrinoraAccountClient, global::Net.Tortevik.DorneDex.Defs.Model.AgentIdentificator, T> x)
        {
            return serviceContext.PrinoraApiInvoke(ServiceProvider.CreatePrinoraAccountClient, x);
        }

        /// <summary>
        /// T1 is the client type and webService is its factory. The delegate x gets the client and
        /// the identificator as it stands after any registration, and its return value is the
        /// result.
        /// </summary>
        internal static T PrinoraApiInvoke<T, T1>(this ServiceContext serviceContext, Func<T1> webService, Func<T1, global::Net.Tortevik.DorneDex.Defs.Model.AgentIdentificator, T> x) where T1 : ICommunicationObject
        {
            Log.Debug($"{nameof(PrinoraApiInvoke)}. Begin.");

            T result;

            // This local is only read for the IsUnregistered test. The call at 64 reads
            // serviceContext.AgentIdentificator again, so it sees the identificator replaced at 57
            // rather than this one.
            var agentIdentificator = serviceContext.AgentIdentificator;
            try
            {
                // An identificator that is already registered skips straight to the service call
                // with no registration request.
                if (agentIdentificator.IsUnregistered)
                {
                    Log.Debug($"{nameof(PrinoraApiInvoke)}. Need to register the app.");

                    //Регистрируем новый ключ
                    var agent = RegisterAndCheckPrinoraClient(serviceContext);

                    // если нет агента - работаем анонимно без ключа
                    if (agent != null)
                    {
                        Log.Debug($"{nameof(PrinoraApiInvoke)}. Save the app Identificator.");

                        // The new identificator replaces the context's one before the service call
                        // below, because that call reads it from the context.
                        serviceContext.AgentIdentificator = agent.Identificator;
                        serviceContext.AgentIdentificator.Save();
                    }
                }

                // UsingF receives the factory, not a ready client.
                result = WcfExtensions.UsingF(webService, (client) =>
                {
                    return x(client, serviceContext.AgentIdentificator);
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(PrinoraApiInvoke));
                // A bare throw keeps the original exception and stack for the caller after
                // logging.
                throw;
            }

            Log.Debug($"{nameof(PrinoraApiInvoke)}. Return: \"{result}\".");

            return result;
        }

        /// <summary>
        /// useAttempt is passed unchanged to RegisterAnonymousAgent. PrinoraApiInvoke treats a null
        /// result as anonymous work without a key.
        /// </summary>
        internal static AgentInfo RegisterAndCheckPrinoraClient(ServiceContext serviceContext, bool useAttempt = false)
        {
            Log.Debug($"{nameof(RegisterAndCheckPrinoraClient)}. Begin. UseAttempt: \"{useAttempt}\".");

            AgentInfo result;
            try
            {
                var key = serviceContext.AgentIdentificator.AgentKey;
                // Trimming makes a whitespace-only name empty, so it falls back to the machine
                // name at 92. For example, "  " becomes "", which becomes Environment.MachineName.
                var name = serviceContext.AgentIdentificator.AgentName?.Trim();

                IAccountContent accountContentService = serviceContext.AccountContentService;
                
                // A token is sent only when a key exists: a null key gives a null AccessToken and
                // a null AgentKey. Otherwise the token is Cryptography.Sign of that key.
                var ai = new AgentRegistrationInfo
                {
                    AgentName = string.IsNullOrEmpty(name) ? Environment.MachineName : name,
                    AgentVersion = ConfigService.GetStaticProductVersion().ToServiceModel(),
                    ApplicationType = ApplicationType.Prinora,
                    AccessToken = key == null ? null : Cryptography.Sign(key),
                    AgentKey = key
                };

                // The service result is converted to the local AgentInfo model by ToLocalData.
                result = accountContentService.RegisterAnonymousAgent(ai, useAttempt).ToLocalData();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(RegisterAndCheckPrinoraClient));
                throw;
            }

            Log.Debug($"{nameof(RegisterAndCheckPrinoraClient)}. Return: \"{result}\".");

            return result;
        }
    }
}
