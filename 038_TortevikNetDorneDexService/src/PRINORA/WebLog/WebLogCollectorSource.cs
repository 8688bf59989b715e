/*
 * Single shared collector that finds backups whose web log still needs sending and sends each one.
 * Run lets one caller at a time into CheckAndSend. CheckAndSend does nothing unless the web log
 * feature is allowed. It first gathers backup ids and closes the database, then sends them one at
 * a time with a pause of one to three seconds after each.
 */
using _Context = Tortevik.Net.DorneDex.Service.Context;

using NLog;
using System;

using _Def = Tortevik.Net.DorneDex.Service.Scheduler;
using _Ctx = Net.Tortevik.DorneDex.Context.Context.Data;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using _PrinoraEnums = PRINORA.Channel.Contract.DataContract.Enum;
using Tortevik.Net.DorneDex.Service.PRINORA.PipeToApp;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.Prinora;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Trace;

namespace Tortevik.Net.DorneDex.Service.PRINORA.WebLog
{
    public class WebLogCollectorSource
    {
        private readonly object SyncRoot;
        private static readonly object SyncRootStatic;

        /// <summary>
        /// Created on first use of Instanse with double-checked locking on SyncRootStatic; volatile
        /// keeps the unlocked read from seeing a partly built object.
        /// </summary>
        private static volatile WebLogCollectorSource _Instanse;

        static WebLogCollectorSource()
        { 
            SyncRootStatic = new object();
        }
        private WebLogCollectorSource()
        {
            SyncRoot = new object();
        }
        public static WebLogCollectorSource Instanse
        {
            get
            {
                if (_Instanse == null)
                    lock (SyncRootStatic)
                        if(_Instanse==null)
                            _Instanse = new WebLogCollectorSource();

                return _Instanse;
            }
        }

        public Boolean InProgress { get; private set; }

        /// <summary>
        /// Callers that arrive while InProgress is true return at once. A caller that passed the
        /// outer check just before a run began waits on the lock and then runs again, because
        /// InProgress is cleared before the lock is released. Exceptions pass through after the
        /// flag is cleared.
        /// </summary>
        public void Run(_Context.ServiceContext serviceContext)
        {
            if (!InProgress)
                lock (SyncRoot)
                    if (!InProgress)
                        try
                        {
                            InProgress = true;
                            CheckAndSend(serviceContext);
                        }
                        finally
                        {
                            InProgress = false;
                        }
        }

        #region private
        static private void CheckAndSend(_Context.ServiceContext serviceContext)
        {
            var logger = Log;
            logger.Debug("CheckAndSend");
            try
            {
                if (serviceContext.ServiceStates.PrinoraLicenseStateManager.StateObject?.WebLogFeature.PrinoraSubscriptionFeatureState == global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.PrinoraSubscriptionFeatureState.Allow)
                {
                    List<long> localBackupForSending = new List<long>();
                    using (_Ctx.RoutinesDatabaseHandler databaseHandler = new _Ctx.RoutinesDatabaseHandler(serviceContext.Handler))
                    {
                        var report = databaseHandler.LoadAllBakups();
                        foreach (var backupItem in report)
                        {
                            // A backup is queued only if it is marked NeedToSend, has a local id,
                            // and its job is not currently running.
                            if (backupItem.WebLogState == global::Net.Tortevik.DorneDex.Log.Prinora.WebLogState.NeedToSend)
                            {
                                //do not sent web log if job is active
                                if (backupItem.LocalBackupId != null
                                    && DesktopAppHandler.GetJobStatus(serviceContext, new JobId(backupItem.JobId), databaseHandler) != _PrinoraEnums.JobStatus.Running)
                                    localBackupForSending.Add(backupItem.LocalBackupId.Value);
                            }
                        }
                    }

                    logger.Debug("{0}. Backup for sending: {1}", "CheckAndSend", localBackupForSending.Count);
                    foreach (long localBackupId in localBackupForSending)
                    {
                        try
                        {
                            WebLogHandler.SendWebLog(serviceContext, localBackupId);
                        }
                        catch (EndpointNotFoundException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "{0}. Error send web log.", "CheckAndSend");
                        }
                        finally
                        {
                            // Next(3) yields 0 to 2, so the pause is 1000, 2000 or 3000 ms after
                            // every attempt, including the one that rethrows.
                            int sec = (new Random().Next(3) + 1) * 1000;
                            logger.Debug("{0}. Sleep: {1}", "CheckAndSend", sec);
                            Thread.Sleep(sec);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "CheckAndSend");
                throw;
            }

            logger.Debug("{0}. Return.", "CheckAndSend");
        }


        static private NLog.Logger Log { get { return LogManager.GetCurrentClassLogger(); } }

        #endregion private
    }
}
