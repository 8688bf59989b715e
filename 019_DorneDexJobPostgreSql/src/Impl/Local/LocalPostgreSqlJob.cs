/*
 * Plugs a local PostgreSQL job into JobBase by overriding its factory methods. These supply the
 * database handler, cleanup handler, destination handler, script executor and schedule that the
 * base job uses while running. Only an unknown exception gets special mapping before being
 * reported.
 */
using System;
using Net.Tortevik.DorneDex.Defs.Messages;
using Net.Tortevik.DorneDex.Job.Business.Base;
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Job.Business.Common.Scheduler;
using Net.Tortevik.DorneDex.Job.Core;
using Net.Tortevik.DorneDex.Job.Core.Scripting;

namespace DorneDex.Job.PostgreSql.Impl.Local
{
    public class LocalPostgreSqlJob : JobBase
    {
        #region Constructors

        public LocalPostgreSqlJob(IJobInfo jobInfo)
            : base(jobInfo)
        {
        }
        #endregion Constructors

        #region Overrides of JobBase

        protected override IDatabaseHandler DoCreateDatabaseHandler()
        {
            // The handler receives this job, which is passed to BaseDatabaseHandler.
            return new LocalPostgreSqlDatabaseHandler(this);
        }

        protected override ICleanupHandler DoCreateCleanupHandler()
        {
            return new LocalPostgreSqlCleanupHandler();
        }

        protected override IDestinationHandler DoCreateDestinationHandler()
        {
            // The general destination handler is used as it is, with no PostgreSQL-specific
            // subclass.
            return new DestinationHandler();
        }

        protected override ExceptionInfo CreateRunJobExceptionInfo(Exception exception)
        {
            // A DorneDexException keeps its own info. Any other exception is reported with generic
            // message 2001.
            return exception is DorneDexException dorneDexException ? dorneDexException.Info : MessageResource.CreateJobExceptionInfo(2001, 1);
        }

        protected override IScriptExecutor DoCreateScriptExecutor()
        {
            // The executor is built from this job's JobInfo.
            return new PostgreSqlScriptExecutor(JobInfo);
        }

        protected override IScheduleInfo DoLoadSchedule()
        {
            // The schedule is looked up by the job id, not kept on the job info.
            return ScheduleInfo.LoadSchedule(JobInfo.Id);
        }

        #endregion Overrides of JobBase
    }
}
