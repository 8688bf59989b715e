using System;
using System.ServiceModel;
using NLog;
using Logger = NLog.Logger;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Context.Communication;
using Net.Tortevik.DorneDex.Context.Context.Process;
using Net.Tortevik.DorneDex.Destination.OAuth2;
using Net.Tortevik.DorneDex.Log.Core;
using Net.Tortevik.DorneDex.Log.Utils;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Tools.Security;
using Net.Tortevik.DorneDex.Tools.Wcf;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Net.Tortevik.DorneDex.Job.Cli
{
    /// <summary>
    /// The assembly type.
    /// </summary>
    public static class Program
    {
        #region Public entry point methods

        /// <summary>
        /// The assembly entry point.
        /// </summary>
        public static void Main(string[] args)
        {
            Logger logger = Log;

            logger.Debug("{0}. Begin.", "Main");

            // The license key and the Ed25519 registration are set only once; a key that is
            // already set is left as is.
            if (string.IsNullOrEmpty(Rebex.Licensing.Key))
            {
                Rebex.Licensing.Key = CryptographyExt.DecryptString("Code:byR12u6Kp8deiniC685ApIKa6OGQt9ix5NX4RU4H40w3jvkWzqvlrAkD4i+D08J0DoyNhsyXLVCbRrdm9fBa+yuKnthAk+ZwYtUQPMxEtB0=", true);
                Rebex.Security.Cryptography.AsymmetricKeyAlgorithm.Register(Rebex.Security.Cryptography.Ed25519.Create);
            }

            // A run's cloud destinations take their tokens from the service's OAuth2 source, as the
            // service's own do.
            CommonTokenSource.InitializeSource();

            // Installed before any command runs, so every later Console.Error.WriteLine, including
            // the one in the catch block below, prints in red.
            Console.SetError(new ConsoleErrorWriterDecorator(Console.Error));

            // Protocols which can be used for the client channel communication.
            try
            {
                // A failure here is only logged; the command still runs with the default
                // protocols.
                System.Net.ServicePointManager.SecurityProtocol = ApplicationContext.SecurityProtocol;
            }
            catch (Exception exp)
            {
                logger.Warn(exp, "{0}. Security initialization error.", "Main");
            }

            try
            {
                string processId = ProgramCommon.GetStringArgument(args, @"-processId");
                logger.Debug("{0}. CLI process id: \"{1}\".", "Main", processId);

                // With no -processId argument a new GUID is used, so each run subscribes to the
                // service under a distinct id.
                Run(args, true, processId ?? Guid.NewGuid().ToString());
            }
            catch (Exception exp)
            {
                // The message is capped at 128 and joined with " > ", so one line shows the nested
                // causes.
                string errorMessage = exp.GetFullMessage(128, " > ");
                Console.Error.WriteLine(errorMessage);

                logger.Error(exp, "Main");

                // Interactive runs report failure by exit code, and a nonzero code already set by
                // Run is kept. Non-interactive runs write to the system event log instead, and the
                // exit code is not changed here.
                if (Environment.UserInteractive)
                {
                    if (Environment.ExitCode == 0)
                        Environment.ExitCode = 1;
                }
                else
                {
                    new SystemEventLog(false).WriteError(8, errorMessage);
                }
            }

            logger.Debug("{0}. Return. ExitCode: \"{1}\".", "Main", Environment.ExitCode);
        }

        #endregion

        #region Internals

        /// <summary>
        /// Runs the program with specified command line arguments.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <param name="cmd">A value indicating this is the console process. False value indicates the system event log started process.</param>
        internal static void Run(string[] args, bool cmd, string processId)
        {
            Logger logger = Log;

            logger.Debug("{0}. Begin. Cmd: \"{1}\"; ProcessId: \"{2}\".", "Run", cmd, processId);

            // No arguments is not an error: nothing runs and the exit code stays 0.
            if (args.Length == 0)
            {
                logger.Debug("{0}. No parameters. Return.", "Run");
                return;
            }

            // Take the first parameter as parameter which determines processing action.
            string actionKey = args[0];
            logger.Debug("{0}. CommandKey: \"{1}\".", "Run", actionKey);

            ProgramCommon.ProcessActionDef actionDef;
            if (ProgramCommon.TryGetProcessAction(actionKey, out actionDef))
            {
                // A key that is found but maps to no definition is treated the same as an unknown
                // key.
                if (actionDef == null)
                {
                    throw new ApplicationException("Invalid command. Key: \"" + actionKey + "\".");
                }

                var commandProcess = ProgramCommon.CreateCommandProcess(processId, args);
                commandProcess.ProcessAction = actionDef.ProcessAction;

                logger.Debug("{0}. Running command: \"{1}\".", "Run", actionKey);

                try
                {
                    // Specific tasks without interprocess communication.
                    if (actionDef.ProcessAction == ProcessAction.DecodeSignal
                        || actionDef.ProcessAction == ProcessAction.DecodeError
                        || actionDef.ProcessAction == ProcessAction.Version
                        || actionDef.ProcessAction == ProcessAction.CopyFiles)
                    {
                        actionDef.Action.Invoke(commandProcess, args);
                    }
                    else
                    {
                        using (DuplexChannelFactory<IServiceProcess> factory = LocalChannels.CreateServiceProcessFactory(commandProcess))
                        {
                            // Subscribe must succeed before the action runs; if it throws, the
                            // action is skipped and Unsubscribe is not called.
                            factory.Invoke(x => x.Subscribe(processId));
                            try
                            {
                                logger.Debug("{0}. The process has subscribed to DorneDex service. ProcessId: \"{1}\".", "Run", processId);
                                actionDef.Action.Invoke(commandProcess, args);
                            }
                            finally
                            {
                                // Unsubscribe runs in finally so the service does not keep this
                                // process id registered after a failed action.
                                factory.Invoke(x => x.Unsubscribe(processId));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.WriteErrorToEventLog(1, "CLI error.", Defs.Messages.ExceptionInfo.GetEmpty());
                    // Channel failures are turned into readable messages.
                    // EndpointNotFoundException means the service is not running, and
                    // PipeException means this client is not registered. Both keep the original
                    // exception as the inner exception.
                    Exception actualEx = ex.InnerException == null 
                        ? ex 
                        : ex.InnerException is EndpointNotFoundException 
                            ? new InvalidOperationException(string.Format(Strings.Env_NtServiceNotRunningError1, ProductProvider.EnvironmentInfo.NtServiceDisplayedName), ex)
                            : ex.InnerException is System.IO.PipeException 
                                ? (Exception) new InvalidOperationException(Strings.Env_ClientNotRegisteredError, ex) 
                                : ex;
                    logger.Error(actualEx, "Run");
                    // A nonzero code already set by the action is not overwritten.
                    if (Environment.ExitCode == 0)
                        Environment.ExitCode = 1;
                    // Rethrown so Main also prints the error. The original is still logged to the
                    // event log above.
                    throw actualEx;
                }
            }
            else
            {
                logger.Warn("{0}. Cannot find a method for the \"{1}\" command key.", "Run", actionKey);
                throw new ApplicationException("Invalid command. Key: \"" + actionKey + "\".");
            }

            logger.Debug("{0}. Return.", "Run");
        }

        #endregion

        #region Privates

        /// <summary>
        /// Gets the logger for the current class.
        /// </summary>
        /// <value>The <see cref="Logger"/> object.</value>
        private static Logger Log
        {
            // Resolved on every access rather than cached.
            get { return LogManager.GetCurrentClassLogger(); }
        }

        #endregion
    }
}
