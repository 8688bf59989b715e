/*
 * For each stored job credential, probes the database connection in a parallel task. It compares
 * the result with the last state persisted for that credential, saves any transition, and passes
 * the reportable states to a caller-supplied callback. Check drives the flow: it loads
 * credentials, and each task runs GetCurrentState then ReadPreviosState, decides whether the state
 * changed, and calls SaveState. It then waits for all tasks and collects the non-null results.
 * SendEmail posts such a batch to the monitoring web service. Apart from the ServiceContext, all
 * state lives in the database through RoutinesDatabaseHandler.
 */
#region usings

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Native;
using Net.Tortevik.DorneDex.Job.Business.Ext;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.StateDbms;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.ext;
using Net.Tortevik.DorneDex.Web.Client.MonitoringDataBase;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.Wcf;
using Net.Tortevik.DorneDex.Web.Client.Model;
using StateDbmsInfo = Net.Tortevik.DorneDex.Log.StateDbms.StateDbmsInfo;
using StateActivityDbms = Net.Tortevik.DorneDex.Log.StateDbms.StateActivityDbms;
using Tortevik.Net.DorneDex.Service.MonitoringDbms.Ext;

#endregion

namespace Tortevik.Net.DorneDex.Service.MonitoringStateDbms
{
    [Obsolete]
    public class MonitoringStateDbmsSourceHandler
    {
        #region Constructors

        public MonitoringStateDbmsSourceHandler(ServiceContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        #endregion

        #region Properties

        public ServiceContext Context { get; }
        
        #endregion

        #region Methods

        // Read the previous state from the database

        StateDbmsInfo ReadPreviosState(JobCredentialsId jobCredentialsId)
        {
            // With no stored record, a NotSet state dated now is returned, so Check treats the
            // first probe of a credential as a change.
            StateDbmsInfo stateInfo;
            try
            {
                using (var handlerDb = new RoutinesDatabaseHandler(Context.Handler))
                {
                    stateInfo = handlerDb.GetPreviosDbmsState(jobCredentialsId);
                }
                if (stateInfo == null)
                {
                    stateInfo = new StateDbmsInfo
                        {
                            StateActivityDbms = StateActivityDbms.NotSet,
                            TimePreviosStateChange = DateTime.UtcNow,
                            StateDate = DateTime.UtcNow
                        };
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(ReadPreviosState));
                throw;
            }
            return stateInfo;
        }

        /// <summary>
        /// Every caller in Check passes true, which stamps TimePreviosStateChange with StateDate
        /// before persisting, so the stored record holds when the current state began. The passed
        /// object is mutated, which is why Check hands in a clone.
        /// </summary>
        void SaveState(JobCredentialsId id, StateDbmsInfo currentState, bool changeState)
        {
            var log = Log;
            try
            {
                log.Debug(nameof(SaveState));
                if (changeState)
                {
                    currentState.TimePreviosStateChange = currentState.StateDate;
                }

                using (var handlerDb = new RoutinesDatabaseHandler(Context.Handler))
                {
                    handlerDb.SaveDbmsState(id, currentState);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(log));
                throw;
            }
        }

        /// <summary>
        /// Tries up to three probes and stops at the first Available. A missing connection info
        /// throws before any probe, and Check's task handler catches it. A login or probe exception
        /// becomes NotAvailable with the full exception message. For example, three failures mean
        /// three probes, with the last failure's detail kept.
        /// </summary>
        StateDbmsInfo GetCurrentState(JobCredentialsShortInfo jobCredentialsShortInfo)
        {
            var info = new StateDbmsInfo();

            jobCredentialsShortInfo.ExtractExt(out var credentials, out var databaseConnectionInfo);
            if (databaseConnectionInfo is null)
            {
                throw new InvalidOperationException(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Cli_SqlConnectionNotFoundError);
            }
            for (var k = 0; k < 3; k++)
            {
                try
                {
                    // When the connection info is not IWithCredentials the expression is null and
                    // using accepts it, so the probe runs without a login; otherwise the login
                    // result is disposed right after the probe.
                    using ((databaseConnectionInfo as IWithCredentials)?.LogIn(credentials))
                    {
                        string message;
                        info = new StateDbmsInfo
                        {
                            StateActivityDbms = databaseConnectionInfo.DatabaseOperations.CheckConnection(out message)
                                ? StateActivityDbms.Available
                                : StateActivityDbms.NotAvailable,
                            ErrorDetail = message
                        };
                    }
                }
                catch (Exception ex)
                {
                    info = new StateDbmsInfo
                    {
                        StateActivityDbms = StateActivityDbms.NotAvailable,
                        ErrorDetail = ex.GetFullMessage()
                    };
                }
                if (info.StateActivityDbms == StateActivityDbms.Available) break;
                // Next(3) returns 0, 1 or 2, so the pause is 0, 500 or 1000 ms; it also runs after
                // the third failed attempt.
                Thread.Sleep(500 * new Random().Next(3));
            }

            // Identity fields and the timestamp are set after the loop, whatever the outcome of
            // the attempts.
            info.ServerName = jobCredentialsShortInfo.GenerateName();
            info.StateDate = DateTime.UtcNow;
            info.ServerType = jobCredentialsShortInfo.ServerType;
            
            return info;
        }

        /// <summary>
        /// All states go in one call with the agent key, each converted by ToWebData. Failures are
        /// logged and rethrown back through Check's callback into CheckState.
        /// </summary>
        internal void SendEmail(StateDbmsInfo[] stateDbmsInfos)
        {
            var log = Log;
            log.Debug("{0}. Count: \"{1}\"", nameof(SendEmail), stateDbmsInfos.Length);
            try
            {
                WcfExtensions.UsingA(ServiceProvider.CreateMonitoringDataBaseClient, client =>
                                        {
                                            client.NotifyAboutBadConnectionWithDbms(
                                                Context.AgentIdentificator.AgentKey,
                                                stateDbmsInfos.Select(x => x.ToWebData()).ToArray());
                                        },
                                            true);
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SendEmail));
                throw;
            }
        }

