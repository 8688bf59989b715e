/*
 * Plugs a PhpMyAdmin backup job into JobBase by overriding its hooks. These hooks create the job's
 * database, cleanup, destination and script-execution handlers, map run-time exceptions to error
 * info and load the schedule. The database handler receives this job, while the script executor
 * and the schedule lookup read JobInfo. JobInfo must therefore be set, as the constructor does,
 * before those hooks run.
 */
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Base;
using Net.Tortevik.DorneDex.Job.Core.Scripting;
using System;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Impl
{
    public class PhpMyAdminJob : JobBase
    {
        public PhpMyAdminJob(IJobInfo jobInfo)
        {
            // Stored first because DoCreateScriptExecutor and DoLoadSchedule both read JobInfo.
            JobInfo = jobInfo;
        }

        protected override IDatabaseHandler DoCreateDatabaseHandler()
        {
            return new PhpMyAdminDatabaseHandler(this);
        }

        protected override ICleanupHandler DoCreateCleanupHandler()
        {
            return new PhpMyAdminCleanupHandler();
        }

        protected override IDestinationHandler DoCreateDestinationHandler()
        {
            return new DestinationHandler();
        }

        /// <summary>
        /// A DorneDexException keeps the error info it already carries; any other exception is
        /// reported with the generic job error 2001, 1.
        /// </summary>
        protected override ExceptionInfo CreateRunJobExceptionInfo(Exception exception)
        {
            return
                exception is DorneDexException ex ?
                    ex.Info :
                    global::Net.Tortevik.DorneDex.Defs.Messages.MessageResource.CreateJobExceptionInfo(2001, 1);
        }

        protected override IScriptExecutor DoCreateScriptExecutor()
        {
            return new PhpMyAdminScriptExecutor(JobInfo);
        }

        protected override IScheduleInfo DoLoadSchedule()
        {
            // The cast requires the job info to also implement IBaseJobInfo; any other type throws
            // InvalidCastException here.
            return global::Net.Tortevik.DorneDex.Job.Business.Common.Scheduler.ScheduleInfo.LoadSchedule(((IBaseJobInfo)JobInfo).Id);
        }
    }
}
