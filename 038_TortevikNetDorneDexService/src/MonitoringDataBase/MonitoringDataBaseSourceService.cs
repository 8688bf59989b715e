/*
 * Runs an hourly scheduled job, first 30 seconds after start, that gathers database-server and
 * drive statistics and sends them serialized to the handler under the agent key. Start registers
 * the schedule only when the plan allows monitoring and the agent profile has monitoring active.
 * Action blocks overlapping runs with a flag checked under _syncRoot. It then calls
 * GetMonitoringInfo and SendMonitoringInfoToService in that order, and both use the same lazily
 * created handler.
 */
using System;

using _Def = Tortevik.Net.DorneDex.Service.Scheduler;
using _Ctx = Net.Tortevik.DorneDex.Context.Context.Data;
using _Log = Net.Tortevik.DorneDex.Log.Backup;
using _Context = Tortevik.Net.DorneDex.Service.Context;
using Net.Tortevik.DorneDex.Log.MonitoringDataBase;
using DorneDex.Destination.Provider.Data;
using System.Linq;

namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase
{
    public class MonitoringDataBaseSourceService : _Def.BaseServiceSchedule
    {
        /// <summary>
        /// Guards both the lazy creation of _handler and the check-and-set of _running.
        /// </summary>
        private readonly object _syncRoot;
        private volatile MonitoringDataBaseSourceHandler _handler;
        Boolean _running = false;
        public MonitoringDataBaseSourceService(_Context.ServiceContext serviceContext) : base(serviceContext)
        {
            _syncRoot = new object();
        }

        protected override string ServiceName => "MonitoringDataBaseSourceService";
        protected override int RepeatInterval => 3600;      // in sec, once per hour
        protected override int DeleayAfterStart => 30;      // in sec, initial interval to delay

        private static NLog.Logger Log { get { return NLog.LogManager.GetCurrentClassLogger(); } }
        /// <summary>
        /// Double-checked creation: the volatile first read skips the lock once a handler exists,
        /// and the second check inside the lock stops two threads from each creating one.
        /// </summary>
        protected MonitoringDataBaseSourceHandler Handler
        {
            get
            {
                if (this._handler == null)
                {
                    lock (this._syncRoot)
                    {
                        if (this._handler == null)
                        {
                            this._handler = new MonitoringDataBaseSourceHandler();
                        }
                    }
                }
                return this._handler;
            }
        }
        public override void Action()
        {
            NLog.Logger logger = Log;
            // While a previous run is still going, this call logs a warning and returns without
            // collecting; otherwise it claims the flag before leaving the lock.
            lock (_syncRoot)
            {
                if (_running)
                {
                    logger.Warn("{0}. Statistics collection of DBMS and Drives is already in progress", "Action");
                    return;
                }
                _running = true;
            }

            try
            {
                logger.Debug("{0}. Start collecting statistics of DBMS and Drives", "Action");

                MonitoringInfo monitoringInfo = GetMonitoringInfo();
                
                SendMonitoringInfoToService(monitoringInfo);
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown to the scheduler, and the finally block still
                // clears _running so the next scheduled run can proceed.
                logger.Error(ex, "Action");
                throw;
            }
            finally
            {
                logger.Debug("{0}. End collecting statistics of DBMS and Drives", "Action");
                _running = false;
            }
        }

        public override void Start()
        {
            if (!IsAllowed())
            {
                Log.Debug("{0}. Statistics collection of DBMS and Drives is not allowed", "Start");
                return;
            }
            base.Start();
        }

        /// <summary>
        /// Returns false without opening the database when the plan disallows monitoring; otherwise
        /// the stored agent profile decides.
        /// </summary>
        private bool IsAllowed()
        {
            bool result = false;

            #region check license
            if (ServiceContext.Plan.PlanInfo.AllowMonitoring)
            {
                using (var databaseHandler = new _Ctx.ContextDatabaseHandler(ServiceContext.Handler))
                {
                    result |= databaseHandler.Profile.LoadAgentProfile().IsActiveMonitoring;
                }
            }
            #endregion

            return result;
        }

        private void SendMonitoringInfoToService(MonitoringInfo monitoringInfo)
        {
            using (XDataSerializer serializer = new XDataSerializer(true))
            {
                var jobMonitoringInfo = serializer.Serialize<MonitoringInfo>(monitoringInfo);

                Handler.SendMonitoringInfo(
                    ServiceContext.AgentIdentificator.AgentKey,
                    jobMonitoringInfo);
            }
        }
        private MonitoringInfo GetMonitoringInfo()
        {
            bool getInformationOnlyAboutJobDatabases;
            using (var databaseHandler = new _Ctx.ContextDatabaseHandler(ServiceContext.Handler))
            {
                // The profile flag is read on every run, so a change takes effect at the next
                // collection, and the database handler is disposed before collection starts.
                getInformationOnlyAboutJobDatabases = databaseHandler.Profile.LoadAgentProfile().CollectDataOnlyForDatabasesFromBackupJobs;
            }
            var dbmsInfoList = Handler.GetDbmsInfos(ServiceContext, getInformationOnlyAboutJobDatabases).ToList();
            var driveInfoList = Handler.GetDriveInfos().ToList();
            return new MonitoringInfo
            {
                DbServerInfos = dbmsInfoList,
                DriveInfos = driveInfoList
            };
        }
    }
}