        /// <summary>
        /// The callback receives only changed states and is skipped when there are none or when it
        /// is null. Per-credential failures are logged inside their task, while failures loading
        /// credentials or in the callback are rethrown.
        /// </summary>
        public void Check(Action<StateDbmsInfo[]> actionIfStateChange)
        {
            var log = Log;
            log.Debug(nameof(Check));
            try
            {
                JobCredentialsShortInfo[] errJobCredentialsShortInfos;
                using (var handlerDb = new ContextDatabaseHandler(Context.Handler))
                {
                    // With an empty result nothing is probed and the callback is not called.
                    errJobCredentialsShortInfos = handlerDb.ClientContent.LoadAllJobCredentialsInfo(false, null);
                }
                if (errJobCredentialsShortInfos.Length > 0)
                {
                    var tasks = new System.Collections.Generic.List<Task<StateDbmsInfo>>(errJobCredentialsShortInfos.Length);
                    foreach (var jobCredentialsShortInfo in errJobCredentialsShortInfos)
                    {
                        // Each credential is handed to its task as the state argument and cast
                        // back inside the delegate.
                        var task = Task.Factory.StartNew((Func<object, StateDbmsInfo>) delegate(object x)
                        {
                            var jobCredentialsShortInfo1 = x as JobCredentialsShortInfo;
                            StateDbmsInfo info;
                            try
                            {
                                info = GetCurrentState(jobCredentialsShortInfo1);
                                var previosInfo = ReadPreviosState(jobCredentialsShortInfo1.Id);

                                // The state changes if:
                                //    The state unknown --> error
                                //    The state error --> success
                                //    State success --> error

                                var isChange = previosInfo.StateActivityDbms == StateActivityDbms.NotSet
                                               || info.StateActivityDbms == StateActivityDbms.NotAvailable
                                               && previosInfo.StateActivityDbms == StateActivityDbms.Available
                                               || (info.StateActivityDbms == StateActivityDbms.Available &&
                                                   previosInfo.StateActivityDbms == StateActivityDbms.NotAvailable);

                                // First Available after NotSet is saved but not reported,
                                // returning null. First NotAvailable after NotSet is reported
                                // through isChange. Available to NotAvailable, or the reverse, is
                                // saved and reported. An unchanged state is neither saved nor
                                // reported.
                                if (previosInfo.StateActivityDbms == StateActivityDbms.NotSet &&
                                    info.StateActivityDbms == StateActivityDbms.Available)
                                {
                                    // Cloned because SaveState overwrites TimePreviosStateChange
                                    // on the object it receives; the clone keeps that change off
                                    // the result.
                                    SaveState(jobCredentialsShortInfo1.Id, (StateDbmsInfo)info.Clone(), true);
                                    info = null;
                                }
                                else if (isChange)
                                {
                                    SaveState(jobCredentialsShortInfo1.Id, info.Clone() as StateDbmsInfo, true);
                                    // The reported item carries when the previous state began,
                                    // taken from the stored record, while the saved copy records
                                    // when the new state began.
                                    info.TimePreviosStateChange = previosInfo.TimePreviosStateChange;
                                }
                                else
                                {
                                    info = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Returning null keeps one failing credential from failing WaitAll
                                // or dropping other credentials' results.
                                log.Error(ex, "{0}. Task error", nameof(Check));
                                info = null;
                            }
                            return info;
                        }, jobCredentialsShortInfo);
                        tasks.Add(task);
                    }

                    // Because every task catches its own exceptions, waiting here yields only a
                    // state or null per credential.
                    Task.WaitAll(tasks.OfType<Task>().ToArray());

                    // Null results mark credentials with no reportable change and are dropped.
                    var stateDbmsInfos = tasks.Where(t => t.Result != null).Select(x => x.Result).ToArray();

                    if (stateDbmsInfos.Length > 0 && actionIfStateChange != null)
                    {
                        actionIfStateChange(stateDbmsInfos);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(Check));
                throw;
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// The logger is looked up on each access rather than cached.
        /// </summary>
        static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
