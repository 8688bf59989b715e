/*
 * Base class for a recurring service that runs the abstract Action through the Quartz scheduler
 * held by ServiceContext. Start builds a job that carries the Action delegate and a repeating
 * trigger. Stop removes that trigger by its key. Both lock SyncRoot, and the single _activeTrigger
 * field is the only record of whether the service is scheduled. TryStop asks CanStop and either
 * stops now or sets PendingStop. Reschedule stops and then starts again.
 */
using System;
using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Log.Utils;
using NLog;
using Tortevik.Net.DorneDex.Service.Context;
using Quartz;
using Quartz.Impl;
using Strings = Net.Tortevik.DorneDex.Client.Resources.Data.Strings;

namespace Tortevik.Net.DorneDex.Service.Scheduler
{
    public abstract class BaseServiceSchedule
    {
        #region Internal properties

        public ServiceContext ServiceContext { get; }

        /// <summary>
        /// Reflects only the _activeTrigger field, not the scheduler's own state.
        /// </summary>
        public bool IsScheduled => _activeTrigger != null;
        public bool PendingStop { get; private set; }

        protected abstract string ServiceName { get; }
        /// <summary>
        /// Seconds between runs, read by CreateTrigger; DeleayAfterStart is the delay in seconds
        /// before the first run.
        /// </summary>
        protected abstract int RepeatInterval { get; }
        protected abstract int DeleayAfterStart { get; }

        #endregion

        #region	Internal methods

        public virtual void Start()
        {
            const string methodName = nameof(Start);
            var logger = Log;

            logger.Debug("{0}. Begin. ServiceName: \"{1}\".", methodName, ServiceName);

            try
            {
                lock (SyncRoot)
                {
                    // A fresh Start cancels any stop that TryStop deferred, even when the service
                    // is already scheduled.
                    PendingStop = false;

                    // A second Start while scheduled does nothing, so this class registers at most
                    // one trigger per instance.
                    if (_activeTrigger != null)
                    {
                        logger.Debug("{0}. The service is already running. ServiceName: \"{1}\".", methodName, ServiceName);
                    }
                    else
                    {
                        var scheduler = ServiceContext.Scheduler.Scheduler;
                        // Each Start builds a new job whose data map holds the Action delegate
                        // under the key "action", which ActionScheduleJob receives.
                        var jobDetail = JobBuilder.Create<ActionScheduleJob>().SetJobData(new JobDataMap { { "action", new Action(Action) } }).Build();

                        _activeTrigger = CreateTrigger();
                        scheduler.ScheduleJob(jobDetail, _activeTrigger);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                throw;
            }

            logger.Debug("{0}. Return.", methodName);
        }

        public virtual void Stop()
        {
            const string methodName = nameof(Stop);
            var logger = Log;

            logger.Debug("{0}. Begin. ServiceName: \"{1}\".", methodName, ServiceName);

            try
            {
                lock (SyncRoot)
                {
                    if (_activeTrigger != null)
                    {
                        // Unscheduling by the trigger's key removes the recurring fires, and
                        // clearing the field lets the next Start schedule anew.
                        ServiceContext.Scheduler.Scheduler.UnscheduleJob(_activeTrigger.Key);
                        _activeTrigger = null;
                    }
                    else
                    {
                        logger.Debug("{0}. The scheduler is not running.", methodName);
                    }

                    PendingStop = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                throw;
            }

            logger.Debug("{0}. Return.", methodName);
        }

        public void TryStop()
        {
            const string methodName = nameof(TryStop);
            var logger = Log;

            logger.Debug("{0}. Begin.", methodName);

            try
            {
                // CanStop defaults to true. When a derived class overrides it to refuse, only
                // PendingStop is set and the trigger keeps firing.
                if (CanStop())
                {
                    logger.Debug("{0}. Stopping the service...", methodName);
                    Stop();
                }
                else
                {
                    logger.Debug("{0}. Pending stop.", methodName);
                    PendingStop = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                throw;
            }

            logger.Debug("{0}. Return.", methodName);
        }

        protected virtual bool CanStop() => true;

        public void Reschedule()
        {
            const string methodName = nameof(Reschedule);
            var logger = Log;

            logger.Debug("{0}. Begin.", methodName);

            try
            {
                // Stop then Start yields a new trigger built from the current RepeatInterval and
                // DeleayAfterStart, so changed values take effect. PendingStop ends up false.
                Stop();
                Start();
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                throw;
            }

            logger.Debug("{0}. Return.", methodName);
        }

        #endregion

        #region Protected methods

        protected BaseServiceSchedule(ServiceContext serviceContext)
        {
            ServiceContext = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        #endregion

        #region Private methods

        private ITrigger CreateTrigger()
        {
            const string methodName = nameof(CreateTrigger);
            var logger = Log;

            logger.Debug("{0}. Begin.", methodName);

            ITrigger result;

            try
            {
                // Example: RepeatInterval 60 and DeleayAfterStart 10 give a first fire 10 seconds
                // after now (UTC), then one every 60 seconds with no end.
                result = TriggerBuilder.Create().WithSimpleSchedule(x =>
                        x.WithIntervalInSeconds(RepeatInterval)
                         .RepeatForever())
                    .StartAt(DateTimeOffset.UtcNow.AddSeconds(DeleayAfterStart))
                    .Build();
            }
            catch (Exception ex)
            {
                logger.Error(ex, methodName);
                throw;
            }

            logger.Debug("{0}. Return: \"{1}\".", methodName, result);
            return result;
        }
        
        #endregion

        #region Private fields

        /// <summary>
        /// The work done on each fire; Start passes it to the job as a delegate.
        /// </summary>
        public abstract void Action();
        /// <summary>
        /// Lock shared by Start and Stop. It is protected so derived classes can guard their own
        /// state with the same object.
        /// </summary>
        protected object SyncRoot = new object();
        private ITrigger _activeTrigger;

        #endregion

        #region Internal properties

        private static Logger Log => LogManager.GetCurrentClassLogger();

        #endregion
    }
}
